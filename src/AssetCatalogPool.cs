/*
 * Keeps inactive GameObjects for reuse, grouped by key. Pool parks an object under a hidden,
 * inactive parent that survives scene loads, and GetObject hands back the first stored object
 * after unparenting, activating and resetting it.
 */
using UnityEngine;
using System.Collections.Generic;

public static class AssetCatalogPool 
{
	/// <summary>
	/// A null or destroyed entry in a list marks a free slot, so lists keep their length and slots
	/// are refilled.
	/// </summary>
	static Dictionary<string, List<GameObject>> PooledObjects;
	static GameObject PoolParent;
	
	static AssetCatalogPool()
	{
		PooledObjects = new Dictionary<string, List<GameObject>>();
		
		PoolParent = new GameObject("Pool Parent");
		GameObject.DontDestroyOnLoad( PoolParent );
		PoolParent.SetActive(false);
	}
	
	public static void Pool(string key, GameObject go)
	{
		if(!PooledObjects.ContainsKey(key))
		{
			PooledObjects.Add(key, new List<GameObject>());	
		}
		
		for(int i = 0; i < PooledObjects[key].Count; i++)
		{
			// Unity's bool conversion is false for destroyed objects, so their slots count as
			// free.
			if(!PooledObjects[key][i])
			{
				Pool(key, i, go);
				return;
			}
		}
		
		// With no free slot, the list grows by one and the object goes in the new last index.
		PooledObjects[key].Add(null);
		Pool(key, PooledObjects[key].Count-1, go);
	}
	
	public static GameObject GetObject(string key)
	{
		if(!PooledObjects.ContainsKey(key))
		{
			return null;
		}
		
		for(int i = 0; i < PooledObjects[key].Count; i++)
		{
			if(PooledObjects[key][i])
			{
				GameObject go = PooledObjects[key][i];
				Reset(go);
				// Clearing the slot keeps the same object from being handed out twice.
				PooledObjects[key][i] = null;
				return go;
			}
		}
		
		return null;
	}
	
	static void Pool(string key, int index, GameObject go)
	{		
		PooledObjects[key][index]  = go;
		go.transform.parent = PoolParent.transform;
		// Parenting under the inactive PoolParent and deactivating keep the pooled object out of
		// the scene.
		go.SetActive(false);
	}
	
	/// <summary>
	/// Takes the object out of the hidden pool parent and activates it before calling Reset, so the resetable components
	/// run on an active object.
	/// </summary>
	static void Reset(GameObject go)
	{
		go.transform.parent = null;
		go.SetActive(true);


		var resetables = DORBEDEX_Tools.GetInterfaces<iCanReset>(go);
		for(int i = 0; i< resetables.Count; i++)
		{
			((iCanReset)resetables[i]).Reset();
		}
	}
}
