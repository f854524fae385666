/*
 * Redraws the best-player panel every frame from the highscore service's current best result, and
 * changes the header when that result is the player's own.
 */
using OneBitClicker.Scripts.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace OneBitClicker.Scripts.Gui
{
	public class BestPlayerOverlay: MonoBehaviour
	{
		#region SerializedFields

		[SerializeField]
		private HighscoreServiece _highscoreServiece;
	
		[SerializeField]
		private Text _bestPlayerHeader;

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

		private void Update()
		{
			// Read again each frame, so the panel follows any change to the best result without
			// needing events; every value is shown with its default ToString.
			HighscoreServiece.IBestResult result = _highscoreServiece.BestPlayer;
		
			_bestPlayerHeader.text = result.PlayerSelf ? "YOU ARE THE BEST!" : "BEST PLAYER";
			_populationText.text = result.Population.ToString();
			_stoneText.text = result.Stone.ToString();
			_woodText.text = result.Wood.ToString();
			_foodText.text = result.Food.ToString();
			_coinsText.text = result.Coins.ToString();
		}

		#endregion
	}
}
