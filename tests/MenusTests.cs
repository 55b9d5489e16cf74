/*
 * Drives the game's menus end to end through xUnit facts. Each fact calls StandIn.Reset, seeds the
 * save (experience, bones, gems, tutorial step, backend entities), boots to level select, then
 * presses buttons by transform path on whichever screen is on top. The helpers share one notion of
 * the top screen: the first active object in CanvasController's screen stack. Find, Text and Press
 * therefore act on the newest open panel, while Menu presses under the level-select root. Time
 * passes only through StandIn.Step, so actions are followed by a fixed number of frames before
 * assertions read the screen, the save or the logs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using CID = CharacterManager.CharacterID;

public class MenusTests
{
	/// <summary>
	/// The game from its first scene until level select is open, with the save at a tutorial step (past them all by default).
	/// </summary>
	static void Boot(int tutorial = 4030)
	{
		// Scenes are registered and the tutorial step written before the first scene loads, so the
		// boot sees that step; Boot(100) opening on the tutorial screen depends on this order.
		Scenes.Register();
		TutorialManager.Level = tutorial;
		SceneManager.LoadScene(Scenes.First);
		WaitForLevelSelect();
	}

	static void WaitForLevelSelect()
	{
		// Steps one frame at a time, for at most 900 frames, until a level-select screen exists
		// and is active in the hierarchy. If it never appears the loop just ends, and the first
		// Find afterwards fails with its message.
		for (int i = 0; i < 900 && !(LevelSelectScreen.active && LevelSelectScreen.active.gameObject.activeInHierarchy); i++)
			StandIn.Step(1);
		// Thirty more frames let the level-select screen finish opening before any button is
		// pressed.
		StandIn.Step(30);
	}

	/// <summary>
	/// First throws if no screen in the stack is active, so a fact that closes every screen fails
	/// here rather than in an assertion.
	/// </summary>
	static GameObject Top { get { return CanvasController.self.ScreenStack.First(g => g.activeSelf); } }

	static Transform Find(string path)
	{
		Transform t = Top.transform.Find(path);
		// The message names the top screen and the missing path, which shows which panel was open
		// when a press went wrong.
		Assert.True(t != null, Top.name + " has no " + path);
		return t;
	}

	/// <summary>
	/// The true argument includes inactive children, so the label is read even while its object is
	/// hidden; the first Text found under the path wins.
	/// </summary>
	static string Text(string path) { return Find(path).GetComponentInChildren<Text>(true).text; }

	/// <summary>
	/// The player presses the button at path on the top screen.
	/// </summary>
	static void Press(string path) { Press(Find(path)); }

	static void Press(Transform button)
	{
		// Invokes the click listeners directly, with no raycast, so a button under an overlay or
		// outside the screen still fires; three frames then let the resulting panel open.
		button.GetComponent<Button>().onClick.Invoke();
		StandIn.Step(3);
	}

	static void Tap()
	{
		// Presses and releases at the screen centre, one frame each; integer division puts the
		// point on a whole pixel, for example 540 for a width of 1080.
		Input.StandInSetMouse(new Vector2(Screen.width / 2, Screen.height / 2), 0, true);
		StandIn.Step(1);
		Input.StandInSetMouse(new Vector2(Screen.width / 2, Screen.height / 2), 0, false);
		StandIn.Step(1);
	}

	/// <summary>
	/// A tap on the middle of the level-select world: the island in the centre.
	/// </summary>
	static void TapIsland()
	{
		// Calls the world's click handler directly with a PointerEventData that has no
		// EventSystem, bypassing input entirely; only the position is set.
		LS_WorldManager.active.OnPointerClick(new PointerEventData(null) { position = new Vector2(Screen.width / 2, Screen.height / 2) });
		StandIn.Step(3);
	}

	/// <summary>
	/// Level select turned to the cave, then a tap on it: the character and ability screen.
	/// </summary>
	static void OpenCave()
	{
		// The cave button is pressed only when it is showing; when the world already faces the
		// cave, the 60 frames still pass before the tap.
		if (LevelSelectScreen.active.CaveButton.activeInHierarchy)
			LevelSelectScreen.active.CaveButton.GetComponent<Button>().onClick.Invoke();
		StandIn.Step(60);
		TapIsland();
	}

	static void Menu(string button)
	{
		// Looks under the level-select screen rather than Top, so it works while another panel is
		// on top of the stack.
		Press(LevelSelectScreen.active.transform.Find(button));
	}

	static Transform Tile(string name)
	{
		// Only children that carry a CharacterSelectionSwapButton count; First throws if no tile
		// shows the name, and with duplicate names the earliest child is used.
		return Find("Characters").Cast<Transform>().First(t => t.GetComponent<CharacterSelectionSwapButton>() && t.GetComponent<CharacterSelectionSwapButton>().NameText.text == name);
	}

	[Fact]
	public void Characters_RosterInfoBuySelect()
	{
		// Reset comes before any save change, so the seeded experience and totals start from the
		// same state in every fact.
		StandIn.Reset();
		// 400 experience; the later asserts of 425 show training or upgrading adds 25 to it.
		PersistantPlayerData.AddToExperience(400);
		Boot();
		OpenCave();
		Assert.Equal("CharacterAbilitySelect", Top.name);
		string[] names = Find("Characters").Cast<Transform>().Select(t => t.GetComponent<CharacterSelectionSwapButton>()).Where(s => s).Select(s => s.NameText.text).ToArray();
		// Seven tiles carry a swap button; the last three have empty names.
		Assert.Equal(new[] { "Bigfoot", "Yeti", "Escaped Experiment", "Little Polygon", "", "", "" }, names);

		// Yeti costs more gems than the player has: its info shows its species number, its bio and no abilities yet, and
		// acquiring opens the store.
		Press(Tile("Yeti"));
		// Yeti's price of 250 is above the 100 gems the player starts with, which is why acquiring
		// leads to the store instead of a popup.
		Assert.Equal("250", Tile("Yeti").Find("Slot1/Purchase").GetComponent<Text>().text);
		Press(Tile("Yeti").Find("Slot1/Purchase"));
		Assert.Equal("CharacterInfoV3", Top.name);
		Assert.Equal("Species 33", Text("Name"));
		Assert.StartsWith("Always stirring up trouble", Text("Bio"));
		Assert.False(Find("Abilities").gameObject.activeSelf);
		// The store opens on top of the info screen; Close returns to it, and Back then returns to
		// the grid.
		Press("Slot1/Aquire");
		Assert.Equal("Store", Top.name);
		Press("Close");

		// Little Polygon costs 25 of the 100 gems: the popup buys it and it becomes the current character.
		Press("Back");
		Press(Tile("Little Polygon"));
		Press(Tile("Little Polygon").Find("Slot1/Purchase"));
		Press("Slot1/Aquire");
		Assert.Equal("PopUpWindows", Top.name);
		Assert.Equal("Collect the Little Polygon for 25 gems?", Text("Holder/BG/Body"));
		Press("Holder/BG/Button/Button");
		Assert.Equal("CharacterInfoV3", Top.name);
		// 100 gems minus Little Polygon's 25 leaves 75.
		Assert.Equal(75, PersistantPlayerData.HardTotal);
		Assert.True(CharacterManager.GetInfo(CID.LX_2).IsUnlocked);
		Assert.Equal("Little Polygon", Text("Name"));
		Assert.Same(CharacterManager.GetInfo(CID.LX_2), CharacterManager.CurrentCharacter);

		// Its first ability's menu opens on a tap and closes when the locked third slot is tapped; the next tap opens it again.
		Animator menu = Find("Abilities/A0").GetComponent<Animator>();
		Press("Abilities/A0");
		// Any non-zero State counts as open; the value is kept to check that reopening restores
		// the same state.
		int open = menu.GetInteger("State");
		Assert.NotEqual(0, open);
		// Tapping another ability's slot, here the locked third one, resets the first menu's State
		// to 0.
		Press("Abilities/A2");
		Assert.Equal(0, menu.GetInteger("State"));
		Press("Abilities/A0");
		Assert.Equal(open, menu.GetInteger("State"));

		// Back in the grid, Bigfoot's Use selects him again.
		Press("Back");
		Press(Tile("Bigfoot"));
		// Use on a character already owned selects it and returns straight to level select, not to
		// the info screen.
		Press(Tile("Bigfoot").Find("Slot1/Use"));
		Assert.Same(CharacterManager.GetInfo(CID.L1_1), CharacterManager.CurrentCharacter);
		Assert.Equal("LevelSelectMenuV2", Top.name);
	}

	[Fact]
	public void Characters_TrainPaysBonesOrGems()
	{
		StandIn.Reset();
		PersistantPlayerData.AddToExperience(400);
		// Bones are set below Bigfoot's 100-bone training price to force the need-bones path.
		PersistantPlayerData.SoftTotal = 60;
		Boot();
		OpenCave();
		Press(Tile("Bigfoot"));
		Assert.Equal("100", Tile("Bigfoot").Find("Slot0/Train").GetComponent<Text>().text);
		Press(Tile("Bigfoot").Find("Slot0/Train"));
		Assert.Equal("Train", Text("Abilities/A1/InfoBox/Text"));

		// 60 bones do not cover the 100: the need-bones popup offers the gems (localised summary); closing it trains nothing.
		Press("Slot1/Train");
		Assert.Equal("PopUpWindowNeedBones", Top.name);
		// The gem price comes from Calculator.BoneToCrystal for the full 100 bones, not for the 40
		// missing, and the popup text must match it.
		int gems = Calculator.BoneToCrystal(100);
		Assert.Equal("Not enough bones! Get them for " + gems + " gems?", Text("Summary"));
		Press("Close");
		Assert.False(CharacterManager.GetInfo(CID.L1_1).GetTrainData(1).IsTrained);
		Press("Slot1/Train");
		Press("Buy");
		Assert.Equal("CharacterInfoV3", Top.name);
		// Gems pay the whole cost: HardTotal drops by the full conversion while the 60 bones stay
		// untouched.
		Assert.Equal(100 - gems, PersistantPlayerData.HardTotal);
		Assert.Equal(60, PersistantPlayerData.SoftTotal);
		Assert.True(CharacterManager.GetInfo(CID.L1_1).GetTrainData(1).IsTrained);
		// Training adds 25 experience: 400 becomes 425.
		Assert.Equal(425, PersistantPlayerData.Experience);
		Assert.NotEqual("Train", Text("Abilities/A1/InfoBox/Text"));
		// After training, the slot's first child turns from Train into Use.
		Assert.Equal("Use", Find("Slot1").GetChild(0).name);
	}

	[Fact]
	public void Characters_ExpediteFinishesTrainingForGems()
	{
		StandIn.Reset();
		PersistantPlayerData.AddToExperience(400);
		// Training starts before Boot so the save already holds a running timer when the cave
		// opens.
		CharacterManager.GetInfo(CID.L1_1).GetTrainData(1).BeginTraining();
		Boot();
		// The 70-second offset is applied after Boot and before the cave opens, so the remaining
		// time reads as less than the full duration.
		UnbiasedTime.StandInOffset = TimeSpan.FromSeconds(70);
		OpenCave();
		// While training, the tile offers no train button, only info.
		Press(Tile("Bigfoot"));
		Assert.Equal("Info", Tile("Bigfoot").Find("Slot0").GetChild(0).name);
		Press(Tile("Bigfoot").Find("Slot0/Info"));
		// Matches a countdown between 00:03:40 and 00:03:59, which tolerates frame timing around
		// the 70 seconds already passed.
		Assert.Matches("^00:03:[45]", Text("Abilities/A1/InfoBox/Text"));
		string cost = Text("Slot0/Expidite");
		Press("Slot0/Expidite");
		Assert.Equal("Finish now for " + cost + " gems?", Text("Holder/BG/Body"));
		Press("Holder/BG/Button/Button");
		// The price is read from the button and parsed, so the test holds whatever the expedite
		// formula gives; gems fall by exactly that number.
		Assert.Equal(100 - int.Parse(cost), PersistantPlayerData.HardTotal);
		Assert.True(CharacterManager.GetInfo(CID.L1_1).GetTrainData(1).IsTrained);
		// Bones stay at their starting 250, since expediting charges gems only.
		Assert.Equal(250, PersistantPlayerData.SoftTotal);
	}

	[Fact]
	public void Abilities_ListInfoUpgrade()
	{
		StandIn.Reset();
		PersistantPlayerData.AddToExperience(400);
		Boot();
		OpenCave();
		// The second tab switches the cave from characters to the ability list.
		Press("Tab2/Button");
		Assert.True(Find("Abilities").gameObject.activeSelf);
		Assert.True(Find("Abilities/Hulk/Upgrade").gameObject.activeSelf);
		Assert.True(Find("Abilities/Invisible/Unlocked").gameObject.activeSelf);
		Assert.True(Find("Abilities/IceSlick/Locked").gameObject.activeSelf);
		Press("Abilities/Hulk");
		// Hulk at level 0 costs 100 bones to upgrade.
		Assert.Equal("100", Text("Abilities/Hulk/Slot1/Upgrade"));
		Press("Abilities/Hulk/Slot0/Info");
		Assert.Equal("AbilityInfoV3", Top.name);
		Assert.Equal("Inner Beast", Text("Name"));
		Assert.Equal("4 sec Effective Time", Text("Rows/Row0/Current"));
		Assert.Equal("+1 sec", Text("Rows/Row0/Upgrade/Text"));
		Assert.Equal("100", Text("Slot/Upgrade"));

		Press("Slot/Upgrade");
		// 250 starting bones minus 100 leaves 150.
		Assert.Equal(150, PersistantPlayerData.SoftTotal);
		Assert.Equal(1, AbilityManager.GetInfo(AbilityManager.AbilityID.Hulk).CurrentLevel);
		// An ability upgrade, like training, adds 25 experience.
		Assert.Equal(425, PersistantPlayerData.Experience);
		Assert.Equal("5 sec Effective Time", Text("Rows/Row0/Current"));

		// The next upgrade costs 200 bones of the 150 left: the gems pay for it.
		Press("Slot/Upgrade");
		Assert.Equal("PopUpWindowNeedBones", Top.name);
		Press("Buy");
		Assert.Equal(2, AbilityManager.GetInfo(AbilityManager.AbilityID.Hulk).CurrentLevel);
		// 150 bones cannot cover 200, so BoneToCrystal(200) gems are taken and the bones stay at
		// 150.
		Assert.Equal(100 - Calculator.BoneToCrystal(200), PersistantPlayerData.HardTotal);
		Assert.Equal(150, PersistantPlayerData.SoftTotal);
		Assert.Equal("6 sec Effective Time", Text("Rows/Row0/Current"));
	}

	[Fact]
	public void Abilities_ExpediteFinishesUpgradeForGems()
	{
		StandIn.Reset();
		PersistantPlayerData.AddToExperience(400);
		// The upgrade is begun before boot so the ability info opens with its timer running.
		AbilityManager.BeginUpgrade(AbilityManager.AbilityID.Hulk);
		Boot();
		OpenCave();
		Press("Tab2/Button");
		Press("Abilities/Hulk");
		Press("Abilities/Hulk/Slot0/Info");
		// While upgrading, the slot shows Expidite where Upgrade would be.
		Assert.Equal("Expidite", Find("Slot").GetChild(0).name);
		// The remaining time starts with 00:04 or 00:05.
		Assert.Matches("^00:0[45]", Text("ExpiditeGroup/Time"));
		string cost = Text("Slot/Expidite");
		Press("Slot/Expidite");
		Assert.Equal("Finish upgrade now for " + cost + " Gems?", Text("Holder/BG/Body"));
		Press("Holder/BG/Button/Button");
		Assert.Equal("AbilityInfoV3", Top.name);
		// Expediting completes the pending upgrade, moving Hulk from level 0 to 1 without bones.
		Assert.Equal(1, AbilityManager.GetInfo(AbilityManager.AbilityID.Hulk).CurrentLevel);
		Assert.Equal(100 - int.Parse(cost), PersistantPlayerData.HardTotal);
		Assert.Equal("Upgrade", Find("Slot").GetChild(0).name);
	}

	[Fact]
	public void Store_PurchaseGoesToBillingAndGrantsNothing()
	{
		StandIn.Reset();
		Boot();
		Menu("Store");
		Assert.Equal("Store", Top.name);
		// With billing not paid, the purchase logs an attempt and a failure.
		Press("Packs/Pack3");
		Assert.Contains("Attempting to PURCHASE item Pack3 : purchasepack3", StandIn.Log);
		Assert.Contains(StandIn.Log, l => l.StartsWith("Error: PURCHASE Failure!"));
		// A pause and resume runs the return-to-front path; with nothing owed, the gem total stays
		// at 100.
		StandIn.ApplicationPause(true);
		StandIn.ApplicationPause(false);
		StandIn.Step(3);
		Assert.Equal(100, PersistantPlayerData.HardTotal);
	}

	[Fact]
	public void Store_PaidPurchaseIsGrantedOnceWhenRestored()
	{
		StandIn.Reset();
		// Marks the billing purchase as paid, so the resume below has something owed to grant.
		Prime31.IAP.StandInPaid = true;
		Boot();
		Menu("Store");
		Press("Packs/Pack1");
		Assert.Equal(100, PersistantPlayerData.HardTotal);
		// Billing's owed purchases are taken (and consumed) when the game comes back to the front.
		StandIn.ApplicationPause(true);
		StandIn.ApplicationPause(false);
		StandIn.Step(3);
		// Pack1's grant is 500 gems: 100 becomes 600.
		Assert.Equal(600, PersistantPlayerData.HardTotal);
		Press("Close");
		Menu("Store");
		// Reopening the store must not grant the consumed purchase again.
		Assert.Equal(600, PersistantPlayerData.HardTotal);
	}

	[Fact]
	public void Store_PromotionCodeFailsAndRetryReopensKeyboard()
	{
		StandIn.Reset();
		Boot();
		Menu("Store");
		Press("Promo");
		// The Promo press opens a keyboard; setting its text and done, then stepping frames, is
		// how the code is submitted.
		TouchScreenKeyboard keyboard = TouchScreenKeyboard.StandInLast;
		keyboard.text = "FREEGEMS";
		keyboard.done = true;
		StandIn.Step(2);
		Assert.Equal("PopUpWindowRewardError", Top.name);
		Press("Retry");
		Assert.Equal("Store", Top.name);
		// Retry opens a fresh keyboard object rather than reusing the old one.
		Assert.NotSame(keyboard, TouchScreenKeyboard.StandInLast);
		// A 23-character code is a store code: it goes to the store's redeem page.
		TouchScreenKeyboard.StandInLast.text = "ABCDEFGHIJKLMNOPQRSTUVW";
		TouchScreenKeyboard.StandInLast.done = true;
		StandIn.Step(2);
		Assert.Equal("Store", Top.name);
		// Exactly one URL is opened: the store's redeem page with the typed code appended.
		Assert.Equal(new[] { "https://play.google.com/redeem?code=ABCDEFGHIJKLMNOPQRSTUVW" }, StandIn.OpenedUrls);
	}

	[Fact]
	public void Popups_SaleAndTooltip()
	{
		StandIn.Reset();
		Boot();
		bool sold = false;
		// The Hashtable keys are read by the Sale panel: an icon path, a gem cost and an Action
		// run on sale.
		CanvasController.self.OpenPanel(CanvasController.ScreenType.Sale, new Hashtable { { "Icon", "Heros/L1_2/Selection_Unlocked" }, { "Cost", 500 }, { "OS", (Action)(() => sold = true) } });
		StandIn.Step(2);
		Assert.Equal(1, Find("Icon").childCount);
		Press("Buy");
		Assert.Equal("Store", Top.name);
		Press("Close");
		// Two Closes: the first shuts the store, the second the sale popup under it.
		Press("Close");
		CanvasController.self.OpenPanel(CanvasController.ScreenType.Sale, new Hashtable { { "Icon", "Heros/L1_2/Selection_Unlocked" }, { "Cost", 60 }, { "OS", (Action)(() => sold = true) } });
		StandIn.Step(2);
		Press("Buy");
		Assert.True(sold);
		// The 60-gem sale runs its Action, and 100 minus 60 leaves 40.
		Assert.Equal(40, PersistantPlayerData.HardTotal);
		Assert.Equal("LevelSelectMenuV2", Top.name);

		// The store's info button opens a tooltip; a tap anywhere closes it.
		Menu("Store");
		Press("Info");
		Assert.Equal("Tooltips", Top.name);
		Assert.Equal("Gems buy new species and finish training and upgrades at once.", Text("Holder/BG/Body"));
		Tap();
		Assert.Equal("Store", Top.name);
	}

	[Fact]
	public void Achievements_ProgressAndCollectOnce()
	{
		StandIn.Reset();
		Boot();
		// Raising the value outside the menu checks that the screen reads progress when it opens.
		SocialManager.GetAchievement("MakingFriends").Value += 2;
		Menu("Achievements");
		Assert.Equal("Making Friends I", Text("List/MakingFriends/Title"));
		// Progress 2 of the first tier's 3 shows 2/3, and Collect stays hidden until the tier is
		// met.
		Assert.Equal("2/3", Text("List/MakingFriends/Progress/Count"));
		Assert.False(Find("List/MakingFriends/Collect").gameObject.activeSelf);
		Press("Close");

		SocialManager.GetAchievement("MakingFriends").Value += 1;
		Assert.True(SocialManager.NewAchievement);
		Menu("Achievements");
		Assert.False(SocialManager.NewAchievement);
		// The completed tier now shows the next tier's title, with its 50-gem reward waiting to
		// collect.
		Assert.Equal("Making Friends II", Text("List/MakingFriends/Title"));
		Assert.Equal("50", Text("List/MakingFriends/Gems"));
		// The player looks in on the waiting gems a few times first; one press of Collect still rewards once, with its click.
		for (int i = 0; i < 3; i++)
		{
			Press("Close");
			Menu("Achievements");
		}
		// Ninety frames pass before Collect so the sound checks see what the press itself plays.
		StandIn.Step(90);
		Press("List/MakingFriends/Collect");
		Assert.Equal(150, PersistantPlayerData.HardTotal);
		// Exactly one reward sound and one button sound are playing, so the press rewards once:
		// 100 plus 50 gives 150.
		Assert.Single(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.name == "UIGetRewardsSFX" && s.isPlaying);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.name == "UIButtonSFX" && s.isPlaying);
		Assert.False(Find("List/MakingFriends/Collect").gameObject.activeSelf);
		Press("Close");
		Menu("Achievements");
		Assert.False(Find("List/MakingFriends/Collect").gameObject.activeSelf);
		Assert.Equal(150, PersistantPlayerData.HardTotal);
	}

	[Fact]
	public void Leaderboards_NamedPlayersPackSizeShows()
	{
		StandIn.Reset();
		Boot();
		Menu("Leaderboards");
		Assert.True(Find("Unnamed").gameObject.activeSelf);
		// Players without a name see the Unnamed block; its button opens name entry with a
		// keyboard.
		Press("Unnamed/Name");
		Assert.Equal("NameEntryScreen", Top.name);

		// The filter refuses a rude name and the keyboard comes back with it; a clean one is sent.
		TouchScreenKeyboard.StandInLast.text = "Big Shithead";
		TouchScreenKeyboard.StandInLast.done = true;
		StandIn.Step(3);
		// A refused name leaves the keyboard text as typed, clears done and sets no user name.
		Assert.Equal("Big Shithead", TouchScreenKeyboard.StandInLast.text);
		Assert.False(TouchScreenKeyboard.StandInLast.done);
		Assert.Equal("", BrainCloudManager.UserName);
		TouchScreenKeyboard.StandInLast.text = " Bigfoot ";
		TouchScreenKeyboard.StandInLast.done = true;
		StandIn.Step(3);
		// The accepted name is stored trimmed of its surrounding spaces.
		Assert.Equal("Bigfoot", BrainCloudManager.UserName);
		Assert.Equal("Leaderboards", Top.name);
		Assert.False(Find("Unnamed").gameObject.activeSelf);

		// The pack grows in a level; back on level select the board shows the player's pack size.
		PersistantPlayerData.TribeCount = 7;
		// Loading the level-select scene directly, then waiting, stands for returning from a level
		// with the new pack size.
		SceneManager.LoadScene("LevelSelect");
		WaitForLevelSelect();
		Menu("Leaderboards");
		StandIn.Step(3);
		LeaderboardPrefab row = Find("Global").GetComponentInChildren<LeaderboardPrefab>();
		// The row name carries a rich-text rank prefix before the player's name.
		Assert.Equal("<size=16>1.</size> Bigfoot", row.nameText.text);
		Assert.Equal("7", row.packText.text);
	}

	[Fact]
	public void News_BackendMessagesShowAsRowsWithLinks()
	{
		StandIn.Reset();
		// Two news entities are queued before boot, so the backend fetch during boot finds them
		// and raises the new-message flag.
		BrainCloud.BrainCloudGlobalEntity.StandInEntities.Add(new Dictionary<string, object> { { "entityId", "n1" }, { "entityType", "newsmessage" }, { "updatedAt", 2 },
			{ "data", new Dictionary<string, object> { { "title", "New land" }, { "message", "The Himalayas are open." }, { "url", "https://game-studio.example/news" }, { "urltext", "Read more" } } } });
		BrainCloud.BrainCloudGlobalEntity.StandInEntities.Add(new Dictionary<string, object> { { "entityId", "n0" }, { "entityType", "newsmessage" }, { "updatedAt", 1 },
			{ "data", new Dictionary<string, object> { { "title", "Welcome" }, { "message", "Thanks for playing." } } } });
		Boot();
		Assert.True(SocialManager.NewMessage);
		Menu("News");
		Assert.False(SocialManager.NewMessage);
		MessagesPrefab[] rows = Find("Content").GetComponentsInChildren<MessagesPrefab>();
		// Rows come out with Welcome, updatedAt 1, first and New land, updatedAt 2, second.
		Assert.Equal(new[] { "Welcome", "New land" }, rows.Select(r => r.titleHolder.GetComponent<Text>().text));
		// A message without a url hides its link button; one with a url shows its urltext.
		Assert.False(rows[0].buttonHolder.gameObject.activeSelf);
		Assert.Equal("Read more", rows[1].buttonHolder.GetComponent<Text>().text);
		Press(rows[1].buttonHolder);
		Assert.Equal(new[] { "https://game-studio.example/news" }, StandIn.OpenedUrls);
	}

	[Fact]
	public void Settings_MuteTogglesPersistAndLinksOpen()
	{
		StandIn.Reset();
		Boot();
		Menu("Settings");
		// Music starts unmuted, shown by the Active bool on its toggle's animator.
		Assert.True(Find("Music").GetComponent<Animator>().GetBool("Active"));
		Press("Music/Button");
		Press("Sound/Button");
		Assert.True(AudioManager.MuteMusic);
		Assert.True(AudioManager.MuteSFX);
		Press("Credits");
		Assert.Equal("Credits", Top.name);
		Press("Close");
		Press("Website");
		// Website opens one URL; BugReport opens no URL and goes to the email composer instead.
		Press("BugReport");
		Assert.Equal(new[] { "https://game-studio.example" }, StandIn.OpenedUrls);
		Assert.Contains(Prime31.EtceteraAndroid.StandInLog, l => l.StartsWith("showEmailComposer gamesupport@game-studio.example"));

		// The player leaves the game and starts it again: music stays off.
		StandIn.ApplicationPause(true);
		// The pause runs before the restart; both toggles reading off after Boot show the mute
		// choices survive Reset(true).
		StandIn.Reset(true);
		Boot();
		Menu("Settings");
		Assert.False(Find("Music").GetComponent<Animator>().GetBool("Active"));
		Assert.False(Find("Sound").GetComponent<Animator>().GetBool("Active"));
		Press("Music/Button");
		Assert.False(AudioManager.MuteMusic);
		Assert.True(AudioManager.MuteSFX);
	}

	[Fact]
	public void Tutorial_GiftSequenceRunsInOrder()
	{
		StandIn.Reset();
		// Tutorial step 100 makes the boot open the tutorial screen over level select.
		Boot(100);
		Assert.Equal("Tutorial", Top.name);
		TutorialScreen tut = Top.GetComponent<TutorialScreen>();
		Assert.True(tut.tutorialGuyImage.gameObject.activeSelf);
		Assert.Equal("You freed your first friend! More of the pack are waiting.", tut.popupText.body.text);
		Tap();
		Assert.Equal("Here's a gift to help you on your way. Tap it!", tut.popupText.body.text);

		// The arrow points at the gift and the game waits for the player to press it; taps elsewhere do nothing.
		Tap();
		Transform gift = LevelSelectScreen.active.transform.Find("FreeGift/Collect");
		Assert.True(tut.arrowImage.enabled);
		Assert.Equal(gift.position, tut.arrowLink.transform.position);
		// The arrow sits 60 units above the gift, while its link object sits exactly on it.
		Assert.Equal(gift.position + new Vector3(0, 60, 0), tut.arrowImage.transform.position);
		// The tutorial's full-screen Image is off here, so the gift under it can receive the
		// press.
		Assert.False(tut.GetComponent<Image>().enabled);
		Tap();
		Assert.True(tut.arrowImage.enabled);
		Press(gift);
		Assert.False(tut.arrowImage.enabled);
		Assert.True(GlobalTimer.Has("LS_SmallCrate"));
		Assert.Equal("Now go and free the rest of the pack!", tut.popupText.body.text);

		// Last, the guide leaves and the next level starts loading.
		Tap();
		StandIn.Step(40);
		Assert.Equal("LevelLoadMenu", Top.name);
		// The tutorial step stays 100 when the gift sequence ends and the level load menu opens.
		Assert.Equal(100, TutorialManager.Level);
	}

	[Fact]
	public void Tutorial_TrainAbilityChainAdvancesLevel()
	{
		StandIn.Reset();
		// 105 experience is enough for the tutorial's training step.
		PersistantPlayerData.AddToExperience(105);
		Boot(2000);
		Assert.Equal("Tutorial", Top.name);
		Tap();
		// Forty frames let the guide leave; the step moves from 2000 to 2010.
		StandIn.Step(40);
		Assert.Equal(2010, TutorialManager.Level);
		Assert.Equal("LevelSelectMenuV2", Top.name);

		// In the cave the starter's tile and its train button carry arrows; training moves the tutorial on.
		StandIn.Step(60);
		// The island is tapped directly after waiting, without pressing the cave button.
		TapIsland();
		Assert.Equal("CharacterAbilitySelect", Top.name);
		Assert.NotNull(Tile("Bigfoot").Find("Pointer"));
		Press(Tile("Bigfoot"));
		Press(Tile("Bigfoot").Find("Slot0/Train"));
		Press("Slot1/Train");
		// Training moves the step to 2050 at once, before the info screen closes.
		Assert.Equal(2050, TutorialManager.Level);
		Press("Close");
		Assert.Equal("Tutorial", Top.name);
		Assert.Equal("New ability learned! Use it on your next adventure.", Top.GetComponent<TutorialScreen>().popupText.body.text);
		Tap();
		StandIn.Step(40);
		Assert.Equal(2100, TutorialManager.Level);
		Assert.Equal("LevelSelectMenuV2", Top.name);
	}

	[Fact]
	public void Reminders_ScheduledAndReceivedOnePaysItsGems()
	{
		StandIn.Reset();
		Boot();
		Dictionary<int, Prime31.AndroidNotificationConfiguration> scheduled = Prime31.EtceteraAndroid.Scheduled;
		// Boot schedules three notifications, compared here by their extraData sorted by name.
		Assert.Equal(new[] { "CheckUp", "PleaseBuyStuff", "ReturnInitial" }, scheduled.Values.Select(n => n.extraData).OrderBy(x => x));
		Prime31.AndroidNotificationConfiguration back = scheduled.Values.First(n => n.extraData == "ReturnInitial");
		// 72 hours, moved into the 10:00 to 17:59 window.
		int hour = DateTime.Now.AddSeconds(back.secondsFromNow).Hour;
		// The delay is at least 72 hours and under 96, because it is moved forward into the
		// daytime window.
		Assert.InRange(back.secondsFromNow, 72 * 3600, 96 * 3600);
		Assert.InRange(hour, 10, 17);

		// Coming back to the game pushes the return reminder forward: one copy stays scheduled.
		StandIn.ApplicationPause(true);
		StandIn.ApplicationPause(false);
		// Resuming reschedules the return reminder without adding a second copy.
		Assert.Single(scheduled.Values, n => n.extraData == "ReturnInitial");

		// The player opens the return reminder: its 250 gems wait in a rewards popup and fly to the counter.
		BrainCloudManager.RecieveNotification("ReturnInitial");
		StandIn.Step(2);
		Assert.Equal("PopUpWindowRewards", Top.name);
		Assert.Equal("250", Text("Holder/BG/Gems/Count"));
		Assert.False(Find("Holder/BG/Bones").gameObject.activeSelf);
		Press("Holder/BG/Button/Button");
		Assert.Equal(350, PersistantPlayerData.HardTotal);
		Text counter = LevelSelectScreen.active.transform.Find("Gems").GetComponent<Text>();
		// The counter still shows the old 100 right after collecting; it reaches 350 only after
		// the fly-in frames.
		Assert.Equal("100", counter.text);
		StandIn.Step(60);
		Assert.Equal("350", counter.text);
		Assert.Equal("LevelSelectMenuV2", Top.name);
		// Receiving the initial return reminder replaces it with one repeat reminder.
		Assert.Single(scheduled.Values, n => n.extraData == "ReturnRepeat");
		Assert.DoesNotContain(scheduled.Values, n => n.extraData == "ReturnInitial");
	}

	[Fact]
	public void Share_TallyPictureGoesToTheSharePlugin()
	{
		StandIn.Reset();
		// 5000 bones are seeded before Boot, so the save holds them when the level starts from
		// level select.
		PersistantPlayerData.SoftTotal = 5000;
		Boot();
		TapIsland();
		// Up to 1800 frames are stepped until the game menu is active, top and running at normal
		// time scale; the tap starts a level.
		for (int i = 0; i < 1800 && !(GameMenuController.active && TimeController.Game_TimeScale == 1 && Top.name == "GameMenu"); i++)
			StandIn.Step();
		// The level is won with the hulk's picture taken, as Player.Win opens the tally.
		CanvasController.self.OpenPanel(CanvasController.ScreenType.Tally, new Hashtable { { "b", 3 }, { "c", 2 }, { "p", 1 }, { "h", new Texture2D(900, 580, TextureFormat.RGB24, false) } });
		// Just over two seconds let the tally's animation reach the Share button.
		StandIn.StepSeconds(2.1f);
		Press("Share");
		Assert.True(System.IO.File.Exists(SocialManager.ScreenShotFilePath));
		// Share writes the picture to SocialManager's screenshot path and passes it as a file URI
		// to the Android share call.
		Assert.Contains(StandIn.Log, l => l.StartsWith("Android: com.torlanex.ShareSheet.Share(") && l.EndsWith("file:///" + SocialManager.ScreenShotFilePath + ")"));

		// Back from the share sheet, the share pays five gems.
		StandIn.ApplicationPause(true);
		StandIn.ApplicationPause(false);
		// After resuming, the tally shows +7 gems and RewardDistributor holds 5 gems for the
		// return.
		Assert.Equal("+7", Text("Gems"));
		Assert.Equal(5, RewardDistributor.crystalsOnReturn);
	}
}
