using System;
using System.Collections;
using System.Linq;
using LG_V3;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using CID = CharacterManager.CharacterID;
using Object = UnityEngine.Object;

/// The graphics a level and level select compute from data: colours by land and flavour, atlas places, effects by
/// character, the day and night lights.
public class GraphicsTests
{
	static bool Until(float seconds, Func<bool> done)
	{
		for (int f = 0; f < seconds * 30 && !done(); f++)
			StandIn.Step();
		return done();
	}

	/// Plays a level that holds every kind of object (seed 2 of the shipped pieces), handed over as level select hands
	/// its manifest to the level scene, as the save's current character.
	static void Play(CID hero = CID.L1_1, string land = "Land01")
	{
		TutorialManager.Level = 5000;
		CharacterManager.GetInfo(hero).Unlock();
		CharacterManager.SetCharacter(hero);
		IEnumerator gen = LevelGenerator.GenerateAsync(new LevelGenerationOptions(0) { Seed = 2, Difficulty = 9, _Dependancies = -1, LandID = land }, d => QuickGenerate.LevelInfo.Manifest = d);
		while (gen.MoveNext()) { }
		Scenes.Register();
		SceneManager.LoadScene("Random");
		Assert.True(Until(60, () => Player.Instance && GameMenuController.active && TimeController.Game_TimeScale == 1), "the level did not load");
		StandIn.StepSeconds(1);
	}

	/// The art's mesh as the artist made it: a quad with the unit square's uvs and a point inside.
	static void Quad(string path)
	{
		Mesh m = Resources.Load<Mesh>(path);
		m.vertices = new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 1), new Vector3(.5f, 0, .25f) };
		m.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(.5f, .25f) };
	}

	static Color Colour(string path)
	{
		ColorDataManager.Item item;
		Assert.True(ColorDataManager.GetItem(path, out item, out path, false), "no colour at " + path);
		return item.Color;
	}

	static bool Within(Vector4 rect)
	{
		return rect.z > 0 && rect.w > 0 && rect.x >= 0 && rect.y >= 0 && rect.x + rect.z <= 1 && rect.y + rect.w <= 1;
	}

	/// The Wendigo's forest flavour is 2: its forest level's pit leaves take that flavour's green, and the ground that
	/// flavour's colours, their places within the atlas.
	[Fact]
	public void AFlavourTwoCharactersForestLevelTakesItsOwnColours()
	{
		StandIn.Reset();
		Quad("Prefabs/Hazards/Meshes/PitCover");
		Quad("Prefabs/Environment/Land01/Meshes/Ground");
		Play(CID.L1_3);
		Color green = Colour("L01_F2_GroundData_Green");
		Assert.NotEqual(Colour("L01_F0_GroundData_Green"), green);

		VertexColorSub leaves = Object.FindObjectOfType<Pitfall>().Rotator.GetComponentInChildren<VertexColorSub>();
		Mesh m = leaves.GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(4, m.colors32.Length);
		Assert.All(m.colors32, c => Assert.Equal((Color32)green, c));
		// The leaves wear the ground's green layer: their uvs are mapped onto its place in the atlas.
		string[] place = leaves.CDMItem.AtlasLookup.Split('_');
		AtlasManager.AtlasInstance grass = null;
		AtlasManager.GetData(ref place[0], ref place[1], (t, a) => grass = a);
		Rect r = grass.Size;
		Assert.True(Within(new Vector4(r.x, r.y, r.width, r.height)));
		Assert.All(m.uv, uv => Assert.True(uv.x >= r.xMin && uv.x <= r.xMax && uv.y >= r.yMin && uv.y <= r.yMax, uv + " is not on " + place[1]));

		GroundColorData ground = Object.FindObjectOfType<GroundColorData>();
		Assert.Equal("L01_F2_GroundData_Base", ground.ReadKeyBase);
		Assert.All(ground.GetComponent<MeshFilter>().sharedMesh.colors32, c => Assert.Equal((Color32)Colour("L01_F2_GroundData_Base"), c));
		Material mat = ground.GetComponent<MeshRenderer>().sharedMaterial;
		Assert.NotNull(mat.GetTexture("_Atlas"));
		foreach (string part in new[] { "_Base", "_Green", "_Red", "_Mask" })
			Assert.True(Within(mat.GetVector(part)), part + " " + mat.GetVector(part));
		Assert.Equal("L01_F2_GroundData_Red", Object.FindObjectOfType<VetrexColorSubReference>().ReadKey);
	}

	/// The dust the hulk kicks up shows its character's frame of the sprite sheet: the Wendigo's is the third of six.
	[Fact]
	public void TheHulksDustShowsItsCharactersFrame()
	{
		StandIn.Reset();
		Play(CID.L1_3);
		GameMenuController.active.GetComponentsInChildren<AbilityButton>(true).First(b => b.ID == AbilityManager.AbilityID.Hulk).GetComponent<Button>().onClick.Invoke();
		Assert.True(Until(3, () => Object.FindObjectsOfType<ParticleSystem>().Any(p => p.name.StartsWith("HulkDust"))));
		StandIn.Step();
		ParticleSystem dust = Object.FindObjectsOfType<ParticleSystem>().First(p => p.name.StartsWith("HulkDust"));
		Assert.Equal(2f / 6, dust.textureSheetAnimation.frameOverTime.constantMax, 4);
	}

	/// A squashed critter bursts in the critter's colours from the colour lookup, not in white.
	[Fact]
	public void ASquashedCrittersBurstTakesTheCrittersColours()
	{
		StandIn.Reset();
		Play();
		SquirrelController critter = Object.FindObjectsOfType<SquirrelController>().OrderBy(c => Vector3.Distance(c.transform.position, Player.Instance.transform.position)).First();
		Color[] colours = SmashableColorLink.LookupLink(critter.name);
		Assert.NotNull(colours);
		Vector3 at = critter.transform.position;
		Player.Instance.transform.position = at;
		Assert.True(Until(1, () => !critter));
		ParticleSystem burst = Object.FindObjectsOfType<ParticleSystem>().Where(p => p.name == "Burst_Tint1").OrderBy(p => Vector3.Distance(p.transform.position, at)).First();
		Assert.Equal(colours[0], burst.startColor);
		Assert.NotEqual(Color.white, burst.startColor);
	}

	/// At five in the morning it is night: level select's light gives the shaders its direction, and the level that
	/// a tap on the land starts is lit by its night light, not the sun, whose direction the shaders take; once loaded,
	/// the level shows its seed.
	[Fact]
	public void ALevelStartedAtNightIsLitByTheNightLight()
	{
		StandIn.Reset();
		UnbiasedTime.StandInOffset = DateTime.Today.AddHours(5) - DateTime.Now;
		TutorialManager.Level = 4000;
		PersistantPlayerData.SoftTotal = 5000;
		Scenes.Register();
		SceneManager.LoadScene(Scenes.First);
		Assert.True(Until(30, () => LevelSelectScreen.active && LevelSelectScreen.active.gameObject.activeInHierarchy));
		StandIn.StepSeconds(2);
		Assert.True(LS_WorldManager.active.IsNight);
		Vector4 lsLight = (Vector4)(-GameObject.Find("Global Light").transform.forward) + new Vector4(0, 0, 0, 1);
		Assert.Equal(lsLight, Shader.GetGlobalVector("_GlobalLight_Dir"));

		LS_WorldManager.active.OnPointerClick(new PointerEventData(null) { position = new Vector2(Screen.width / 2, Screen.height / 2), pressPosition = new Vector2(Screen.width / 2, Screen.height / 2) });
		Assert.True(Until(60, () => GameMenuController.active && GameMenuController.active.gameObject.activeInHierarchy && TimeController.Game_TimeScale == 1));
		StandIn.Step();
		Light sun = GameObject.Find("Global Light").GetComponent<Light>(), moon = GameObject.Find("Night Light").GetComponent<Light>();
		Assert.False(sun.enabled);
		Assert.True(moon.enabled);
		Assert.Equal((Vector4)(-sun.transform.forward) + new Vector4(0, 0, 0, 1), Shader.GetGlobalVector("_GlobalLight_Dir"));
		Assert.Equal(LevelGenerator.CurrentLevelData.SeedInfo, GameObject.Find("Seed").GetComponent<Text>().text);
	}
}
