/*
 * Tracks the player's in-game age and lifespan from real elapsed time and clicks, and shows the
 * title, years and days. Awake restores the saved counters and subscribes to Workplace.OnGather.
 * Each gather click there stretches the maximum real-time lifespan toward maxYearsInRealTime.
 * Update advances the age and ends the game when the age reaches the lifespan. It also writes the
 * counters back to GameProgress every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using OneBitClicker.Scripts.Gui;

namespace OneBitClicker.Scripts.Logic
{
	public class Player : MonoBehaviour
	{
		#region Inspector

		[Header("Gamepaly")]
		[SerializeField]
		private int _minYears;
		[SerializeField]
		private int _maxYears;
		[SerializeField, Tooltip("in sec.")]
		private int _minYearsInRealTime;
		[SerializeField]
		private int _clicksInAYear;
		[Header("UI")]
		[SerializeField]
		private Text _titleText;
		[SerializeField]
		private Text _nameText;
		[SerializeField]
		private Text _yearsText;
		[SerializeField]
		private Text _daysText;
		[Header("GameOver")]
		[SerializeField]
		private GameObject _layer;
		[SerializeField]
		private HighscoreServiece _highscoreServiece;

		#endregion

		#region Field

		[Header("Health Workout")]
		[SerializeField, Tooltip("% of time spent with clicking"), Range(0.0001f, .8f)]
		private float _clicksPerLife = .5f;
		private float _maxLifeTime;
		private float _lifeTime;
		private int _clickCounter;
		private GameProgress.PlayerState _playerState;
		private int _years;
		private int _days;

		#endregion

		/// <summary>
		/// Packs the age into one number; for example, 12 years and 200 days gives 12200.
		/// </summary>
		public int PlayTime => _years * 1000 + _days;

		public int ClickCounter => _clickCounter;

		private void Awake() {
			//Load
			GameProgress.Instance.Load(out _playerState);
			// A saved lifespan below the minimum, including a fresh zero, is raised to the
			// minimum.
			_maxLifeTime = _playerState.MaxLifeTime > _minYearsInRealTime ? _playerState.MaxLifeTime : _minYearsInRealTime;
			_lifeTime = _playerState.LifeTime;
			_clickCounter = _playerState.ClickCounter;

			var maxYearsInRealTime = Mathf.RoundToInt((float) _maxYears / _minYears * _minYearsInRealTime);
			Workplace.OnGather += (resourceType)=>
			{
				_clickCounter++;
				// Example: minYears 40, maxYears 80, minYearsInRealTime 600, clicksInAYear 10 and
				// _clicksPerLife .5. At a lifespan of 600 s, maxLifeYears is 40 and targetClicks
				// is 200. Then 50 clicks give a lerp of .25, so _maxLifeTime = 600 + .25 * 600 =
				// 750 s.
				var maxLifeYears = _maxLifeTime / _minYearsInRealTime * _minYears;
				var targetClicks = maxLifeYears * _clicksInAYear * _clicksPerLife;
				var lerp = _clickCounter < targetClicks
							 ? _clickCounter / targetClicks
							 : 1f;
				_maxLifeTime = Mathf.Lerp(_minYearsInRealTime, maxYearsInRealTime, lerp);
			};
		}

		private void Update()
		{
			var maxLifeYears = _maxLifeTime / _minYearsInRealTime * _minYears;
			_lifeTime += Time.deltaTime;

			// year works out to _lifeTime / _minYearsInRealTime * _minYears. Age therefore
			// advances at a fixed rate, and a longer lifespan only delays the end.
			var progress = _lifeTime / _maxLifeTime;
			var year = progress * maxLifeYears;
			_years = Mathf.FloorToInt(year);
			_days = Mathf.FloorToInt((year - _years) * 365);

			_titleText.text = TitleTable.Instance.GetTitle();

			if (progress < 1)
			{
				_yearsText.text = $"{_years} YEARS";
				_daysText.text = $"{_days} DAYS";
				_highscoreServiece.Upload = true;
			}
			else
			{
				// Deactivating this object stops further Update calls, so the game-over branch
				// runs only once.
				gameObject.SetActive(false);
				_layer.SetActive(true);
				_highscoreServiece.Upload = false;
				_highscoreServiece.ForceUpload();
			}

			_playerState.ClickCounter = _clickCounter;
			_playerState.LifeTime = _lifeTime;
			_playerState.MaxLifeTime = _maxLifeTime;
			GameProgress.Instance.Save(_playerState);
		}
	}
}
