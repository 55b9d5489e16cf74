/*
 * Editor component that saves its position, NextTutID and ActiveOnLevel to a Hashtable and
 * restores them from one. It also destroys every object passed to AddTemporary when it is itself
 * destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Editor_TapPoint : MonoBehaviour, IHandleCustom, CustomInspector {
	
	int NextTutID = 1;
	int ActiveOnLevel = 1;
	
	public List<Object> Temporaries = new List<Object>();
	
	public void DrawTools(bool Selected) {
	}
	
	//Editor -> XML/File Junk...
	
	public float RectHeight {
		get {
			return 90;
		}
	}
	
	public int Dependancy {
		get {
			return -1;
		}
	}
	
	
	public static int TypeID_Static {
		get {
			return 25;
		}
	}
	
	public int TypeID {
		get {
			return TypeID_Static;
		}
	}
	
	public virtual bool DrawData() {
		return false;
	}
	
	public System.Collections.IDictionary ToDict(){
		Hashtable ret = new Hashtable();
		
		// All three keys are always written, and position components are truncated to int.
		ret.Add("p", new List<object>() {(int)transform.position.x, (int)transform.position.y, (int)transform.position.z});
		ret.Add("s", NextTutID);
		ret.Add("a", ActiveOnLevel);
		
		return ret;
	}
	
	/// <summary>
	/// Each key is optional, and a missing one leaves the field as it was. Values are parsed from
	/// their string form, so numbers and numeric strings both load.
	/// </summary>
	public void FillData(System.Collections.IDictionary dict){
		
		if(dict.Contains("p")) {
			List<object> p = (List<object>)dict["p"];
			transform.position = new Vector3(float.Parse(p[0].ToString()), float.Parse(p[1].ToString()), float.Parse(p[2].ToString()));
		}
		
		if(dict.Contains("s")) {
			NextTutID = int.Parse(dict["s"].ToString());
		}
		
		if(dict.Contains("a")) {
			ActiveOnLevel = int.Parse(dict["a"].ToString());
		}
	}
	
	
	public void AddTemporary(Object o) {
		Temporaries.Add(o);
	}
	
	/// <summary>
	/// DestroyImmediate also works in edit mode, and the list itself is not cleared.
	/// </summary>
	public void OnDestroy() {
		for(int i =0;  i < Temporaries.Count; i++) {
			DestroyImmediate(Temporaries[i]);
		}
	}
}
