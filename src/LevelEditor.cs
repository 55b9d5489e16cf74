using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// The level editor's host: loads a level piece (SerializedPiece, LG_Tools.cs) into one Editor_* placement object per
/// entry, draws the selected object's panel and saves the piece back in the form LevelGenerator reads.
/// </summary>
public class LevelEditor : MonoBehaviour {
	public SerializedPiece Piece;
	public List<CustomInspector> Objects = new List<CustomInspector>();
	public CustomInspector Selected;
	
	/// <summary>
	/// Loads the piece of that name from Resources/LevelGeneration/Pieces.
	/// </summary>
	public void Load(string name){
		IDictionary all = (IDictionary)MiniJSON.Json.Deserialize(Resources.Load<TextAsset>("LevelGeneration/Pieces").text);
		if (!all.Contains(name)){
			Debug.LogWarning(name + " is not in Pieces");
			return;
		}
		Load((IDictionary)all[name]);
	}
	
	/// <summary>
	/// Replaces the placed objects with the piece's entries, each filled from its entry. Objects with a preview get a
	/// preview box as a child; a route's points are marked by temporaries named after the actor's icon.
	/// </summary>
	public void Load(IDictionary piece){
		foreach (CustomInspector c in Objects) DestroyImmediate(((Component)c).gameObject);
		Objects.Clear();
		Selected = null;
		Piece = SerializedPiece.Create(piece);
		foreach (IDictionary entry in Piece.ObjectData){
			int id = int.Parse(entry["i"].ToString());
			Type t = ComponentFor(id, entry);
			if (t == null){
				Debug.LogWarning("No placement component for type " + id);
				continue;
			}
			GameObject g = new GameObject(t.Name);
			g.transform.parent = transform;
			CustomInspector c = (CustomInspector)g.AddComponent(t);
			// The preview box is made before the data is read, as Editor_Interactable resizes it when its size is read.
			ICustomPreview preview = c as ICustomPreview;
			GameObject box = null;
			if (preview != null){
				box = new GameObject("Preview");
				box.transform.SetParent(g.transform, false);
			}
			c.FillData(entry);
			Objects.Add(c);
			
			if (box != null){
				box.transform.localPosition = preview.PreviewPosition;
				box.transform.localScale = preview.PreviewScale;
			}
			IHavePoints route = c as IHavePoints;
			if (route != null){
				foreach (NodeInfo n in route.points){
					GameObject icon = new GameObject(route.IconName);
					icon.transform.position = n.position;
					c.AddTemporary(icon);
				}
			}
		}
	}
	
	/// <summary>
	/// The component whose TypeID_Static is id. Editor_Native and Editor_NativeWalker share 18, so an entry whose "p"
	/// is a route of nodes goes to the one with points.
	/// </summary>
	static Type ComponentFor(int id, IDictionary entry){
		IList p = entry["p"] as IList;
		bool isRoute = p != null && p.Count > 0 && p[0] is IDictionary;
		Type found = null;
		foreach (Type t in typeof(LevelEditor).Assembly.GetTypes()){
			if (t.IsInterface || !typeof(CustomInspector).IsAssignableFrom(t)) continue;
			PropertyInfo s = t.GetProperty("TypeID_Static", BindingFlags.Public | BindingFlags.Static);
			if (s == null || (int)s.GetValue(null) != id) continue;
			found = t;
			if (typeof(IHavePoints).IsAssignableFrom(t) == isRoute) break;
		}
		return found;
	}
	
	/// <summary>
	/// The piece with each object's ToDict and TypeID ("i"), "D" the OR of the objects' Dependancy (-1 is none), and
	/// the mask and difficulty as loaded.
	/// </summary>
	public IDictionary Save(){
		Piece.ObjectData = new List<object>();
		Piece.Dependancies = 0;
		foreach (CustomInspector c in Objects){
			IDictionary d = c.ToDict();
			d["i"] = c.TypeID;
			Piece.ObjectData.Add(d);
			if (c.Dependancy != -1) Piece.Dependancies |= c.Dependancy;
		}
		return Piece.ToDict();
	}
	
	void OnGUI(){
		foreach (CustomInspector c in Objects){
			IHandleCustom h = c as IHandleCustom;
			if (h != null) h.DrawTools(c == Selected);
		}
		if (Selected == null) return;
		GUI.BeginGroup(new Rect(5, 5, 220, Selected.RectHeight));
		Selected.DrawData();
		GUI.EndGroup();
	}
}
