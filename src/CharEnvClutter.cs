/*
 * Loads a clutter prefab from Resources under Prefabs/CEC/<character>/<Key>, chosen by the active
 * character and Key, and adds it as a child named Renderer. It then stamps the prefab's
 * VertexColorSub components with a land-and-flavor name. INT_SetID loads synchronously when Key
 * changes in Update, and EnvironmentPass loads asynchronously. Both fall back to a land-specific
 * character folder when the first path has no prefab. Awake first removes any existing children.
 */
using System;
using System.Collections;
using UnityEngine;

//  Scene/Furniture : Clutter Variation system for CEC items.
[SelectionBase, ExecuteInEditMode]
public class CharEnvClutter : MonoBehaviour, iEnvironmentPass, IReBound
{
	/// <summary>
	/// Each enabled instance adds its INT_SetID here, so invoking it reloads the clutter on all of
	/// them.
	/// </summary>
	static Action SetID;
	GameObject CurrentClutter;
	public CharacterManager.CharacterID FallBack;

	private static CharacterManager.CharacterID _CurrentID = CharacterManager.CharacterID.NotLoaded;

	private string CachedKey = string.Empty;

	public string Key = string.Empty;

	public static CharacterManager.CharacterID ReadCurrentID{
		get{
			return _CurrentID;
		}
	}

	/// <summary>
	/// While _CurrentID is NotLoaded, this reports the current character's ID instead.
	/// </summary>
	public static CharacterManager.CharacterID CurrentID{
		get{
			return _CurrentID == CharacterManager.CharacterID.NotLoaded ? CharacterManager.CurrentCharacter.ID : _CurrentID;
		}
		set{}
	}

	void Awake(){
		this.Clean ();
	}
	
	void OnEnable(){
		CharEnvClutter.SetID += INT_SetID;
	}

	void OnDisable(){
		CharEnvClutter.SetID -= INT_SetID;
	}

	private string GetPath(CharacterManager.CharacterID id){
		// For example, id L1_1 with Key "Table" gives "Prefabs/CEC/L1_1/Table".
		return "Prefabs/CEC/" + id.ToString () + "/" + this.Key;
	}

	void Update ()
	{
		// CachedKey starts empty, so any non-empty Key loads on the first Update. Under
		// ExecuteInEditMode, editing Key in the editor also triggers a reload.
		if (this.Key != CachedKey) {
			CachedKey = this.Key;
			INT_SetID ();
		}
	}

	void INT_Destroy (GameObject go)
	{
		if (!go) {
			return;
		}    
		UnityEngine.Object.Destroy (go);
	}

	void INT_SetID ()
	{
		if (CurrentClutter != null) {
			INT_Destroy (this.CurrentClutter);
		}
		// When this load fails, Land01 and Land02 overwrite FallBack with L1_1 and L2_1, and other
		// lands keep the inspector value. If the fallback is also missing, the method returns
		// after the old clutter was destroyed, leaving none.
		GameObject resource = Resources.Load<GameObject> (GetPath (CurrentID));
		if (!resource) {
			string landID = LG_V3.LevelGenerator.CurrentLevelData.LandID;
			if (landID == "Land01") {
				FallBack = CharacterManager.CharacterID.L1_1;
			} else if (landID == "Land02") {
				FallBack = CharacterManager.CharacterID.L2_1;
			}
			resource = Resources.Load<GameObject> (GetPath (this.FallBack));
			if (!resource) {
				return;
			}
		}
        
		this.SetupPrefab (resource);
	}

	void SetupPrefab (GameObject resource)
	{
		this.CurrentClutter = (GameObject)UnityEngine.Object.Instantiate (resource);
		this.CurrentClutter.name = "Renderer";
		// DontSave keeps the generated child from being saved with the scene in edit mode.
		this.CurrentClutter.hideFlags = HideFlags.DontSave;
		this.CurrentClutter.transform.SetParent (base.transform);
		this.CurrentClutter.transform.localPosition = Vector3.zero;
		this.CurrentClutter.transform.localEulerAngles = resource.transform.localEulerAngles;
		this.CurrentClutter.transform.localScale = resource.transform.localScale;

		this.UpdateVertexColorSub ();
	}

	void UpdateVertexColorSub ()
	{
		VertexColorSub[] componentsInChildren = this.CurrentClutter.GetComponentsInChildren<VertexColorSub> ();
		// Takes the second character of the ID name, so L1_1 yields "1", which gives "Land01" and
		// a name of "L01_F" plus the flavor returned for Land01.
		string text = CurrentID.ToString () [1].ToString ();
		string str = "Land0" + text;
		string str2 = "L0" + text;
		string name = str2 + "_F" + CharacterManager.GetInfo (CurrentID, true).FlavorFor (str);
		for (int i = 0; i < componentsInChildren.Length; i++) {
			componentsInChildren [i].ForcedName = name;
		}
	}

	public IEnumerator EnvironmentPass (string LandID, IDictionary Data)
	{
		ResourceRequest RR = Resources.LoadAsync<GameObject> (GetPath (CurrentID));
		yield return RR;
		// Same lookup as INT_SetID, but asynchronous and using the LandID passed in. It logs both
		// paths when neither loads.
		if (!(RR.asset as GameObject)) {
			if (LandID == "Land01") {
				FallBack = CharacterManager.CharacterID.L1_1;
			} else if (LandID == "Land02") {
				FallBack = CharacterManager.CharacterID.L2_1;
			}
			RR = Resources.LoadAsync<GameObject> (GetPath (FallBack));
			yield return RR;
			if (!(RR.asset as GameObject)) {
				Debug.LogError ("Unable to find asset at " + GetPath (CurrentID) + " OR " + GetPath (FallBack));
				yield break;
            }
        }
        this.SetupPrefab(RR.asset as GameObject);
    }

    public void Clean()
    {
        // Destroy is deferred to the end of the frame, so removing children while iterating the
        // transform does not alter the loop.
        foreach (Transform item in transform)
        {
            this.INT_Destroy(item.gameObject);
        }
    }
}
