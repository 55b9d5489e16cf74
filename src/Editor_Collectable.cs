/*
 * Lets a designer place a collectable and tick which item kinds it accepts. DrawData turns three
 * IMGUI toggles into the Types flags. ToDict writes the position, the yaw and any non-default
 * Types into a dictionary, and FillData restores all three on load. Objects registered through
 * AddTemporary are destroyed with the component.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Editor_Collectable : MonoBehaviour, IHandleCustom, CustomInspector
{
	/// <summary>
	/// Holds the accepted item kinds as combined flags. It starts as All and keeps that value
	/// unless the inspector or a loaded "t" changes it.
	/// </summary>
	private Throwable.CollectableType Types = Throwable.CollectableType.All;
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
			return 15;
		}
	}
	
	public int TypeID
	{
		get
		{
			return TypeID_Static;
		}
	}

	/// <summary>
	/// Rebuilds Types from nothing on every GUI pass. The old value in TypeTemp sets each toggle's
	/// state, and only the ticked kinds are ORed back in. For example, Throwable|Crystal with
	/// Critter newly ticked becomes all three.
	/// </summary>
	public virtual bool DrawData()
	{
		Throwable.CollectableType TypeTemp = Types;
		Types = (Throwable.CollectableType)0;
		
		if (GUI.Toggle(new Rect(5, 5, 200, 25), (TypeTemp & Throwable.CollectableType.Throwable) == Throwable.CollectableType.Throwable, "Throwable"))
			Types |= Throwable.CollectableType.Throwable;
			
		if (GUI.Toggle(new Rect(5, 30, 200, 25), (TypeTemp & Throwable.CollectableType.Critter) == Throwable.CollectableType.Critter, "Critter"))
			Types |= Throwable.CollectableType.Critter;

		if (GUI.Toggle(new Rect(5, 55, 200, 25), (TypeTemp & Throwable.CollectableType.Crystal) == Throwable.CollectableType.Crystal, "Crystal"))
			Types |= Throwable.CollectableType.Crystal;
		
		return false;
	}

	public IDictionary ToDict()
	{
		Hashtable dict = new Hashtable();
		
		// Positions are truncated to ints here, as in the other editor components, so 3.9 is saved
		// as 3.
		dict.Add("p", new List<object>(new object[] { (int)transform.position.x, (int)transform.position.y, (int)transform.position.z }));
		if (transform.eulerAngles.y != 0)
			dict.Add("r", transform.eulerAngles.y);

		// "t" is written only when Types differs from All. On load, a level without "t" keeps the
		// default All.
		if (Types != Throwable.CollectableType.All)
			dict.Add("t", (int)Types);
		
		return dict;
	}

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
		
		// The flags are stored as an int, so they are parsed back through ToString and cast to the
		// enum.
		if (dict.Contains("t"))
		{
			Types = (Throwable.CollectableType)int.Parse(dict["t"].ToString());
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
