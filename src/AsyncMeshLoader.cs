/*
 * Loads a mesh from a Resources prefab and clones it. It paints every vertex of the clone with one
 * tinted colour and can remap its UVs into an atlas rectangle. Each result is cached under the
 * resource path plus the key's ReadKey, with a reference count. GetMesh and instant requests load
 * the prefab synchronously. While IsStaging is true, requests are grouped per resource and served
 * when the RunStaging coroutine finishes loading that resource asynchronously. Both paths build
 * through CreateAndCache; ReleaseMesh lowers counts and Clean destroys entries whose count is
 * exactly zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class AsyncMeshLoader
{
	/// <summary>
	/// Describes one coloured variant of a mesh; ReadKey is its cache identity and is always
	/// combined with a resource path.
	/// </summary>
	public struct MeshKeyData
	{
		public string ReadKey;
		public string SubMesh;
		public string Tex;
		public Color Tint;
		public ColorDataManager.Item item;
		public bool DoUv;

		public MeshKeyData ( ColorDataManager.Item item, string Texture, Color tint, string SubMesh, bool DoUv )
		{
			this.item = item;
			this.SubMesh = SubMesh;
			this.DoUv = DoUv;

			// Tex prefers the item's AtlasLookup over the Texture argument, but ReadKey below is
			// built from Texture, not from Tex.
			if ( item != null && !string.IsNullOrEmpty( item.AtlasLookup ) )
				Tex = item.AtlasLookup;
			else if ( Texture != string.Empty )
				Tex = Texture;
			else
				Tex = string.Empty;

			Tint = tint;

			// Only red, green and blue enter the key, so alpha does not split the cache: with no
			// item, Texture "wood", tint (1, 0.5, 0) and SubMesh "Trunk", the key is
			// "wood_1|0.5|0_Trunk".
			string Tints = string.Join( "|", new string[] { tint.r.ToString(), tint.g.ToString(), tint.b.ToString() } );

			if ( item != null )
				ReadKey = string.Join( "_", new string[] { item.LastFullNameSearch, Texture, Tints, SubMesh } );
			else
				ReadKey = string.Join( "_", new string[] { Texture, Tints, SubMesh } );
		}

	}

	/// <summary>
	/// A cached clone and the number of holders counted for it; Clean destroys it when the count is
	/// 0.
	/// </summary>
	private class MeshInstance
	{
		public Mesh m;
		public int Refs;
	}



	private class StagingItem
	{
		public string Recource;


		/// <summary>
		/// Holds one entry per distinct ReadKey.
		/// </summary>
		private List<StagingItemCallback> Callbacks = new List<StagingItemCallback>();

		/// <summary>
		/// A request whose ReadKey is already queued is merged into that entry's delegate, so all
		/// merged handlers receive the same mesh from a single CreateAndCache call.
		/// </summary>
		public void AddToCallback(MeshKeyData key, System.Action<Mesh> OnLoad )
		{
			for ( int i = 0; i < Callbacks.Count; i++ )
			{	if (Callbacks[i].key.ReadKey == key.ReadKey)
				{	Callbacks[i].OnLoad += OnLoad;
					return;
				}
			}

			Callbacks.Add(new StagingItemCallback()
			{ key = key, OnLoad = OnLoad});
		}

		/// <summary>
		/// Builds each queued key's mesh from the loaded prefab, then empties the list so a second
		/// run does nothing.
		/// </summary>
		public void RunCallBacks(GameObject Base, string resource)
		{
			for ( int i = 0; i < Callbacks.Count; i++ )
			{
				if ( Callbacks[i] == null )
					continue;

				if ( Callbacks[i].OnLoad != null )
					Callbacks[i].OnLoad.Invoke( AsyncMeshLoader.CreateAndCache( Base, resource, Callbacks[i].key ) );
			}

			Callbacks.Clear();
		}


		private class StagingItemCallback
		{
			public MeshKeyData key;

			public System.Action<Mesh> OnLoad;

		}
	}

	/// <summary>
	/// When false, AddToStaging serves every request immediately instead of queueing it.
	/// </summary>
	public static bool IsStaging = false;

	static List<StagingItem> Staging = new List<StagingItem>();
	static Dictionary<string, MeshInstance> MeshLookup = new Dictionary<string, MeshInstance>();

	/// <summary>
	/// A live cached mesh is returned at once; otherwise the prefab is loaded synchronously and
	/// cloned. Returns null if the prefab is missing or the sub-mesh is not found.
	/// </summary>
	public static Mesh GetMesh( string resource, MeshKeyData Key, bool AutoRelease = false )
	{
		string fname = resource + Key.ReadKey;

		if ( MeshLookup.ContainsKey( fname ) )
		{
			// Unity's bool test fails for a destroyed mesh, so a stale entry falls through to a
			// reload, and CreateAndCache overwrites it.
			if ( MeshLookup[fname].m )
			{

				if ( !AutoRelease )
					MeshLookup[fname].Refs++;

				return MeshLookup[fname].m;
			}
		}

		InstantLoad( resource, delegate ( GameObject m ) { CreateAndCache( m, resource, Key ); } );

		if ( MeshLookup.ContainsKey( fname ) )
		{	if ( AutoRelease )
				MeshLookup[fname].Refs = 0;

			return MeshLookup[fname].m;
		}
		return null;
	}

	/// <summary>
	/// If the prefab cannot be loaded, OnLoad never runs and the caller's second lookup finds
	/// nothing.
	/// </summary>
	static void InstantLoad( string resource, System.Action<GameObject> OnLoad )
	{
		var rr = Resources.Load<GameObject>( resource );

		if ( !rr )
			return;

		OnLoad.Invoke( rr as GameObject );
		rr = null;
	}
	/// <summary>
	/// Only decrements the count; destruction waits for Clean. Unknown keys are ignored.
	/// </summary>
	public static void ReleaseMesh( string resource, MeshKeyData key )
	{
		string mName = resource + key.ReadKey;

		if ( MeshLookup.ContainsKey( mName ) )
			MeshLookup[mName].Refs--;

	}

	public static void Clean()
	{
		// Keys are collected first because removing from a Dictionary while enumerating it throws.
		List<string> meshs = new List<string>();
		foreach ( var v in MeshLookup )
		{
			if ( v.Value.Refs == 0 )
			{	LBF_Tools.INT_Destroy( v.Value.m );
				meshs.Add( v.Key );
			}
		}

		for ( int i = 0; i < meshs.Count; i++ )
			MeshLookup.Remove( meshs[i] );
	}

	/// <summary>
	/// Depth-first search for the first mesh named mesh, checking MeshFilter before
	/// SkinnedMeshRenderer. Only childless nodes are inspected; the root is inspected only when it
	/// has no children.
	/// </summary>
	static Mesh LookForSubMesh( Transform t, string mesh )
	{
		if ( t.childCount > 0 )
		{
			foreach ( Transform x in t )
			{
				if ( x.childCount > 0 )
				{	Mesh am = LookForSubMesh( x, mesh );
					if ( am )
						return am;
				}
				else
				{
					MeshFilter f = x.GetComponent<MeshFilter>();
					if ( f && f.sharedMesh.name == mesh )
						return f.sharedMesh;

					SkinnedMeshRenderer r = x.GetComponent<SkinnedMeshRenderer>();
					if ( r && r.sharedMesh.name == mesh )
						return r.sharedMesh;
				}
			}
		}
		else if ( t )
		{	MeshFilter f = t.GetComponent<MeshFilter>();
			if ( f && f.sharedMesh.name == mesh )
				return f.sharedMesh;

			SkinnedMeshRenderer r = t.GetComponent<SkinnedMeshRenderer>();
			if ( r && r.sharedMesh.name == mesh )
				return r.sharedMesh;
		}

		return null;
	}

	static Mesh CreateAndCache( GameObject Base, string resource, MeshKeyData key )
	{
		string mName = resource + key.ReadKey;

		if ( MeshLookup.ContainsKey( mName ) )
		{
			if ( MeshLookup[mName].m )
			{ MeshLookup[mName].Refs++;
				return MeshLookup[mName].m;
			}
		}

		Mesh m = null;

		// Without a SubMesh, the prefab root's own MeshFilter supplies the mesh.
		if ( !string.IsNullOrEmpty( key.SubMesh ) )
		{	m = LookForSubMesh( Base.transform, key.SubMesh );
		}
		else
		{
			m = Base.GetComponent<MeshFilter>().sharedMesh;
		}

		if ( m == null )
		{ return null;
		}

		// The clone is edited so the shared asset stays unchanged; it takes the prefab's name.
		var mo = UnityEngine.Object.Instantiate( m );
		mo.name = Base.name;
		Color32[] Colors = mo.colors32;

		// Meshes without vertex colours get a fresh array, one entry per vertex.
		if ( Colors == null || Colors.Length == 0 )
		{
			Colors = new Color32[mo.vertexCount];
		}

		string[] Tonkens = new string[2];

		// Tex is split on '_'; only exactly two parts trigger the atlas step, so "Props_Barrel"
		// gives "Props" and "Barrel", while "A_B_C" is skipped.
		if ( !string.IsNullOrEmpty( key.Tex ) )
		{	Tonkens = key.Tex.Split( '_' );
		}
		else
			Tonkens = new string[] { };

		if ( Tonkens.Length == 2 )
		{
			AtlasManager.GetData( ref Tonkens[0], ref Tonkens[1], delegate ( Texture tex, AtlasManager.AtlasInstance ai )
			{
				if ( tex == null || ai == null || mo == null )
					return;

				if ( key.DoUv )
				{
					Vector2[] uvs = mo.uv;
					bool abit = false;
					for ( int i = 0; i < uvs.Length; i++ )
					{
						// Out-of-range UVs are still remapped and only logged. Each UV maps into
						// the atlas rectangle: with x 0.5 and width 0.25, u 0.4 becomes 0.6.
						if ( uvs[i].x > 1 || uvs[i].x < 0 || uvs[i].y > 1 || uvs[i].y < 0 )
							abit = true;
						uvs[i].x = uvs[i].x * ai.Size.width + ai.Size.x;
						uvs[i].y = uvs[i].y * ai.Size.height + ai.Size.y;
					}
					if ( abit )
						Debug.Log( "Outside Bounds! " + mo.name );

					mo.uv = uvs;
				}
			} );
		}

		// The base is the item's colour if it has one, otherwise white. It is multiplied per
		// channel by Tint, then converted to bytes: white times (1, 0.5, 0, 1) gives about (255,
		// 128, 0, 255).
		Color32 Full = (key.item != null && key.item.HasColor ? key.item.Color : Color.white) * key.Tint;

		for ( int i = 0; i < Colors.Length; i++ )
			Colors[i] = Full;

		mo.colors32 = Colors;

		// A stale entry is reused, and its count is reset to 1 for this caller.
		if ( MeshLookup.ContainsKey( mName ) )
		{
			MeshLookup[mName].m = mo;
			MeshLookup[mName].Refs = 1;
		}
		else
			MeshLookup.Add( mName, new MeshInstance() { m = mo, Refs = 1 } );

		return mo;
	}

	public static void AddToStaging( string resource, MeshKeyData Key, System.Action<Mesh> OnLoad, bool instant = false )
	{
		// Immediate requests go through GetMesh, so they are counted like any other.
		instant = instant || !IsStaging;

		if ( instant )
		{
			OnLoad.Invoke( GetMesh( resource, Key ) );
			return;
		}

		// Requests for the same resource share one staging item, so the prefab is loaded once.
		for ( int i = 0; i < Staging.Count; i++ )
		{
			if ( Staging[i].Recource == resource )
			{
				Staging[i].AddToCallback( Key, OnLoad );
				return;
			}
		}

		StagingItem si = new StagingItem() { Recource = resource };
		si.AddToCallback( Key, OnLoad );

		Staging.Add( si );
	}

	/// <summary>
	/// Loads the staged resources one after another, yielding until each load completes.
	/// Staging.Count is reread on every pass, so items appended meanwhile are also served. If a
	/// load fails, its callbacks are never invoked and are dropped by the final Clear.
	/// </summary>
	public static IEnumerator RunStaging()
	{
		for ( int i = 0; i < Staging.Count; i++ )
		{
			if ( string.IsNullOrEmpty( Staging[i].Recource ) )
				continue;

			ResourceRequest rr = Resources.LoadAsync<GameObject>( Staging[i].Recource );

			yield return rr;

			if ( !rr.asset )
				continue;

			Staging[i].RunCallBacks( rr.asset as GameObject, Staging[i].Recource );
			// Marks the item served, so later AddToStaging calls for this resource start a new
			// item.
			Staging[i].Recource = null;

			rr = null;

		}

		yield return 0;

		// Unloads assets nothing references any more, then logs the total runtime size of all
		// cached meshes.
		Resources.UnloadUnusedAssets();

		int bytes = 0;

		foreach ( var kv in MeshLookup )
		{	bytes+= UnityEngine.Profiler.GetRuntimeMemorySize( kv.Value.m );
		}

		Debug.Log( "Mesh Memory " + bytes);

		Staging.Clear();
	}

	/// <summary>
	/// Builds a key from a VertexColorSub's current item, texture, tint, sub-mesh and UV flag.
	/// </summary>
	public static MeshKeyData FromSub( VertexColorSub v )
	{
		return new MeshKeyData( v.CurrentItem, v.TextureName, v.Tint, v.MeshRefSubMesh, v.DoUv );
	}

}
