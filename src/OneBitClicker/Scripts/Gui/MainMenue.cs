/*
 * Sets up the start menu. With saved progress, the main button continues and a second button
 * starts over; otherwise a single button starts a new game. Both paths enable the game object and
 * hide the menu.
 */
using OneBitClicker.Scripts.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace OneBitClicker.Scripts.Gui
{
	public class MainMenue: MonoBehaviour
	{
		#region SerializedFields

		[SerializeField]
		private GameObject _game;

		[SerializeField]
		private Button _mainButton;

		[SerializeField]
		private Button _secondaryButton;

		#endregion

		#region Public methods

		public void NewGame()
		{
			// State is wiped only when saved data exists; a first start goes straight to the game.
			if (GameProgress.HasUserData)
				GameProgress.ResetGameState(false);

			Continue();
		}

		public void Continue()
		{
			_game.SetActive(true);

			gameObject.SetActive(false);
		}

		#endregion

		#region Private methods

		private void Awake()
		{
			// Caps the frame rate at 30 for the whole application.
			Application.targetFrameRate = 30;

			if (GameProgress.HasUserData)
			{
				_mainButton.onClick.AddListener(Continue);
				_secondaryButton.onClick.AddListener(NewGame);

				_mainButton.GetComponentInChildren<Text>().text = "continue";
				_secondaryButton.gameObject.SetActive(true);
			}
			else
			{
				_mainButton.onClick.AddListener(NewGame);

				_mainButton.GetComponentInChildren<Text>().text = "NEW GAME";
				_secondaryButton.gameObject.SetActive(false);
			}
		}

		#endregion
	}
}
