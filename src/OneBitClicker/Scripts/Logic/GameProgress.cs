/*
 * Keeps the whole game state in memory and writes it, encrypted, to persistent storage once a
 * second. The private Load runs once per instance. It reads a PlayerPrefs string on web builds or
 * a file on other builds, decrypts it and parses the JSON. Missing, empty or unreadable data falls
 * back to a fresh state. The public Load overloads hand slices of the state to the managers. The
 * Save overloads only write back into the in-memory GameState, which the SaveProgress loop
 * persists after first asking ResourceManager to push in its values.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Assets.Puzzle.Scripts.Utility.Data;
using UnityEngine;

namespace OneBitClicker.Scripts.Logic
{
	public class GameProgress : MonoBehaviour
	{
		private static readonly string UserDataFilePath = Application.persistentDataPath + "/user.data";
		private static GameProgress _gameProgress;

		private GameState _gameState;
		private bool _initialized;

		/// <summary>
		/// Returns the registered instance, or else one found in the scene, or else a new
		/// GameObject carrying the component; the result is cached in _gameProgress.
		/// </summary>
		public static GameProgress Instance
		{
			get
			{
				return _gameProgress != null
							 ? _gameProgress
							 : _gameProgress ??
							   (_gameProgress = FindObjectOfType<GameProgress>() ?? new GameObject($"{typeof(GameProgress)} (Singleton)").AddComponent<GameProgress>());
			}
		}

		public static bool HasUserData
		{
			get
			{
				return Application.isWebPlayer
							 ? PlayerPrefs.HasKey("__pd")
							 : File.Exists(UserDataFilePath);
			}
		}

		/// <summary>
		/// stopAll halts the periodic save loop, which would otherwise write the in-memory state
		/// back within a second of the stored data being removed.
		/// </summary>
		public static void ResetGameState(bool stopAll = false)
		{
			if (stopAll && _gameProgress != null)
			{
				_gameProgress.StopAllCoroutines();
			}
			if (HasUserData)
			{
				// Web builds drop the PlayerPrefs entry, other builds the file.
				if (Application.isWebPlayer)
				{
					PlayerPrefs.DeleteKey("__pd");
				}
				else
				{
					File.Delete(UserDataFilePath);
				}
			}
		}

		/// <summary>
		/// Each overload calls Load first, so it also works when called before this component's
		/// Awake.
		/// </summary>
		public void Load(out PlayerState playerState)
		{
			Load();
			playerState = _gameState.PlayerState;
		}

		public void Load(out Resource[] resources)
		{
			Load();
			// Saved values are stored by position: index i becomes the resource of enum value i.
			resources = new Resource[_gameState.Resources.Length];
			for (var i = 0; i < resources.Length; i++)
			{
				resources[i] = new Resource((ResourceTypes) i, _gameState.Resources[i]);
			}
		}

		public void Load(out Tool[] tools)
		{
			Load();
			// Every tool gets the identity gathering function, so its yield is its production
			// delta times its bonus.
			tools = new Tool[_gameState.Resources.Length];
			for (var i = 0; i < tools.Length; i++) {
				tools[i] = new Tool((ResourceTypes) i, f => f, _gameState.ToolsLevels[i]);
			}
		}

		public void Load(out TownState townState)
		{
			Load();
			townState = _gameState.TownState;
		}

		/// <summary>
		/// Replaces only the in-memory player state; nothing reaches storage until the next
		/// SaveProgress tick.
		/// </summary>
		public void Save(PlayerState playerState)
		{
			_gameState.PlayerState = playerState;
		}

		public void Save(Resource[] resources)
		{
			for (var i = 0; i < resources.Length; i++)
			{
				_gameState.Resources[i] = resources[i].Value;
			}
		}

		public void Save(Tool[] tools)
		{
			for (var i = 0; i < tools.Length; i++)
			{
				_gameState.ToolsLevels[i] = tools[i].Level;
			}
		}

		public void Save(TownState townState)
		{
			_gameState.TownState = townState;
		}

		private void Awake()
		{
			// A second component destroys its own GameObject, so only one instance loads and
			// saves.
			if (_gameProgress != null && _gameProgress != this)
			{
				Destroy(gameObject);
				return;
			}
			_gameProgress = this;
			Load();
		}

		private void OnDestroy()
		{
			if (_gameProgress == this)
			{
				_gameProgress = null;
			}
		}

		/// <summary>
		/// Once _initialized is set, later calls return at once, so each instance starts only one
		/// SaveProgress loop.
		/// </summary>
		private void Load()
		{
			if (_initialized)
			{
				return;
			}

			try
			{
				var data = string.Empty;
				if (HasUserData)
				{
					byte[] buffer;
					if (Application.isWebPlayer)
					{
						var text = PlayerPrefs.GetString("__pd");
						buffer = Convert.FromBase64String(text);
					}
					else
					{
						buffer = File.ReadAllBytes(UserDataFilePath);
					}
					data = Encoding.Default.GetString(
						Cryption.Decrypt(buffer)
					);
				}
				// No stored data leaves data empty, and that yields a fresh state instead of a
				// parse.
				_gameState = string.IsNullOrEmpty(data)
						   ? GameState.New
						   : JsonUtility.FromJson<GameState>(data);
			}
			catch (Exception exception)
			{
				// Any failure to read, decode, decrypt or parse discards the stored data and
				// starts fresh.
				_gameState = GameState.New;
				Debug.LogError(exception);
			}
			_initialized = true;
			StartCoroutine(SaveProgress());
		}

		private void Save()
		{
			try
			{
				var data = JsonUtility.ToJson(_gameState);
				var buffer = Cryption.Encrypt(
					Encoding.Default.GetBytes(data)
				);
				if (Application.isWebPlayer)
				{
					// PlayerPrefs holds text, so the encrypted bytes are kept as Base64.
					PlayerPrefs.SetString("__pd", Convert.ToBase64String(buffer));
				}
				else
				{
					File.WriteAllBytes(UserDataFilePath, buffer);
				}
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
		}

		/// <summary>
		/// Runs until the object is destroyed or ResetGameState(true) stops it. ResourceManager's
		/// values are copied in before each write, so the stored resources are at most about a
		/// second old.
		/// </summary>
		private IEnumerator SaveProgress()
		{
			while (true)
			{
				yield return new WaitForSeconds(1f);

				ResourceManager.Instance.Save();
				Save();
			}
		}

		#region State

		[Serializable]
		public class PlayerState
		{
			public float MaxLifeTime;
			public float LifeTime;
			public int ClickCounter;
		}

		[Serializable]
		public class TownState
		{
			/// <summary>
			/// Starts at level 1, with one zero worker count for each ResourceTypes value and
			/// nobody working.
			/// </summary>
			public static TownState New => new TownState
			{
				Level = 1,
				Distributions = new int[Enum.GetValues(typeof(ResourceTypes)).Length],
				WorkingPopulation = 0,
			};
			public int Level;
			public int[] Distributions;
			public int WorkingPopulation;
		}

		[Serializable]
		private class GameState
		{
			/// <summary>
			/// A brand-new game: a default player state, a new town, the starting resources and
			/// every tool at level 1.
			/// </summary>
			public static GameState New => new GameState
			{
				PlayerState = new PlayerState(),
				TownState = GameProgress.TownState.New,
				// Indexed by ResourceTypes: a new town starts with its level-1 population of 3.
				Resources = new float[] { 0f, 0f, 3f, 0f, 0f },
				ToolsLevels = NewToolLevels,
			};
			private static int[] NewToolLevels
			{
				get
				{
					var resourceLength = Enum.GetValues(typeof(ResourceTypes)).Length;
					var toolLevels = new int[resourceLength];
					for (var i = 0; i < resourceLength; i++)
					{
						toolLevels[i] = 1;
					}
					return toolLevels;
				}
			}
			public PlayerState PlayerState;
			public TownState TownState;
			public float[] Resources;
			public int[] ToolsLevels;
		}

		#endregion
	}
}
