using System;
using System.Collections;
using System.Collections.Generic;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;

public class AssetCatalogProgressEvent
{
	public AssetCatalogDefinition target;
	public float progress;
}
public class AssetCatalogDefinitionEvent
{
	public AssetCatalogDefinition target;
}

public static class AssetCatalog
{
	public static string path = Application.dataPath+"/Resources/AssetCatalogDefintions.txt";
	public  delegate void AssetCatalogProgressEventListener(AssetCatalogProgressEvent e);
	public  delegate void AssetCatalogDefinitionEventListener(AssetCatalogDefinitionEvent e);
	public  static event AssetCatalogProgressEventListener                     OnProgressStart;
	public  static event AssetCatalogProgressEventListener                     OnProgress;
	public  static event AssetCatalogProgressEventListener                     OnProgressEnd;	
	public  static event AssetCatalogProgressEventListener                     OnAssetProgressStart;
	public  static event AssetCatalogProgressEventListener                     OnAssetProgress;
	public  static event AssetCatalogProgressEventListener                     OnAssetProgressEnd;
	public  static event AssetCatalogDefinitionEventListener 			       OnInstantiated;
	public  static event AssetCatalogDefinitionEventListener 			       OnDestroyed;

	private static List<AssetCatalogDefinition> _definitions = new List<AssetCatalogDefinition>();
	private static bool _isLoading = false;
	private static bool _isInitialized = false;
	
	/// <summary>
	/// Must be called before the Instantiate function is called; this will be called automatically if using Instantiate
	/// </summary>
	public static void InitializeInstant()
	{
		var _init = Initialize();
		while(_init.MoveNext()){}
	}
	
	public static IEnumerator Initialize()
	{
		if(_isLoading){ yield break; }
		if(_isInitialized){ yield break; }
		
		_isLoading = true;
		_isInitialized = false;
		
		if(OnProgressStart != null) OnProgressStart( new AssetCatalogProgressEvent(){ progress=0f } );
		
		float progress = 0;
		
		_definitions = _Read(); 
		int c = -1;
		float step = 1/((float)_definitions.Count);
		
		foreach(AssetCatalogDefinition definition in _definitions)
		{
			c++;
			
			ResourceRequest request = Resources.LoadAsync(definition.resourcePath);
			
			if(OnAssetProgressStart != null) OnAssetProgressStart( new AssetCatalogProgressEvent(){ target=definition, progress=0f } );
			yield return new AsyncOperationEO(request, c*step, step);
			
			progress+=(1f);
			if(OnProgress != null) OnProgress( new AssetCatalogProgressEvent(){ target=definition, progress=progress/(float)_definitions.Count } );
			
			definition.asset = request.asset;
			if(!definition.asset)
			{
				Debug.LogError(string.Format("Failed to load {0} at path {1}", definition.label, definition.resourcePath));
			}
			
			if(OnAssetProgressEnd != null) OnAssetProgressEnd( new AssetCatalogProgressEvent(){ target=definition, progress=1f } );
		}
		
		if(OnProgressEnd != null) OnProgressEnd( new AssetCatalogProgressEvent(){ progress=1f } );
		
		_isInitialized = true;
		_isLoading = false;
		
		SmashableColorLink.Import();
		SmashablePrefabLink.Import();
	}
	
	
	private static bool _IsNullOrDuplicated(string label, List<AssetCatalogDefinition> definitions)
	{
		if(definitions == null || definitions.Count == 0)
		{
			Debug.LogError(string.Format("A definition with the label \"{0}\" could not be found in the asset pool.",label));
			return true;
		}
		if(definitions.Count != 1)
		{
			Debug.LogError(string.Format("Multiple definitions with the label \"{0}\" were found in the asset pool.  Update the asset catalog with a unique label to correct this error.",label));
			return true;
		}
		return false;
	}


	
	/// ///////////////////////////////////
	/// 
	/// Instantiator
	/// 
	/// ///////////////////////////////////
	
	public static GameObject Instantiate(string label, float overrideTime = -1)
	{
		return Instantiate(label, null, Vector3.zero, Quaternion.identity, Vector3.one, false, 0, -1, overrideTime);
	}
	public static GameObject Instantiate(string label, Vector3 position, float overrideTime = -1)
	{
		return Instantiate(label, null, position, Quaternion.identity, Vector3.one, false, 0, -1, overrideTime);
	}
	public static GameObject Instantiate(string label, Vector3 position, Quaternion rotation, float overrideTime = -1)
	{
		return Instantiate(label, null, position, rotation, Vector3.one, false, 0, -1, overrideTime);
	}
	public static GameObject Instantiate(string label, Transform parent, int layer, float overrideTime = -1)
	{
		return Instantiate(label, parent, Vector3.zero, Quaternion.identity, Vector3.one, true, layer, -1, overrideTime);
	}
	public static GameObject Instantiate(string label, Vector3 position, Quaternion rotation, Vector3 scale, bool isLocal, int layer, float overrideTime = -1)
	{
		return Instantiate(label, null, position, rotation, scale, isLocal, layer, -1, overrideTime);
	}
	public static GameObject Instantiate(string label, Transform parent, Vector3 position, Quaternion rotation, Vector3 scale, bool isLocal, int layer, float overrideDelay = -1, float overrideTime = -1)
	{
		if(!_isInitialized)
		{ 
			InitializeInstant(); 
		}
		
		List<AssetCatalogDefinition> definitions;
		
		definitions = _definitions.FindAll(delegate(AssetCatalogDefinition x) 
		{ 
			return x.label.ToLower() == label.ToLower();
		});

		if(_IsNullOrDuplicated(label, definitions)) return null;
		
		AssetCatalogDefinition definition = definitions[0];
		
		if(definition.category == AssetCategories.AUDIO_CLIP && definition.asset as AudioClip == null)
		{
			Debug.LogError(string.Format("A definition labeled {0} was categorized as an AUDIO_CLIP, but the component asset could not be instantiated as such.  Please check the asset catalog to resolve this error.",definition.label));
			return null;
		}
		
		GameObject newObject;
		
		
		/// ///////////////////////////////////
		/// Generate the game object or audio source
		/// ///////////////////////////////////
		
		if(definition.category == AssetCategories.AUDIO_CLIP)
		{
			newObject = new GameObject();
			newObject.name = label;
			
			AudioClip clip = definition.asset as AudioClip;
			
			AudioSource source = newObject.AddComponent<AudioSource>();
			source.clip = clip;
			source.mute = false;
			source.playOnAwake = false;
			source.volume = definition.volume;
			source.loop = definition.loop;
			source.PlayDelayed(overrideDelay==-1 ? definition.delay : overrideDelay);
		}
		
		else
		{
			if(definition.asset == null)
			{
				Debug.LogError("Asset Catalog could not Instantiate "+definition.label+" because there is no asset assossiated to it.");
				return null;
			}
			
			newObject = AssetCatalogPool.GetObject(label);
			if(!newObject)
			{
				newObject = UnityEngine.Object.Instantiate(definition.asset) as GameObject;
			}
			
			newObject.name = label;
			
			if(parent != null) 
			{
				newObject.transform.parent = parent;
			}
			
			if(isLocal)
			{
				newObject.transform.localPosition = position;
				newObject.transform.localRotation = rotation;
				newObject.transform.localScale = scale;
			}
			else
			{
				newObject.transform.position = position;
				newObject.transform.rotation = rotation;
				newObject.transform.localScale = scale;
			}
		}
		
		
		/// ///////////////////////////////////
		/// Set components
		/// ///////////////////////////////////
		
		_SetLayerInChildren(newObject, layer);

		
		/// ///////////////////////////////////
		/// Cleanup or life cycle
		/// ///////////////////////////////////
		
		float CDelay = overrideDelay==-1 ? definition.delay : overrideDelay;
		float CTime  = overrideTime==-1  ? definition.time  : overrideTime;
		
		if(CDelay + CTime != 0)
		{
			DORBEDEX_Tools.LevelPump.StartCoroutine(_LifeCycle(definition, newObject, CDelay+CTime));
		}
		else if(definition.loggingEnabled)
		{
			Debug.Log(string.Format("Pooled asset {0} will exist until destroyed by another process.",definition.label));
		}
		
		if(OnInstantiated != null) OnInstantiated(new AssetCatalogDefinitionEvent(){ target=definition });
		
		return newObject;
	}
	
	
    static IEnumerator _LifeCycle(AssetCatalogDefinition definition, GameObject child, float time)
	{	
		float elapsedTime = 0;
		float progress = elapsedTime/time;
		
		while(elapsedTime <= time)
		{
			elapsedTime+=Time.deltaTime;
			progress+=(elapsedTime/time);

			if(definition.loggingEnabled)
			{
				Debug.Log (string.Format("Logging {0}, time remaining {1}",definition.label, time-elapsedTime));
			}
			
			yield return new WaitForEndOfFrame();
		}
		
		if(time!=0)
		{ 
	        AttemptPool(child, 0);
			if(OnDestroyed != null) OnDestroyed(new AssetCatalogDefinitionEvent(){ target=definition });
		}
	}
	
	public static void AttemptPool(GameObject go, float InSeconds = 0)
	{
		if(InSeconds > 0)
		{
			DORBEDEX_Tools.LevelPump.StartCoroutine(DelayedPool(go, InSeconds));
		}
		else
		{
			TryPool (go);
		}
	}
	
	static IEnumerator DelayedPool(GameObject go, float seconds)
	{
		yield return new WaitForSeconds(seconds);
		TryPool (go);
	}
	
	static void TryPool(GameObject go)
	{
		if(!go) return;
		
		string label = go.name;
		
		List<AssetCatalogDefinition> definitions;
		
		definitions = _definitions.FindAll(delegate(AssetCatalogDefinition x) 
		{ 
			return x.label.ToLower() == label.ToLower();
		});

		if(_IsNullOrDuplicated(label, definitions))
		{
			UnityEngine.Object.Destroy (go);
			return;
		}
		
		AssetCatalogDefinition definition = definitions[0];
		
		if(definition.AllowPool)
		{
			AssetCatalogPool.Pool(label, go);
		}
		else
		{
			UnityEngine.Object.Destroy(go);
		}
	}
	
	static void _SetLayerInChildren(GameObject target, int layer)
	{
		if(target == null) return;
		
		target.layer = layer;
		
		foreach(Transform child in target.transform)
		{
			if(child == null)
			{
				continue;
			}
			
			_SetLayerInChildren(child.gameObject, layer);
		}
	}
	

    static List<AssetCatalogDefinition> _Read(string resourcePath = "AssetCatalogDefintions")
    {
		TextAsset data = Resources.Load(resourcePath) as TextAsset;
		
		if(!data)
		{
			Debug.LogError(string.Format("Could not read asset catalog definitions from {0}", path));
			return new List<AssetCatalogDefinition>();
		}
		
		List<AssetCatalogDefinition> definitions = new List<AssetCatalogDefinition>();
		
		try
		{
			List<object> jsonData = MiniJSON.Json.Deserialize(data.text) as List<object>;
			
			foreach(object dictionary in jsonData)
			{
				var d = new AssetCatalogDefinition();
				d.Deserialize(dictionary as Dictionary<string,object>);
				definitions.Add(d);
			}
		}
		catch(Exception e)
		{
			Debug.LogError(string.Format("Could not parse asset catalog definitions from {0}: {1}", path, e));
			return new List<AssetCatalogDefinition>();
		}
		
		return definitions;
    }
}
