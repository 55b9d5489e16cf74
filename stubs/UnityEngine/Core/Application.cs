// Stand-in for UnityEngine.Application, SystemLanguage, Debug, PlayerPrefs and UnityEngine.SceneManagement (Unity engine).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German,
		Greek, Hebrew, Hugarian, Icelandic = 19, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian,
		Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
		Hungarian = 18
	}

	public static class Application
	{
		/// <summary>
		/// Always true in this stub, whereas Unity gives false in the Editor outside Play mode.
		/// </summary>
		public static bool isPlaying => true;
		public static string persistentDataPath => StandIn.PersistentDataPath;
		/// The folder holding the Resources folder.
		public static string dataPath => Path.GetDirectoryName(StandIn.ResourcesRoot);
		public static SystemLanguage systemLanguage => StandIn.SystemLanguage;

		/// Recorded in StandIn.OpenedUrls.
		public static void OpenURL(string url)
		{
			StandIn.OpenedUrls.Add(url);
			Debug.Log("OpenURL: " + url);
		}

		/// Writes an empty file (a relative name goes under persistentDataPath, as on a device).
		public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);
		public static void CaptureScreenshot(string filename, int superSize)
		{
			// The superSize argument is ignored and the file is written at once with no image in
			// it; Unity renders the frame first and saves a PNG picture of it.
			File.WriteAllBytes(Path.Combine(persistentDataPath, filename), new byte[0]);
			Debug.Log("CaptureScreenshot: " + filename);
		}

		/// Sends OnApplicationQuit and saves PlayerPrefs; the host goes on running.
		public static void Quit()
		{
			StandIn.SendAll("OnApplicationQuit", null);
			PlayerPrefs.Save();
		}

		public static int loadedLevel => SceneManager.GetActiveScene().buildIndex;
		public static string loadedLevelName => SceneManager.GetActiveScene().name;
		public static void LoadLevel(int index) => SceneManager.LoadScene(index);
		public static void LoadLevel(string name) => SceneManager.LoadScene(name);
	}

	/// Writes to the console and keeps every line in StandIn.Log.
	public static class Debug
	{
		static void Write(string prefix, object message)
		{
			string s = prefix + (message == null ? "Null" : message.ToString());
			StandIn.Log.Add(s);
			Console.Out.WriteLine(s);
		}

		public static void Log(object message) => Write("", message);
		/// <summary>
		/// The context object is dropped; in Unity it only links the Console entry to that object.
		/// </summary>
		public static void Log(object message, Object context) => Write("", message);
		public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
		public static void LogWarning(object message) => Write("Warning: ", message);
		public static void LogWarning(object message, Object context) => Write("Warning: ", message);
		public static void LogError(object message) => Write("Error: ", message);
		public static void LogError(object message, Object context) => Write("Error: ", message);
		public static void LogErrorFormat(string format, params object[] args) => Write("Error: ", string.Format(format, args));
		public static void LogException(Exception exception) => Write("Exception: ", exception);
		public static void LogException(Exception exception, Object context) => Write("Exception: ", exception);
		/// <summary>
		/// These draw nothing and Break does not pause; in Unity the lines show in the Scene view
		/// and Break pauses the Editor.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
		public static void Break() { }
	}

	/// Kept in memory and written to PlayerPrefs.json under the persistent data path on every change.
	public static class PlayerPrefs
	{
		internal sealed class Store
		{
			public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
		}

		internal static Store siStore;
		static string FilePath => Path.Combine(StandIn.PersistentDataPath, "PlayerPrefs.json");
		static Store S => siStore ??= File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();

		public static int GetInt(string key, int defaultValue = 0) => S.Ints.TryGetValue(key, out int v) ? v : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) => S.Floats.TryGetValue(key, out float v) ? v : defaultValue;
		public static string GetString(string key, string defaultValue = "") => S.Strings.TryGetValue(key, out string v) ? v : defaultValue;
		public static void SetInt(string key, int value) { Drop(key); S.Ints[key] = value; Save(); }
		public static void SetFloat(string key, float value) { Drop(key); S.Floats[key] = value; Save(); }
		public static void SetString(string key, string value) { Drop(key); S.Strings[key] = value; Save(); }
		public static bool HasKey(string key) => S.Ints.ContainsKey(key) || S.Floats.ContainsKey(key) || S.Strings.ContainsKey(key);
		public static void DeleteKey(string key) { Drop(key); Save(); }
		static void Drop(string key) { S.Ints.Remove(key); S.Floats.Remove(key); S.Strings.Remove(key); }
		public static void DeleteAll() { siStore = new Store(); Save(); }
		public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(S));
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		readonly int index;
		readonly string sceneName;
		internal Scene(int buildIndex, string name) { index = buildIndex; sceneName = name; }
		public string name => sceneName;
		public int buildIndex => index;
		public bool IsValid() => sceneName != null;
	}

	/// Scenes are the builders registered with StandIn.RegisterScene; the build index is the order of registration.
	public static class SceneManager
	{
		public static Scene GetActiveScene() => StandIn.active;
		public static void LoadScene(string sceneName) => StandIn.LoadScene(sceneName);
		public static void LoadScene(int sceneBuildIndex) => StandIn.LoadScene(sceneBuildIndex);
	}
}
