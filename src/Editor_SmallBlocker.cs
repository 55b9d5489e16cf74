/*
 * Editor component for a small blocker whose shape, yaw rotation, offset inside its 8-unit grid
 * cell and ducker flag are saved to and loaded from a Hashtable. FilterSmallMovementPerShape turns
 * a world point into an offset relative to the snapped cell, clamped for the shape. Edges gives
 * the shape's outline in world space. ToDict omits keys that hold defaults, and FillData treats
 * their absence as those defaults, except that a missing rotation keeps the current one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Editor_SmallBlocker : MonoBehaviour, IHandleCustom, CustomInspector {
	
	public enum SmallBlockerType{L_Shape, Cube, I_Shape, MasterCube, Master2x};
	/// <summary>
	/// Cube is the default both here and in FillData, which is why ToDict leaves "t" out for it.
	/// </summary>
	SmallBlockerType Type = SmallBlockerType.Cube;
	Vector3 Offset = Vector3.zero;
	bool IsDucker = true;
	
	public List<Object> Temporaries = new List<Object>();
	
	public void DrawTools(bool Selected) {
	}
	
	/// <summary>
	/// Origin is the position snapped to a multiple of 8 in x and z by truncation, with y at 0. The
	/// point is moved into that cell's rotated local space, clamped for the shape, and moved back,
	/// so Offset ends up in world coordinates. Example at yaw 0: position (13,0,20) gives origin
	/// (8,0,16), and pos (15,2,17) becomes local (7,2,1). A Cube clamps that to (4,2,1), so Offset
	/// is (12,2,17). The y value is never clamped.
	/// </summary>
	void FilterSmallMovementPerShape(Vector3 pos) {
		
		Vector3 Origin = Vector3.zero;
		Origin.x = (int)(transform.position.x / 8f) * 8;
		Origin.z = (int)(transform.position.z / 8f) * 8;
		
		Matrix4x4 exists = Matrix4x4.TRS(Origin, Quaternion.Euler(0f, transform.eulerAngles.y, 0f), Vector3.one); // Local to World...
		
		Offset = exists.inverse.MultiplyPoint3x4(pos);
		
		switch(Type) {
		case SmallBlockerType.Cube: Offset.x = Mathf.Clamp(Offset.x, 0f, 4f); Offset.z = Mathf.Clamp(Offset.z, 0f, 4f); break;
		case SmallBlockerType.I_Shape: Offset.x = Mathf.Clamp(Offset.x, 0f, 4f); Offset.z = 0f; break;
		case SmallBlockerType.L_Shape: 
		case SmallBlockerType.MasterCube: 
		// These shapes cannot move within their cell, so Offset collapses to the cell origin in x
		// and z while keeping the point's height.
		case SmallBlockerType.Master2x: Offset.x = Offset.z = 0f; break;
		}
		
		Offset = exists.MultiplyPoint3x4(Offset);
	}
	
	/// <summary>
	/// Returns a closed outline at local height 1, with the first corner repeated at the end. In
	/// local units, Cube is 4 by 4, I_Shape 4 by 8, L_Shape an 8 by 8 square missing its 4 by 4
	/// corner between 4 and 8 on both axes, MasterCube 8 by 8 and Master2x 8 by 16. A type outside
	/// the enum gives an empty array.
	/// </summary>
	Vector3[] Edges(SmallBlockerType Type, Matrix4x4 localToWorld) {
		
		Vector3[] input = new Vector3[0];
		
		switch(Type) {
		case SmallBlockerType.Cube: 
			input = new Vector3[5];
			input[0] = localToWorld.MultiplyPoint3x4(new Vector3(0f, 1f, 0f));
			input[1] = localToWorld.MultiplyPoint3x4(new Vector3(0f, 1f, 4f));
			input[2] = localToWorld.MultiplyPoint3x4(new Vector3(4f, 1f, 4f));
			input[3] = localToWorld.MultiplyPoint3x4(new Vector3(4f, 1f, 0f));
			input[4] = localToWorld.MultiplyPoint3x4(new Vector3(0f, 1f, 0f));
			break;
		case SmallBlockerType.I_Shape: 
			input = new Vector3[5];
			input[0] = localToWorld.MultiplyPoint3x4(new Vector3(0f, 1f, 0f));
			input[1] = localToWorld.MultiplyPoint3x4(new Vector3(0f, 1f, 8f));
			input[2] = localToWorld.MultiplyPoint3x4(new Vector3(4f, 1f, 8f));
			input[3] = localToWorld.MultiplyPoint3x4(new Vector3(4f, 1f, 0f));
			input[4] = localToWorld.MultiplyPoint3x4(new Vector3(0f, 1f, 0f));
			break;
		case SmallBlockerType.L_Shape: 
			input = new Vector3[7];
			input[0] = localToWorld.MultiplyPoint3x4(new Vector3(0f, 1f, 0f));
			input[1] = localToWorld.MultiplyPoint3x4(new Vector3(0f, 1f, 8f));
			input[2] = localToWorld.MultiplyPoint3x4(new Vector3(4f, 1f, 8f));
			input[3] = localToWorld.MultiplyPoint3x4(new Vector3(4f, 1f, 4f));
			input[4] = localToWorld.MultiplyPoint3x4(new Vector3(8f, 1f, 4f));
			input[5] = localToWorld.MultiplyPoint3x4(new Vector3(8f, 1f, 0f));
			input[6] = localToWorld.MultiplyPoint3x4(new Vector3(0f, 1f, 0f));
			break;
		case SmallBlockerType.MasterCube: 
			input = new Vector3[5];
			input[0] = localToWorld.MultiplyPoint3x4(new Vector3(0f, 1f, 0f));
			input[1] = localToWorld.MultiplyPoint3x4(new Vector3(0f, 1f, 8f));
			input[2] = localToWorld.MultiplyPoint3x4(new Vector3(8f, 1f, 8f));
			input[3] = localToWorld.MultiplyPoint3x4(new Vector3(8f, 1f, 0f));
			input[4] = localToWorld.MultiplyPoint3x4(new Vector3(0f, 1f, 0f));
			break;
		case SmallBlockerType.Master2x: 
			input = new Vector3[5];
			input[0] = localToWorld.MultiplyPoint3x4(new Vector3(0f, 1f, 0f));
			input[1] = localToWorld.MultiplyPoint3x4(new Vector3(0f, 1f, 16f));
			input[2] = localToWorld.MultiplyPoint3x4(new Vector3(8f, 1f, 16f));
			input[3] = localToWorld.MultiplyPoint3x4(new Vector3(8f, 1f, 0f));
			input[4] = localToWorld.MultiplyPoint3x4(new Vector3(0f, 1f, 0f));
			break;
		}
		
		return input;
	}
	
	//Editor -> XML/File Junk...
	
	public float RectHeight {
		get {
			return 25;
		}
	}
	
	public int Dependancy {
		get {
			return -1;
		}
	}
	
	
	public static int TypeID_Static {
		get {
			return 16;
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
		
		// "P" holds the world position and "p" the offset, each truncated to whole units.
		ret.Add("P", new List<object>() {(int)transform.position.x, (int)transform.position.y, (int)transform.position.z});
		ret.Add("p", new List<object>() {(int)Offset.x, (int)Offset.y, (int)Offset.z});
		
		if(transform.eulerAngles.y != 0f)
			ret.Add("r", transform.eulerAngles.y);
		
		if(Type != SmallBlockerType.Cube)
			ret.Add("t", (int)Type);
		
		if(IsDucker)
			ret.Add("u", 1);
		
		return ret;
	}
	
	public void FillData(System.Collections.IDictionary dict){
		
		if(dict.Contains("p")) {
			List<object> p = (List<object>)dict["p"];
			Offset = new Vector3(float.Parse(p[0].ToString()), float.Parse(p[1].ToString()), float.Parse(p[2].ToString()));
		}
		
		if(dict.Contains("P")) {
			List<object> p = (List<object>)dict["P"];
			transform.position = new Vector3(float.Parse(p[0].ToString()), float.Parse(p[1].ToString()), float.Parse(p[2].ToString()));
		}
		
		if(dict.Contains("r")) {
			transform.rotation = Quaternion.Euler(0f, float.Parse(dict["r"].ToString()), 0f);
		}
		
		// Reset before reading "t" so an entry saved without it, as ToDict does for Cube, loads as
		// Cube rather than keeping the previous type.
		Type = SmallBlockerType.Cube;
		if(dict.Contains("t")) {
			Type = (SmallBlockerType)int.Parse(dict["t"].ToString());
		}
		
		// Only the presence of "u" counts, not its value, so a loaded entry without it turns the
		// default true into false.
		IsDucker = dict.Contains("u");
	}
	
	
	public void AddTemporary(Object o) {
		Temporaries.Add(o);
	}
	
	public void OnDestroy() {
		for(int i =0;  i < Temporaries.Count; i++) {
			DestroyImmediate(Temporaries[i]);
		}
	}
}
