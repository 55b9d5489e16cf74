// Stand-in for GoogleAnalyticsV4 (Google Analytics plugin for Unity): keeps every hit in Hits and logs it; nothing is sent.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
	/// <summary>Stand-in only: every hit given so far, as text; tests read it.</summary>
	public static readonly List<string> Hits = new List<string>();

	static GoogleAnalyticsV4() { StandIn.ResetSteps.Add(Hits.Clear); }

	static void Hit(FormattableString hit)
	{
		string s = FormattableString.Invariant(hit);
		Hits.Add(s);
		Debug.Log("GA hit: " + s);
	}

	public void StartSession() { Hit($"session start"); }
	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value) { Hit($"event {eventCategory}/{eventAction}/{eventLabel}/{value}"); }
	public void LogItem(string transID, string name, string sku, string category, double price, long quantity) { Hit($"item {transID} {name} {sku} {category} {price} x{quantity}"); }
	public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping) { Hit($"transaction {transID} {affiliation} {revenue} {tax} {shipping}"); }
	public void DispatchHits() { }
}
