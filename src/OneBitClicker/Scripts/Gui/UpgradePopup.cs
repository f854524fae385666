/*
 * A popup that describes the next upgrade for one resource, or for the town when the type is
 * Population. Show stores the type, fills the popup at once and activates it; Update then keeps
 * the cost labels, production value and panel width current while the popup is open.
 */
using OneBitClicker.Scripts.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace OneBitClicker.Scripts.Gui
{
	public class UpgradePopup: MonoBehaviour
	{
		#region SerializedFields

		[SerializeField]
		private Label _progressDelta;

		[SerializeField]
		private ResourceLabel[] _labels;

		#endregion

		#region Variables
		
		private RectTransform _rectTransform;

		private ResourceTypes _resourceType;

		#endregion

		#region Public Methods

		public void ShowFoodUpgrade()
		{
			Show(ResourceTypes.Food);
		}

		public void ShowWoodUpgrade()
		{
			Show(ResourceTypes.Wood);
		}

		public void ShowStoneUpgrade()
		{
			Show(ResourceTypes.Stone);
		}

		public void ShowTownUpgrade()
		{
			Show(ResourceTypes.Population);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		#endregion

		#region Private methods

		private void Show(ResourceTypes resourceType)
		{
			_resourceType = resourceType;

			Update();

			gameObject.SetActive(true);
		}

		#endregion

		#region Unity methods

		private void Update()
		{
			UpgradeManager upgradeManager = UpgradeManager.Instance;
			// The next level is the current tool or town level plus one, and UpgradeManager
			// supplies the costs for that level.
			int level = (_resourceType == ResourceTypes.Population ? upgradeManager.TownLevel : ToolsManager.Instance.GetLevel(_resourceType)) + 1;
			Resource[] costs = upgradeManager.GetCosts(_resourceType, level);

			// If there is no cost table for that level, the popup is left unchanged.
			if (costs == null)
				return;
                    
			int numberLength = 0;

			for (int i = 0; i < Mathf.Min(costs.Length, _labels.Length); ++i)
			{
				Resource cost = costs[i];
				int costValue = Mathf.FloorToInt(cost.Value);
				_labels[i].Set(cost.ResourceType, costValue);
				_labels[i].gameObject.SetActive(true);
				numberLength += costValue.ToString().Length;
			}

			// Hides the labels beyond the number of costs; if there are more costs than labels,
			// the extra costs are not shown.
			for (int i = costs.Length; i < _labels.Length; ++i)
				_labels[i].gameObject.SetActive(false);

			_progressDelta.Value = upgradeManager.GetProductionValue(_resourceType, level);

			_rectTransform = _rectTransform ?? GetComponent<RectTransform>();
			Vector2 size = _rectTransform.sizeDelta;
			// Width grows with each cost entry and each digit; for example, costs of 50 and 120
			// give 11 + 47 + 5 * 6.5 = 90.5.
			size.x = 11 + costs.Length * 23.5f + numberLength * 6.5f;
			_rectTransform.sizeDelta = size;
		}

		#endregion
	}
}
