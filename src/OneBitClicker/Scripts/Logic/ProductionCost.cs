/*
 * Maps each resource type by enum index to a production cost, returning -1 where no cost function
 * exists.
 */
using System;

namespace OneBitClicker.Scripts.Logic {
	public static class ProductionCost
	{
		private static readonly Func<int>[] Values = { null, () => 10, null, () => 22, () => 16 };

		public static int Get(ResourceTypes resourceType) {
			var idx = (int) resourceType;
			return Values[idx] == null ? -1 : Values[idx].Invoke();
		}
	}
}
