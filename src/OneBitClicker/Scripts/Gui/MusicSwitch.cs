/*
 * Toggles the music on each right-click press and stores the choice as 1 or 0 under "music_state"
 * in PlayerPrefs; the default is on.
 */
using UnityEngine;

namespace OneBitClicker.Scripts.Gui
{
	public class MusicSwitch: MonoBehaviour
	{
		#region Variables

		private bool _mouseDown;

		#endregion

		#region Unity methods

		private void Awake()
		{
			int state = PlayerPrefs.GetInt("music_state", 1);

			// Writes the value back so the key exists from the first launch onward.
			PlayerPrefs.SetInt("music_state", state);

			PlayerPrefs.Save();

			GetComponent<AudioSource>().enabled = state == 1;
		}

		private void Update()
		{
			if (Input.GetMouseButton(1))
			{
				if (!_mouseDown)
				{
					int state = PlayerPrefs.GetInt("music_state", 1);
					state = 1 - state;

					PlayerPrefs.SetInt("music_state", state);
					PlayerPrefs.Save();

					GetComponent<AudioSource>().enabled = state == 1;

					_mouseDown = true;
				}
			}
			else
			if (_mouseDown)
			{
				_mouseDown = false;
			}
		}

		#endregion
	}
}
