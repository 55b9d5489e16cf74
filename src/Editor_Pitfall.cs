/*
 * Saves and loads only the position of a placed pitfall, shifting it by 4 units on x and z between
 * the transform and the stored value. ToDict subtracts the offset after truncating to int, and
 * FillData adds it back, so whole-number positions round-trip unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Editor_Pitfall : MonoBehaviour, IHandleCustom, CustomInspector
{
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
			return 8;
		}
	}

	public static int TypeID_Static
	{
		get
		{
			return 6;
		}
	}

	public int TypeID
	{
		get
		{
			return Editor_Pitfall.TypeID_Static;
		}
	}

	public virtual bool DrawData()
	{
		UnityEngine.GUI.Label(new UnityEngine.Rect(5f, 5f, 200f, 20f), "No Options available for Pitfall");
		return false;
	}

	public IDictionary ToDict()
	{
		Hashtable hashtable = new Hashtable();
		// Example: a transform at (10.5, 2, 20) is stored as [6, 2, 16] and reloads at (10, 2,
		// 20).
		hashtable.Add("p", new List<object>
		{
			(int)base.transform.position.x - 4,
			(int)base.transform.position.y,
			(int)base.transform.position.z - 4
		});
		return hashtable;
	}

	public void FillData(IDictionary dict)
	{
		if (dict.Contains("p"))
		{
			List<object> list = (List<object>)dict["p"];
			base.transform.position = new UnityEngine.Vector3(float.Parse(list[0].ToString()), float.Parse(list[1].ToString()), float.Parse(list[2].ToString()));
			// The offset is added after the position is set from the list, which undoes the
			// subtraction made in ToDict.
			base.transform.position += new UnityEngine.Vector3(4f, 0f, 4f);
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
