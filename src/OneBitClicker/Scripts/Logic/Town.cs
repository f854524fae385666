/*
 * Runs the town economy each frame: the working population earns coins, and workers assigned to
 * food, stone and wood gather through ToolsManager. Worker counts live in an array indexed by
 * ResourceTypes and taken from the saved TownState. A negative entry marks a type that takes no
 * workers. Adding or removing a worker updates the counts and writes them back through
 * GameProgress.
 */
using UnityEngine;

namespace OneBitClicker.Scripts.Logic
{
	public class Town : MonoBehaviour
	{
		private static Town _town;

		[SerializeField, Range(0.1f, 30)]
		private float _coinGatherTime;
		[SerializeField, Range(0.1f, 30)]
		private float _foodGatherTime;
		[SerializeField, Range(0.1f, 30)]
		private float _stoneGatherTime;
		[SerializeField, Range(0.1f, 30)]
		private float _woodGatherTime;

		private int[] _worker;
		private int _workingPopulation;
		private ResourceManager _resourceManager;

		public static Town Instance => _town ?? (_town = FindObjectOfType<Town>());

		public int WorkingPopulationNumber => _workingPopulation;

		/// <summary>
		/// Coins earned per second; for example, 6 workers with a 3-second gather time earn 2 coins
		/// a second.
		/// </summary>
		public float Income => _workingPopulation / _coinGatherTime;

		public int AssignedWorker(ResourceTypes resourceType)
		{
			var idx = (int) resourceType;
			return _worker[idx] < 0 ? -1 : _worker[idx];
		}

		public float Ups(ResourceTypes resourceType)
		{
			var idx = (int)resourceType;
			if (_worker[idx] < 0)
			{
				return -1;
			}
			// Types other than Food, Stone and Wood divide by 1.
			var gt = 1f;
			switch (resourceType) {
				case ResourceTypes.Food:
					gt = _foodGatherTime;
					break;
				case ResourceTypes.Stone:
					gt = _stoneGatherTime;
					break;
				case ResourceTypes.Wood:
					gt = _woodGatherTime;
					break;
			}

			return _worker[idx] / gt;
		}

		public void AddWorker(ResourceTypes resourceType)
		{
			var idx = (int) resourceType;
			if (_worker[idx] < 0)
			{
				return;
			}
			var populationResource = _resourceManager.Get(ResourceTypes.Population);
			// A worker is added only while the population exceeds those already working; for
			// example, a population of 3 with 3 working adds nobody.
			if (populationResource.Value > _workingPopulation)
			{
				_worker[idx]++;
				_workingPopulation++;
				Save();
			}
		}

		public void RemoveWorker(ResourceTypes resourceType)
		{
			var idx = (int)resourceType;
			// Also rejects empty slots, so the counts never drop below zero.
			if (_worker[idx] <= 0)
			{
				return;
			}
			_worker[idx]--;
			_workingPopulation--;
			Save();
		}

		public void BuildHouse()
		{
			UpgradeManager.Instance.UpgradeTown();
		}

		#region Unity

		private void Awake()
		{
			// The frame rate is capped at 30 before the duplicate check, so the cap applies even
			// on a duplicate.
			Application.targetFrameRate = 30;

			if (_town != null && _town != this)
			{
				Destroy(gameObject);
				return;
			}
			_town = this;

			//Load
			GameProgress.TownState townState;
			GameProgress.Instance.Load(out townState);
			// _worker is the same array held by the loaded TownState, so changes show there even
			// before Save.
			_worker = townState.Distributions;
			_workingPopulation = townState.WorkingPopulation;

			_resourceManager = ResourceManager.Instance;
		}

		private void Update()
		{
			if (_workingPopulation > 0) {
				_resourceManager.Get(ResourceTypes.Coin)
								.IncreaseBy(_workingPopulation * Time.deltaTime / _coinGatherTime);
			}

			var number = _worker[(int) ResourceTypes.Food];
			if (number > 0) {
				// The fractional number is this frame's share of work; for example, 3 workers, a
				// 2-second gather time and a 0.033 s frame give about 0.05.
				ToolsManager.Instance.Gather(ResourceTypes.Food, number * Time.deltaTime / _foodGatherTime);
			}

			number = _worker[(int) ResourceTypes.Stone];
			if (number > 0) {
				ToolsManager.Instance.Gather(ResourceTypes.Stone, number * Time.deltaTime / _stoneGatherTime);
			}

			number = _worker[(int) ResourceTypes.Wood];
			if (number > 0) {
				ToolsManager.Instance.Gather(ResourceTypes.Wood, number * Time.deltaTime / _woodGatherTime);
			}
		}

		private void OnDestroy()
		{
			if (_town == this) {
				_town = null;
			}
		}

		#endregion

		private void Save()
		{
			GameProgress.TownState townState;
			GameProgress.Instance.Load(out townState);
			townState.Distributions = _worker;
			townState.WorkingPopulation = _workingPopulation;
			GameProgress.Instance.Save(townState);
		}
	}
}
