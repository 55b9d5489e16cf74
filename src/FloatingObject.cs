/*
 * Base component that hides its GameObject at startup and gives empty or false defaults for lock,
 * reset, info data, loading and event hooks, which subclasses override.
 */
using UnityEngine;
using System.Collections;
using System;

public class FloatingObject : MonoBehaviour {

	public GameObject Art;
	public IEnumerator Lockout;

	public string Title;

    public System.Action<System.Collections.IDictionary> OnDataChange;

	/// <summary>
	/// Both default to false, so a plain instance counts as locked and not resettable.
	/// </summary>
	public virtual bool IsUnlocked {	get { return false; 	} }
	public virtual bool AllowReset{	get {	return false;	} }

	void Start () {
		// Start runs once, so re-activating the object later does not hide it again.
		gameObject.SetActive (false);	
		return;
	}

	/// <summary>
	/// Gets called when one of the dialog boxes gets callback after its button is hit.
	/// </summary>
	public virtual void SecondaryButtonHit()
	{
	}  
    
    public virtual IDictionary GetInfoData()
    {
        // A new empty table each call, so callers never share one.
        return new Hashtable();
    }
	
	/// <summary>
	/// Used by the asset manager to load things. Overload this function in subclasses in order to dynamically load textures.
	/// </summary>
	/// 
	/// "async" can be set to true for things that are resource-contentious and need to be done over time in order to avoid performance hitching.
	public virtual System.Collections.IEnumerator Load_FO(bool async)
	{
		// Ends at once, whatever async is.
		yield break;
	}

	public virtual void HandleClickEvent(FO_Event Event,ForwardClickEvent eventer)
	{
	}
    
    public virtual void HandleAnimationEvent(string ID,GameObject go)
    {
        
    }

}
