/*
 * Spawns clouds in an endless loop at random intervals. Each round waits a random delay, takes an
 * object from the pool under the configured prefab name, resets its scale and position, and starts
 * that object's Cloud movement.
 */
using System.Collections;
using UnityEngine;
using Assets.Puzzle.Scripts.Utility;

namespace OneBitClicker.Scripts.Deco
{
	public class Clouds: MonoBehaviour
	{
		#region SerializedFields

		[SerializeField]
		private string _prfabName;

		[SerializeField]
		private float _minDelay;

		[SerializeField]
		private float _maxDelay;

		[SerializeField]
		private float _fromX;

		[SerializeField]
		private float _toX;

		[SerializeField]
		private float _duration;

		#endregion

		#region Unity methods

		private void Start()
		{
			StartCoroutine(CreateNextCloud());
		}

		#endregion

		#region Private methods

		private IEnumerator CreateNextCloud()
		{
			// Float Random.Range can return any value from _minDelay up to and including
			// _maxDelay.
			float spawnTimeStamp = Random.Range(_minDelay, _maxDelay);

			yield return new WaitForSeconds(spawnTimeStamp);

			GameObject o =  PoolManager.Instance[_prfabName].Get();

			RectTransform rectTransform = o.GetComponent<RectTransform>();

			rectTransform.localScale = Vector3.one;
			rectTransform.transform.position = Vector3.zero;
			rectTransform.anchoredPosition = Vector2.zero;

			StartCoroutine(o.GetComponent<Cloud>().Move(_fromX, _toX, _duration));

			// Each round starts the next round as a new coroutine, so spawning keeps going while
			// this object stays active.
			StartCoroutine(CreateNextCloud());
		}

		#endregion
	}
}
