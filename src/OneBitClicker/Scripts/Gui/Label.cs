/*
 * A text label whose background width follows its text. When a new value is set, it can flash by
 * enabling its image and swapping the text color. Awake picks the normal and inverted color pair
 * from the text's starting color, the setters resize the label and start the flash, and Update
 * times the flash.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace OneBitClicker.Scripts.Gui
{
	public class Label: MonoBehaviour
	{
		#region SerializedFields

		[SerializeField, Range(1, 20)]
		private float _characterWidth;

		[SerializeField, Range(0, 20)]
		private float _additionalWidth;

		[SerializeField]
		private bool _blink;

		#endregion

		#region StaticMembers

		/// <summary>
		/// Awake uses _lightColor as the default only when the text starts in exactly that color;
		/// otherwise it uses _darkColor, and the other color becomes the inverted one.
		/// </summary>
		private static Color _lightColor = new Color(0f, 66 / 255f, 72 / 255f, 1);

		private static Color _darkColor = new Color(223 / 255f, 255 / 255f, 201 / 255f, 1);

		private static float _blinkDuration = .15f;

		/// <summary>
		/// With one blink per duration, each toggle waits the full .15 seconds, so each new value
		/// produces a single inverted flash.
		/// </summary>
		private static int _blinkNumber = 1;

		#endregion

		#region Variables

		private RectTransform _rectTransform;

		private Image _image;

		private Text _text;

		private float _blinkRemainingTime;

		private float _blinkDelay;

		private bool _inverted = false;

		private Color _defaultColor;

		private Color _invertColor;

		#endregion

		#region Propeties

		public float Value
		{
			set { Text = value.ToString(CultureInfo.InvariantCulture); }
		}

		public string Text
		{
			set
			{
				// Fetched here as well as in Awake, because Text may be set before Awake has run.
				_image = _image ?? GetComponent<Image>();
				_text = _text ?? GetComponentInChildren<Text>();

				if (_text.text == value)
					return;

				UpdateText(value);

				if (_blink)
					_blinkRemainingTime = _blinkDuration;
			}
		}

		public bool Invert
		{
			get { return _inverted; }
			set
			{
				// Inversion is ignored until the components have been fetched.
				if (_image == null || _text == null)
					return;

				if (_inverted != value)
				{
					_image.enabled = value;

					_text.color = value ? _invertColor : _defaultColor;

					_inverted = value;
				}
			}
		}

		#endregion

		#region Unity methods

		private void Awake()
		{
			_image = _image ?? GetComponent<Image>();
			_text = _text ?? GetComponentInChildren<Text>();

			if (_text.color == _lightColor)
			{
				_defaultColor = _lightColor;
				_invertColor = _darkColor;
			}
			else
			{
				_defaultColor = _darkColor;
				_invertColor = _lightColor;
			}

			_text.color = _defaultColor;

			UpdateText("0");
		}

		private void Update()
		{
			if (_blink && _blinkRemainingTime > 0)
			{
				_blinkRemainingTime -= Time.deltaTime;
				_blinkDelay -= Time.deltaTime;

				if (_blinkRemainingTime > 0)
				{
					if (_blinkDelay <= 0)
					{
						Invert = !Invert;
                    
						_blinkDelay += _blinkDuration / _blinkNumber;
					}
				}
				else
				{
					Invert = false;
                
					_blinkDelay = 0;
				}
			}
		}

		#endregion

		#region Private methods

		private void UpdateText(string value)
		{
			_rectTransform = _rectTransform ?? _image.GetComponent<RectTransform>();

			_text.text = value;

			Vector2 size = _rectTransform.sizeDelta;

			// Width is the character count times _characterWidth plus padding on both sides, less
			// 2 for a dot and 1 for each '1'. For example, "1.5" with width 6 and padding 2 gives
			// 18 + 4 - 2 - 1 = 19.
			size.x = value.Length * _characterWidth + _additionalWidth * 2;

			if (value.Contains("."))
				size.x -= 2;

			for (int i = 0; i < value.Length; i++)
				if (value[i] == '1')
					size.x--;

			_rectTransform.sizeDelta = size;
		}

		#endregion
	}
}
