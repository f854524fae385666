/*
 * Moves a UI element's anchored x from one value to another over a set duration, keeping y at 0,
 * then calls Store on its IStorable component.
 */
using System.Collections;
using UnityEngine;
using Assets.Puzzle.Scripts.Utility;

namespace OneBitClicker.Scripts.Deco
{
	public class Cloud: MonoBehaviour
	{
		public IEnumerator Move(float from, float to, float duration)
		{
			RectTransform rectTransform = GetComponent<RectTransform>();

			float timeStamp = 0;

			while(timeStamp < duration)
			{
				timeStamp += Time.deltaTime;

				float percent = timeStamp / duration;

				// Clamps the last frame's overshoot so the element ends exactly at the target x.
				if(percent > 1)
					percent = 1;

				rectTransform.anchoredPosition = new Vector2(Mathf.Lerp(from, to, percent), 0);

				yield return new WaitForEndOfFrame();
			}

			GetComponent<IStorable>().Store();
		}
	}
}
