/*
 * Editor component for a bush in a level. It shows no options and saves only its position under
 * "p" and its Y rotation under "r". The rotation is written only when it is nonzero, and FillData
 * treats both keys as optional. Objects passed to AddTemporary are destroyed together with the
 * component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Editor_Bush : MonoBehaviour, IHandleCustom, CustomInspector {
	public List<UnityEngine.Object> Temporaries = new List<UnityEngine.Object>();
	
	public Editor_Bush(){}
	
	public void DrawTools(bool Selected){ }
	
	public float RectHeight { get { return 150;} }
	public int Dependancy{ get { return -1; } }
	public static int TypeID_Static{ get {return 14;} }
	public int TypeID{ get {return TypeID_Static;} }
	public virtual bool DrawData(){
		GUI.Label( new Rect(5,5,200,20), "No Options available for Bush");
		return false;
	}
	public IDictionary ToDict(){
		Hashtable h = new Hashtable();
		// Each coordinate is cast to int, which truncates toward zero, so 3.7 saves as 3 and -0.5
		// as 0.
		h.Add( "p", new List<object>(){(int)transform.position.x, (int)transform.position.y, (int)transform.position.z});
		if (transform.eulerAngles.y != 0) h.Add("r", transform.eulerAngles.y);
		
		return h;
	}
	public void FillData(IDictionary dict){
		if( dict.Contains("p") ){
			var pos = (List<object>)dict["p"];
			transform.position = new Vector3(float.Parse(pos[0].ToString()), float.Parse(pos[1].ToString()), float.Parse(pos[2].ToString()));
		}
		if (dict.Contains("r")) transform.rotation = Quaternion.Euler(0, float.Parse(dict["r"].ToString()), 0);
	}
	
	public void AddTemporary( UnityEngine.Object o ){
		 Temporaries.Add( o );
	}
	
	public void OnDestroy(){
		for( int i = 0 ; i < Temporaries.Count; i ++ ){
			DestroyImmediate(Temporaries[i]);
		}
	}
}
