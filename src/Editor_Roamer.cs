/*
 * Saves and loads a placed roamer as a single NodeInfo dictionary under "p", plus a fixed "a"
 * value. Unlike the path-based spawns, "p" holds one node dictionary rather than a list. FillData
 * reads only "p" and ignores "a".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Editor_Roamer : MonoBehaviour, CustomInspector
{
	public List<UnityEngine.Object> Temporaries = new List<UnityEngine.Object>();

	public float RectHeight
	{
		get
		{
			return 150f;
		}
	}

	public static int TypeID_Static
	{
		get
		{
			return 3;
		}
	}

	public int Dependancy
	{
		get
		{
			return 512;
		}
	}

	public int TypeID
	{
		get
		{
			return Editor_Roamer.TypeID_Static;
		}
	}

	public virtual bool DrawData()
	{
		UnityEngine.GUI.Label(new UnityEngine.Rect(5f, 5f, 200f, 20f), "No Options available for Roamers");
		return false;
	}

	public IDictionary ToDict()
	{
		Hashtable hashtable = new Hashtable();
		// The yaw is truncated to a whole degree. The wait time is fixed at 2, so NodeInfo writes
		// "w" every time.
		hashtable.Add("p", new NodeInfo
		{
			position = base.transform.position,
			Rotation = (int)base.transform.rotation.eulerAngles.y,
			WaitTime = 2f
		}.ToDict());
		hashtable.Add("a", 64);
		return hashtable;
	}

	public void FillData(IDictionary dict)
	{
		if (dict.Contains("p"))
		{
			// The "p" value must be a dictionary. Anything else gives null from the as cast, and
			// NodeInfo.FillData then fails on it.
			IDictionary hashtable = dict["p"] as IDictionary;
			NodeInfo nodeInfo = new NodeInfo();
			nodeInfo.FillData(hashtable);
			base.transform.position = nodeInfo.position;
			base.transform.rotation = Quaternion.Euler(0f, (float)nodeInfo.Rotation, 0f);
		}
	}

	public string IconName
	{
		get
		{
			return "Pacer";
		}
	}

	public void AddTemporary(UnityEngine.Object o)
	{
		Temporaries.Add(o);
	}

	public void OnDestroy()
	{
		for (int i = 0; i < Temporaries.Count; i++)
		{
			UnityEngine.Object.DestroyImmediate(Temporaries[i]);
		}
	}
}
