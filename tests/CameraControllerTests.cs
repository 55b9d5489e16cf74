/*
 * Tests the level's touch input by calling the game menu's pointer and drag handlers directly with
 * PointerEventData built from world points, then stepping frames and checking the player, a guard,
 * a thrown rock or the camera. Each test resets the shared world and calls LoadLevel before
 * anything else, because Cam, Touch, Tap and OpenGround all read the singletons Player.Instance,
 * CameraController.Instance and GameMenuController.active. OpenGround picks targets only where the
 * pathfinding graph, the level's collision mask and a physics raycast all agree there is open
 * terrain.
 */
using System.Collections.Generic;
using System.Linq;
using LG_V3;
using Pathfinding;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

/// Touches on the level, played the way the EventSystem sends them to the game screen.
public class CameraControllerTests
{
	/// Loads the example's level scene with the tutorial finished and waits until play starts.
	static void LoadLevel()
	{
		TutorialManager.Level = 5000;
		Scenes.Register();
		SceneManager.LoadScene("Random");
		// Polls for at most 1800 steps and stops early once the three singletons exist and the
		// game time scale is back to 1.
		for (int i = 0; i < 1800 && !(Player.Instance && CameraController.Instance && GameMenuController.active && TimeController.Game_TimeScale == 1); i++)
			StandIn.Step();
		Assert.True(Player.Instance && CameraController.Instance && GameMenuController.active, "the level did not load");
		StandIn.StepSeconds(1);
	}

	/// <summary>
	/// Read again on every use, so screen positions follow the camera's current position and zoom.
	/// </summary>
	static Camera Cam { get { return CameraController.Instance.GetComponent<Camera>(); } }

	static PointerEventData Touch(Vector3 world)
	{
		// eligibleForClick starts true; Tap reads it after OnPointerUp, and a click follows only
		// if it is still true.
		return new PointerEventData(null) { position = Cam.WorldToScreenPoint(world), eligibleForClick = true };
	}

	/// Down, held for the given frames, up, and a click if nothing took the touch.
	static void Tap(Vector3 world, int holdFrames = 2)
	{
		GameMenuController g = GameMenuController.active;
		PointerEventData e = Touch(world);
		g.OnPointerDown(e);
		// Frames pass between down and up so the hold has a length; a plain tap holds 2 frames,
		// and the whistle test holds 30.
		StandIn.Step(holdFrames);
		g.OnPointerUp(e);
		if (e.eligibleForClick)
			g.OnPointerClick(e);
	}

	static bool Walkable(Vector3 p)
	{
		NNInfo n = AstarPath.active.GetNearest(p, NNConstraint.None);
		// The y of p is replaced by the node's y, so only horizontal distance counts: p (10,5,10)
		// against a clamped (10.4,0,10.3) gives 0.5, which counts as walkable.
		return n.node != null && n.node.Walkable && Vector3.Distance(n.clampedPosition, new Vector3(p.x, n.clampedPosition.y, p.z)) < 1;
	}

	/// Open, walkable ground about dist away whose first thing under the touch is the terrain.
	static Vector3 OpenGround(float dist)
	{
		Vector3 from = Player.Instance.transform.position;
		LevelGenerator.LevelInstanceData.CollisionMaskObj[,] cm = LevelGenerator.CurrentLevelData.CollisionMask;
		// Tries 36 headings, 10 degrees apart, all at the same distance from the player.
		for (int a = 0; a < 360; a += 10)
		{
			Vector3 p = from + Quaternion.Euler(0, a, 0) * Vector3.forward * dist;
			p.y = 0;
			// Cells are 4 units wide and rows run against z: with GetLength(1) 50 and p (22,0,37),
			// row is (int)(50 - 9.25) = 40 and col is 5.
			int row = (int)(cm.GetLength(1) - p.z / 4), col = (int)p.x / 4;
			if (p.x < 0 || p.z < 0 || row < 0 || col < 0 || row >= cm.GetLength(0) || col >= cm.GetLength(1) || cm[row, col].Sight != 0 || !Walkable(p))
				continue;
			// RaycastAll returns hits in no set order, so they are sorted so that the nearest
			// collider under the touch is the one checked.
			RaycastHit[] hits = Physics.RaycastAll(Cam.ScreenPointToRay(Touch(p).position)).OrderBy(h => h.distance).ToArray();
			// The point is accepted only if terrain is the first thing hit; the hit point is
			// returned rather than p, so the target sits on the terrain surface.
			if (hits.Length > 0 && hits[0].collider.GetComponent<TerrainData>())
				return hits[0].point;
		}
		Assert.Fail("no open ground near the player");
		// Assert.Fail throws; this return exists only because the method must return a value.
		return Vector3.zero;
	}

	static float Flat(Vector3 a, Vector3 b)
	{
		// Vector3 is a struct, so zeroing y changes only these local copies: (0,5,0) and (3,0,4)
		// give 5.
		a.y = b.y = 0;
		return Vector3.Distance(a, b);
	}

	[Fact]
	public void ATapOnOpenGroundWalksThePlayerThereAlongAPath()
	{
		StandIn.Reset();
		LoadLevel();
		Vector3 target = OpenGround(12);
		Tap(target);
		bool moved = false, offPath = false;
		// Runs at most 300 steps. moved and offPath are sticky, so one moving frame or one frame
		// off walkable ground is enough to set them.
		for (int i = 0; i < 300 && Flat(Player.Instance.transform.position, target) > 1; i++)
		{
			StandIn.Step();
			moved |= Player.Instance.IsMoving;
			offPath |= !Walkable(Player.Instance.transform.position);
		}
		Assert.True(moved);
		Assert.False(offPath);
		Assert.True(Flat(Player.Instance.transform.position, target) <= 1);
	}

	[Fact]
	public void ATapOnABushWalksThePlayerIntoItAndHidesThem()
	{
		StandIn.Reset();
		LoadLevel();
		Bush bush = Object.FindObjectsOfType<Bush>().OrderBy(b => Vector3.Distance(b.transform.position, Player.Instance.transform.position)).First();
		// Start beside the bush, so no hazard of the level lies on the way.
		Player.Instance.FindClosestPoint(bush.transform.position + new Vector3(-8, 0, 0));
		StandIn.StepSeconds(3);
		Tap(bush.transform.position);
		// Allows up to 900 steps for the walk into the bush.
		for (int i = 0; i < 900 && !Player.Instance.IsInBush; i++)
			StandIn.Step();
		Assert.True(Player.Instance.IsInBush);
		Assert.Equal(CameraState.Minimap, CameraController.Instance.State);
	}

	[Fact]
	public void HoldingAPressOnThePlayerWhistlesAndAGuardInRangeHearsIt()
	{
		StandIn.Reset();
		LoadLevel();
		AIPather guard = Object.FindObjectsOfType<AIPather>().OrderBy(g => Vector3.Distance(g.transform.position, Player.Instance.transform.position)).First();
		// Behind the guard, out of its sight and inside the day whistle's 20 units.
		Player.Instance.FindClosestPoint(guard.transform.position - guard.transform.forward * 10);
		StandIn.Step(5);
		// The guard must be idle before the press, so any state change afterwards comes from the
		// whistle.
		Assert.Equal(AIBase.GenericStateAI.Idle, guard.State);

		// The press lands one unit above the player's feet and is held for 30 frames.
		Tap(Player.Instance.transform.position + Vector3.up, 30);
		StandIn.Step(5);
		Assert.NotEqual(AIBase.GenericStateAI.Idle, guard.State);
	}

	[Fact]
	public void ADragWithTheRockSelectedThrowsItWhereTheDragEnds()
	{
		StandIn.Reset();
		LoadLevel();
		Player.Instance.AddToInventory(new Throwable());
		GameMenuController.active.GetComponentsInChildren<AbilityButton>(true).First(b => b.ID == AbilityManager.AbilityID.Throwable).Use();
		Vector3 target = OpenGround(14);

		GameMenuController g = GameMenuController.active;
		// The drag is built by hand: down at the player, begin, then a move to the target's screen
		// point with a matching delta, followed by end, up and a click only if the touch is still
		// eligible.
		PointerEventData e = Touch(Player.Instance.transform.position);
		g.OnPointerDown(e);
		g.OnBeginDrag(e);
		Vector2 end = Touch(target).position;
		e.delta = end - e.position;
		e.position = end;
		g.OnDrag(e);
		g.OnEndDrag(e);
		g.OnPointerUp(e);
		if (e.eligibleForClick)
			g.OnPointerClick(e);

		Vector3 landed = Vector3.zero;
		bool flew = false;
		// Runs all 150 steps and keeps the rock's last seen position as the landing point.
		for (int i = 0; i < 150; i++)
		{
			StandIn.Step();
			ThrowableAnim rock = Object.FindObjectOfType<ThrowableAnim>();
			if (rock)
			{
				flew = true;
				landed = rock.transform.position;
			}
		}
		Assert.True(flew);
		Assert.Empty(Player.Instance.Inventory.OfType<Throwable>());
		Assert.True(Flat(landed, target) < 1.5f);
	}

	[Fact]
	public void TheZoomButtonTogglesTheCamerasDistance()
	{
		StandIn.Reset();
		LoadLevel();
		Transform cam = CameraController.Instance.transform, player = Player.Instance.transform;
		float before = Vector3.Distance(cam.position, player.position);
		GameMenuController.active.ToggleZoom();
		StandIn.StepSeconds(3);
		float toggled = Vector3.Distance(cam.position, player.position);
		GameMenuController.active.ToggleZoom();
		StandIn.StepSeconds(3);
		// The first toggle must change the distance by more than 5 units, and the second must
		// bring it back to within 0.5.
		Assert.True(Mathf.Abs(toggled - before) > 5);
		Assert.True(Mathf.Abs(Vector3.Distance(cam.position, player.position) - before) < 0.5f);
	}

	[Fact]
	public void ATapWhileAnotherScreenHasFocusReachesNothing()
	{
		StandIn.Reset();
		LoadLevel();
		Vector3 start = Player.Instance.transform.position, target = OpenGround(12);
		GameMenuController.active.Pause();
		// Steps after Pause so the pause screen is on top before the tap is sent to the game menu.
		StandIn.Step(5);
		Tap(target);
		CanvasController.self.CloseCurrent();
		StandIn.StepSeconds(4);
		Assert.True(Flat(Player.Instance.transform.position, start) < 0.5f);

		// The same tap with the game screen in focus walks.
		Tap(target);
		StandIn.StepSeconds(4);
		Assert.True(Flat(Player.Instance.transform.position, start) > 5);
	}
}
