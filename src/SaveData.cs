using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using MiniJSON;
using UnityEngine;

/// <summary>
/// The game's key/value save, kept in PlayerPrefs as one JSON string. Set stores each value as JSON
/// gives it back (long, double, string, bool, Dictionary&lt;string,object&gt;, List&lt;object&gt;; int
/// keys become strings), so a value reads the same before and after a restart; Get converts it to the
/// type asked for.
/// </summary>
public static class SaveData
{
	const string PrefsKey = "SaveData";

	static Dictionary<string, object> data;
	static bool inPrefs;
	static bool saving;
	static Dictionary<string, Action> listeners = new Dictionary<string, Action>();

	/// <summary>
	/// Runs just before each save, so the managers can Set their state.
	/// </summary>
	public static event Action PreSave;

	public static bool MarkForSave
	{
		set
		{
			if (value)
				ForceSave();
		}
	}

	/// <summary>
	/// Read from PlayerPrefs on first use, and again if the save was deleted from PlayerPrefs.
	/// </summary>
	static Dictionary<string, object> Data
	{
		get
		{
			if (data == null || (inPrefs && !PlayerPrefs.HasKey(PrefsKey)))
			{
				inPrefs = PlayerPrefs.HasKey(PrefsKey);
				data = Json.Deserialize(PlayerPrefs.GetString(PrefsKey, "{}")) as Dictionary<string, object> ?? new Dictionary<string, object>();
			}
			return data;
		}
	}

	public static T Get<T>(string key, T defaultValue)
	{
		object value;
		if (!Data.TryGetValue(key, out value) || value == null)
			return defaultValue;
		if (value is T)
			return (T)value;
		try
		{
			if (typeof(T) == typeof(Hashtable) && value is IDictionary)
				return (T)(object)new Hashtable((IDictionary)value);
			return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}
		catch (Exception)
		{
			return defaultValue;
		}
	}

	public static void Set(string key, object value)
	{
		Data[key] = Json.Deserialize(Json.Serialize(value));
		Action onChange;
		if (listeners.TryGetValue(key, out onChange) && onChange != null)
			onChange();
	}

	public static void ForceSave()
	{
		if (saving)
			return;
		saving = true;
		try
		{
			if (PreSave != null)
				PreSave();
			string json = Json.Serialize(Data);
			PlayerPrefs.SetString(PrefsKey, json);
			PlayerPrefs.Save();
			inPrefs = true;
			BrainCloudManager.UpdateSaveData(json);
		}
		finally
		{
			saving = false;
		}
	}

	public static void SubscribeForChanges(string key, Action onChange)
	{
		Action current;
		listeners.TryGetValue(key, out current);
		listeners[key] = current + onChange;
	}

	public static void UnsubscribeForChanges(string key, Action onChange)
	{
		Action current;
		if (listeners.TryGetValue(key, out current))
			listeners[key] = current - onChange;
	}

	/// <summary>
	/// Replaces the whole save with the cloud copy and tells every subscriber.
	/// </summary>
	public static void OverrideSaveData(string json)
	{
		Dictionary<string, object> cloud = Json.Deserialize(json) as Dictionary<string, object>;
		if (cloud == null)
			return;
		data = cloud;
		PlayerPrefs.SetString(PrefsKey, json);
		PlayerPrefs.Save();
		inPrefs = true;
		foreach (Action onChange in new List<Action>(listeners.Values))
			if (onChange != null)
				onChange();
	}
}
