/*
 * Each frame, reads food, wood, stone and population from ResourceManager and rounds them down. It
 * plays a resource's particles when its count grows, then writes the counts, idle population,
 * coins and income to the labels.
 */
using OneBitClicker.Scripts.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace OneBitClicker.Scripts.Gui
{
	public class UiUpdater: MonoBehaviour
	{
		#region SerializedFields

		[SerializeField]
		private Label _foodCountLabel;

		[SerializeField]
		private Label _woodCountLabel;

		[SerializeField]
		private Label _stoneCountLabel;

		[SerializeField]
		private Label _populationCountLabel;

		[SerializeField]
		private Label _unemployedPopulationCountLabel;

		[SerializeField]
		private Label _incomeLabel;

		[SerializeField]
		private Text _coinsText;

		[SerializeField]
		private ParticleSystem[] _resourceParticles;

		#endregion

		#region Variables

		/// <summary>
		/// Holds the last counts seen, in the order food, wood, stone, population, which must match
		/// the order of _resourceParticles. Population starts at 3, so its particles fire on the
		/// first frame only when population exceeds 3.
		/// </summary>
		private int[] _counter = new int[] { 0, 0, 0, 3 };

		#endregion

		#region Unity methods

		private void Update()
		{
			ResourceManager resourceManager = ResourceManager.Instance;
			Town town = Town.Instance;
		
			int[] values = new int[]
			{
				Mathf.FloorToInt(resourceManager.Get(ResourceTypes.Food).Value),
				Mathf.FloorToInt(resourceManager.Get(ResourceTypes.Wood).Value),
				Mathf.FloorToInt(resourceManager.Get(ResourceTypes.Stone).Value),
				Mathf.FloorToInt(resourceManager.Get(ResourceTypes.Population).Value),
			};

			// Plays a resource's particles only when its whole count rises; a drop is tracked too,
			// so the next gain after spending plays them.
			for (int i = 0; i < values.Length; ++i)
			{
				if (_counter[i] < values[i])
				{
					_resourceParticles[i].Play();
				}    
				_counter[i] = values[i];
			}
		
			_foodCountLabel.Value = values[0];
			_woodCountLabel.Value = values[1];
			_stoneCountLabel.Value = values[2];
			_populationCountLabel.Value = values[3];
			// Idle population is the total minus the working population; for example, 10 - 7 = 3.
			_unemployedPopulationCountLabel.Value = values[3] - town.WorkingPopulationNumber;
			_coinsText.text = Mathf.FloorToInt(resourceManager.Get(ResourceTypes.Coin).Value).ToString();
			// Income is cut to one decimal place, so 2.37 shows as 2.3.
			_incomeLabel.Value = Mathf.Floor(town.Income * 10) / 10;
		}

		#endregion
	}
}
