/*
 * Picks a noble title from the current population. A population of 60 gives floor(60 / 180 * 7) =
 * 2, which is "EARL". A population of 180 or more is capped at the last title.
 */
using UnityEngine;

namespace OneBitClicker.Scripts.Logic {
	public class TitleTable
	{
		private static readonly string[] Titles = { "FARMER", "BARON", "EARL", "DUKE", "GRAND DUKE", "KING", "EMPEROR" };

		private static TitleTable _titleTable;

		private TitleTable() { }

		public static  TitleTable Instance => _titleTable ?? (_titleTable = new TitleTable());

		public string GetTitle() {
			var value = ResourceManager.Instance.Get(ResourceTypes.Population).Value;
			var index = Mathf.FloorToInt(value / 180f * Titles.Length);
			if (index >= Titles.Length) {
				index = Titles.Length - 1;
			}

			return Titles[index];
		}
	}
}
