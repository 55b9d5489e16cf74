/*
 * Editor component that saves its position and an ID to a Hashtable and restores them from one,
 * and destroys objects registered as temporaries when it is destroyed. ToDict and FillData share
 * the keys "p" and "t", so a saved dictionary reloads into the same state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Editor_ReBlocker : MonoBehaviour, IHandleCustom, CustomInspector {
	
	int ID = 1;
	
	public List<Object> Temporaries = new List<Object>();
	
	public void DrawTools(bool Selected) {
	}
	
	//Editor -> XML/File Junk...
	
	public float RectHeight {
		get {
			return 30;
		}
	}
	
	public int Dependancy {
		get {
			return -1;
		}
	}
	
	
	public static int TypeID_Static {
		get {
			return 24;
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
		
		// Coordinates are cast to int, dropping the fraction toward zero, so 3.7 saves as 3 and
		// -2.5 as -2.
		ret.Add("p", new List<object>() {(int)transform.position.x, (int)transform.position.y, (int)transform.position.z});
		ret.Add("t", ID);
		
		return ret;
	}
	
	public void FillData(System.Collections.IDictionary dict){
		
		// A missing key leaves the current value in place.
		if(dict.Contains("p")) {
			List<object> p = (List<object>)dict["p"];
			transform.position = new Vector3(float.Parse(p[0].ToString()), float.Parse(p[1].ToString()), float.Parse(p[2].ToString()));
		}
		
		if(dict.Contains("t")) {
			ID = int.Parse(dict["t"].ToString());
		}
	}
	
	
	public void AddTemporary(Object o) {
		Temporaries.Add(o);
	}
	
	public void OnDestroy() {
		for(int i =0;  i < Temporaries.Count; i++)
			DestroyImmediate(Temporaries[i]);
	}
}
