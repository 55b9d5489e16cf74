/*
 * Shows one ability's detail panel: its name, tagline and bio, a row per stat with an icon and
 * upgrade gain, an action button chosen by upgrade state, and a 3D preview model. Open takes the
 * ability from key "d", shifts the canvas indent and forces a model reload, then SetAbilityInfo
 * fills the UI and starts the LoadCharacter coroutine. While an upgrade is running, Update counts
 * down the remaining time and gem cost and redraws once the timer reaches zero. Upgrade and
 * Expedite spend currency through popups, call AbilityManager.FinishUpgrade and pass the ability
 * back to SetAbilityInfo. Close reverses the indent and destroys the material copies made for the
 * preview.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;


public class AbilityInfoScreen : MonoBehaviour {


   /// <summary>
   /// One stat row: CurrentData shows the current value, UpgradeData shows the gain from the next
   /// upgrade inside UpgradeDataGroup, and CurrentIcon keeps the icon spawned under IconPos so the
   /// next refresh can destroy it.
   /// </summary>
   [System.Serializable]
   public class AbilityInfoText
   {
      public Text CurrentData;
      public Text UpgradeData;
      public Transform IconPos;
      public GameObject UpgradeDataGroup;
      public GameObject MainObject;
      [HideInInspector]
      public GameObject CurrentIcon;
   }


   /// <summary>
   /// Pairs a display's InfoIconLookupName with an icon prefab; GetIcon uses the first entry whose
   /// Lookup string matches exactly.
   /// </summary>
   [System.Serializable]
   public class AbilityIconLookup
   {
      public string Lookup;
      public GameObject Item;
   }


   public Text AbilityName;
   public Text Bio;
   public Text ShortAndWitty;
   public Text ExpGain;

   /// <summary>
   /// ButtonPosition is the slot that the one active action button is parented to; ButtonHolder
   /// parks the buttons not in use.
   /// </summary>
   public GameObject ButtonPosition;
   public GameObject ButtonHolder;
   public GameObject Expidite_Button;
   public GameObject Upgrade_Button;
   public GameObject NeedLevel_Button;
   public GameObject ExpiditeGroup;
   public GameObject TrainExpGrp;
   public Transform ModelPosition;

   private Animator anim;
   /// <summary>
   /// ExpititeText also serves as the flag Update checks: it is only non-null while the ability
   /// shown is in the Upgrading state.
   /// </summary>
   private Text ExpititeText;
   private Text CostText;
   private GameObject CurrentModel;
   private AbilityManager.AbilityInfo CurrentInfo;
   /// <summary>
   /// Generation counter for LoadCharacter, so a load that finishes after a newer load has started
   /// is thrown away.
   /// </summary>
   private int updatecount;

   public AbilityIconLookup[] Lookup = new AbilityIconLookup[0];
   public AbilityInfoText[] AbilityInfos = new AbilityInfoText[0];

   /// <summary>
   /// Holds every material instance created for preview models since the screen opened; Close
   /// destroys them all.
   /// </summary>
   private List<Material> MaterialSubs = new List<Material>();
   /// <summary>
   /// The ability whose preview model is loaded; LoadCharacter skips the reload when it is asked
   /// for the same ability again.
   /// </summary>
   private AbilityManager.AbilityID LastAbility = AbilityManager.AbilityID.Throwable;
   private CharacterManager.CharacterID LastChar = CharacterManager.CharacterID.NotLoaded;

   public void Open( IDictionary Data )
   {
      //
      // Offset the starting X position of the CanvasController to fit the screen properly
      //
      CanvasController.self.Indent -= 300f;
      // Resetting this before the first draw makes LoadCharacter load a preview even when the
      // screen reopens on the ability it showed last time.
      LastAbility = AbilityManager.AbilityID.NotFound;
      // Data must hold the ability under key "d"; a null value sends SetAbilityInfo down its
      // return-to-select branch.
      SetAbilityInfo( (AbilityManager.AbilityInfo)Data["d"] );
   }


   /// <summary>
   /// Redraws the whole screen from info; it runs on open, after every purchase or expedite, and
   /// from Update when an upgrade timer ends.
   /// </summary>
   private void SetAbilityInfo( AbilityManager.AbilityInfo info )
   {
      if ( info == null )
      {
         //
         // For some reason we were opened without a valid AbilityInfo
         // Go back to the AbilitySelect screen
         //
         Debug.LogError( "Invalid AbilityInfo Returning to Ability Select" );
         ReturnToAbilitySelect();

         return;
      }

      CurrentInfo = info;
      AbilityName.text = CurrentInfo.Name;
      ShortAndWitty.text = CurrentInfo.ShortAndWitty;
      // CanUpgrade is read once so the button switch and the per-row upgrade column below work
      // from the same state.
      AbilityManager.AbilityInfo.CanUpgradeResult Canupgrade = CurrentInfo.CanUpgrade;

      //
      // Temporarily reset the parent for all available buttons so that we can
      // enumerate the positions of the buttons that are currently in play
      //
      foreach ( Transform child in ButtonPosition.transform )
      {
         child.SetParent( ButtonHolder.transform, false );
      }
      // Clearing both stops Update's countdown unless the Upgrading case below sets them again.
      CostText = null;
      ExpititeText = null;
      ExpiditeGroup.SetActive( false );
      TrainExpGrp.SetActive( false );

      // Untrained abilities, and results not handled in the switch, get no action button, because
      // every button was parked above.
      if ( AbilityManager.IsAbilityTrained( info.ThisID ) )
      {
         switch ( Canupgrade )
         {
            case AbilityManager.AbilityInfo.CanUpgradeResult.CanUpgrade:
               TrainExpGrp.SetActive( true );
               ExpGain.text = info.NextUpgradeInfo.ExpGainedOnLevel.ToString( "N0" );
               Upgrade_Button.transform.SetParent( ButtonPosition.transform, false );
               Text UpgradeCost = Upgrade_Button.GetComponentInChildren<Text>( true );
               UpgradeCost.text = info.UpgradeCost.ToString( "N0" );
               // The cost turns red when soft currency is short, e.g. cost 500 with SoftTotal 300.
               UpgradeCost.color = PersistantPlayerData.SoftTotal < info.UpgradeCost ? Color.red : Color.white;
               break;
            case AbilityManager.AbilityInfo.CanUpgradeResult.Upgrading:
               ExpiditeGroup.SetActive( true );
               Expidite_Button.transform.SetParent( ButtonPosition.transform, false );
               CostText = Expidite_Button.GetComponentInChildren<Text>( true );
               ExpititeText = ExpiditeGroup.GetComponentInChildren<Text>( true );
               break;
            case AbilityManager.AbilityInfo.CanUpgradeResult.NotEnoughLevel:
               NeedLevel_Button.transform.SetParent( ButtonPosition.transform, false );
               // The label is built from the level at which the next upgrade unlocks.
               NeedLevel_Button.GetComponentInChildren<Text>( true ).text = CharacterSelectionSwapButton.UnlockText( info.NextUpgradeInfo.LevelUnlockedAt, "Next Upgrade" );
               break;
         }
      }
      Bio.text = info.UnlockedBio;
      // Rows map by index to CurrentInfo.GetDisplayID; a row past the ability's last display gets
      // null and is hidden below.
      for ( int TextIndex = 0; TextIndex < AbilityInfos.Length; TextIndex++ )
      {
         AbilityManager.AbilityInfoDisplay Display = CurrentInfo.GetDisplayID( TextIndex );

         // Destroy the previous info sprite if we have one
         if ( AbilityInfos[TextIndex].CurrentIcon != null )
         {
            Destroy( AbilityInfos[TextIndex].CurrentIcon );
            AbilityInfos[TextIndex].CurrentIcon = null;
         }

         if ( Display == null )
         {
            //
            // If we don't have a valid Display Info clear the entry
            // and hide it in case we used it with a different ability
            //
            AbilityInfos[TextIndex].CurrentData.text = string.Empty;
            AbilityInfos[TextIndex].UpgradeData.text = string.Empty;
            AbilityInfos[TextIndex].MainObject.SetActive( false );
            continue;
         }
         AbilityInfos[TextIndex].MainObject.SetActive( true );
         AbilityInfos[TextIndex].CurrentData.text = Display.GetSummary( CurrentInfo.CurrentInfo );
         // GetIcon returns null when no lookup entry matches, and the row is then shown without an
         // icon.
         AbilityInfos[TextIndex].CurrentIcon = GetIcon( Display.InfoIconLookupName, AbilityInfos[TextIndex].IconPos );

         if ( Canupgrade == AbilityManager.AbilityInfo.CanUpgradeResult.CanUpgrade )
         {
            AbilityInfos[TextIndex].UpgradeDataGroup.SetActive( true );
            // The gain is the next value minus the current value plus the metric suffix, e.g.
            // RetrieveData giving 10 now and 15 next with Metric "%" produces "+5%".
            AbilityInfos[TextIndex].UpgradeData.text = ("+" + (Display.RetrieveData( CurrentInfo.NextUpgradeInfo ) - Display.RetrieveData( CurrentInfo.CurrentInfo )) + Display.Metric);
         }
         else
         {
            AbilityInfos[TextIndex].UpgradeDataGroup.SetActive( false );
         }
      }
      // Started on every redraw, but LoadCharacter returns at once when the ability has not
      // changed, so purchases keep the existing model.
      StartCoroutine( LoadCharacter( CurrentInfo ) );
   }

   /// <summary>
   /// Linear search; the first match is instantiated under t with worldPositionStays false and
   /// centred at local zero, so it sits in the parent's space.
   /// </summary>
   private GameObject GetIcon( string lookup, Transform t )
   {
      for ( int i = 0; i < Lookup.Length; i++ )
      {
         if ( Lookup[i].Lookup == lookup )
         {
            GameObject NewIcon = Instantiate<GameObject>( Lookup[i].Item );
            NewIcon.transform.SetParent( t, false );
            NewIcon.transform.localPosition = Vector2.zero;
            return NewIcon;
         }
      }
      return null;
   }

   void Update()
   {
      if ( Input.GetKeyDown( KeyCode.Escape ) )
      {
         // ReturnToAbilitySelect itself does nothing while the tutorial level is 510, so Escape is
         // ignored then.
         ReturnToAbilitySelect();
      }
      if ( ExpititeText != null )
      {
         float TimeLeft = AbilityManager.UpgradeTimeLeft( CurrentInfo.ThisID );
         // At exactly zero the screen redraws from CurrentInfo; if CanUpgrade no longer reports
         // Upgrading, ExpititeText stays null and the polling stops.
         if ( TimeLeft == 0 )
         {
            SetAbilityInfo( CurrentInfo );
         }
         else
         {
            ExpititeText.text = DORBEDEX_Tools.DateTimeStringFromSeconds( TimeLeft );
            // The gem cost is recomputed from the remaining seconds every frame, so the shown
            // price follows the timer.
            int Cost = Calculator.GetCrystalCost( TimeLeft );
            if ( CostText )
            {
               CostText.text = Cost.ToString( "N0" );
               CostText.color = PersistantPlayerData.HardTotal < Cost ? Color.red : Color.white;
            }
         }
      }
   }
   /// <summary>
   /// Loads the ability's preview prefab asynchronously and dresses it; an ability matching
   /// LastAbility returns before the generation counter changes.
   /// </summary>
   private IEnumerator LoadCharacter( AbilityManager.AbilityInfo ci )
   {
      if ( LastAbility == ci.ThisID )
      {
         yield break;
      }
      if ( CurrentModel )
      {
         Destroy( CurrentModel );
      }

      LastAbility = ci.ThisID;
      LastChar = CharacterManager.CurrentCharacter.ID;

      // Wraps before the increment so the counter goes MaxValue, -1, 0 instead of overflowing.
      if ( updatecount == int.MaxValue )
      {
         updatecount = -1;
      }
      updatecount++;

      // PreviewPath is a format string whose {0} is filled with the current character's resource
      // path.
      string Path = string.Format( ci.PreviewPath, CharacterManager.GetResourcePath( CharacterManager.CurrentCharacter.ID, "" ) );
      // Captures this load's generation; if another load starts while this one waits, updatecount
      // no longer matches and the result is dropped.
      int thisID = updatecount;
      ResourceRequest rr = Resources.LoadAsync<GameObject>( Path );

      yield return rr;
      if ( updatecount != thisID )
      {
         yield break;
      }
      if ( !rr.asset )
      { yield break; } //Can't find the prefab, yo!

      CurrentModel = (GameObject)Instantiate( rr.asset as GameObject );
      if ( CurrentModel )
      {
         // ModelPosition takes the ability's preview rotation, scale and position, and the model
         // is then reset under it: at the origin, scaled 30 and turned 180 degrees about Y.
         ModelPosition.transform.localRotation = DORBEDEX_Tools.GetRotation( ci.PreviewTRS );
         ModelPosition.transform.localScale = DORBEDEX_Tools.GetScale( ci.PreviewTRS );
         ModelPosition.transform.localPosition = DORBEDEX_Tools.GetPosition( ci.PreviewTRS );

         CurrentModel.transform.SetParent( ModelPosition );
         CurrentModel.transform.localPosition = new Vector3( 0, 0, 0 );
         CurrentModel.transform.localScale = new Vector3( 30, 30, 30 );
         CurrentModel.transform.localEulerAngles = new Vector3( 0, 180, 0 );

         CurrentModel.GetComponent<Animator>().applyRootMotion = true;

         bool IsTrained = AbilityManager.IsAbilityTrained( ci.ThisID );

         // Trained abilities render with the "UI/Character" shader, untrained ones with
         // "Custom/Silhouette".
         Shader s;
         if ( IsTrained )
         {
            s = Shader.Find( "UI/Character" );
         }
         else
         {
            s = Shader.Find( "Custom/Silhouette" );
         }
         // The same vector is written to _Light_Dir on every material whose shader is swapped
         // below.
         Vector4 LightDir = new Vector4( 0.5413622f, 0.7660447f, -0.3465582f, 1 );
         
         Renderer[] renderers = CurrentModel.GetComponentsInChildren<Renderer>( true );
         for ( int i = 0; i < renderers.Length; i++ )
         {
            // Renderer.material hands back a per-renderer instance, which is why each one is kept
            // in MaterialSubs for destruction.
            Material rm = renderers[i].material;
            rm.shader = s;
            rm.SetVector( "_Light_Dir", LightDir );
            MaterialSubs.Add( rm );
         }
         VertexColorSub[] subs = CurrentModel.GetComponentsInChildren<VertexColorSub>( true );
         {
            for ( int i = 0; i < subs.Length; i++ )
            {
               // The referenced material is copied so the shader swap leaves the shared asset
               // untouched; the copy is then assigned back to the component.
               Material m = new Material( subs[i].MaterialRef );
               m.shader = s;
               m.SetVector( "_Light_Dir", LightDir );
               MaterialSubs.Add( m );
               subs[i].MaterialRef = m;
            }
         }

         anim = CurrentModel.GetComponent<Animator>();
      }
   }

   /// <summary>
   /// Undoes Open's indent shift and destroys the materials of every model loaded since Open, not
   /// only the current one.
   /// </summary>
   private void Close()
   {
      CanvasController.self.Indent += 300f;
      for ( int i = 0; i < MaterialSubs.Count; i++ )
      {
         Destroy( MaterialSubs[i] );
      }
      MaterialSubs.Clear();
   }

   /// <summary>
   /// Does nothing while the tutorial level is 510; otherwise it closes this panel and opens
   /// CharacterSelect with "Tab" set to "Tab2".
   /// </summary>
   public void ReturnToAbilitySelect()
   {
      if ( TutorialManager.Level == 510 )
      {//the user is in the tutorial
         return;
      }
      CanvasController.self.CloseCurrent();
      CanvasController.self.OpenPanel( CanvasController.ScreenType.CharacterSelect,
                                          new Hashtable() {
                                    { "Tab", "Tab2" }
                                 } );
   }
   public void CloseCurrent()
   {
      // Closing is blocked at tutorial level 510, the same as in ReturnToAbilitySelect.
      if ( TutorialManager.Level != 510 )
      {
         CanvasController.self.CloseCurrent();
      }
   }
   ////////////////////////
   ////Upgrade/Expedite////
   ////////////////////////

   public void Upgrade()
   {
      // SetAbilityInfo is passed as the callback so the screen redraws with the upgraded info
      // after the purchase.
      ShowPurchasePopup( CurrentInfo, SetAbilityInfo );
   }
   public void Expedite()
   {
      ShowExpeditePopup( CurrentInfo, SetAbilityInfo );
   }
   /// <summary>
   /// Returns unless CanUpgrade. With enough soft currency it applies the upgrade at once without a
   /// confirmation popup; otherwise it opens the NeedBones popup, and the upgrade only finishes if
   /// that popup reports success.
   /// </summary>
   private void ShowPurchasePopup( AbilityManager.AbilityInfo Info, System.Action<AbilityManager.AbilityInfo> OnPurchase )
   {
      if ( Info.CanUpgrade != AbilityManager.AbilityInfo.CanUpgradeResult.CanUpgrade )
      { return; }

      //if the player has enough currency, pop them straight to a SaySure
      if ( PersistantPlayerData.SoftTotal >= Info.UpgradeCost )
      {
         //if this purchase has any value (aka, not the "start training" popup), track it
         if ( Info.UpgradeCost != 0 )
         {
            AnalyticsManager.LogGamePurchase( "Upgrade " + CharacterManager.CurrentCharacter.ID + " Ability " + Info.ThisID,
               Info.UpgradeCost,
               "In-Game Purchase",
               false );

            // A zero cost skips both the analytics entry and the deduction, but the upgrade below
            // still finishes.
            PersistantPlayerData.SoftTotal -= Info.UpgradeCost;
         }

         // Each Inner Beast (Hulk) upgrade adds one to the InnerBeast achievement; this happens
         // only on this path, not after a NeedBones purchase.
         if ( Info.ThisID == AbilityManager.AbilityID.Hulk )
         {
            GameAchievement theAchievement = SocialManager.GetAchievement( "InnerBeast" );

            if ( theAchievement != null )
            {
               theAchievement.Value += 1.0f;
            }
            else
            {
               Debug.LogError( "Inner beast achievement lookup failed!" );
            }
         }

         // FinishUpgrade returns the experience gained; a positive amount spawns EXP reward
         // sprites that start at the ExpGain label.
         int ExpGained = AbilityManager.FinishUpgrade( Info );
         if ( ExpGained > 0 )
         {
            Dictionary<string, object> SpawnData = new Dictionary<string, object>()
               {
                  { "Count", ExpGained },
                  { "StartPosition", ExpGain.transform.position }
               };
            RewardItem BoneSpawnItem = RewardItem.CreateItem( RewardItem.ItemType.EXP, SpawnData );
            BoneSpawnItem.GenerateSprites( false, DORBEDEX_Tools.LevelPump, 0 );
         }
         if ( anim )
         {
            anim.SetTrigger( "LS_Upgrade" );
         }
         OnPurchase.Invoke( Info );
         AudioManager.PlaySoundEffect( "UIGetRewardsSFX", Vector3.zero, 1.0f );
      }
      else
      {
         // This branch deducts no soft currency itself; it only finishes the upgrade when
         // OnComplete gets true, and it plays no sound and updates no achievement.
         CanvasController.self.OpenPanel( CanvasController.ScreenType.PopupWindowNeedBones, 
                                          new Hashtable() { 
                                             { "d", new NeedBonesScreen.Data() { 
                                                         cost = Info.UpgradeCost, 
                                                         OnComplete = delegate(bool b)
                                                         {
                                                            if ( b )
                                                            {
                                                               int ExpGained = AbilityManager.FinishUpgrade( Info );
                                                               if ( ExpGained > 0 )
                                                               {
                                                                  Dictionary<string, object> SpawnData = new Dictionary<string, object>()
                                                                  {
                                                                     { "Count", ExpGained },
                                                                     { "StartPosition", ExpGain.transform.position }
                                                                  };
                                                                  RewardItem BoneSpawnItem = RewardItem.CreateItem( RewardItem.ItemType.EXP, SpawnData );
                                                                  BoneSpawnItem.GenerateSprites( false, DORBEDEX_Tools.LevelPump, 0 );
                                                               }
                                                               OnPurchase.Invoke( Info );
                                                               if ( anim )
                                                               {
                                                                  anim.SetTrigger( "LS_Upgrade" );
                                                               }
                                                            }
                                                         } 
                                                      } 
                                             }
                                          } 
                                       );

      }
   }

   /// <summary>
   /// Returns unless the ability is Upgrading. The gem cost comes from the remaining upgrade time;
   /// with enough gems a confirm popup is shown, and otherwise the store opens.
   /// </summary>
   private void ShowExpeditePopup( AbilityManager.AbilityInfo Info, System.Action<AbilityManager.AbilityInfo> OnSuccess )
   {
      if ( Info.CanUpgrade != AbilityManager.AbilityInfo.CanUpgradeResult.Upgrading )
      { return; }
      int cost = Calculator.GetCrystalCost( AbilityManager.UpgradeTimeLeft( CurrentInfo.ThisID ) );

      //if the player has enough currency, pop them straight to a SaySure
      if ( PersistantPlayerData.HardTotal >= cost )
      {
         Hashtable h = new Hashtable();
         h["pData"] = new PopupController.PopupData()
         {
            body = "Finish upgrade now for " + cost + " Gems?",
            headline = "Upgrade Now",
            button1Name = cost.ToString( "N0" ),
            button1Call = () =>
            {
               // The balance is checked again at the moment of pressing because it can change
               // while the popup is open.
               if ( PersistantPlayerData.HardTotal >= cost )
               {
                  if ( cost != 0 )
                  {
                     AnalyticsManager.LogGamePurchase( "Expedite Ability " + Info.ThisID,
                        cost,
                        "Instant Purchase",
                        true );

                     PersistantPlayerData.HardTotal -= cost;
                  }

                  int ExpGained = AbilityManager.FinishUpgrade( Info );
                  if ( ExpGained > 0 )
                  {
                     Dictionary<string, object> SpawnData = new Dictionary<string, object>()
                     {
                        { "Count", ExpGained },
                        { "StartPosition", ExpGain.transform.position }
                     };
                     RewardItem BoneSpawnItem = RewardItem.CreateItem( RewardItem.ItemType.EXP, SpawnData );
                     BoneSpawnItem.GenerateSprites( false, DORBEDEX_Tools.LevelPump, 0 );
                  }
                  OnSuccess.Invoke( Info );
                  AudioManager.PlaySoundEffect( "UIGetRewardsSFX", Vector3.zero, 1.0f );
               }
               // The popup closes whether or not the purchase went through.
               CanvasController.self.CloseCurrent();
            }
         };
         CanvasController.self.OpenPanel( CanvasController.ScreenType.PopupWindow, h );
      }
      else
      {
         CanvasController.self.OpenPanel( CanvasController.ScreenType.Store );
      }
   }
}
