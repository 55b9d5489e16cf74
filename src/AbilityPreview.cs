/// <summary>
/// Runs one ability slot on a character's detail screen. Open or UpdateCharacter stores the
/// character and calls OnAbilityIDChange. That method reads the TrainInfo at AbilityIndex, starts
/// LoadData when the ability ID differs from the last one loaded, and sets the locked or unlocked
/// groups, texts and icons. Update keeps the countdown text current while training and redraws the
/// slot when the time reaches zero. OnClick uses the static Selected so that only one preview at a
/// time shows its button menu; the animator's "State" integer is 0 when closed and otherwise equals
/// the number of buttons placed.
/// </summary>
public class AbilityPreview : UnityEngine.MonoBehaviour
{
	public int AbilityIndex;

	public UnityEngine.GameObject LockedGroup;
	public UnityEngine.GameObject UnlockedGroup;
	public UnityEngine.UI.Image TrainImage;
	public UnityEngine.UI.Image TimeImage;
	public UnityEngine.UI.Text InfoBoxText;
	public UnityEngine.UI.Text AbilityName;
	public UnityEngine.UI.Text LockedText;
	public UnityEngine.GameObject NewIcon;
	public UnityEngine.GameObject InfoBox;
	public UnityEngine.GameObject UpgradeAvailable;
	public UnityEngine.Animator anim;
	public UnityEngine.GameObject ButtonTypeHolder;
	public UnityEngine.GameObject Button_Info;
	public UnityEngine.GameObject Button_Train;
	public UnityEngine.GameObject[] ButtonPositions = new UnityEngine.GameObject[0];

	public static AbilityPreview Selected;
	private CharacterManager.CharacterInfo CurrentCharacter;
	private UnityEngine.GameObject Locked;
	private UnityEngine.GameObject Unlocked;

	/// <summary>
	/// Hashed once so that SetAnimState does not hash the string on every call.
	/// </summary>
	private int AnimStateHash = UnityEngine.Animator.StringToHash("State");
	/// <summary>
	/// Starts at NotFound, so the first ability with any other ID triggers a load; when the ID
	/// matches, OnAbilityIDChange only resets the animation state.
	/// </summary>
	private AbilityManager.AbilityID LastResourceLoadID = AbilityManager.AbilityID.NotFound;
	/// <summary>
	/// Counts started loads so an older load stops once a newer one has begun.
	/// </summary>
	private int LoadCount;

	private void OnEnable()
	{
		anim.Rebind();
	}

	public void Open(System.Collections.IDictionary Data)
	{
		// Data must hold a CharacterInfo under "D"; the cast throws if the value is another type.
		UpdateCharacter((CharacterManager.CharacterInfo)Data["D"]);
	}

	private void Update()
	{
		if (CurrentCharacter == null)
			return;

		var TD = CurrentCharacter.GetTrainData(AbilityIndex);
		if (TD == null)
			return;

		if (CurrentCharacter != null && TD.IsTraining)
		{
			float timeLeft = TD.TrainTimeLeft();
			// Zero time left means training has ended, so the slot is redrawn in its trained state
			// instead of showing a countdown.
			if (timeLeft != 0)
				InfoBoxText.text = DORBEDEX_Tools.DateTimeStringFromSeconds(timeLeft);
			else
				OnAbilityIDChange();
		}
	}

	public void StartUpgrade()
	{
		var TD = CurrentCharacter.GetTrainData(AbilityIndex);
		if (TD == null)
			return;

		// Only an ability that is neither trained nor training is expedited; in every case the
		// slot is redrawn afterwards.
		if (!TD.IsTrained && !TD.IsTraining)
		{
			var exp = TD.Expidite();
			if (exp > 0)
			{
				RewardItem.CreateItem(RewardItem.ItemType.CleanSRP_Exp, new System.Collections.Generic.Dictionary<string, object>()
				{
					{"Count", exp},
					{"StartPosition", Button_Train.transform.position},
				}).GenerateSprites(false, DORBEDEX_Tools.LevelPump);
			}
		}

		OnAbilityIDChange();
	}

	public void UpdateCharacter(CharacterManager.CharacterInfo Info)
	{
		CurrentCharacter = Info;
		OnAbilityIDChange();
	}

	private void OnAbilityIDChange()
	{
		var TD = CurrentCharacter.GetTrainData(AbilityIndex);
		if (TD == null)
			return;

		// Prefabs are reloaded only when the ability ID changes; LoadData resets the animation
		// state when it finishes, so the else branch resets it directly.
		if (LastResourceLoadID != TD.ID)
		{
			LastResourceLoadID = TD.ID;
			DORBEDEX_Tools.LevelPump.StartCoroutine(LoadData(TD.ID));
		}
		else
		{
			SetAnimState(0);
		}

		var AD = AbilityManager.GetInfo(TD.ID);

		int curLevel = SelleTra.GetLevel(PersistantPlayerData.Experience);

		NewIcon.SetActive(TD.Level == curLevel);

		// True only when this slot's TrainInfo is the same object the character reports as next to
		// train.
		bool trainAvail = CurrentCharacter.IsTrainAvailable(false) == TD;

		// The slot unlocks when the player's level reaches TD.Level and the ability is training,
		// trained or next in line. For example, TD.Level 12 with player level 10 stays locked, and
		// LockedText gets the "Unlock at" text for level 12.
		bool unlockActive = TD.Level <= curLevel && (TD.IsTraining || TD.IsTrained || trainAvail);
		LockedGroup.SetActive(!unlockActive);
		UnlockedGroup.SetActive(unlockActive);
		LockedText.text = (TD.Level > curLevel) ? CharacterSelectionSwapButton.UnlockText(TD.Level, "Unlock at", 10) : string.Empty;
		AbilityName.text = unlockActive ? AD.Name : string.Empty;
		InfoBox.SetActive(unlockActive);
		// "Train" also shows while training, but Update overwrites it with the countdown each
		// frame.
		InfoBoxText.text = TD.IsTrained ? (AD.GetDisplayID(0).GetMetricOnly(AD.CurrentInfo)) : "Train";
		TrainImage.enabled = false;
		TimeImage.enabled = false;
		if (unlockActive)
		{
			if (TD.IsTraining)
				TimeImage.enabled = true;
			else if (!TD.IsTrained)
				TrainImage.enabled = true;
		}
		// UpgradeAvailable returns -1 when no upgrade exists; otherwise OnClick shows its value as
		// the cost.
		UpgradeAvailable.SetActive(AbilityManager.UpgradeAvailable(TD.ID) != -1 && TD.IsTrained);
	}

	private System.Collections.IEnumerator LoadData(AbilityManager.AbilityID ID)
	{
		// Each call takes a new number; after every yield it compares it with LoadCount and stops
		// if a newer load has started, so only the latest load instantiates prefabs.
		int load = ++LoadCount;
		//take down old pair
		if (Locked)
			UnityEngine.Object.Destroy(Locked);
		if (Unlocked)
			UnityEngine.Object.Destroy(Unlocked);

		//load new pair
		var rr = UnityEngine.Resources.LoadAsync<UnityEngine.GameObject>(AbilityManager.GetSelectionLocation(ID) + "_Locked");
		yield return rr;
		if (load != LoadCount)
			yield break;
		if (rr.asset)
		{
			Locked = UnityEngine.Object.Instantiate(rr.asset) as UnityEngine.GameObject;
			Locked.transform.SetParent(LockedGroup.transform, false);
			// Sibling index 1 places the instance directly after the group's first child.
			Locked.transform.SetSiblingIndex(1);
		}

		rr = UnityEngine.Resources.LoadAsync<UnityEngine.GameObject>(AbilityManager.GetSelectionLocation(ID) + "_Unlocked");
		yield return rr;
		if (load != LoadCount)
			yield break;
		if (rr.asset)
		{
			Unlocked = UnityEngine.Object.Instantiate(rr.asset) as UnityEngine.GameObject;
			Unlocked.transform.SetParent(UnlockedGroup.transform, false);
			Unlocked.transform.SetSiblingIndex(1);
		}
		SetAnimState(0);
	}

	public void SetAnimState(int State)
	{
		anim.SetInteger(AnimStateHash, State);
	}

	public void OnClick()
	{
		if (TutorialManager.Level == 2010)
			return;

		// A second click on the open preview closes its menu.
		if (Selected == this)
		{
			SetAnimState(0);
			Selected = null;
		}
		else
		{
			// Any other open preview closes first, even if this one turns out to be locked and
			// returns early.
			if (Selected != null)
			{
				Selected.SetAnimState(0);
				Selected = null;
			}

			var TD = CurrentCharacter.GetTrainData(AbilityIndex);
			if (TD == null)
				return;
			if (TutorialManager.Level == 800)
				return;

			bool trainAvail = CurrentCharacter.IsTrainAvailable(false) == TD;

			bool unlockActive = TD.Level <= SelleTra.GetLevel(PersistantPlayerData.Experience) && (TD.IsTraining || TD.IsTrained || trainAvail);
			if (!unlockActive)
				return;

			//reset everything
			for (int i = 0; i < ButtonPositions.Length; ++i)
			{
				// Every button goes back to ButtonTypeHolder before the ones for this ability are
				// placed, so stale buttons do not stay in a slot.
				foreach (UnityEngine.Transform T in ButtonPositions[i].transform)
					T.SetParent(ButtonTypeHolder.transform, false);
			}

			// Info always comes first. Train is added only for a trained ability with an upgrade,
			// and its cost shows red when SoftTotal is short.
			var buttons = new System.Collections.Generic.List<UnityEngine.GameObject>();
			buttons.Add(Button_Info);

			int upgradecost = AbilityManager.UpgradeAvailable(TD.ID);
			if (upgradecost != -1 && TD.IsTrained)
			{
				var cost = Button_Train.GetComponentInChildren<UnityEngine.UI.Text>();
				cost.text = upgradecost.ToString("N0");
				cost.color = (PersistantPlayerData.SoftTotal < upgradecost) ? UnityEngine.Color.red : UnityEngine.Color.white;
				buttons.Add(Button_Train);
			}

			var i2 = 0;
			// Places min(ButtonPositions.Length, buttons.Count) buttons, and i2 ends at that
			// count. For example, two positions with only Info gives state 1, and with Info and
			// Train gives state 2.
			for (i2 = 0; i2 < ButtonPositions.Length && i2 < buttons.Count; ++i2)
			{
				buttons[i2].transform.SetParent(ButtonPositions[i2].transform, false);
				buttons[i2].transform.localPosition = UnityEngine.Vector3.zero;
			}

			SetAnimState(i2);
			// Moves the preview to last among its siblings so it draws on top of them.
			transform.SetAsLastSibling();
			Selected = this;
		}
	}

	public void GoToAbilityInfo()
	{
		var TD = CurrentCharacter.GetTrainData(AbilityIndex);
		if (TD == null)
			return;

		var info = AbilityManager.GetInfo(TD.ID);

		if (info.ThisID == AbilityManager.AbilityID.NotFound)
			return;

		CanvasController.self.CloseCurrent();
		CanvasController.self.OpenPanel(CanvasController.ScreenType.AbilityInfo, new System.Collections.Hashtable()
		{
			{ "d", info },
			{ "f", false },
		});
	}
}
