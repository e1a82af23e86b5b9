// Stand-in for Unity's static services that src/ calls: Debug, Time, Random, Mathf, Application, PlayerPrefs, Resources, Input, Screen, Handheld, GUI.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>Where Debug.Log writes (Unity's player log); null drops it.</summary>
		public static TextWriter output;
		public static void Log(object message) { if (output != null) output.WriteLine(message); }
	}

	public static class Time
	{
		public static float deltaTime;
		public static float time;
	}

	public static class Random
	{
		static System.Random rnd = new System.Random();
		public static void InitState(int seed) { rnd = new System.Random(seed); }
		public static int Range(int min, int max) { return max <= min ? min : rnd.Next(min, max); }
		/// <summary>
		/// The result never reaches max, whereas Unity's float Range may return max itself.
		/// </summary>
		public static float Range(float min, float max) { return min + (float)rnd.NextDouble() * (max - min); }
	}

	public static class Mathf
	{
		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int i) { return Math.Abs(i); }
		public static float Min(float a, float b) { return Math.Min(a, b); }
		public static int Min(int a, int b) { return Math.Min(a, b); }
		public static float Max(float a, float b) { return Math.Max(a, b); }
		public static int Max(int a, int b) { return Math.Max(a, b); }
		public static float Lerp(float a, float b, float t) { t = Math.Max(0f, Math.Min(1f, t)); return a + (b - a) * t; }
		/// <summary>
		/// Near zero the tolerance here is 1e-6, far wider than Unity's, which scales with the
		/// larger magnitude and otherwise falls to eight times float.Epsilon; 0 and 1e-7 match here
		/// but not in Unity.
		/// </summary>
		public static bool Approximately(float a, float b) { return Math.Abs(a - b) < 1e-6f * Math.Max(1f, Math.Max(Math.Abs(a), Math.Abs(b))); }
	}

	public enum SystemLanguage { English, Japanese }

	public static class Application
	{
		// 設定: UNITY_PERSISTENT_DATA_PATH と UNITY_DATA_PATH (Assets フォルダ)
		public static string persistentDataPath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "guild-rpg");
				Directory.CreateDirectory(p);
				return p;
			}
		}
		public static string dataPath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
				if (!string.IsNullOrEmpty(p)) return p;
				foreach (string start in new[] { Environment.CurrentDirectory, AppDomain.CurrentDomain.BaseDirectory })
					for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
						if (Directory.Exists(Path.Combine(d.FullName, "Assets"))) return Path.Combine(d.FullName, "Assets");
				return "Assets";
			}
		}
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		/// <summary>
		/// Any culture other than Japanese reports English, whereas Unity names many more
		/// languages.
		/// </summary>
		public static SystemLanguage systemLanguage { get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja" ? SystemLanguage.Japanese : SystemLanguage.English; } }
	}

	public class PlayerPrefsException : Exception
	{
		public PlayerPrefsException(string message) : base(message) { }
	}

	/// <summary>Kept in the file PlayerPrefs.txt in persistentDataPath, written by Save.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string loadedFrom;

		static string file { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, string> prefs
		{
			get
			{
				if (values == null || loadedFrom != file)
				{
					loadedFrom = file;
					values = new Dictionary<string, string>();
					if (File.Exists(loadedFrom))
						foreach (string line in File.ReadAllLines(loadedFrom))
						{
							string[] kv = line.Split('\t');
							if (kv.Length == 2) values[decode(kv[0])] = decode(kv[1]);
						}
				}
				return values;
			}
		}

		internal static void reload() { values = null; }

		public static bool HasKey(string key) { return prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { prefs.Remove(key); }
		public static void SetString(string key, string value) { prefs[key] = value; }
		public static string GetString(string key) { string v; return prefs.TryGetValue(key, out v) ? v : ""; }
		/// <summary>
		/// Only this call writes the file; Unity also writes PlayerPrefs when the application
		/// quits.
		/// </summary>
		public static void Save()
		{
			File.WriteAllLines(file, prefs.Select(kv => encode(kv.Key) + "\t" + encode(kv.Value)).ToArray());
		}

		static string encode(string s) { return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s)); }
		static string decode(string s) { return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(s)); }
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public class RuntimeAnimatorController : Object { }

	/// <summary>Prefabs from the project's table (set by the host); other assets from files under Assets/Resources.</summary>
	public static class Resources
	{
		public static Func<string, GameObject> prefabs;
		internal static Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			Object o;
			if (string.IsNullOrEmpty(path)) return null;
			if (cache.TryGetValue(path, out o)) return o;
			o = fromTable(path) ?? fromFile(path);
			cache[path] = o;
			return o;
		}
		public static T Load<T>(string path) where T : Object { return Load(path) as T; }
		public static T[] LoadAll<T>(string path) where T : Object
		{
			// Gives at most the single asset at this exact path, whereas Unity's LoadAll returns
			// every asset in the folder.
			T o = Load<T>(path);
			return o == null ? new T[0] : new T[] { o };
		}

		static Object fromTable(string path)
		{
			if (prefabs == null) return null;
			EngineLoop.buildingAsset++;
			try { return prefabs(path); }
			finally { EngineLoop.buildingAsset--; }
		}

		static Object fromFile(string path)
		{
			string dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? "");
			if (!Directory.Exists(dir)) return null;
			string name = Path.GetFileName(path);
			foreach (string f in Directory.GetFiles(dir, name + ".*"))
			{
				if (Path.GetFileNameWithoutExtension(f) != name) continue;
				switch (Path.GetExtension(f))
				{
					case ".txt": return new TextAsset { name = name, text = File.ReadAllText(f) };
					case ".controller": return new RuntimeAnimatorController { name = name };
					case ".wav": return new AudioClip { name = name };
				}
			}
			return null;
		}
	}

	public enum KeyCode { Escape }

	public static class Input
	{
		/// <summary>Set by the host for one frame: the screen was touched.</summary>
		public static bool mouseDownThisFrame;
		/// <summary>Set by the host for one frame: the keys held.</summary>
		public static HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
		/// <summary>
		/// Always zero; Unity reports the pointer's position.
		/// </summary>
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDownThisFrame; }
		public static bool GetKey(KeyCode key) { return keysHeld.Contains(key); }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed size; Unity reports the real screen's.
		/// </summary>
		public static int width { get { return 720; } }
		public static int height { get { return 1280; } }
	}

	public enum AndroidActivityIndicatorStyle { DontShow = -1, Large = 0, InversedLarge = 1, Small = 2, InversedSmall = 3 }

	// 端末が無いので何もしない
	public static class Handheld
	{
		public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
		public static void StartActivityIndicator() { }
		public static void StopActivityIndicator() { }
	}

	public class Texture : Object { }
	public enum TextureFormat { RGB24 = 3 }
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { }
	}

	// 描画しない
	public static class GUI
	{
		public static Color color;
		public static void DrawTexture(Rect position, Texture image) { }
	}
}
