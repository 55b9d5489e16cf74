/// <summary>
/// Shows the detail screen for one character. Open shifts CanvasController's Indent by -300, which
/// Close undoes, clears any open ability menu and calls SetCharacterInfo. That method rebuilds the
/// name, bio and action buttons, starts LoadCharacter for the 3D model, and passes the character to
/// every AbilityPreview in Items. The train, expedite and purchase actions spend currency and then
/// call SetCharacterInfo again to redraw. Update refreshes the expedite gem cost each frame while
/// ExpiditeCheck is training, and Escape returns to character select.
/// </summary>
public class CharacterInfoScreen : UnityEngine.MonoBehaviour
{
	public UnityEngine.Transform ModelPosition;
	public UnityEngine.UI.Text CharacterName;
	public UnityEngine.UI.Text Bio;
	public UnityEngine.UI.Text SubName;

	public AbilityPreview[] Items = new AbilityPreview[0];
	public UnityEngine.GameObject[] Positions = new UnityEngine.GameObject[0];

	public UnityEngine.GameObject ButtonHolder;
	public UnityEngine.GameObject UseButton;
	public UnityEngine.GameObject AquireButton;
	public UnityEngine.GameObject TrainButton;
	public UnityEngine.GameObject ExpiditeButton;
	public UnityEngine.GameObject LockedButton;
	public UnityEngine.GameObject AbilityGroup;
	public UnityEngine.GameObject TrainExpGroup;

	private CharacterManager.CharacterInfo CurrentInfo;
	private UnityEngine.GameObject CurrentModel;
	/// <summary>
	/// Generation counter for LoadCharacter, so that a model load started earlier gives up once a
	/// newer one begins.
	/// </summary>
	private int updatecount;
	/// <summary>
	/// Set only when the expedite button is shown and null otherwise, so Update refreshes the cost
	/// text only for a training step.
	/// </summary>
	private CharacterManager.CharacterInfo.TrainInfo ExpiditeCheck;
	private UnityEngine.UI.Text ExpiditeText;

	public void Open(System.Collections.IDictionary Data)
	{
		CanvasController.self.Indent -= 300;
		SetCharacterInfo((CharacterManager.CharacterInfo)Data["D"]);
		AbilityPreview.Selected = null;
	}

	public void Close()
	{
		CanvasController.self.Indent += 300;
	}

	private void SetCharacterInfo(CharacterManager.CharacterInfo info)
	{
		// A null info logs an error and leaves for character select without changing the current
		// state.
		if (info == null) 
		{
			UnityEngine.Debug.LogError("Invalid CharacterInfo Returning to Character Select");
			ReturnToCharacterSelect();
			return;
		}
		CurrentInfo = info;

		//destroy last model
		if (CurrentModel)
			UnityEngine.Object.Destroy(CurrentModel);

		// Every action button goes back to ButtonHolder first; any button not placed below stays
		// there, out of the Positions slots.
		for (int i = 0; i < Positions.Length; ++i)
		{
			foreach (UnityEngine.Transform T in Positions[i].transform)
				T.SetParent(ButtonHolder.transform, false);
		}

		//Update mid
		CharacterName.text = CurrentInfo.IsUnlocked ? CurrentInfo.Name : CurrentInfo.SubName;
		SubName.text = CurrentInfo.SubName;

		int sorcLevel = SelleTra.GetLevel(PersistantPlayerData.Experience);
		// The bio follows the level requirement, not ownership, so an affordable but unowned
		// character already shows the unlocked bio.
		if (info.LevelRequirement <= sorcLevel)
			Bio.text = info.UnlockedBio;
		else
			Bio.text = info.LockedBio;

		AbilityGroup.SetActive(info.IsUnlocked);

		ExpiditeCheck = null;

		//Update Right
		int i2 = 0;
		// If the level is too low, only LockedButton goes in, at slot 1. If the character is not
		// owned, AquireButton goes at slot 1 with its gem cost, red when HardTotal is short.
		// Otherwise the train or expedite controls come first and UseButton comes last.
		if (info.LevelRequirement > sorcLevel)
		{
			i2 = AddTransform(LockedButton, 1);
		}
		else if (!info.IsUnlocked)
		{
			i2 = AddTransform(AquireButton, 1);
			var cost = AquireButton.GetComponentInChildren<UnityEngine.UI.Text>();
			cost.text = info.PurchaseCost.ToString("N0");
			cost.color = (PersistantPlayerData.HardTotal < info.PurchaseCost) ? UnityEngine.Color.red : UnityEngine.Color.white;
		}
		else
		{
			var TD = CurrentInfo.IsTrainAvailable(true);
			if (TD != null)
			{
				if (!TD.IsTraining)
				{
					// Train path: TrainExpGroup takes slot 0, TrainButton slot 1 and UseButton
					// slot 2. Expedite path: the expedite button takes slot 0 and UseButton slot
					// 1.
					i2 = AddTransform(TrainExpGroup, i2);
					var exp = TrainExpGroup.GetComponentInChildren<UnityEngine.UI.Text>();
					exp.text = TD.ExperienceGainOnTrain.ToString("N0");

					i2 = AddTransform(TrainButton, i2);
					var cost = TrainButton.GetComponentInChildren<UnityEngine.UI.Text>();
					cost.text = TD.Cost.ToString("N0");
					cost.color = (PersistantPlayerData.SoftTotal < TD.Cost) ? UnityEngine.Color.red : UnityEngine.Color.white;
				}
				else
				{
					i2 = AddTransform(ExpiditeButton, i2);
					if (!ExpiditeText)
						ExpiditeText = ExpiditeButton.GetComponentInChildren<UnityEngine.UI.Text>();
					ExpiditeCheck = TD;
				}
			}
			//if none of the above increment so the use button is second
			if(i2 == 0)
				++i2;

			i2 = AddTransform(UseButton, i2);
		}

		StartCoroutine(LoadCharacter(CurrentInfo));

		for (int i = 0; i < Items.Length; ++i)
			Items[i].UpdateCharacter(info);
	}

	/// <summary>
	/// Returns the next free slot index. When CI is already past Positions, nothing moves and CI
	/// comes back unchanged, so later buttons are skipped as well; with two positions, UseButton on
	/// the train path stays in ButtonHolder.
	/// </summary>
	private int AddTransform(UnityEngine.GameObject go, int CI)
	{
		if (CI >= Positions.Length)
			return CI;
		go.transform.SetParent(Positions[CI].transform, false);
		return ++CI;
	}

	private void Update()
	{
		if (ExpiditeCheck != null && ExpiditeCheck.IsTraining)
		{
			// Recomputed every frame because the cost depends on the remaining time, which keeps
			// shrinking.
			int cost = Calculator.GetCrystalCost(ExpiditeCheck.TrainTimeLeft());
			ExpiditeText.text = cost.ToString("N0");
			ExpiditeText.color = (PersistantPlayerData.HardTotal < cost) ? UnityEngine.Color.red : UnityEngine.Color.white;
		}
		if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape))
			ReturnToCharacterSelect();
	}

	private System.Collections.IEnumerator LoadCharacter(CharacterManager.CharacterInfo ci)
	{
		// Wrapping to -1 makes the increment give 0 instead of overflowing.
		if (updatecount == int.MaxValue)
			updatecount = -1;
		++updatecount;
		int thisID = updatecount;

		var rr = UnityEngine.Resources.LoadAsync<UnityEngine.GameObject>(CharacterManager.GetResourcePath(ci.ID, "LittleHigh"));
		yield return rr;
		if (updatecount != thisID)
			yield break;

		// The "LittleHigh" resource is tried first and "LittleLow" is the fallback; if both are
		// missing, no model is shown.
		if (!rr.asset)
		{
			rr = UnityEngine.Resources.LoadAsync<UnityEngine.GameObject>(CharacterManager.GetResourcePath(ci.ID, "LittleLow"));
			yield return rr;

			if (updatecount != thisID)
				yield break;

			if (!rr.asset)
				yield break;
		}

		CurrentModel = UnityEngine.Object.Instantiate(rr.asset as UnityEngine.GameObject);
		if (CurrentModel)
		{
			CurrentModel.transform.position = ModelPosition.position;
			CurrentModel.transform.SetParent(ModelPosition);
			CurrentModel.transform.localScale = new UnityEngine.Vector3(30, 30, 30);
			CurrentModel.transform.localEulerAngles = new UnityEngine.Vector3(0, 180, 0);
			CurrentModel.GetComponent<UnityEngine.Animator>().applyRootMotion = true;

			// An unowned character gets the silhouette shader. An owned one gets "UI/Character"
			// with a grey tint and a fixed light direction. Accessing .material gives each
			// renderer its own material instance.
			if (!ci.IsUnlocked)
			{
				UnityEngine.Renderer[] renderers = CurrentModel.GetComponentsInChildren<UnityEngine.Renderer>();
				for (int i = 0; i < renderers.Length; ++i)
					renderers[i].material.shader = UnityEngine.Shader.Find("Custom/Silhouette");
			}
			else
			{
				UnityEngine.Renderer[] renderers = CurrentModel.GetComponentsInChildren<UnityEngine.Renderer>();
				for (int i = 0; i < renderers.Length; ++i)
				{
					renderers[i].material.shader = UnityEngine.Shader.Find("UI/Character");
					renderers[i].material.SetColor("_Tint", new UnityEngine.Color(.7f, .7f, .7f, 1));
					renderers[i].material.SetVector("_Light_Dir", new UnityEngine.Vector4(-0.3420202f, 0f, -0.9396926f, 1f));
				}
			}
		}
	}

	public void ReturnToCharacterSelect()
	{
		if (TutorialManager.Level == 2010)
			return;

		CanvasController.self.CloseCurrent();
		CanvasController.self.OpenPanel(CanvasController.ScreenType.CharacterSelect, new System.Collections.Hashtable() { { "Tab", "Tab1" } });
	}

	public void SelectButton()
	{
		if (TutorialManager.Level == 2010)
			return;
		CharacterManager.SetCharacter(CurrentInfo.ID);
		CanvasController.self.CloseCurrent();
	}

	public void CloseCurrent()
	{
		if (TutorialManager.Level == 2010)
			return;
		CanvasController.self.CloseCurrent();
	}

	public void CloseCurrentMenu()
	{
		if (AbilityPreview.Selected != null)
		{
			AbilityPreview.Selected.SetAnimState(0);
			AbilityPreview.Selected = null;
		}
	}

	public void TrainNext()
	{
		// Does nothing unless there is a next trainable step that is neither trained nor training.
		var TD = CurrentInfo.IsTrainAvailable(true);
		if (TD == null)
			return;
		if (TD.IsTrained || TD.IsTraining)
			return;

		if (PersistantPlayerData.SoftTotal >= TD.Cost)
		{
			if(TD.Cost != 0)
			{
				// The index is shown 1-based in the label, and free steps are neither logged nor
				// deducted.
				AnalyticsManager.LogGamePurchase("Ability Train " + (CurrentInfo.GetNextTrainIndex() + 1) + " Purchase", TD.Cost, "In-Game Purchase", false);
				PersistantPlayerData.SoftTotal -= TD.Cost;
			}

			var achivement = SocialManager.GetAchievement("MakingFriends");
			if (achivement != null)
				achivement.Value += 1;
			else
				UnityEngine.Debug.LogError("Making Friends Achievement lookup failed!");

			BeingTraining(TD);

		}
		else
		{
			// When the player is short, no currency is taken on this screen; training starts only
			// if the popup's callback reports true.
			CanvasController.self.OpenPanel(CanvasController.ScreenType.PopupWindowNeedBones, new System.Collections.Hashtable()
			{
				{ "d", new NeedBonesScreen.Data() {
					cost = TD.Cost,
					OnComplete = (bool b) =>
					{
						if(b)
							BeingTraining(TD);
					},
				} },
			});
		}
	}

	private void BeingTraining(CharacterManager.CharacterInfo.TrainInfo TD)
	{
		// Uses TD.Expidite, the same call that finishes training in AbilityPreview, to start the
		// step, plays the experience reward from TrainButton, and then redraws the screen.
		var exp = TD.Expidite();
		if (exp > 0)
		{
			AudioManager.PlaySoundEffect("UIGetRewardsSFX", UnityEngine.Vector3.zero, 1);
			RewardItem.CreateItem(RewardItem.ItemType.CleanSRP_Exp, new System.Collections.Generic.Dictionary<string, object>()
			{
				{"Count", exp},
				{"StartPosition", TrainButton.transform.position},
			}).GenerateSprites(false, DORBEDEX_Tools.LevelPump);
		}

		SetCharacterInfo(CurrentInfo);
	}

	public void ExpiditeNext()
	{
		var TD = CurrentInfo.IsTrainAvailable(true);
		if (TD == null)
			return;
		if (TD.IsTrained)
			return;

		// The gem cost comes from the remaining train time, fixed at the moment the popup opens.
		int cost = Calculator.GetCrystalCost(TD.TrainTimeLeft());

		if (PersistantPlayerData.HardTotal >= cost)
		{
			CanvasController.self.OpenPanel(CanvasController.ScreenType.PopupWindow, new System.Collections.Hashtable()
			{
				{ "pData", new PopupController.PopupData()
				{
					body = "Finish now for " + cost + " gems?",
					headline = "Finish Now",
					button1Name = cost.ToString("N0"),
					button1Call = ()=>
					{
						// The balance is checked again on confirm because it may have changed
						// while the popup was open; the popup closes either way.
						if(PersistantPlayerData.HardTotal >= cost)
						{
							if(cost != 0)
							{
								AnalyticsManager.LogGamePurchase("Expedite Ability " + TD.ID, cost, "Instant Purchase", true);
								PersistantPlayerData.HardTotal -= cost;
							}
							Expidite();
						}
						CanvasController.self.CloseCurrent();
					},
				} },
			});
		}
		else
		{
			// Without enough gems, the Store panel opens instead.
			CanvasController.self.OpenPanel(CanvasController.ScreenType.Store, null);
		}
	}

	public void Expidite()
	{
		var TD = CurrentInfo.IsTrainAvailable(true);
		if (TD == null)
			return;
		if (TD.IsTrained)
			return;

		var exp = TD.Expidite();
		if (exp > 0)
		{
			RewardItem.CreateItem(RewardItem.ItemType.CleanSRP_Exp, new System.Collections.Generic.Dictionary<string, object>()
			{
				{"Count", exp},
				{"StartPosition", TrainButton.transform.position},
			}).GenerateSprites(false, DORBEDEX_Tools.LevelPump);
			AudioManager.PlaySoundEffect("UIGetRewardsSFX", UnityEngine.Vector3.zero, 1);
		}

		SetCharacterInfo(CurrentInfo);
	}

	public void BeginPurchase()
	{
		// SetCharacterInfo is the callback, so this screen redraws after a successful purchase.
		ShowPurchasePopup(CurrentInfo, SetCharacterInfo);
	}

	public void ShowPurchasePopup(CharacterManager.CharacterInfo Info, System.Action<CharacterManager.CharacterInfo> OnPurchase)
	{
		if (PersistantPlayerData.HardTotal >= Info.PurchaseCost)
		{
			CanvasController.self.OpenPanel(CanvasController.ScreenType.PopupWindow, new System.Collections.Hashtable()
			{
				{ "pData", new PopupController.PopupData()
				{
					body = "Collect the " + Info.Name + " for " + Info.PurchaseCost + " gems?",
					headline = "New Species",
					button1Name = Info.PurchaseCost.ToString("N0"),
					button1Call = ()=>
					{
						if(PersistantPlayerData.HardTotal >= Info.PurchaseCost)
						{
							if(Info.PurchaseCost != 0)
							{
								AnalyticsManager.LogGamePurchase("Character " + Info.Name + " Purchase", Info.PurchaseCost, "In-Game Purchase", true);
								PersistantPlayerData.HardTotal -= Info.PurchaseCost;
							}

							var achivement = SocialManager.GetAchievement("MakingFriends");
							if (achivement != null)
								achivement.Value += 1;
							else
								UnityEngine.Debug.LogError("Making Friends Achievement lookup failed!");

							// Unlock returns the experience gained. The character is then made
							// active before OnPurchase runs.
							int exp = Info.Unlock();
							if (exp > 0)
							{
								AudioManager.PlaySoundEffect("UIGetRewardsSFX", UnityEngine.Vector3.zero, 1);
								RewardItem.CreateItem(RewardItem.ItemType.CleanSRP_Exp, new System.Collections.Generic.Dictionary<string, object>()
								{
									{"Count", exp},
									{"StartPosition", AquireButton.transform.position},
								}).GenerateSprites(false, DORBEDEX_Tools.LevelPump);
							}

							CharacterManager.SetCharacter(Info.ID);
							OnPurchase(Info);
						}
						CanvasController.self.CloseCurrent();
					},
				} },
			});
		}
		else
		{
			CanvasController.self.OpenPanel(CanvasController.ScreenType.Store, null);
		}
	}
}
