/*
 * Panel for one resource's workplace. Its buttons forward to Town and ToolsManager, and Gather
 * also raises the static OnGather event. Update redraws the worker count, the Ups value, the tool
 * level, the gather amount and the progress toward the next whole unit.
 */
using OneBitClicker.Scripts.Logic;
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace OneBitClicker.Scripts.Gui
{
	public class Workplace : MonoBehaviour
	{
		/// <summary>
		/// Starts with an empty handler, so raising the event needs no null check.
		/// </summary>
		public static event Action<ResourceTypes> OnGather = (ResourceTypes resourceType) => { };

		#region SerializedFields

		[SerializeField]
		private ResourceTypes _resourceType;

		[SerializeField]
		private Text _workersCount;

		[SerializeField]
		private Text _ups;

		[SerializeField]
		private Image _progressBar;

		[SerializeField]
		private Label _progressLabel;

		[SerializeField]
		private Label _level;

		[SerializeField]
		private Label _gaterValue;

		#endregion

		#region Proerties

		public int Bonus
		{
			set
			{
				ToolsManager.Instance.SetBonus(_resourceType, value);
			}
		}

		#endregion

		#region Public methods

		public void AddWorker()
		{
			Town.Instance.AddWorker(_resourceType);
		}

		public void RemoveWorker()
		{
			Town.Instance.RemoveWorker(_resourceType);
		}

		public void Upgrade()
		{
			ToolsManager.Instance.Upgrade(_resourceType);
		}

		public void Gather()
		{
			ToolsManager.Instance.Gather(_resourceType, 1);

			OnGather(_resourceType);
		}

		#endregion

		#region Unity methods

		private void Update()
		{
			ResourceManager resourceManager = ResourceManager.Instance;
			ToolsManager toolManager = ToolsManager.Instance;
			Town town = Town.Instance;

			_workersCount.text = town.AssignedWorker(_resourceType).ToString();
			// Rounds down to one decimal place; the extra 0.00001 keeps a float like 0.7, which is
			// stored slightly below 0.7, from showing as 0.6.
			_ups.text = (Mathf.Floor(town.Ups(_resourceType) * 10.00001f) / 10).ToString(CultureInfo.InvariantCulture);

			_level.Value = toolManager.GetLevel(_resourceType);
			_gaterValue.Text = (Mathf.Floor(toolManager.GetProgressAmount(_resourceType) * 10.00001f) / 10).ToString(CultureInfo.InvariantCulture);

			float resourceValue = resourceManager.Get(_resourceType).Value;
			// Takes the fraction of the current unit; for example, 4.25 wood with a cost of 8
			// shows 2/8 and fills a quarter of the bar.
			float progressValue = resourceValue - Mathf.Floor(resourceValue);
			int cost = ProductionCost.Get(_resourceType);
			_progressLabel.Text = Mathf.Round(progressValue * cost) + "/" + cost;

			_progressBar.fillAmount = progressValue;
		}

		#endregion
	}
}
