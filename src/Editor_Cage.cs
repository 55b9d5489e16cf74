/*
 * Lets a level designer place a cage. ToDict saves its whole-number position and any turn about
 * the vertical axis into a dictionary, and FillData reads that dictionary back on load. OnDestroy
 * destroys every object registered through AddTemporary.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Editor_Cage : MonoBehaviour, IHandleCustom, CustomInspector
{
	public List<UnityEngine.Object> Temporaries = new List<UnityEngine.Object>();
	
	public void DrawTools(bool Selected)
	{
	}

	public float RectHeight
	{
		get
		{
			return 150;
		}
	}
	
	public int Dependancy
	{
		get
		{
			return -1;
		}
	}
	
	public static int TypeID_Static
	{
		get
		{
			return 10;
		}
	}
	
	public int TypeID
	{
		get
		{
			return TypeID_Static;
		}
	}

	public virtual bool DrawData()
	{
		GUI.Label(new Rect(5, 5, 200, 20), "No Options available for LBF Cage");
		return false;
	}

	/// <summary>
	/// Each position component is cast to int, which truncates toward zero, so (2.7, 0, -1.5) is
	/// saved as (2, 0, -1). Only the yaw is kept, under "r", and only when it is not zero.
	/// </summary>
	public IDictionary ToDict()
	{
		Hashtable dict = new Hashtable();
		
		dict.Add("p", new List<object>(new object[] { (int)transform.position.x, (int)transform.position.y, (int)transform.position.z }));
		if (transform.eulerAngles.y != 0)
			dict.Add("r", transform.eulerAngles.y);
		
		return dict;
	}

	/// <summary>
	/// Each value goes through ToString before parsing, so both boxed ints and boxed floats load. A
	/// missing key leaves that part of the transform unchanged. "p" must hold a List&lt;object&gt;
	/// with at least three entries.
	/// </summary>
	public void FillData(IDictionary dict)
	{
		if (dict.Contains("p"))
		{
			List<object> pos = (List<object>)dict["p"];
			transform.position = new Vector3(float.Parse(pos[0].ToString()), float.Parse(pos[1].ToString()), float.Parse(pos[2].ToString()));
		}
		if (dict.Contains("r"))
		{
			transform.rotation = Quaternion.Euler(0, float.Parse(dict["r"].ToString()), 0);
		}
	}

	public void AddTemporary(UnityEngine.Object o)
	{
		Temporaries.Add(o);
	}
	
	public void OnDestroy()
	{
		for(int i = 0; i < Temporaries.Count; i++)
		{
			DestroyImmediate(Temporaries[i]);
		}
	}
}
