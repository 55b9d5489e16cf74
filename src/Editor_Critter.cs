/*
 * Lets a designer place a critter. ToDict saves its position, truncated to whole numbers, and any
 * nonzero yaw into a dictionary, and FillData restores them on load. OnDestroy destroys every
 * object passed to AddTemporary.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Editor_Critter : MonoBehaviour, IHandleCustom, CustomInspector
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
			return 13;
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
		GUI.Label(new Rect(5, 5, 200, 20), "No Options available for Critter");
		return false;
	}

	public IDictionary ToDict()
	{
		Hashtable dict = new Hashtable();
		
		// Casting to int truncates toward zero, so -0.8 is saved as 0. Rotation about other axes
		// is not saved.
		dict.Add("p", new List<object>(new object[] { (int)transform.position.x, (int)transform.position.y, (int)transform.position.z }));
		if (transform.eulerAngles.y != 0)
			dict.Add("r", transform.eulerAngles.y);
		
		return dict;
	}

	/// <summary>
	/// Without "r", the current rotation is left as it is rather than reset. The "p" list needs
	/// three entries that parse as floats.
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
	
	/// <summary>
	/// Uses DestroyImmediate rather than a deferred destroy, so each registered object is gone as
	/// soon as this component is destroyed.
	/// </summary>
	public void OnDestroy()
	{
		for(int i = 0; i < Temporaries.Count; i++)
		{
			DestroyImmediate(Temporaries[i]);
		}
	}
}
