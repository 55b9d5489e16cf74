/*
 * Resolves a colour entry for a mesh part from a key made of land id, flavour and the initial key,
 * with a fallback key and then a "Not Found" item if neither resolves. It then stages the mesh
 * load through AsyncMeshLoader and puts a shared material copy on the renderer. Material copies
 * come from the reference-counted MaterialManager, keyed by shader name, lookup key and shadow
 * tint, so parts with the same key share one instance. Whenever InitalKey differs from the cached
 * _Key, OnUpdate releases the held mesh and material before looking up again. Material destruction
 * is deferred one frame through a coroutine, and only entries still at zero references are
 * destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LG_V3;
using UnityEngine;


/// <summary>
/// subMaterial... so.. we can change some shader colors
/// Copies Texture and Up As Needed
/// </summary>
[SelectionBase][ExecuteInEditMode]
public class VertexColorSub : MonoBehaviour, IReBound
{
	#region UniversalRef
	/// <summary>
	/// The count starts at 1 because an entry is only built for the GetItem call that creates it.
	/// </summary>
	public class ItemSub<T>
	{
		public int references;
		public T Object;
		public ItemSub(T Object)
		{
			this.Object = Object;
			references = 1;
		}
	}
	public class RefManager<T> where T : UnityEngine.Object
	{
		public delegate T Create(T Base, object sender);
		public delegate string GetKey(T Base, string Key);
		Create CreateObj = (T t, object s) => { return (T)(object)null; };
		public GetKey GenerateKey = (T t, string a) => { return string.Empty; };
		Dictionary<string, ItemSub<T>> TempItems = new Dictionary<string, ItemSub<T>>();
		List<string> CleaningKeys = new List<string>();
		public RefManager(Create c, GetKey k)
		{
			CreateObj = c;
			GenerateKey = k;
		}
		
		/// <summary>
		/// An empty generated key returns null and counts nothing. A new key creates an object with
		/// count 1, a live entry gains one count, and an entry whose object was destroyed is
		/// rebuilt with its count reset to 1. Callers keep the returned key and pass it to Release
		/// once for each non-null result.
		/// </summary>
		public T GetItem(T Base, string Readkey, object sender, out string key)
		{
			key = GenerateKey(Base, Readkey);
			if (key == string.Empty)
				return null;
			if (!TempItems.ContainsKey(key))
			{
				TempItems.Add(key, new ItemSub<T>(CreateObj(Base, sender)));
			}
			else if (!TempItems[key].Object)
			{
				TempItems[key].Object = CreateObj(Base, sender);
				TempItems[key].references = 1;
			}
			else
			{
				TempItems[key].references++;
			}

			return TempItems[key].Object;
		}
		/// <summary>
		/// The cleanup coroutine starts only when the queue goes from empty to one key, so every
		/// release that reaches zero within the same frame shares a single cleanup pass.
		/// </summary>
		public void Release(string key)
		{
			if (string.IsNullOrEmpty(key))
				return;
			if (TempItems.ContainsKey(key))
			{
				TempItems[key].references--;
				if (TempItems[key].references == 0)
				{
					CleaningKeys.Add(key);
					if (CleaningKeys.Count == 1)
					{
						DORBEDEX_Tools.LevelPump.StartCoroutine(WaitForUnload());
					}
				}
			}
		}
		IEnumerator WaitForUnload()
		{
			yield return 0;
			DestoryUnused();
		}
		/// <summary>
		/// The zero check is repeated because GetItem may have taken the key again after it was
		/// queued. Such entries are left alone and simply drop out of the cleared queue.
		/// </summary>
		public void DestoryUnused()
		{
			for (int i = 0; i < CleaningKeys.Count; i++)
			{
				if (TempItems.ContainsKey(CleaningKeys[i]))
				{
					if (TempItems[CleaningKeys[i]].references == 0)
					{
						DORBEDEX_Tools.INT_Destroy(TempItems[CleaningKeys[i]].Object);
						TempItems.Remove(CleaningKeys[i]);
					}
				}
			}
			CleaningKeys.Clear();
		}
	}
	#endregion
	public static RefManager<Material> MaterialManager = new RefManager<Material>(
		CreateMaterial,
		GenerateMatKey);
	/// <summary>
	/// Example: shader "Custom/X" and key "atlas1" with no _ShadowTint give "Custom/X_atlas1_None".
	/// A shadow tint of (0.5, 0.25, 0) gives "Custom/X_atlas1_0.5|0.25|0". A missing material or
	/// shader returns empty, which makes GetItem return null.
	/// </summary>
	static string GenerateMatKey(Material Base, string Key)
	{
		if (!Base || !Base.shader)
			return string.Empty;
		// shadow Color change lead key
		var ShadowCol = "None";
		if(Base.HasProperty("_ShadowTint"))
		{
			var color = Base.GetColor("_ShadowTint");
			ShadowCol = string.Join("|", new string[]{ color.r.ToString(),color.g.ToString(),color.b.ToString()});
		}
		return string.Join("_", new string[]{ Base.shader.name, Key, ShadowCol});
	}
	/// <summary>
	/// The copy starts with _Tint set to white and the texture scale at 1,1, whatever the base
	/// material holds.
	/// </summary>
	static Material CreateMaterial(Material Base, object sender)
	{
		var toReturn = new Material(Base);
		toReturn.SetColor("_Tint", Color.white);
		toReturn.name = Base.name;
		toReturn.mainTextureScale = new Vector2(1, 1);
		return toReturn;
	}
	
	[HideInInspector]
	public Material MaterialRef;			// we need to find on our own, it can be a instance (if not find)
											// if instance just use as is

	public string MeshRefPath;				// the Mesh reference
	public string MeshRefSubMesh;			// the submesh name
	public static Action OnFlavorChange=() => {};
	static int _CurrentFlavor = int.MinValue;
	public static int ReadCurrentFlavor { get { return _CurrentFlavor; } }
	/// <summary>
	/// The setter discards its value. The getter asks the current character for the flavour of the
	/// current level's land on every read.
	/// </summary>
	public static int CurrentFlavor {
		get
		{
			return CharacterManager.CurrentCharacter.FlavorFor(LevelGenerator.CurrentLevelData.LandID);
		}
		set { }
	}

	static string _CurrentFlavorName = string.Empty;
	public static string CurrentFlavorName
	{
		get
		{
			// The first computed value is cached here and is not computed again while the field is
			// non-empty.
			if (_CurrentFlavorName == string.Empty)
				_CurrentFlavorName = CurrentFlavor.ToString();
			return _CurrentFlavorName;
		}
	}

	static string _LandID = string.Empty;	// as in L01 (last two chars of landID)
	public static string ReadLandID { get { return _LandID; } }
	/// <summary>
	/// The first four characters of the level's LandID are dropped, so "Land01" gives "01". An
	/// empty or null LandID gives "01".
	/// </summary>
	public static string LandID
	{
		get
		{
			if (string.IsNullOrEmpty(LevelGenerator.CurrentLevelData.LandID))
				return "01";
			return LevelGenerator.CurrentLevelData.LandID.Substring(4);
		}
		set { }
	}

	public string InitalKey;
	public string Fallback;
	public bool debug;

	string _Key = "--------"; // read only
	internal bool DoUv = true;
	public string TextureName = String.Empty;
	public string ForcedName = string.Empty;

	
	// Prev Manager
	
	internal Mesh InstanceMesh;
	internal string InstanceMeshKey;
	internal string InstanceMaterialKey;
	internal Material InstanceMaterial;

	public string _ReadKey = string.Empty;
	/// <summary>
	/// The tint is appended as byte components, so "L01_F2_Hair" with white gives "L01_F2_Hair
	/// 255:255:255:255". HandleTextures uses this in a material key, so differently tinted parts
	/// get separate material instances.
	/// </summary>
	public string ReadKey
	{
		get
		{
			return _ReadKey + " " +
				string.Join(":", new string[] {
					Tint.r.ToString(),
					Tint.g.ToString(),
					Tint.b.ToString(),
					Tint.a.ToString()
				});
		}
	}

	[SerializeField] Color32 _Tint = Color.white;
	internal ColorDataManager.Item CurrentItem;
	public ColorDataManager.Item CDMItem
	{
		get
		{
			return CurrentItem;
		}
	}
	public Color32 Tint
	{
		get
		{
			return _Tint;
		}
		// Resetting _Key to dashes makes OnUpdate's comparison fail, so the new tint forces a full
		// release and reload.
		set
		{
			_Tint = value;
			_Key = "------";
			OnUpdate();
		}
	}

	#region UnityFuncs
	/// <summary>
	/// Every child object is destroyed when the component wakes.
	/// </summary>
	void Awake()
	{
		// since hiding technically can be an issue....
		// otherwise, leave those children alone
		foreach (Transform child in transform)
		{
			DORBEDEX_Tools.INT_Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// Gets the 'bounds' for the mesh, so character looks how she'll be acting
	/// </summary>
	/// <param name="b"></param>
	/// <returns></returns>
	public bool CalcRebound( out Bounds b)
	{
		if (string.IsNullOrEmpty(MeshRefPath))
		{
			Debug.LogError("Missing Material Reference " + gameObject.name);
			b = new Bounds();
			return false;
		}
		var mesh = AsyncMeshLoader.GetMesh(MeshRefPath, AsyncMeshLoader.FromSub(this), true);
		b = mesh.bounds;

		return true;
	}

	/// <summary>
	/// Dirty Check Update... Used both in Editor and Play, since play also
	///  can do customize the shader
	///  
	///  Outsiders should call us to swap
	/// </summary>
	public virtual void UpdateEditor()
	{
		_Key = "-----";
		OnUpdate();
	}

	/// <summary>
	/// Locks the existing renderer against inspector edits. For non-skinned objects it first adds a
	/// MeshRenderer and MeshFilter if they are missing.
	/// </summary>
	void ChangeRendererHideFlags()
	{
		if (GetComponent<SkinnedMeshRenderer>())
		{
			gameObject.GetComponent<SkinnedMeshRenderer>().hideFlags = HideFlags.NotEditable;
		}
		else
		{
			var r = gameObject.GetComponent<MeshRenderer>();
			if(!r)
				r = gameObject.AddComponent<MeshRenderer>();
			r.hideFlags = HideFlags.NotEditable;
			var m = gameObject.GetComponent<MeshFilter>();
			if(!m)
				m = gameObject.AddComponent<MeshFilter>();
			m.hideFlags = HideFlags.NotEditable;
		}
	}

	void OnEnable()
	{
		OnUpdate();
	}
	/// <summary>
	/// Resetting _Key means the next OnEnable call to OnUpdate reloads everything that was released
	/// here.
	/// </summary>
	void OnDisable()
	{
		_Key = "-----";
		if(debug)Debug.Log("Do Release " + InstanceMaterial + ":" + InstanceMesh);
		if (InstanceMesh)
		{
			AsyncMeshLoader.ReleaseMesh(MeshRefPath, AsyncMeshLoader.FromSub(this));
			InstanceMesh = null;
		}
		if (InstanceMaterial)
		{
			MaterialManager.Release(InstanceMaterialKey);
			InstanceMaterial = null;
		}
	}
	void SetItemData(ColorDataManager.Item i)
	{
		CurrentItem = i;
		// CurrentItem is stored even when no material or texture source exists and nothing else
		// happens.
		if (!MaterialRef || (! MaterialRef.mainTexture && string.IsNullOrEmpty(TextureName)) )
			return;
		SetMeshColor();
		var mr = GetComponent<Renderer>();
		if (mr)
		{
			HandleTextures(i, mr);
		}

		if(debug) Debug.Log(i.LastFullNameSearch + ":" + i.HasColor + ":" + i.HasTexture + ":" + mr + ":" + mr.sharedMaterial, this);
	}


	public void ForceUpdate()
	{
		_Key = "-----";
		OnUpdate();
	}
	/// <summary>
	/// Releasing before the new lookup matters when the key is unchanged. The count drops to 0 and
	/// the key is queued, then GetItem raises it to 1 before the deferred pass, so the same
	/// material survives.
	/// </summary>
	public virtual void OnUpdate()
	{
		if (InitalKey != _Key)
		{
			if(debug)Debug.Log("Do Update " + InstanceMaterial + ":" + InstanceMesh, this);
			UnSub(_ReadKey);
			if (InstanceMesh)
			{
				AsyncMeshLoader.ReleaseMesh(MeshRefPath, AsyncMeshLoader.FromSub(this));
				InstanceMesh = null;
			}
			if (InstanceMaterial)
			{
				MaterialManager.Release(InstanceMaterialKey);
				InstanceMaterial = null;
			}

			_Key = InitalKey;
			// use the direct data we have for now
			_ReadKey = "L" + LandID;
			DoKey(ref _ReadKey, _Key, Fallback);
		}
	}

	public void UnSub(string key)
	{
	}
	public void Sub(string Key)
	{
	}
	
	/// <summary>
	/// Example: LandID "01", flavour 2 and Initial "Hair" give "L01_F2_Hair". A ForcedName of
	/// "Boss" gives "Boss_" followed by the InitalKey field rather than the Initial parameter.
	/// GetItem writes its resolved name back into key, and that key is subscribed before the item
	/// is applied.
	/// </summary>
	public void DoKey(ref string key, string Initial, string FallBack)
	{
		if (!string.IsNullOrEmpty(ForcedName))
		{
			key = ForcedName + "_" + InitalKey;
		}
		else
		{

			key += "_F" + CurrentFlavor + "_" + Initial;
		}
		if(debug)Debug.Log(CurrentFlavor);

		ColorDataManager.Item item;
		if (ColorDataManager.GetItem(key, out item, out key, true))
		{
			Sub(key);
			SetItemData(item);
		}
		else
		{
			if(debug)Debug.Log("Could not find " + key);
			
			key = FallBack;
			// Try Fallback
			if (ColorDataManager.GetItem(key, out item, out key, true))
			{
				Sub(key);
				SetItemData(item);
			}
			// agh then
			else
			{
				SetItemData(new ColorDataManager.Item("Not Found"));
				if(debug)Debug.Log("Could not find " + key);
			}
		}
	}

	void SetMaterialAtlasRef(Renderer mr, Texture t, string Key)
	{
		if (!mr)
			return;

		// The material key is built from the atlas name alone, so every part drawing from one
		// atlas with the same shader and shadow tint shares a single material.
		mr.sharedMaterial = InstanceMaterial = MaterialManager.GetItem(MaterialRef, Key, this, out InstanceMaterialKey);
		if(debug) Debug.Log(InstanceMaterialKey);
		InstanceMaterial.mainTexture = t;
	}

	/// <summary>
	/// Textures come from the first source present: the item's AtlasLookup, then a TextureName in
	/// "atlas_name" form, then the material's own texture name if it splits into two parts and the
	/// atlas knows it. Atlas callbacks that deliver no texture or no instance change nothing.
	/// </summary>
	public virtual void HandleTextures(ColorDataManager.Item i, Renderer mr)
	{
		if(!MaterialRef)
			return;

		if(debug)Debug.Log(i.AtlasLookup);
		if (i.AtlasLookup != String.Empty)
		{
			var split = i.AtlasLookup.Split('_');
			AtlasManager.GetData(ref split[0], ref split[1], (Texture t, AtlasManager.AtlasInstance ai) =>
			{
				if (t == null || ai == null)
					return;

				SetMaterialAtlasRef(mr, t, split[0]);
			});
		}
		else if (TextureName != string.Empty)
		{
			// might be a atlas ref? atlas_name
			var split = TextureName.Split('_');
			if (split.Length == 2)
			{
				AtlasManager.GetData(ref split[0], ref split[1], (Texture t, AtlasManager.AtlasInstance ai) =>
				{
					if (t == null || ai == null)
						return;

					SetMaterialAtlasRef(mr, t, split[0]);
				});
			}
		}
		else if (MaterialRef.mainTexture != null)
		{
			string[] split = MaterialRef.mainTexture.name.Split('_');
			// old style names?
			if (split.Length == 2 && AtlasManager.HasData(split[0], split[1]))
			{
				AtlasManager.GetData(ref split[0], ref split[1], (Texture t, AtlasManager.AtlasInstance ai) =>
				{
					if (t == null || ai == null)
						return;

					SetMaterialAtlasRef(mr, t, split[0]);
				});
			}
			else
			{
				// The fallback case keeps the base texture and keys the copy by the tinted ReadKey
				// plus the texture name.
				mr.sharedMaterial = InstanceMaterial = MaterialManager.GetItem(MaterialRef, ReadKey + "_" + MaterialRef.mainTexture.name, this, out InstanceMaterialKey);
			}
		}
	}
	public bool InstantLoad = false;

	public void SetMeshColor()
	{

		// The mesh arrives through the SetMesh callback, either at once or later depending on
		// InstantLoad.
		AsyncMeshLoader.AddToStaging(MeshRefPath, AsyncMeshLoader.FromSub(this), (Mesh m)=> { SetMesh(m); }, InstantLoad);
	}
	
	public virtual void SetMesh(Mesh m)
	{
		// A destroyed component compares false, so a mesh that arrives after destruction is
		// released again instead of being assigned.
		if (!this)
		{
			AsyncMeshLoader.ReleaseMesh(MeshRefPath, AsyncMeshLoader.FromSub(this));
			return;
		}
		if(debug)Debug.Log(m.name + ":" + m);
		var skin = GetComponent<SkinnedMeshRenderer>();
		if (skin)
		{
			InstanceMesh = m;
			skin.sharedMesh = InstanceMesh;
		}
		else
		{
			var mr = gameObject.GetComponent<MeshRenderer>();
			if (!mr)
				mr = gameObject.AddComponent<MeshRenderer>();
			var mf = gameObject.GetComponent<MeshFilter>();
			if (!mf)
				mf = gameObject.AddComponent<MeshFilter>();

			InstanceMesh = m;
			// nothing to be done about matching MR / MF here
			mf.sharedMesh = InstanceMesh;
		}
	}
	#endregion
}
