/*
 * Builds the in-game ability button bar once, when the component wakes, from the designer-supplied
 * ID-to-button table and the current character's profile. Open moves every listed button under
 * buttonHolder, then chooses which ones to show in a fixed order: Hulk, the abilities trained in
 * slots 1 and 2, then Throwable. It picks the 2-, 3- or 4-slot layout that matches that count and
 * drops each chosen button into that layout's child slots. HasBoosts lets other code ask whether
 * any chosen button is ready.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;


public class AbilitySelector : MonoBehaviour {

	/// <summary>
	/// Assigned in Awake, so the most recently woken selector is the one HasBoosts reads.
	/// </summary>
	public static AbilitySelector Instance;
	
	public GameObject Config2;
	public GameObject Config3;
	public GameObject Config4;

	[System.Serializable]
	public class AbilityButtonLookup
	{
		public AbilityManager.AbilityID ID;
		public GameObject Button;
	}

	GraphicRaycaster raycaster;

	public Transform buttonHolder;

	/// <summary>
	/// Open fills this with every Animator under the chosen layout, inactive ones included; it
	/// stays empty if Open rejects the button count.
	/// </summary>
	[HideInInspector]
	public Animator[] anims = new Animator[0];
	
	public List<AbilityButtonLookup> ButtonLookup = new List<AbilityButtonLookup>();
	List<AbilityButton> Buttons = new List<AbilityButton>();
	
	/// <summary>
	/// Returns false while no selector has woken, so callers need no null check.
	/// </summary>
	public static bool HasBoosts
	{
		get
		{
			if(Instance != null)
			{
				return Instance.HasBoostAvailable;
			}
			return false;
		}
	}

	void Awake()
	{
		Instance = this;
		Open(new Hashtable());
	}
	
	bool HasBoostAvailable
	{
		get
		{
			if(Buttons.Count == 0)
			{
				return false;
			}

			for(int i =0;i<Buttons.Count;i++)
			{
				if(Buttons[i].IsReady)
				{
					return true;
				}
			}

			return false;
		}
	}

	/// <summary>
	/// Runs on Awake with an empty table; Buttons is rebuilt from scratch on each call.
	/// </summary>
	void Open(IDictionary Data)
	{
		raycaster = GetComponentInParent<GraphicRaycaster>();
		
		Dictionary<AbilityManager.AbilityID,GameObject> ButtonLookupTable = new Dictionary<AbilityManager.AbilityID,GameObject>();
		
		for(int i =0;i<ButtonLookup.Count;i++)
		{
			// Every listed button is parked under buttonHolder first, so buttons that are not
			// chosen stay there and out of the layout slots.
			ButtonLookup[i].Button.transform.SetParent(buttonHolder,false);
			// Dictionary.Add throws on a repeated ID, so each ID may appear only once in
			// ButtonLookup.
			ButtonLookupTable.Add(ButtonLookup[i].ID,ButtonLookup[i].Button);
		}

		Buttons.Clear();

		CharacterManager.CharacterInfo Profile = CharacterManager.CurrentCharacter;

		// The order buttons are added here is the order they fill the layout slots: Hulk first,
		// Throwable last.
		if(ButtonLookupTable.ContainsKey(AbilityManager.AbilityID.Hulk))
		{
			Buttons.Add(ButtonLookupTable[AbilityManager.AbilityID.Hulk].GetComponent<AbilityButton>());
		}

		// A slot's ability is shown only when the profile has data for that slot, it is trained,
		// and a button exists for its ID.
		CharacterManager.CharacterInfo.TrainInfo Train = Profile.GetTrainData(1);

		if(Train != null && Train.IsTrained && ButtonLookupTable.ContainsKey(Train.ID))
		{
			Buttons.Add(ButtonLookupTable[Train.ID].GetComponent<AbilityButton>());
		}

		Train = Profile.GetTrainData(2);

		if(Train != null && Train.IsTrained && ButtonLookupTable.ContainsKey(Train.ID))
		{
			Buttons.Add(ButtonLookupTable[Train.ID].GetComponent<AbilityButton>());
		}
		
		
		if(ButtonLookupTable.ContainsKey(AbilityManager.AbilityID.Throwable))
		{
			Buttons.Add(ButtonLookupTable[AbilityManager.AbilityID.Throwable].GetComponent<AbilityButton>());
		}
		
		// Only 2, 3 and 4 buttons have layouts; any other count logs an error and leaves no
		// buttons, so HasBoosts then reports false.
		if(Buttons.Count < 2 || Buttons.Count > 4)
		{
			Debug.LogError("Invalid Button Configuration! Number of Buttons " + Buttons.Count);
			Buttons.Clear();
			return;
		}
		
		GameObject Configuration = null;
		
		switch(Buttons.Count)
		{
		case 2:
			Configuration = Config2;
			break;
		case 3:
			Configuration = Config3;
			break;
		case 4:
			Configuration = Config4;
			break;
		}
		
		anims = Configuration.GetComponentsInChildren<Animator>(true);
		
		// Slots are the layout's direct children in hierarchy order; children beyond the button
		// count stay empty.
		int J = 0;
		foreach(Transform T in Configuration.transform)
		{
			if(J < Buttons.Count)
			{
				Buttons[J].transform.SetParent(T);
				Buttons[J].transform.localPosition = Vector2.zero;
			}
			J++;
		}
	}

	public void OnFinish()
	{
	}
}
