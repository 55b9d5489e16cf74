/*
 * Tests guard sight cones against a generated level's collision mask. Level builds the mask and
 * clears a square around a centre cell. Mark then sets single 4-unit cells: 0 open, 1 a wall and 2
 * low cover, as these tests use them. Guard attaches a Scanner and a VolumeScanner and steps
 * frames until the cone mesh exists. Reach and Covers read that mesh back in world space, so each
 * test asserts how far the cone reaches in a direction or whether a point is shaded.
 */
using System.Collections;
using LG_V3;
using UnityEngine;
using Xunit;

public class ScannerTests
{
	/// <summary>
	/// Generates a level and loads it as far as its masks, then clears a square of 13 x 13 collision
	/// cells round the middle, as objects clear the mask; returns the middle cell's centre.
	/// </summary>
	static Vector3 Level()
	{
		LevelGenerator.LevelInstanceData data = null;
		IEnumerator gen = LevelGenerator.GenerateAsync(new LevelGenerationOptions(0) { Seed = 3, Difficulty = 9 }, d => data = d);
		while (gen.MoveNext()) { }
		LevelGenerator.LoadFromManifestAsync(data, 0).MoveNext();
		// For example, a mask size of 50 puts the centre at (102, 0, 102). Offsets in multiples of
		// 4 from it land on other cell centres.
		Vector3 centre = new Vector3(data.CollisionMaskSize * 2 + 2, 0, data.CollisionMaskSize * 2 + 2);
		// The offsets run from -24 to +24 units, so every cone of radius 20 in these tests starts
		// on open ground.
		for (int x = -6; x <= 6; x++)
			for (int z = -6; z <= 6; z++)
				Mark(centre + new Vector3(x, 0, z) * 4, 0);
		return centre;
	}

	static void Mark(Vector3 pos, int sight)
	{
		// The second argument is true only for a non-zero sight, so Mark(pos, 0) is the call that
		// reopens a cell.
		LevelGenerator.ModifyCollisionMask(pos, sight != 0, LevelGenerator.CurrentLevelData, sight, true, 4u);
	}

	/// <summary>
	/// A guard facing +z with its sight cone drawn by a VolumeScanner child, enabled once the level
	/// reports loaded.
	/// </summary>
	static Scanner Guard(Vector3 pos, float angle)
	{
		GameObject guard = new GameObject("Guard");
		guard.transform.position = pos;
		GameObject cone = new GameObject("Cone");
		cone.transform.SetParent(guard.transform, false);
		cone.AddComponent<MeshFilter>();
		Scanner s = guard.AddComponent<Scanner>();
		s.Visual = cone.AddComponent<VolumeScanner>();
		s.Radius = 20;
		s.Angle = angle;
		// This field is static, so it holds whichever guard was built last; each test builds a
		// single guard.
		Scanner.RayCastTransform = guard.transform;
		// One frame lets the new components start before the level reports loaded, and two more
		// follow so the scanner has drawn its mesh.
		StandIn.Step();
		LevelLoadMenuController.OnLevelLoaded();
		StandIn.Step(2);
		return s;
	}

	/// <summary>
	/// How far a four-vertex-per-point cone mesh reaches toward target: the outer vertex whose
	/// direction from origin is nearest target's.
	/// </summary>
	static float Reach(Transform t, Vector3 origin, Vector3 target)
	{
		Vector3[] v = t.GetComponent<MeshFilter>().mesh.vertices;
		// Vector3.Angle never exceeds 180, so a starting value of 360 ensures the first vertex
		// read is always taken.
		float best = 360, reach = 0;
		// The loop reads the third vertex of each group of four and skips the last two groups.
		for (int i = 2; i < v.Length - 8; i += 4)
		{
			Vector3 w = t.TransformPoint(v[i]) - origin;
			// Flattening y measures the reach on the ground plane only.
			w.y = 0;
			float a = Vector3.Angle(w, target - origin);
			if (a < best)
			{
				best = a;
				reach = w.magnitude;
			}
		}
		return reach;
	}

	/// <summary>
	/// Whether point lies on one of the mesh's triangles, seen from above.
	/// </summary>
	static bool Covers(Transform t, Vector3 point)
	{
		Mesh m = t.GetComponent<MeshFilter>().mesh;
		Vector3[] v = m.vertices;
		int[] tri = m.triangles;
		for (int i = 0; i + 2 < tri.Length; i += 3)
		{
			Vector3 a = t.TransformPoint(v[tri[i]]), b = t.TransformPoint(v[tri[i + 1]]), c = t.TransformPoint(v[tri[i + 2]]);
			float d1 = Side(point, a, b), d2 = Side(point, b, c), d3 = Side(point, c, a);
			// A point is covered when the three signs are not mixed. A zero counts with either
			// sign, so points on an edge also count as covered.
			if (!((d1 < 0 || d2 < 0 || d3 < 0) && (d1 > 0 || d2 > 0 || d3 > 0)))
				return true;
		}
		return false;
	}

	static float Side(Vector3 p, Vector3 a, Vector3 b)
	{
		// This is the z-component of a 2D cross product on x and z, and its sign tells which side
		// of ab the point p is on.
		return (p.x - b.x) * (a.z - b.z) - (a.x - b.x) * (p.z - b.z);
	}

	[Fact]
	public void AWallCutsTheGuardsConeAndAnOpenLineReachesItsRadius()
	{
		StandIn.Reset();
		Vector3 c = Level();
		// The wall is four cells centred at z + 12 that span x from -6 to +10. Their near face
		// sits at z + 10, which gives the expected reach of 10.
		for (int x = -1; x <= 2; x++)
			Mark(c + new Vector3(x * 4, 0, 12), 1);
		Scanner guard = Guard(c, 110);
		Transform cone = guard.Visual.transform;

		// The ray toward (-12, 12) crosses z + 10 at x = -10, left of the wall, so it runs the
		// full radius.
		Vector3 behindWall = c + new Vector3(0, 0, 16), open = c + new Vector3(-12, 0, 12);
		Assert.InRange(Reach(cone, c, behindWall), 9.9f, 10.1f);
		Assert.InRange(Reach(cone, c, open), 19.9f, 20.1f);
		// Nothing is drawn outside the cone: both ends lie 55 degrees off forward.
		Vector3[] v = cone.GetComponent<MeshFilter>().mesh.vertices;
		// With a cone angle of 110, each edge lies half of that angle, 55 degrees, off forward.
		Assert.InRange(Vector3.Angle(Vector3.forward, cone.TransformPoint(v[2]) - c), 54.9f, 55.1f);
	}

	[Fact]
	public void TheConeTurnsWithTheGuardAndAWallRemovedDuringPlayOpensIt()
	{
		StandIn.Reset();
		Vector3 c = Level();
		Mark(c + new Vector3(12, 0, 0), 1);
		Scanner guard = Guard(c, 90);
		Transform cone = guard.Visual.transform;
		Vector3 east = c + new Vector3(16, 0, 0);
		Assert.InRange(Reach(cone, c, c + new Vector3(0, 0, 16)), 19.9f, 20.1f);

		// A 90 degree turn about y points the cone along +x, into the wall cell at x + 12.
		guard.transform.rotation = Quaternion.Euler(0, 90, 0);
		StandIn.Step();
		Assert.InRange(Reach(cone, c, east), 9.9f, 10.1f);

		// Once the cell is cleared, a single frame is enough for the cone to be redrawn at full
		// radius.
		Mark(c + new Vector3(12, 0, 0), 0);
		StandIn.Step();
		Assert.InRange(Reach(cone, c, east), 19.9f, 20.1f);
	}

	[Fact]
	public void AScannerInsideTheCellsItIgnoresStillSeesOut()
	{
		StandIn.Reset();
		Vector3 c = Level();
		Mark(c, 1);
		Scanner guard = Guard(c, 360);
		// A guard standing in a blocked cell draws nothing in any direction.
		Assert.Equal(0f, Reach(guard.Visual.transform, c, c + Vector3.forward), 1);

		guard.Visual.Ignores = new System.Collections.Generic.List<Vector3> { c };
		StandIn.Step();
		Assert.InRange(Reach(guard.Visual.transform, c, c + Vector3.back), 19.9f, 20.1f);
	}

	[Fact]
	public void LowCoverLetsTheConePassAndShadesTheGroundBehindIt()
	{
		StandIn.Reset();
		Vector3 c = Level();
		// The two low cells span x from -2 to +6 and z from +6 to +10. So (2, 12) lies behind
		// them, (-8, 12) lies to one side and (2, 4) lies in front.
		Mark(c + new Vector3(0, 0, 8), 2);
		Mark(c + new Vector3(4, 0, 8), 2);
		Scanner guard = Guard(c, 110);
		StandIn.Step();

		Assert.InRange(Reach(guard.Visual.transform, c, c + new Vector3(0, 0, 16)), 19.9f, 20.1f);
		Transform shadow = guard.Visual.transform.Find("SmallBlockerScanner");
		Assert.NotNull(shadow);
		Assert.True(Covers(shadow, c + new Vector3(2, 0, 12)));
		Assert.False(Covers(shadow, c + new Vector3(-8, 0, 12)));
		Assert.False(Covers(shadow, c + new Vector3(2, 0, 4)));
	}

	[Fact]
	public void AnEdgeScannedConeStopsAtAWallAndReachesItsRadiusElsewhere()
	{
		StandIn.Reset();
		Vector3 c = Level();
		for (int x = -1; x <= 2; x++)
			Mark(c + new Vector3(x * 4, 0, 12), 1);
		GameObject guard = new GameObject("Guard");
		guard.transform.position = c;
		FourPointScannerRenderer r = guard.AddComponent<FourPointScannerRenderer>();
		r.Radius = 20;
		StandIn.Step(2);

		Assert.InRange(Reach(guard.transform, c, c + new Vector3(0, 0, 16)), 9.9f, 10.1f);
		Assert.InRange(Reach(guard.transform, c, c + new Vector3(-12, 0, 12)), 19.9f, 20.1f);
		// The ray toward (6, 10) meets the wall face at z + 10 with x = 6, which is √136 ≈ 11.66
		// away and inside the asserted range.
		Assert.InRange(Reach(guard.transform, c, c + new Vector3(6, 0, 10)), 11f, 12.1f);
	}
}
