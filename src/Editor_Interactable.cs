/*
 * Editor component for an interactable object that can be sized as 1x1, 2x2 or 3x3 blocks. The
 * BlockSize setter stores the size and moves and rescales the first child to the preview values,
 * which scale with blockSize. ToDict writes position, optional Y rotation and "bs". FillData
 * restores "bs" through BlockSize, so the preview child updates as well.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Editor_Interactable : MonoBehaviour, IHandleCustom, ICustomPreview, CustomInspector {
	int blockSize = 1;
	/// <summary>
	/// Acts only when the value changes, so setting 1 on a fresh component leaves the child
	/// untouched. Otherwise the transform needs at least one child, or GetChild(0) throws.
	/// </summary>
	public int BlockSize{ set{ if( blockSize != value){ blockSize = value; if( transform != null){ transform.GetChild(0).localScale = PreviewScale; transform.GetChild(0).localPosition = PreviewPosition;}}} }
	public List<UnityEngine.Object> Temporaries = new List<UnityEngine.Object>();
	
	public Editor_Interactable(){}
	
	public void DrawTools(bool Selected){ }
	
	/// <summary>
	/// For blockSize 2 the preview is 16 units wide and offset by 8 on X and Z, half its scale.
	/// </summary>
	public Vector3 PreviewPosition { get {return new Vector3(4 *blockSize, 0.5f, 4*blockSize); } }
	public Vector3 PreviewScale { get { return new Vector3(8*blockSize, 8*blockSize, 8*blockSize); } }
	public float RectHeight { get { return 25;} }
	public int Dependancy{ get { return -1; } }
	public static int TypeID_Static{ get {return 22;} }
	public int TypeID{ get {return TypeID_Static;} }
	public virtual bool DrawData(){
		if (GUI.Button(new Rect(0, 5, 150, 20), "Rotate")) transform.Rotate(0, 90,0);
		if (GUI.Button(new Rect( 0, 30, 45, 20), "1x1")) BlockSize = 1;
		if (GUI.Button(new Rect( 52.5f, 30, 45, 20), "2x2")) BlockSize = 2;
		if (GUI.Button(new Rect(105f, 30, 45, 20), "3x3")) BlockSize = 3;
		
		return false;
	}
	public IDictionary ToDict(){
		Hashtable h = new Hashtable();
		h.Add( "p", new List<object>(){(int)transform.position.x, (int)transform.position.y, (int)transform.position.z});
		if (transform.eulerAngles.y != 0) h.Add("r", (int)transform.eulerAngles.y);
		
		// "bs" is always written, even at the default of 1.
		h.Add( "bs", blockSize );
		
		return h;
	}
	public void FillData(IDictionary dict){
		if( dict.Contains("p") ){
			var pos = (List<object>)dict["p"];
			transform.position = new Vector3(float.Parse(pos[0].ToString()), float.Parse(pos[1].ToString()), float.Parse(pos[2].ToString()));
		}
		
		if (dict.Contains("r")) transform.eulerAngles = new Vector3(0, float.Parse( dict["r"].ToString() ), 0);
		
		if (dict.Contains("bs")) BlockSize = int.Parse(dict["bs"].ToString());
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
