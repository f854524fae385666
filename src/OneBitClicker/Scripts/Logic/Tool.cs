/*
 * Models a gathering tool whose yield is its gathering function applied to the current production
 * delta, times an efficiency bonus that is never below 1. The delta comes from UpgradeManager for
 * the starting level and is replaced on each successful upgrade.
 */
using System;
using JetBrains.Annotations;

namespace OneBitClicker.Scripts.Logic
{
	public class Tool
	{
		private readonly Func<float, float> _gatheringFunction;
		private float _productionDelta;
		private float _efficiencyBonus;

		public Tool(ResourceTypes resourceType, [NotNull] Func<float, float> gatheringFunction, int level = 1)
		{
			if (gatheringFunction == null)
			{
				throw new NullReferenceException();
			}

			ResourceType = resourceType;
			_gatheringFunction = gatheringFunction;
			Level = level < 1 ? 1 : level;
			_productionDelta = UpgradeManager.Instance.GetProductionValue(ResourceType, level);
			_efficiencyBonus = 1;
		}

		public ResourceTypes ResourceType { get; protected set; }
		public int Level { get; protected set; }

		public float EfficiencyBonus {
			get { return _efficiencyBonus; }
			set {
				_efficiencyBonus = value;
				if (_efficiencyBonus < 1) {
					_efficiencyBonus = 1;
				}
			}
		}

		public float Gather()
		{
			return _gatheringFunction(_productionDelta) * EfficiencyBonus;
		}

		public bool Upgrade()
		{
			// A positive return from UpgradeManager means the upgrade happened and gives the new
			// delta; zero or less leaves the tool unchanged.
			var productValue = UpgradeManager.Instance.Upgrade(this);
			if (productValue > 0)
			{
				_productionDelta = productValue;
				Level++;
				return true;
			}
			return false;
		}
	}
}
