/*
 * Fills the game-over screen when it is enabled. It shows the highscore service's best result
 * beside this run's resource totals, rounded down, and then resets the saved game state.
 */
using OneBitClicker.Scripts.Logic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace OneBitClicker.Scripts.Gui
{
	public class GameOver: MonoBehaviour
	{
		#region SerilizedFields

		[SerializeField]
		private HighscoreServiece _highscoreServiece;

		[SerializeField]
		private Text _headerText;

		[SerializeField]
		private Text _bestPopulationText;

		[SerializeField]
		private Text _bestStoneText;

		[SerializeField]
		private Text _bestWoodText;

		[SerializeField]
		private Text _bestFoodText;

		[SerializeField]
		private Text _bestCoinsText;

		[SerializeField]
		private Text _populationText;

		[SerializeField]
		private Text _stoneText;

		[SerializeField]
		private Text _woodText;

		[SerializeField]
		private Text _foodText;

		[SerializeField]
		private Text _coinsText;

		#endregion

		#region Unity methods

		private void OnEnable()
		{
			HighscoreServiece.IBestResult result = _highscoreServiece.BestPlayer;

			// The header calls the player the best only when the best result is their own;
			// otherwise it shows a closing message.
			_headerText.text = result.PlayerSelf ? "YOU ARE THE BEST PLAYER!" : "YOUR LIFE WAS LONG AND PROSPEROUS!";
			_bestPopulationText.text = result.Population.ToString();
			_bestStoneText.text = result.Stone.ToString();
			_bestWoodText.text = result.Wood.ToString();
			_bestFoodText.text = result.Food.ToString();
			_bestCoinsText.text = result.Coins.ToString();

			// Floor drops fractional progress, so 12.8 population shows as 12; the invariant
			// culture keeps the text free of locale formatting.
			_populationText.text = Mathf.Floor(ResourceManager.Instance.Get(ResourceTypes.Population).Value).ToString(CultureInfo.InvariantCulture);
			_stoneText.text = Mathf.Floor(ResourceManager.Instance.Get(ResourceTypes.Stone).Value).ToString(CultureInfo.InvariantCulture);
			_woodText.text = Mathf.Floor(ResourceManager.Instance.Get(ResourceTypes.Wood).Value).ToString(CultureInfo.InvariantCulture);
			_foodText.text = Mathf.Floor(ResourceManager.Instance.Get(ResourceTypes.Food).Value).ToString(CultureInfo.InvariantCulture);
			_coinsText.text = Mathf.Floor(ResourceManager.Instance.Get(ResourceTypes.Coin).Value).ToString(CultureInfo.InvariantCulture);

			// This must stay after the reads above, because they take this run's totals from
			// ResourceManager, which the reset may change.
			GameProgress.ResetGameState(true);
		}

		#endregion
	}
}
