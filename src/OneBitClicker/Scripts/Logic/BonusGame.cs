/*
 * Periodically offers a timed click-through mini-game and, when it is beaten, doubles one
 * workplace's bonus for a while. A countdown coroutine waits a delay taken from a repeating
 * sequence. Then Init moves the panel over a random workplace, shuffles the buttons into a chain
 * and starts a five-second activation timer. Clicking along the chain hides each button and
 * enables the next one, and the last button cancels the timer and starts bonus time. A timeout, an
 * abort and the end of bonus time each start a new countdown, so the cycle keeps repeating.
 */
using System.Collections;
using System.Collections.Generic;
using OneBitClicker.Scripts.Gui;
using UnityEngine;
using UnityEngine.UI;

namespace OneBitClicker.Scripts.Logic {
	public class BonusGame : MonoBehaviour {
		[SerializeField]
		private Workplace[] _workplaces;
		[SerializeField]
		private GameObject _panel;
		[SerializeField]
		private Sprite _enabledSprite;
		[SerializeField]
		private Sprite _activeSprite;
		[SerializeField]
		private Button[] _buttons;
		[SerializeField]
		private GameObject _x2Panel;
		[SerializeField]
		private Text _timeText;
		[SerializeField]
		private GameObject _arrow;
		[SerializeField]
		private Text _countdownText;
		private Coroutine _gameActivationCoroutine;
		/// <summary>
		/// Position in _delaySequence for the next countdown; it wraps back to 0 after the last
		/// entry.
		/// </summary>
		private int _delayIdx;

		/// <summary>
		/// Each entry adds 30 seconds to a 60-second base wait: 0 gives 60 s, 1 gives 90 s and 2
		/// gives 120 s.
		/// </summary>
		private readonly int[] _delaySequence =
		{
			1, 0,
			1, 0, 2, 2, 1, 0,
			0, 0, 1, 0, 0, 2, 1,
			0, 1, 1, 2, 2
		}; //2 = 90 sec
		/// <summary>
		/// Number counts rounds offered and BeatenCounter counts rounds finished; HighscoreServiece
		/// uploads both.
		/// </summary>
		public int Number { get; private set; }
		public int BeatenCounter { get; private set; }

		/// <summary>
		/// Does something only while the activation timer runs: it hides the panel and schedules
		/// the next round instead of waiting for the timeout.
		/// </summary>
		public void AbortActivation() {
			if (_gameActivationCoroutine == null) {
				return;
			}

			StopCoroutine(_gameActivationCoroutine);
			_gameActivationCoroutine = null;
			_panel.SetActive(false);
			StartCoroutine(StartCountdown());
		}

		private void Start()
		{
			StartCoroutine(StartCountdown());
		}

		private IEnumerator StartCountdown()
		{
			// For example, an entry of 1 waits 60 + 30 * 1 = 90 seconds before the next round.
			yield return new WaitForSeconds(60 + 30 * _delaySequence[_delayIdx]);

			_delayIdx++;
			if (_delayIdx >= _delaySequence.Length)
			{
				_delayIdx = 0;
			}

			Init();
		}

		private void Init()
		{
			var workplaceIdx = Random.Range(0, _workplaces.Length);
			var workplace = _workplaces[workplaceIdx];
			// Aligns this object horizontally with the chosen workplace and keeps its own vertical
			// position.
			var xPos = workplace.GetComponent<RectTransform>().anchoredPosition.x;
			var myRectTransform = GetComponent<RectTransform>();
			myRectTransform.anchoredPosition = new Vector2(xPos, myRectTransform.anchoredPosition.y);

			//Buttons
			var buttons = new List<Button>();
			// Every button is reset to inactive and made visible, and randomly appending or
			// prepending each one gives a shuffled click order.
			foreach (var button in _buttons) {
				SetButtonActivateState(button, false);
				button.gameObject.SetActive(true);
				if (Random.value > 0.5f)
				{
					buttons.Add(button);
				}
				else
				{
					buttons.Insert(0, button);
				}
			}

			// Button i gets a listener that hides it and activates button i + 1; copying it into a
			// loop-local variable gives each lambda its own button.
			for (var i = 0; i < buttons.Count - 1; i++)
			{
				var button = buttons[i];
				var buttonToActivate = buttons[i + 1];
				// Clearing the listeners drops those wired in an earlier round, when this button
				// may have had a different place in the chain.
				button.onClick.RemoveAllListeners();
				button.onClick.AddListener(()=>{ ActivateButton(button, buttonToActivate); });
			}
			// Activating the first button last also leaves the arrow over it, since
			// SetButtonActivateState moves the arrow on every call. At least one button is
			// required, and a single button is both first and final.
			ActivateButton(null, buttons[0]);

			var finalButton = buttons[buttons.Count - 1];
			// The final button may hold a chain listener from an earlier round, so it is removed
			// and only the win handler runs.
			finalButton.onClick.RemoveAllListeners();
			finalButton.onClick.AddListener(
				() => {
					// The timer is stopped first so that the timeout cannot hide the panel and
					// schedule a second countdown while bonus time runs.
					StopCoroutine(_gameActivationCoroutine);
					_gameActivationCoroutine = null;
					finalButton.gameObject.SetActive(false);
					_arrow.SetActive(false);
					_countdownText.gameObject.SetActive(false);
					StartCoroutine(StartBonusTime(workplace));
					BeatenCounter++;
				}
			);
			_countdownText.gameObject.SetActive(true);
			_arrow.SetActive(true);
			_panel.SetActive(true);
			// Kept so that the final click and AbortActivation can stop this timer; null means no
			// round is on offer.
			_gameActivationCoroutine = StartCoroutine(ActivationTimeSpan());
			Number++;
		}

        /// <summary>
        /// Sets the workplace bonus to 2 and shows 0:20 down to 0:01, one step per second. It then
        /// restores a bonus of 1, hides the panels and schedules the next round.
        /// </summary>
        private IEnumerator StartBonusTime(Workplace workplace) {
            workplace.Bonus = 2;
            _x2Panel.SetActive(true);
            var time = 20;
            do {
                _timeText.text = "0:" + (time < 10 ? "0" : string.Empty) + time;
                yield return new WaitForSeconds(1f);
                time--;
            } while (time > 0);
            workplace.Bonus = 1;
            _x2Panel.SetActive(false);
            _panel.SetActive(false);

            StartCoroutine(StartCountdown());
        }

		/// <summary>
		/// Swaps the normal and highlighted sprites, turns clicking on or off, and moves the arrow
		/// above the button.
		/// </summary>
		private void SetButtonActivateState(Button button, bool active)
		{
			var spriteState = button.spriteState;
			spriteState.highlightedSprite = active ? _activeSprite : _enabledSprite;
			button.spriteState = spriteState;
			button.GetComponent<Image>().sprite = active ? _activeSprite : _enabledSprite;
			button.enabled = active;
			var arrowRectTransform = _arrow.GetComponent<RectTransform>();
			arrowRectTransform.anchoredPosition = new Vector2(
				button.GetComponent<RectTransform>().anchoredPosition.x,
				arrowRectTransform.anchoredPosition.y
			);
		}

		private void ActivateButton(Button source, Button target)
		{
			if (source != null)
			{
				source.gameObject.SetActive(false);
			}
			SetButtonActivateState(target, true);
			target.enabled = true;
		}

		/// <summary>
		/// Counts down five seconds of frame time, shown by rounding as "0:05" down to "0:00". If
		/// the time runs out, the round is lost and a new countdown begins.
		/// </summary>
		private IEnumerator ActivationTimeSpan()
		{
			var timeSpan = 5f;
			while (timeSpan > 0)
			{
				_countdownText.text = "0:0" + Mathf.RoundToInt(timeSpan);
				yield return new WaitForEndOfFrame();
				timeSpan -= Time.deltaTime;
			}
			_gameActivationCoroutine = null;
			_panel.SetActive(false);
			StartCoroutine(StartCountdown());
		}
	}
}
