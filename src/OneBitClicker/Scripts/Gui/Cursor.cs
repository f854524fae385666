/*
 * Replaces the system pointer with a sprite that follows the mouse in world space. It switches to
 * a pressed sprite and plays particles once for each left press. It hides the system cursor while
 * the application has focus.
 */
using UnityEngine;
using UnityEngine.UI;

namespace OneBitClicker.Scripts.Gui
{
	public class Cursor: MonoBehaviour
	{
		#region Serializedfields

		[SerializeField]
		private Vector3 _offset;

		[SerializeField]
		private Sprite _idle;

		[SerializeField]
		private Sprite _down;

		[SerializeField]
		private ParticleSystem _particles;

		#endregion

		#region Variables

		private Image _image;

		private bool _isDown;

		#endregion

		#region Unity methods

		private void Awake()
		{
			_image = GetComponent<Image>();
		}

		private void Update()
		{
			// While the left button is held, the sprite sits 2 pixels lower; _offset shifts it
			// away from the pointer's hotspot.
			Vector3 pointerPosition = new Vector3(Input.mousePosition.x, Input.mousePosition.y - (Input.GetMouseButton(0) ? 2 : 0), 0) - _offset;
			pointerPosition = Camera.main.ScreenToWorldPoint(pointerPosition);
			pointerPosition.z = 0;
			transform.position = pointerPosition;

			if (Input.GetMouseButton(0))
			{
				if (!_isDown)
				{
					_image.sprite = _down;

					_isDown = true;

					// The particles take the raw pointer position, without the press shift or
					// _offset.
					pointerPosition = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0);
					pointerPosition = Camera.main.ScreenToWorldPoint(pointerPosition);
					pointerPosition.z = 0;
					_particles.transform.position = pointerPosition;

					_particles.Play();
				}
			}
			else
			if (_isDown)
			{
				_image.sprite = _idle;

				_isDown = false;
			}
		}

		private void OnEnable()
		{
			UnityEngine.Cursor.visible = false;
		}

		private void OnApplicationFocus(bool hasFocus)
		{
			UnityEngine.Cursor.visible = !hasFocus;
		}

		#endregion
	}
}
