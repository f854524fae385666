/*
 * Owns the tools loaded from GameProgress and turns gathering requests into resource increases,
 * scaled by the tool's yield and the type's production cost.
 */
namespace OneBitClicker.Scripts.Logic
{
	public class ToolsManager {
		private static ToolsManager _toolsManager;

		private readonly Tool[] _tools;

		private ToolsManager()
		{
			GameProgress.Instance.Load(out _tools);
		}

		public static ToolsManager Instance => _toolsManager ?? (_toolsManager = new ToolsManager());

		/// <summary>
		/// number may be fractional, since Town passes per-frame shares, and a negative number is
		/// treated as 0. For example, a yield of 2, a number of 0.5 and a cost of 10 add 2 * 0.5 /
		/// 10 = 0.1.
		/// </summary>
		public void Gather(ResourceTypes resourceType, float number = 1)
		{
			var idx = (int) resourceType;
			if (_tools[idx] == null)
			{
				return;
			}
			if (number < 0)
			{
				number = 0;
			}
			ResourceManager.Instance
						   .Get(resourceType)
						   .IncreaseBy(_tools[idx].Gather() * number / ProductionCost.Get(resourceType));
		}

		public void Upgrade(ResourceTypes resourceType)
		{
			var idx = (int) resourceType;
			if (_tools[idx] == null)
			{
				return;
			}

			// Tool levels are written to GameProgress only when an upgrade succeeds.
			if (_tools[idx].Upgrade())
			{
				GameProgress.Instance.Save(_tools);
			}
		}

		public int GetLevel(ResourceTypes resourceType)
		{
			var idx = (int) resourceType;

			return _tools[idx] == null ? -1 : _tools[idx].Level;
		}

		public float GetProgressAmount(ResourceTypes resourceType)
		{
			var idx = (int)resourceType;

			return _tools[idx] == null ? -1 : _tools[idx].Gather();
		}

		public void SetBonus(ResourceTypes resourceType, float value)
		{
			var idx = (int)resourceType;
			if (_tools[idx] == null)
			{
				return;
			}
			_tools[idx].EfficiencyBonus = value;
		}
	}
}
