/*
 * Keeps, for each component type T, a list of actions keyed by a name prefix, and runs them on
 * components whose names match. Add merges a new action into the entry whose key equals the given
 * key, or appends a new entry; Remove detaches it but leaves the entry. ExecuteOn splits a
 * component's name on underscores and calls each entry's action once for every segment that starts
 * with its key. For example, a component named "Crate_Red" gives the segments "Crate" and "Red",
 * so an entry keyed "Cr" fires once and one keyed "R" fires once. The dictionary is static per
 * closed generic type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AssetCatalogCallback<T> where T : UnityEngine.Object
{
	public string key;
	public Action<T> action;
	
	/// <summary>
	/// Each closed AssetCatalogCallback&lt;T&gt; has its own static dictionary, and the code only
	/// ever stores typeof(T) in it, so it holds at most one list.
	/// </summary>
	public static Dictionary<Type,LinkedList<AssetCatalogCallback<T>>> callbacks = new Dictionary<Type, LinkedList<AssetCatalogCallback<T>>>();
	
	public static void Initialize()
	{
		if(!callbacks.ContainsKey(typeof(T)))
		{
			callbacks.Add(typeof(T), new LinkedList<AssetCatalogCallback<T>>());
		}
		else
		{
			// Re-initializing empties the existing list instead of replacing it.
			callbacks[typeof(T)].Clear();
		}
	}
	
	public static void Add(string key, Action<T> action)
	{
		if(!callbacks.ContainsKey(typeof(T)))
		{
			Initialize();
		}
		
		foreach(var a in callbacks[typeof(T)])
		{
			if(a.key == key)
			{
				// Keys are compared with ordinal string equality, so "crate" and "Crate" get
				// separate entries.
				a.action += action;
				return;
			}
		}
		
		callbacks[typeof(T)].AddLast(new AssetCatalogCallback<T>(){ key = key, action = action });
	}
	
	public static void Remove(string key, Action<T> action)
	{
		if(!callbacks.ContainsKey(typeof(T)))
		{
			Initialize();
		}
		
		foreach(var a in callbacks[typeof(T)])
		{
			if(a.key == key)
			{
				a.action -= action;
				return;
			}
		}
	}
	
	
	public static void ExecuteOn(GameObject gameObject)
	{		
		T[] components = gameObject.GetComponentsInChildren(typeof(T)) as T[];
		
		foreach( T component in components )
		{
			ExecuteOn(component);	
		}
	}


	public static void ExecuteOn(T component)
	{		
		if(!callbacks.ContainsKey(typeof(T)))
		{
			Initialize();
		}
		
		
	
		string[] splits = component.name.Split('_');
		
		
		foreach(var a in callbacks[typeof(T)])
		{
			foreach( string split in splits )
			{
				// A key whose last handler was removed keeps its entry with no action.
				if(a.action != null && FastStartsWith(split, a.key))
				{
					a.action(component);
				}
			}
		}
	}
	
	
	public static bool FastStartsWith(string full, string tocheck)
	{
		// A check string longer than the full string cannot be its prefix, and returning here
		// keeps the loop inside full's bounds.
		if(tocheck.Length > full.Length)
		{
			return false;
		}
		
		for(int i = 0; i < tocheck.Length; i++)
		{
			if(tocheck[i] != full[i])
			{
				return false;
			}
		}
		
		return true;
	}
	
	public static bool FastEndsWith(string full, string tocheck)
	{
		if(tocheck.Length > full.Length)
		{
			return false;
		}
		
		// Walks both strings backwards from their last characters. For example, full "Crate_01"
		// and tocheck "01" compare '1' with '1' and then '0' with '0'.
		for(int i = full.Length-1, j = tocheck.Length-1; j >= 0 && i >= 0; i--, j--)
		{
			if(tocheck[j] != full[i])
			{
				return false;
			}
		}
		
		return true;
	}
	
}
