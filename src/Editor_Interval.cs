/*
 * Saves and loads a placed object's position, yaw and interval through a Hashtable with the keys
 * "p", "r" and "i". The interval defaults to 2. Defaults are left out when saving, and loading
 * changes only what the dictionary holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Editor_Interval : MonoBehaviour, IHandleCustom, CustomInspector
{
	public float Interval = 2f;

	public List<UnityEngine.Object> Temporaries = new List<UnityEngine.Object>();

	public void DrawTools(bool Selected)
	{
	}

	public float RectHeight
	{
		get
		{
			return 150f;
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
			return 9;
		}
	}

	public int TypeID
	{
		get
		{
			return Editor_Interval.TypeID_Static;
		}
	}

	public virtual bool DrawData()
	{
		return false;
	}

	public IDictionary ToDict()
	{
		Hashtable hashtable = new Hashtable();
		// Position components are truncated to int, so a point at (3.6, 1, 7.2) reloads as (3, 1,
		// 7).
		hashtable.Add("p", new List<object>
		{
			(int)base.transform.position.x,
			(int)base.transform.position.y,
			(int)base.transform.position.z
		});
		if (base.transform.eulerAngles.y != 0f)
		{
			hashtable.Add("r", base.transform.eulerAngles.y);
		}
		// This is an exact float comparison, so any interval other than exactly 2, such as 2.0001,
		// is written.
		if (this.Interval != 2f)
		{
			hashtable.Add("i", this.Interval);
		}
		return hashtable;
	}

	public void FillData(IDictionary dict)
	{
		if (dict.Contains("p"))
		{
			List<object> list = (List<object>)dict["p"];
			base.transform.position = new UnityEngine.Vector3(float.Parse(list[0].ToString()), float.Parse(list[1].ToString()), float.Parse(list[2].ToString()));
		}
		if (dict.Contains("r"))
		{
			base.transform.rotation = UnityEngine.Quaternion.Euler(0f, float.Parse(dict["r"].ToString()), 0f);
		}
		if (dict.Contains("i"))
		{
			// The value is parsed from its text, so a stored number of any numeric type is
			// accepted.
			this.Interval = float.Parse(dict["i"].ToString());
		}
	}

	public void AddTemporary(UnityEngine.Object o)
	{
		this.Temporaries.Add(o);
	}

	public void OnDestroy()
	{
		int i = 0;
		while (i < this.Temporaries.Count)
		{
			UnityEngine.Object.DestroyImmediate(this.Temporaries[i]);
			i++;
		}
	}
}
