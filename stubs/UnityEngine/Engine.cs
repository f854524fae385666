// Stand-in for Unity's engine services (time, application, input, saved preferences, JSON,
// random numbers, maths, logging) and its plain value types: not Unity itself.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	#region Attributes

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute
	{
		public RangeAttribute(float min, float max)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class TooltipAttribute : Attribute
	{
		public TooltipAttribute(string tooltip)
		{
		}
	}

	#endregion

	#region Services

	/// <summary>
	/// Counts the frames that the host runs.
	/// </summary>
	public static class Time
	{
		public static float deltaTime { get; internal set; }

		public static float time { get; internal set; }

		public static int frameCount { get; internal set; }
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaLocalAreaNetwork,
	}

	public static class Application
	{
		/// <summary>
		/// The environment variable that points persistentDataPath at a folder.
		/// </summary>
		public const string DataPathVariable = "UNITY_PERSISTENT_DATA_PATH";

		public static int targetFrameRate { get; set; } = -1;

		/// <summary>
		/// False, as on the desktop; a test sets it to run the web build's branches.
		/// </summary>
		public static bool isWebPlayer { get; set; }

		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable(DataPathVariable)
							  ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d");
				Directory.CreateDirectory(path);
				return path;
			}
		}
	}

	/// <summary>
	/// Kept in PlayerPrefs.json in persistentDataPath by Save.
	/// </summary>
	public static class PlayerPrefs
	{
		private static Dictionary<string, string> _prefs;

		private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		private static Dictionary<string, string> Prefs => _prefs ?? (_prefs = File.Exists(FilePath)
			? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
			: new Dictionary<string, string>());

		public static bool HasKey(string key) => Prefs.ContainsKey(key);

		public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out string value) ? int.Parse(value) : defaultValue;

		public static void SetInt(string key, int value) => Prefs[key] = value.ToString(CultureInfo.InvariantCulture);

		public static string GetString(string key) => Prefs.TryGetValue(key, out string value) ? value : string.Empty;

		public static void SetString(string key, string value) => Prefs[key] = value;

		public static void DeleteKey(string key) => Prefs.Remove(key);

		public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
	}

	/// <summary>
	/// Public fields of [Serializable] classes, handed on to System.Text.Json.
	/// </summary>
	public static class JsonUtility
	{
		private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

		public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), Options);

		public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
	}

	public static class Random
	{
		private static readonly System.Random Generator = new System.Random();

		/// <summary>
		/// Between 0 and 1, both included.
		/// </summary>
		public static float value => Generator.Next(int.MaxValue) / (float) (int.MaxValue - 1);

		/// <summary>
		/// max is excluded.
		/// </summary>
		public static int Range(int min, int max) => max > min ? Generator.Next(min, max) : min;

		/// <summary>
		/// Both ends are included.
		/// </summary>
		public static float Range(float min, float max) => min + value * (max - min);
	}

	public static class Mathf
	{
		public static float Floor(float f) => (float) Math.Floor(f);

		public static int FloorToInt(float f) => (int) Math.Floor(f);

		public static float Round(float f) => (float) Math.Round(f);

		public static int RoundToInt(float f) => (int) Math.Round(f);

		public static float Pow(float f, float p) => (float) Math.Pow(f, p);

		public static float Sin(float f) => (float) Math.Sin(f);

		public static int Min(int a, int b) => Math.Min(a, b);

		public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
	}

	/// <summary>
	/// Writes to standard error.
	/// </summary>
	public static class Debug
	{
		public static void LogWarning(object message) => Console.Error.WriteLine("warning: " + message);

		public static void LogError(object message) => Console.Error.WriteLine("error: " + message);

		public static void LogException(Exception exception) => Console.Error.WriteLine("exception: " + exception);
	}

	/// <summary>
	/// Set by the host.
	/// </summary>
	public static class Input
	{
		internal static readonly bool[] Buttons = new bool[3];

		public static Vector3 mousePosition { get; internal set; }

		public static bool GetMouseButton(int button) => Buttons[button];
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier => File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;

		public static string deviceModel => Environment.OSVersion.Platform.ToString();

		public static string deviceName => Environment.MachineName;
	}

	#endregion

	#region Values

	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero => new Vector2(0, 0);

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.##},{1:0.##})", x, y);
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero => new Vector3(0, 0, 0);

		public static Vector3 one => new Vector3(1, 1, 1);

		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

		public override string ToString() => ((Vector2) this).ToString();
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static bool operator ==(Color lhs, Color rhs) => lhs.Equals(rhs);

		public static bool operator !=(Color lhs, Color rhs) => !lhs.Equals(rhs);

		public override bool Equals(object other) => other is Color c && r == c.r && g == c.g && b == c.b && a == c.a;

		public override int GetHashCode() => HashCode.Combine(r, g, b, a);
	}

	#endregion

	#region Components

	/// <summary>
	/// Art is a name only.
	/// </summary>
	public sealed class Sprite : Object
	{
	}

	/// <summary>
	/// Screen and world share one unit, the pixel.
	/// </summary>
	public sealed class Camera : Behaviour
	{
		public static Camera main => FindObjectOfType<Camera>();

		public Vector3 ScreenToWorldPoint(Vector3 position) => position;
	}

	/// <summary>
	/// Counts how often it is played, for the host's screen.
	/// </summary>
	public sealed class ParticleSystem : Component
	{
		internal int Played;

		public void Play() => Played++;
	}

	/// <summary>
	/// Plays while it is enabled on an active object.
	/// </summary>
	public sealed class AudioSource : Behaviour
	{
	}

	#endregion
}
