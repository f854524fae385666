/*
 * Reports this device's progress to a highscore server and polls the server for the current best
 * result. Start builds a device-based id and launches UpdateLoop. Each cycle runs an upload only
 * while Upload is set, then always a download, with a one-second wait before each. Every request
 * waits until the network is reachable, posts a WWWForm, and then waits for an error or for
 * completion. BestPlayer exposes the parsed top result read-only. Player toggles Upload while
 * alive and calls ForceUpload at game over.
 */
using System;
using System.Collections;
using UnityEngine;

namespace OneBitClicker.Scripts.Logic {
	public class HighscoreServiece : MonoBehaviour
	{
		[SerializeField]
		private Player _player;
		[SerializeField]
		private BonusGame _bonusGame;
		[SerializeField, Tooltip("base address of update.php and highscore.php")]
		private string _serverUrl = "https://www.highscores.example/logging/kc/";
		private string _id;
		private ResourceManager _resourceManager;
		private ToolsManager _toolsManager;
		private BestResult _bestResult;
		/// <summary>
		/// Set by Player every frame: true while the player is alive, false after game over.
		/// </summary>
		public bool Upload { get; set; }

		public IBestResult BestPlayer {
			get { return _bestResult; }
		}

		/// <summary>
		/// Starts one upload outside UpdateLoop, so the final state is sent even after Upload turns
		/// false.
		/// </summary>
		public void ForceUpload()
		{
			StartCoroutine(UploadProgress());
		}

		private void Start()
		{
			// Joins the device's unique identifier, model and name with double underscores.
			_id = $"{SystemInfo.deviceUniqueIdentifier}__{SystemInfo.deviceModel}__{SystemInfo.deviceName}";
			_bestResult = new BestResult();
			StartCoroutine(UpdateLoop());
		}

		/// <summary>
		/// With Upload true, a cycle takes about two seconds plus request time; otherwise it takes
		/// about one second plus the download.
		/// </summary>
		private IEnumerator UpdateLoop()
		{
			while (true)
			{
				if (Upload)
				{
					yield return new WaitForSeconds(1f);
					yield return UploadProgress();
				}
				yield return new WaitForSeconds(1f);
				yield return DownloadTopProgress();
			}
		}

		private IEnumerator UploadProgress()
		{
			// Looked up lazily because these singletons load from GameProgress on their first
			// access.
			_resourceManager = _resourceManager ?? ResourceManager.Instance;
			_toolsManager = _toolsManager ?? ToolsManager.Instance;

			yield return new WaitUntil(() => (Application.internetReachability != NetworkReachability.NotReachable));

			var form = new WWWForm();
			form.AddField("log_v", "0_0_1");
			form.AddField("id", _id);
			form.AddField("modi", 0);
			form.AddField("play_time", _player.PlayTime);
			form.AddField("click_counter", _player.ClickCounter);
			form.AddField("ws_0_level", _toolsManager.GetLevel(ResourceTypes.Food));
			form.AddField("ws_1_level", _toolsManager.GetLevel(ResourceTypes.Wood));
			form.AddField("ws_2_level", _toolsManager.GetLevel(ResourceTypes.Stone));
			form.AddField("bgs_number", _bonusGame.Number);
			form.AddField("bgs_beaten", _bonusGame.BeatenCounter);
			// Resource amounts are floored to whole numbers before sending; for example, 12.9 wood
			// is sent as 12.
			form.AddField("population", Mathf.FloorToInt(_resourceManager.Get(ResourceTypes.Population).Value));
			form.AddField("stone", Mathf.FloorToInt(_resourceManager.Get(ResourceTypes.Stone).Value));
			form.AddField("wood", Mathf.FloorToInt(_resourceManager.Get(ResourceTypes.Wood).Value));
			form.AddField("food", Mathf.FloorToInt(_resourceManager.Get(ResourceTypes.Food).Value));
			form.AddField("coins", Mathf.FloorToInt(_resourceManager.Get(ResourceTypes.Coin).Value));

			WWW www = null;
			try
			{
				www = new WWW(_serverUrl + "update.php", form);
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}

			if (www != null)
			{
				// && binds tighter than ||, so this waits either for any error or for an upload
				// that is finished and done.
				yield return new WaitUntil(() => www.error != null || www.uploadProgress >= 1f && www.isDone);
				// The server is expected to answer with exactly "ok"; any other answer, or an
				// error, is logged.
				if (www.error != null || www.text != "ok")
				{
					Debug.LogError(string.IsNullOrEmpty(www.text) ? $"upload error: {www.error}" : $"server: {www.text}");
				}
			}
		}

		private IEnumerator DownloadTopProgress() {
			yield return new WaitUntil(() => (Application.internetReachability != NetworkReachability.NotReachable));

			var form = new WWWForm();
			form.AddField("log_v", "0_0_1");
			form.AddField("id", _id);
			form.AddField("req", "def");

			WWW www = null;
			try
			{
				www = new WWW(_serverUrl + "highscore.php", form);
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}

			if (www != null)
			{
				yield return new WaitUntil(() => www.error != null || www.uploadProgress >= 1f && www.isDone);
				// The reply holds fields split by "@@": a flag that is "y" when the best result is
				// this player's, then population, stone, wood, food and coins. For example,
				// "y@@120@@40@@30@@50@@10" sets PlayerSelf to true and Population to 120.
				if (www.error == null && www.text.Contains("@@"))
				{
					var data = www.text.Split(new[] { "@@" }, StringSplitOptions.RemoveEmptyEntries);
					_bestResult.PlayerSelf = data[0] == "y";
					_bestResult.Population = int.Parse(data[1]);
					_bestResult.Stone = int.Parse(data[2]);
					_bestResult.Wood = int.Parse(data[3]);
					_bestResult.Food = int.Parse(data[4]);
					_bestResult.Coins = int.Parse(data[5]);
				}
				else
				{
					Debug.LogError(string.IsNullOrEmpty(www.text)
						? $"download error: {www.error}"
						: $"server: {www.text}"
					);
				}
			}
		}

		/// <summary>
		/// A read-only view of the best result, so callers cannot change what the downloader
		/// writes.
		/// </summary>
		public interface IBestResult {
			bool PlayerSelf { get; }
			int Population { get; }
			int Stone { get; }
			int Wood { get; }
			int Food { get; }
			int Coins { get; }
		}

		private class BestResult: IBestResult {
			public bool PlayerSelf { get; set; }
			public int Population { get; set; }
			public int Stone { get; set; }
			public int Wood { get; set; }
			public int Food { get; set; }
			public int Coins { get; set; }
		}
	}
}
