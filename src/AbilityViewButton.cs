/*
 * One ability tile in the selection list: it shows the ability's name and its new, locked and
 * upgrade badges from the player's level, and a click expands an animated set of action buttons.
 * The static Selected field tracks the one expanded tile; clicking another tile collapses the
 * previous one, and clicking the same tile collapses it. Info is fetched by ID the first time
 * Start or Open runs and is reused afterwards. The info button opens the AbilityInfo screen with
 * the ability under key "d".
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class AbilityViewButton : MonoBehaviour
{
   /// <summary>
   /// Shared by all tiles, so at most one tile is expanded at a time.
   /// </summary>
   public static AbilityViewButton Selected;
   public AbilityManager.AbilityID ID;
   //general
   public GameObject New;
   public GameObject UpgradeGroup;
   public GameObject UnlockedGroup;
   public GameObject LockedGroup;
   public Text Name;
   public Text Unlock;
   public Animator anim;

   //Buttons
   public GameObject[] ButtonPositions = new GameObject[0];
   public GameObject ButtonTypeHolder;
   public GameObject Button_Info;
   public GameObject Button_NextUpgrade;
   public GameObject Button_Upgrade;

   private AbilityManager.AbilityInfo Info;

   /// <summary>
   /// The hash of the animator integer "State", whose value is the number of buttons the expand
   /// animation shows, with 0 meaning collapsed.
   /// </summary>
   private int AnimStateHash = Animator.StringToHash( "State" );

   private void Start()
   {
      if ( Info == null )
      {
         Info = AbilityManager.GetInfo( ID );
      }
      if ( Info.ThisID == AbilityManager.AbilityID.NotFound )
      {
         return;
      }
      Set( Info );
   }

   /// <summary>
   /// Clears the global selection and rebinds the animator back to state 0; OnEnable calls it with
   /// null, and data is not read.
   /// </summary>
   public void Open( IDictionary data )
   {
      Selected = null;
      anim.Rebind();
      SetAnimState( 0 );
      if ( Info == null )
      {
         Info = AbilityManager.GetInfo( ID );
      }
      if ( Info.ThisID == AbilityManager.AbilityID.NotFound )
      {
         return;
      }
      Set( Info );
   }
   private void OnEnable()
   {
      Open( null );
   }
   //////////////////////////
   ////Generic Functions/////
   //////////////////////////
   public void Set( AbilityManager.AbilityInfo Info )
   {
      // The level comes from the saved "Experience" value, which defaults to 0.
      int CurrentLevel = SelleTra.GetLevel( SaveData.Get<int>( "Experience", 0 ) );
      AbilityManager.AbilityInfo.CanUpgradeResult Canupgrade = Info.CanUpgrade;

      // The New badge shows only at the exact required level, e.g. a requirement of 5 shows it at
      // level 5 but not at 6.
      New.SetActive( (CurrentLevel == Info.LevelRequirement) );
      UpgradeGroup.SetActive( Canupgrade == AbilityManager.AbilityInfo.CanUpgradeResult.CanUpgrade && AbilityManager.IsAbilityTrained( Info.ThisID ) );
      bool unlocked = (CurrentLevel >= Info.LevelRequirement);
      UnlockedGroup.SetActive( unlocked );
      LockedGroup.SetActive( !unlocked );
      Unlock.text = CharacterSelectionSwapButton.UnlockText( Info.LevelRequirement, "Unlock at" );
      Name.text = Info.Name;
   }
   public void CloseScreen()
   {
      if ( TutorialManager.Level == 510 )
      {//the user is in the tutorial
         return;
      }
      CanvasController.self.CloseCurrent();
   }
   //display the info screen
   public void GoToInfoScreen()
   {
      if ( Info.ThisID == AbilityManager.AbilityID.NotFound )
      {//can't open an unknown ability/overlay
         return;
      }
      if ( TutorialManager.Level == 510 && Info.ThisID != AbilityManager.AbilityID.Hulk )
      {//the user is in the tutorial and hasn't unlocked this ability
         return;
      }

      // The current panel is closed before AbilityInfo opens, and the info goes in under "d" as
      // AbilityInfoScreen.Open expects.
      CanvasController.self.CloseCurrent();
      CanvasController.self.OpenPanel( CanvasController.ScreenType.AbilityInfo,
                                          new Hashtable() {
                                    { "d", Info },
                                    { "f", false }
                                 } );
   }
   /// <summary>
   /// Only collapses the expanded tile; unlike the other CloseCurrent methods it closes no panel.
   /// </summary>
   public void CloseCurrent()
   {
      if ( Selected )
      {
         Selected.SetAnimState( 0 );
         Selected = null;
      }
   }
   public void SetAnimState( int State )
   {
      anim.SetInteger( AnimStateHash, State );
   }
   public void OnClick()
   {
      if ( Info.LevelRequirement > SelleTra.GetLevel( SaveData.Get<int>( "Experience", 0 ) ) )
      {
         //this ability still isn't unlocked.
         return;
      }

      if ( Info.ThisID == AbilityManager.AbilityID.NotFound )
      {//can't find me, no buttons
         return;
      }
      // During tutorial level 510 only the Hulk can be chosen: its upgrade moves the tutorial on.
      if ( TutorialManager.Level == 510 && Info.ThisID != AbilityManager.AbilityID.Hulk )
      {//the user is in the tutorial and hasn't unlocked this ability
         return;
      }
      // A second click on the expanded tile collapses it.
      if ( Selected == this )
      {//If I'm Selected then don't show buttons
         SetAnimState( 0 );
         Selected = null;

         return;
      }
      AbilityManager.AbilityInfo.CanUpgradeResult Canupgrade = Info.CanUpgrade;

      if ( Selected != null )
      {
         Selected.SetAnimState( 0 );
      }

      //
      // Temporarily reset the parent for all available buttons so that we can
      // enumerate the positions of the buttons that are currently in play
      //
      for ( int i = 0; i < ButtonPositions.Length; i++ )
      {
         foreach ( Transform child in ButtonPositions[i].transform )
         {
            child.SetParent( ButtonTypeHolder.transform, false );
         }
      }

      // The info button always goes first, so an expanded tile shows at least one button.
      List<GameObject> VisibleButtons = new List<GameObject>();
      VisibleButtons.Add( Button_Info );
      if ( AbilityManager.IsAbilityTrained( Info.ThisID ) )
      {
         switch ( Canupgrade )
         {
            case AbilityManager.AbilityInfo.CanUpgradeResult.CanUpgrade:
               VisibleButtons.Add( Button_Upgrade );
               Text Cost = Button_Upgrade.GetComponentInChildren<Text>();
               Cost.text = Info.UpgradeCost.ToString( "N0" );
               Cost.color = PersistantPlayerData.SoftTotal >= Info.UpgradeCost ? Color.white : Color.red;
               break;
            case AbilityManager.AbilityInfo.CanUpgradeResult.NotEnoughLevel:
               VisibleButtons.Add( Button_NextUpgrade );
               Button_NextUpgrade.GetComponentInChildren<Text>().text = CharacterSelectionSwapButton.UnlockText( Info.NextUpgradeInfo.LevelUnlockedAt, "Next Upgrade", 8 );
               break;
         }
      }

      int i2 = 0;
      // Buttons fill the positions in order, and any button beyond the last position stays parked.
      // i2 ends as the number placed, e.g. Info plus Upgrade with three positions gives state 2.
      for ( i2 = 0; i2 < ButtonPositions.Length && i2 < VisibleButtons.Count; i2++ )
      {
         VisibleButtons[i2].transform.SetParent( ButtonPositions[i2].transform, false );
      }
      SetAnimState( i2 );
      // Moving the tile to the last sibling draws it above its neighbours, so its expanded buttons
      // are not covered.
      transform.SetAsLastSibling();
      Selected = this;
   }
}
