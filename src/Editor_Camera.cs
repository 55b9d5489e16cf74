/*
 * Saves and loads a placed camera's position, yaw, maximum rotation, start rotation and a left
 * flag through a Hashtable. ToDict omits values equal to their defaults: 90 for the maximum, 0 for
 * yaw and start, and true for Left. FillData only changes fields whose keys are present, so a
 * missing key keeps the current value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Editor_Camera : MonoBehaviour, IHandleCustom, CustomInspector
{
	public float StartRoatation;

	public float MaxRotation = 90f;

	private bool Left = true;

	public List<UnityEngine.Object> Temporaries = new List<UnityEngine.Object>();

	public void DrawTools(bool Selected)
	{
	}

	public float RectHeight
	{
		get
		{
			return 75f;
		}
	}

	public static int TypeID_Static
	{
		get
		{
			return 8;
		}
	}

	public int Dependancy
	{
		get
		{
			return 4;
		}
	}

	public int TypeID
	{
		get
		{
			return Editor_Camera.TypeID_Static;
		}
	}

	public virtual bool DrawData()
	{
		return false;
	}

	public IDictionary ToDict()
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add("p", new List<object>
		{
			(int)base.transform.position.x,
			(int)base.transform.position.y,
			(int)base.transform.position.z
		});
		if (base.transform.eulerAngles.y != 0f)
		{
			// The yaw is truncated to int here, so 45.8 degrees is saved as 45.
			hashtable.Add("r", (int)base.transform.eulerAngles.y);
		}
		if (this.MaxRotation != 90f)
		{
			hashtable.Add("m", this.MaxRotation);
		}
		// Only the non-default case is written. The stored 0 acts as a marker, and its value is
		// never read.
		if (!this.Left)
		{
			hashtable.Add("l", 0);
		}
		if (this.StartRoatation != 0f)
		{
			hashtable.Add("s", this.StartRoatation);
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
		if (dict.Contains("m"))
		{
			this.MaxRotation = float.Parse(dict["m"].ToString());
		}
		if (dict.Contains("l"))
		{
			// The presence of "l" alone sets Left to false; nothing in this class sets it back to
			// true.
			this.Left = false;
		}
		if (dict.Contains("s"))
		{
			this.StartRoatation = float.Parse(dict["s"].ToString());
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
