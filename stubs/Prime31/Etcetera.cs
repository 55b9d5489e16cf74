// Stand-in for the Prime31 Etcetera and GCM plugins for Android: local notifications are kept by the device (in a file under the persistent data path, so over a restart too) and delivered once due when the game checks for them; push registration answers with the device's registration id; the e-mail composer is recorded and logged.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MiniJSON;
using UnityEngine;

namespace Prime31
{
	public class AndroidNotificationConfiguration
	{
		public long secondsFromNow;
		public string title;
		public string subtitle;
		public string tickerText;
		public string extraData = string.Empty;

		public AndroidNotificationConfiguration(long secondsFromNow, string title, string subtitle, string tickerText)
		{
			this.secondsFromNow = secondsFromNow;
			this.title = title;
			this.subtitle = subtitle;
			this.tickerText = tickerText;
		}
	}

	public static class EtceteraAndroid
	{
		/// <summary>Stand-in only: notifications scheduled and not yet delivered or cancelled, by id; and a line for each
		/// call. Tests read them. The device keeps its notifications in Notifications.json under the persistent data path, so
		/// over a restart and from run to run; a full StandIn.Reset deletes them.</summary>
		public static readonly Dictionary<int, AndroidNotificationConfiguration> Scheduled = new Dictionary<int, AndroidNotificationConfiguration>();
		public static readonly List<string> StandInLog = new List<string>();
		/// <summary>When each is due, by the clock the game reads.</summary>
		static readonly Dictionary<int, DateTime> due = new Dictionary<int, DateTime>();
		static int lastId;
		/// <summary>The file the schedule in memory was read from; null until read.</summary>
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(StandIn.PersistentDataPath, "Notifications.json"); } }

		static EtceteraAndroid()
		{
			StandIn.ResetSteps.Add(() => {
				StandInLog.Clear();
				if (StandIn.restarting) return;
				Scheduled.Clear();
				due.Clear();
				lastId = 0;
				loadedFrom = null;
				File.Delete(FilePath);
			});
		}

		static void Load()
		{
			if (loadedFrom == FilePath) return;
			loadedFrom = FilePath;
			Scheduled.Clear();
			due.Clear();
			lastId = 0;
			var d = File.Exists(loadedFrom) ? Json.Deserialize(File.ReadAllText(loadedFrom)) as Dictionary<string, object> : null;
			if (d == null) return;
			lastId = Convert.ToInt32(d["lastId"], CultureInfo.InvariantCulture);
			foreach (var kv in (Dictionary<string, object>)d["scheduled"]) {
				var n = (Dictionary<string, object>)kv.Value;
				int id = int.Parse(kv.Key, CultureInfo.InvariantCulture);
				Scheduled[id] = new AndroidNotificationConfiguration((long)n["secondsFromNow"], (string)n["title"], (string)n["subtitle"], (string)n["tickerText"]) { extraData = (string)n["extraData"] };
				due[id] = new DateTime((long)n["due"]);
			}
		}

		/// <summary>Written after every change.</summary>
		static void Save()
		{
			var scheduled = new Dictionary<string, object>();
			foreach (var kv in Scheduled)
				scheduled[kv.Key.ToString(CultureInfo.InvariantCulture)] = new Dictionary<string, object> { { "secondsFromNow", kv.Value.secondsFromNow }, { "title", kv.Value.title }, { "subtitle", kv.Value.subtitle }, { "tickerText", kv.Value.tickerText }, { "extraData", kv.Value.extraData }, { "due", due[kv.Key].Ticks } };
			File.WriteAllText(FilePath, Json.Serialize(new Dictionary<string, object> { { "lastId", lastId }, { "scheduled", scheduled } }));
		}

		static void Log(string line)
		{
			StandInLog.Add(line);
			Debug.Log("Etcetera: " + line);
		}

		public static int scheduleNotification(AndroidNotificationConfiguration config)
		{
			Load();
			Scheduled[++lastId] = config;
			due[lastId] = UnbiasedTime.Instance.Now.AddSeconds(config.secondsFromNow);
			Save();
			Log("scheduleNotification " + lastId + " in " + config.secondsFromNow + "s: " + config.title + " [" + config.extraData + "]");
			return lastId;
		}

		public static void cancelNotification(int notificationId)
		{
			Load();
			Scheduled.Remove(notificationId);
			due.Remove(notificationId);
			Save();
			Log("cancelNotification " + notificationId);
		}

		/// <summary>Each notification whose time has come is delivered, earliest first: it leaves the schedule and
		/// notificationReceivedEvent fires with its extra data. The game checks as it starts and as it comes back.</summary>
		public static void checkForNotifications()
		{
			Log("checkForNotifications");
			Load();
			var ready = new List<int>(due.Keys);
			ready.RemoveAll(id => due[id] > UnbiasedTime.Instance.Now);
			ready.Sort((a, b) => due[a].CompareTo(due[b]));
			foreach (int id in ready) {
				AndroidNotificationConfiguration config;
				if (!Scheduled.TryGetValue(id, out config)) continue;
				Scheduled.Remove(id);
				due.Remove(id);
				Save();
				Log("delivered " + id + ": " + config.title + " [" + config.extraData + "]");
				EtceteraAndroidManager.Received(config.extraData);
			}
		}

		public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML) { Log("showEmailComposer " + toAddress + ": " + subject); }
	}

	#pragma warning disable 0067, 0414
	public static class EtceteraAndroidManager
	{
		public static event Action<string> notificationReceivedEvent;
		public static event Action promptCancelledEvent;

		/// <summary>A restart of the game starts with no handlers, as a new process does.</summary>
		static EtceteraAndroidManager() { StandIn.ResetSteps.Add(() => { notificationReceivedEvent = null; promptCancelledEvent = null; }); }

		internal static void Received(string extraData) { if (notificationReceivedEvent != null) notificationReceivedEvent(extraData); }
	}
	#pragma warning restore 0067, 0414

	/// <summary>Registration answers at once with the device's registration id; no push message is ever received.</summary>
	public static class GCM
	{
		/// <summary>Stand-in only: a line for each call; tests read it.</summary>
		public static readonly List<string> StandInLog = new List<string>();
		const string RegistrationId = "standin-device";
		static Action<string> registered;

		static GCM() { StandIn.ResetSteps.Add(() => { StandInLog.Clear(); registered = null; }); }

		static void Log(string line)
		{
			StandInLog.Add(line);
			Debug.Log("GCM: " + line);
		}

		public static void Initialize() { Log("Initialize"); }
		public static void SetErrorCallback(Action<string> callback) { }
		public static void SetMessageCallback(Action<Dictionary<string, object>> callback) { }
		public static void SetRegisteredCallback(Action<string> callback) { registered = callback; }

		public static void Register(string[] senderIds)
		{
			Log("Register " + string.Join(",", senderIds));
			if (registered != null) registered(RegistrationId);
		}
	}
}
