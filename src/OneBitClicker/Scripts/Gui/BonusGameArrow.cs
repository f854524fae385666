/*
 * Bobs the element up and down by one unit each frame, following a sine of time at eight radians
 * per second, with x fixed at 0.
 */
using UnityEngine;

namespace OneBitClicker.Scripts.Gui
{
	public class BonusGameArrow: MonoBehaviour
	{
		#region Variables

		private RectTransform _rectTransform;

		#endregion

		#region Unity methods

		private void Awake()
		{
			_rectTransform = GetComponent<RectTransform>();
		}

		private void Update()
		{
			_rectTransform.anchoredPosition = new Vector2(0, Mathf.Sin(Time.time * 8) );
		}

		#endregion
	}
}
