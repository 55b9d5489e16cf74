using System;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Drive;

/// What the device and the services around the game do for it: the editor host's clicks, a restart, reminders that
/// come due, the cloud save, taps on level select.
public class DeviceAndRestartTests
{
	/// The game from its first scene until level select is open.
	static void Boot()
	{
		Scenes.Register();
		TutorialManager.Level = 4030;
		SceneManager.LoadScene(Scenes.First);
		Assert.True(Until(() => LevelSelectScreen.active && LevelSelectScreen.active.gameObject.activeInHierarchy));
		StandIn.Step(30);
	}

	static GameObject Top { get { return CanvasController.self.ScreenStack.First(g => g.activeSelf); } }

	static string Counter(string name) { return LevelSelectScreen.active.transform.Find(name).GetComponent<Text>().text; }

	static void Tap(Vector2 at)
	{
		LS_WorldManager.active.OnPointerClick(new PointerEventData(null) { position = at });
		StandIn.Step(3);
	}

	/// The authentication replies logged since the start.
	static string[] Logins() { return StandIn.Log.Where(l => l.Contains("\"profileId\"")).ToArray(); }

	[Fact]
	public void EditorPanelButtonsAndTogglesClickedByTheirTextDoTheirJobs()
	{
		StandIn.Reset();
		LevelEditor host = new GameObject("LevelEditor").AddComponent<LevelEditor>();
		host.Load("Village");
		host.Selected = host.Objects.OfType<Editor_Cache>().Single();
		foreach (string button in new[] { "New Cache", "Cache Spawn Data", "Add To Cache" })
		{
			StandIn.ClickGui(button);
			StandIn.Step();
		}
		// The piece's spawn is open with its two items and the one added; the new spawn is saved beside it.
		Assert.Equal(3, StandIn.GuiTexts.Count(t => t == "Spawn Odds"));
		Assert.Equal(2, ((List<object>)host.Objects.OfType<Editor_Cache>().Single().ToDict()["s"]).Count);

		Editor_NativeWalker walker = host.Objects.OfType<Editor_NativeWalker>().Single();
		host.Selected = walker;
		StandIn.ClickGui("Is a Roamer");
		StandIn.Step(2);
		Assert.Equal(true, walker.ToDict()["f"]);
	}

	[Fact]
	public void ARestartLogsIntoTheSameCloudProfileAndHooksEachHandlerOnce()
	{
		StandIn.Reset();
		Boot();
		string first = Logins().Single();
		Assert.Contains("\"newUser\":\"true\"", first);
		// Push registration answers with the device's id, which the game hands to the backend.
		Assert.Contains(StandIn.Log, l => l.StartsWith("Registering Notifications for standin-device"));

		StandIn.Reset(keepSaveFile: true);
		Boot();
		string again = Logins().Single();
		Assert.Contains("\"newUser\":\"false\"", again);
		Assert.Equal(first.Replace("\"newUser\":\"true\"", ""), again.Replace("\"newUser\":\"false\"", ""));
		Assert.Single(StandIn.Log, l => l.Contains("Billing is supported"));
		Assert.Single(StandIn.Log, l => l.Contains("GAMELOGIN FAILED"));
	}

	[Fact]
	public void ADueReminderPaysOnResume_AndTheNextOnesOnTheNextStart()
	{
		StandIn.Reset();
		Boot();
		UnbiasedTime.StandInOffset = TimeSpan.FromHours(100);
		StandIn.ApplicationPause(true);
		StandIn.ApplicationPause(false);
		StandIn.Step(2);
		Assert.Equal("PopUpWindowRewards", Top.name);
		Assert.Equal("250", Top.transform.Find("Holder/BG/Gems/Count").GetComponent<Text>().text);

		// The device keeps the repeat reminder (three days on) and the shop's (a week) over a restart; both pay once.
		StandIn.Reset(keepSaveFile: true);
		UnbiasedTime.StandInOffset = TimeSpan.FromHours(200);
		Boot();
		Assert.Equal("PopUpWindowRewards", Top.name);
		Assert.Equal("275", Top.transform.Find("Holder/BG/Gems/Count").GetComponent<Text>().text);
	}

	[Fact]
	public void AServerSaveMarkedOverrideReplacesTheDevicesOnTheNextStart()
	{
		StandIn.Reset();
		Boot();
		Assert.Equal("250", Counter("Bones"));
		var save = (Dictionary<string, object>)Json.Deserialize(PlayerPrefs.GetString("SaveData"));
		save["softtotal"] = 5000;
		// The studio marks the player's cloud copy as the one to keep.
		BrainCloud.BrainCloudClient.Instance.PlayerStateService.UpdateAttributes(Json.Serialize(new Dictionary<string, object> { { "OverrideDeviceData", "true" }, { "SaveData", Json.Serialize(save) } }), false);
		StandIn.Reset(keepSaveFile: true);
		Boot();
		Assert.Equal("5000", Counter("Bones"));
	}

	[Fact]
	public void ATapOnTheRightHandIslandTurnsToIt_AndTheNextStartsItsLand()
	{
		StandIn.Reset();
		PersistantPlayerData.TribeCount = 10;
		Boot();
		LS_WorldManager world = LS_WorldManager.active;
		Camera cam = world.GetComponentInParent<Canvas>().worldCamera;
		Tap(cam.WorldToScreenPoint(world.LoadedObjects[3].transform.GetChild(0).position));
		StandIn.StepSeconds(2);
		Assert.Equal(2, world.CurrentIndex);
		Assert.Equal("250", Counter("Bones"));
		Tap(new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2));
		Assert.True(Until(() => GameMenuController.active && LG_V3.LevelGenerator.CurrentLevelData != null));
		Assert.Equal("Land02", LG_V3.LevelGenerator.CurrentLevelData.LandID);
	}
}
