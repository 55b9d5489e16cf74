/*
 * Editor component for a cache that holds a list of spawn groups, each with its own odds and a
 * list of prefab lookups, each lookup with its own spawn odds. DrawData draws buttons to rotate,
 * to add a group and to add an item to the selected group, then one button per group to select it,
 * then the selected group's fields. activeSpawn links those buttons with AddToCache and
 * RemoveCache, so an item can only be added once a group is selected. ToDict writes position,
 * rotation and the groups under "s". FillData appends the groups it reads to spawns instead of
 * replacing them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Editor_Cache : MonoBehaviour, IHandleCustom, ICustomPreview, CustomInspector {
	/// <summary>
	/// One spawn group, saved as a flat dictionary: every key other than "spawnOdds" is a prefab
	/// lookup mapped to that item's odds.
	/// </summary>
	public class Editor_CacheSpawn{
	
		public class CacheSpawn_Item{
			public string prefabLookup = "Prefabs/Collectables/Crystal";
			public float spawnOdds = 0.5f;
			public CacheSpawn_Item(){}
			/// <summary>
			/// Draws the lookup field, then an odds field 25 pixels lower, and returns the anchor
			/// moved down two rows so the caller can stack items. Text that does not parse as a
			/// float leaves spawnOdds unchanged.
			/// </summary>
			public Vector2 DrawData (Vector2 anchor)
			{
				prefabLookup = GUI.TextField(new Rect( anchor, new Vector2(150,20)), prefabLookup);
				anchor += Vector2.up * 25;
				
				GUI.Label(new Rect( anchor, new Vector2(75, 20)), "Spawn Odds");
				float o;
				if( float.TryParse(GUI.TextField(new Rect( anchor + Vector2.right * 80, new Vector2(75, 20) ), spawnOdds.ToString()), out o)){ spawnOdds = o; }
				
				anchor += Vector2.up * 25;
				
				return anchor;
			}
		}
		
		public float spawnOdds;
		public List<CacheSpawn_Item> items = new List<CacheSpawn_Item>();
		
		public Editor_CacheSpawn(){}
		
		public Vector2 DrawData( Vector2 anchor ){
			float f = 0.1f;
			GUI.Label( new Rect(anchor,new Vector2(105,20)), "Cache Spawn Odds" );
			if(float.TryParse( GUI.TextField( new Rect( anchor+new Vector2(110,0), new Vector2(40,20)), spawnOdds.ToString() ), out f )){ spawnOdds = f;}
			anchor += Vector2.up * 30;
			foreach (var item in items) {
				anchor = item.DrawData( anchor );
			}
			return anchor;
		}
		
		public void FillData(IDictionary dict){
			if (dict.Contains("spawnOdds")) spawnOdds = float.Parse(dict["spawnOdds"].ToString());
			
			// Every key except spawnOdds becomes a new item, which matches what ToDict writes.
			// Items are appended, so loading into an already filled group adds to its existing
			// items.
			foreach (string key  in dict.Keys) {
				if (key == "spawnOdds") continue;
				items.Add( new CacheSpawn_Item(){ spawnOdds = float.Parse(dict[key].ToString()), prefabLookup = key });
			}
		}
		
		public Hashtable ToDict(){
			Hashtable h = new Hashtable();
			h.Add( "spawnOdds", spawnOdds );
			
			foreach (var item in items) {
				// Keys must be unique, so items that share a lookup collapse to the first one's
				// odds: two Crystal items at 0.5 and 0.2 save as Crystal 0.5. Hashtable
				// enumeration has no set order, so items may reload in a different order.
				if (!h.ContainsKey(item.prefabLookup)) h.Add( item.prefabLookup, item.spawnOdds);
			}
			
			return h;
		}
	}
	
	/// <summary>
	/// The group whose fields are drawn and which AddToCache adds to; null means no group is
	/// selected.
	/// </summary>
	public Editor_CacheSpawn activeSpawn;
	
	public List<Editor_CacheSpawn> spawns = new List<Editor_CacheSpawn>();
	public List<UnityEngine.Object> Temporaries = new List<UnityEngine.Object>();
	
	public Editor_Cache(){}
	
	public void DrawTools(bool Selected){ }
	
	/// <summary>
	/// The preview sits at half its scale on X and Z (12 of 24) and half a unit up.
	/// </summary>
	public Vector3 PreviewPosition { get {return new Vector3(12, 0.5f, 12); } }
	public Vector3 PreviewScale { get { return new Vector3(12*2, 12*2, 12*2); } }
	public float RectHeight { get { return 25;} }
	public int Dependancy{ get { return 1024; } }
	public static int TypeID_Static{ get {return 21;} }
	public int TypeID{ get {return TypeID_Static;} }
	public virtual bool DrawData(){
		if (GUI.Button(new Rect(0, 5, 150, 20), "Rotate")) transform.Rotate(0, 90,0);
		if( GUI.Button( new Rect(0,30,70,20), "New Cache")){
			AddCache();
		}
		if( GUI.Button( new Rect(80,30,70,20), "Add To Cache")){
			AddToCache();
		}
		
		// Group buttons start below the fixed rows at y 5 and 30 and take 25 pixels each; the
		// selected group's fields are drawn under them.
		Vector2 anchor = new Vector2(0, 55);
		
		foreach (var item in spawns) {
			if( GUI.Button( new Rect( anchor, new Vector2( 150, 20 )), "Cache Spawn Data" )){
				SetActiveSpawn( item );
			}
			anchor += new Vector2(0, 25);
		}
		
		if (activeSpawn != null ){
			anchor = activeSpawn.DrawData( anchor );
		}
			
		return false;
	}
	
	public void AddCache(){
		
		spawns.Add( new Editor_CacheSpawn() );
	}
	
	/// <summary>
	/// With nothing selected, Remove(null) finds no entry, and only the selection is cleared.
	/// </summary>
	public void RemoveCache(){
		
		spawns.Remove( activeSpawn );
		activeSpawn = null;
	}
	
	public void AddToCache(){
		if (activeSpawn == null) return;
		activeSpawn.items.Add( new Editor_CacheSpawn.CacheSpawn_Item() );
	}
	
	public void SetActiveSpawn( Editor_CacheSpawn spawn ){
		activeSpawn = spawn;
	}
	
	public IDictionary ToDict(){
		Hashtable h = new Hashtable();
		h.Add( "p", new List<object>(){(int)transform.position.x, (int)transform.position.y, (int)transform.position.z});
		// The angle is truncated to int, so 90.0 saves as 90. "r" is left out at 0, and "s" is
		// left out when there are no groups.
		if (transform.eulerAngles.y != 0) h.Add("r", (int)transform.eulerAngles.y);
		if (spawns.Count > 0 )
		{
			var cacheSpawns = new List<object>();
			foreach (var item in spawns) {
				cacheSpawns.Add( item.ToDict() );
			}
			h.Add( "s", cacheSpawns);
		}
		
		return h;
	}
	public void FillData(IDictionary dict){
		if( dict.Contains("p") ){
			var pos = (List<object>)dict["p"];
			transform.position = new Vector3(float.Parse(pos[0].ToString()), float.Parse(pos[1].ToString()), float.Parse(pos[2].ToString()));
		}
		
		if (dict.Contains("r")) transform.eulerAngles = new Vector3(0, float.Parse( dict["r"].ToString() ), 0);
		
		if( dict.Contains("s") ){
			// Groups are parsed into a separate list and then appended, so groups already in
			// spawns stay.
			var allSpawns = (List<object>)dict["s"];
			var sp = new List<Editor_CacheSpawn>();
			for (int i = 0 ; i < allSpawns.Count; i ++ ){
				var p = (IDictionary)allSpawns[i];
				var o = new Editor_CacheSpawn();
				o.FillData( p );
				sp.Add( o );
			}
			foreach (var item in sp) {
				spawns.Add( item );
			}
		}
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
