// Stand-in for the Prime31 Etcetera and GCM plugins for Android: local notifications, the e-mail composer and push registration are recorded and logged; there is no device.
using System;
using System.Collections.Generic;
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
		/// <summary>Stand-in only: notifications scheduled and not cancelled, by id; and a line for each call. Tests read them.</summary>
		public static readonly Dictionary<int, AndroidNotificationConfiguration> Scheduled = new Dictionary<int, AndroidNotificationConfiguration>();
		public static readonly List<string> StandInLog = new List<string>();
		static int lastId;

		static EtceteraAndroid() { StandIn.ResetSteps.Add(() => { Scheduled.Clear(); StandInLog.Clear(); lastId = 0; }); }

		static void Log(string line)
		{
			StandInLog.Add(line);
			Debug.Log("Etcetera: " + line);
		}

		public static int scheduleNotification(AndroidNotificationConfiguration config)
		{
			Scheduled[++lastId] = config;
			Log("scheduleNotification " + lastId + " in " + config.secondsFromNow + "s: " + config.title + " [" + config.extraData + "]");
			return lastId;
		}

		public static void cancelNotification(int notificationId)
		{
			Scheduled.Remove(notificationId);
			Log("cancelNotification " + notificationId);
		}

		public static void checkForNotifications() { Log("checkForNotifications"); }

		public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML) { Log("showEmailComposer " + toAddress + ": " + subject); }
	}

	#pragma warning disable 0067
	public static class EtceteraAndroidManager
	{
		public static event Action<string> notificationReceivedEvent;
		public static event Action promptCancelledEvent;
	}
	#pragma warning restore 0067

	/// <summary>No device, so no registration id ever arrives and no message is received.</summary>
	public static class GCM
	{
		/// <summary>Stand-in only: a line for each call; tests read it.</summary>
		public static readonly List<string> StandInLog = new List<string>();

		static GCM() { StandIn.ResetSteps.Add(StandInLog.Clear); }

		static void Log(string line)
		{
			StandInLog.Add(line);
			Debug.Log("GCM: " + line);
		}

		public static void Initialize() { Log("Initialize"); }
		public static void SetErrorCallback(Action<string> callback) { }
		public static void SetMessageCallback(Action<Dictionary<string, object>> callback) { }
		public static void SetRegisteredCallback(Action<string> callback) { }
		public static void Register(string[] senderIds) { Log("Register " + string.Join(",", senderIds)); }
	}
}
