/*
 * Shows one cost entry: the resource's name and a number, with the number's width set by its digit
 * count. When the number sits on a Label, that label is inverted if the player holds less than the
 * amount.
 */
using OneBitClicker.Scripts.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace OneBitClicker.Scripts.Gui
{
	public class ResourceLabel: MonoBehaviour
	{
		#region SerializedFields

		[SerializeField]
		private Text _label;

		[SerializeField]
		private Text _number;

		#endregion

		#region Variables

		private RectTransform _rectTransform;

		private Label _costLabel;

		private bool _initialized;

		#endregion

		#region Public methods

		public void Set(ResourceTypes resourceType, int number)
		{
			// Same lookup as in OnEnable, repeated so Set still works if it is called before the
			// object was ever enabled.
			if (!_initialized)
			{
				_rectTransform = _number.GetComponent<RectTransform>();
				_costLabel = _number.transform.parent.GetComponent<Label>();

				_initialized = true;
			}

			switch (resourceType)
			{
				case ResourceTypes.Coin:
					_label.text = "coins";
					break;
				case ResourceTypes.Food:
					_label.text = "food";
					break;
				case ResourceTypes.Population:
					_label.text = "population";
					break;
				case ResourceTypes.Stone:
					_label.text = "stone";
					break;
				case ResourceTypes.Wood:
					_label.text = "wood";
					break;
			}

			Vector2 size = _rectTransform.sizeDelta;
			// Sized from the number about to be shown.
			size.x = number.ToString().Length * 50;
			// For example, the three digits of 250 give a width of 150.
			_rectTransform.sizeDelta = size;

			if (_costLabel != null)
			{
				// Inversion marks a cost the player can't afford; holding 40 stone against a cost
				// of 50 inverts the label.
				_costLabel.Invert = ResourceManager.Instance.Get(resourceType).Value < number;
				_costLabel.Value = number;
			}
			else
				_number.text = number.ToString();
		}

		#endregion

		#region Unity methods

		private void OnEnable()
		{
			if (!_initialized)
			{
				_rectTransform = _number.GetComponent<RectTransform>();
				_costLabel = _number.transform.parent.GetComponent<Label>();

				_initialized = true;
			}
		}
		#endregion
	}
}
