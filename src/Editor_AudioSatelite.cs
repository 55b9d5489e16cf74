/*
 * Saves and restores one placed object through a Hashtable: a radius, an integer-truncated
 * position and a yaw. ToDict and FillData share the keys "p" (position list), "r" (y rotation) and
 * "R" (radius). ToDict leaves out values that equal their defaults. FillData changes only the
 * fields whose keys are present. Objects passed to AddTemporary are destroyed along with the
 * component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Editor_AudioSatelite : MonoBehaviour, IHandleCustom, CustomInspector
{
	private float Radius = 60f;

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
			return 2048;
		}
	}

	public static int TypeID_Static
	{
		get
		{
			return 19;
		}
	}

	public int TypeID
	{
		get
		{
			return Editor_AudioSatelite.TypeID_Static;
		}
	}

	public virtual bool DrawData()
	{
		return false;
	}

	public IDictionary ToDict()
	{
		Hashtable hashtable = new Hashtable();
		// The radius is compared and stored after truncation to int. So 60.7 counts as the default
		// 60 and is not written, and 75.9 is saved as 75.
		if ((int)Radius != 60)
		{
			hashtable.Add("R", (int)Radius);
		}
		// Each coordinate is cast to int, which truncates toward zero: (12.9, 0.4, -3.7) is stored
		// as [12, 0, -3].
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
		if (dict.Contains("R"))
		{
			Radius = float.Parse(dict["R"].ToString());
		}
	}

	public void AddTemporary(UnityEngine.Object o)
	{
		Temporaries.Add(o);
	}

	/// <summary>
	/// DestroyImmediate removes each registered object at once, together with this component.
	/// </summary>
	public void OnDestroy()
	{
		for (int i = 0; i < Temporaries.Count; i++)
		{
			UnityEngine.Object.DestroyImmediate(Temporaries[i]);
		}
	}
}
