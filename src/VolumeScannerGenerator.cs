using System;
using System.Collections.Generic;
using UnityEngine;
using LG_V3;

/// <summary>
/// Casts sight rays from a scanner across the level's grid of collision boxes. A ray walks the cells
/// it crosses in order and stops at the first box DoesBoxBlock says blocks it, or at the radius.
/// ConePoints holds the ray ends sorted from the cone's left edge to its right (clockwise seen from
/// above), which VolumeScanner turns into its mesh.
/// </summary>
public class VolumeScannerGenerator
{
	public delegate bool MaxCheck(float sqrDist, int gridWidth, out float maxDist);

	/// <summary>
	/// A cell of the collision mask. Type is the cell's current Sight value (0 open, 2 low cover,
	/// anything else blocks); Wr and Wc are its row and column.
	/// </summary>
	public class Box
	{
		public int Type, Wr, Wc;
	}

	public class RayInfo
	{
		public bool TempFlag { get; set; }
		internal float Angle;
		internal PointInfo Point;
	}

	public struct PointInfo
	{
		public Vector3 WorldPosition { get; set; }
		public Vector3 Direction;
		/// <summary>
		/// Where the ray entered the first box past its start cell; zero when it entered none.
		/// </summary>
		public Vector3 FirstIntersection;
		public bool TempFlag;
	}

	public class BetterList<T>
	{
		T[] buffer = new T[16];

		public int Count { get; private set; }

		public T this[int i] { get { return buffer[i]; } set { buffer[i] = value; } }

		public void Add(T item)
		{
			if (Count == buffer.Length)
				Array.Resize(ref buffer, Count * 2);
			buffer[Count++] = item;
		}

		public void Clear()
		{
			Count = 0;
		}
	}

	/// <summary>
	/// Degrees between the rays that round off the arc.
	/// </summary>
	const float ArcStep = 4f;

	/// <summary>
	/// Radians between a point and the two rays cast beside it.
	/// </summary>
	static readonly float CornerCos = Mathf.Cos(0.001f), CornerSin = Mathf.Sin(0.001f);

	/// <summary>
	/// The mask is kept by reference and its Sight values read as rays cross it, so mask edits made
	/// during play show at once; row 0 is the far end of z, as the level stores it.
	/// </summary>
	static LevelGenerator.LevelInstanceData.CollisionMaskObj[,] Mask;
	static Box[,] Boxes = new Box[0, 0];
	static int Size = 4;

	public event Func<Box, RayInfo, bool> DoesBoxBlock, IsBoxValid;
	public event Func<RayInfo, bool> DoesAllowPoint;

	public BetterList<PointInfo> ConePoints = new BetterList<PointInfo>();

	List<Vector3> EdgeRays = new List<Vector3>();
	List<RayInfo> Rays = new List<RayInfo>();
	HashSet<long> Ignored = new HashSet<long>(), Corners = new HashSet<long>();
	Vector3 Origin, Forward, Right;
	float Radius, HalfAngle, DeadZone;
	bool Wrap;

	public static void BuildBoxes(ref LevelGenerator.LevelInstanceData.CollisionMaskObj[,] mask, int cellSize)
	{
		Mask = mask;
		Size = cellSize;
		Boxes = new Box[mask.GetLength(0), mask.GetLength(1)];
		for (int r = 0; r < mask.GetLength(0); r++)
		{
			for (int c = 0; c < mask.GetLength(1); c++)
			{
				Boxes[r, c] = new Box { Wr = r, Wc = c };
			}
		}
		// The low-cover groups are numbered from the same mask.
		SmallBlockerVolumeScan.BuildIDMask();
	}

	static long Key(int r, int c)
	{
		return ((long)r << 32) | (uint)c;
	}

	/// <summary>
	/// The box at a row and column, or null for open, ignored or off-grid cells.
	/// </summary>
	Box BoxAt(int r, int c)
	{
		if (r < 0 || c < 0 || r >= Boxes.GetLength(0) || c >= Boxes.GetLength(1) || Ignored.Contains(Key(r, c)))
			return null;
		Box box = Boxes[r, c];
		box.Type = Mask[r, c].Sight;
		return box.Type == 0 ? null : box;
	}

	public void AddIgnoreCollision(LevelGenerator.TableCoordinate cell)
	{
		Ignored.Add(Key(cell.row, cell.column));
	}

	public void IgnoreCollisionsClear()
	{
		Ignored.Clear();
	}

	public void ClearRays()
	{
		EdgeRays.Clear();
	}

	/// <summary>
	/// A ray cast on every scan, in the origin's local frame (z forward).
	/// </summary>
	public void AddRay(Vector3 direction)
	{
		EdgeRays.Add(direction);
	}

	/// <summary>
	/// Rays at the corners of every valid box in reach, round the arc and along the added rays.
	/// </summary>
	public void RunFullScan(Transform origin, MaxCheck checker, float radius, float angle, float deadZone)
	{
		BeginUpdate(origin, checker, radius, angle, deadZone);
		float reach, x = Origin.x / Size, z = Origin.z / Size;
		checker(0, Size, out reach);
		int n = Mathf.CeilToInt(reach) + 1, oc = Mathf.FloorToInt(x), oz = Mathf.FloorToInt(z);
		RayInfo probe = new RayInfo();
		Corners.Clear();
		for (int iz = oz - n; iz <= oz + n; iz++)
		{
			for (int c = oc - n; c <= oc + n; c++)
			{
				Box box = BoxAt(Boxes.GetLength(0) - 1 - iz, c);
				if (box == null)
					continue;
				float dx = Mathf.Max(c - x, 0, x - c - 1), dz = Mathf.Max(iz - z, 0, z - iz - 1), d;
				if (checker(dx * dx + dz * dz, Size, out d) || !IsBoxValid(box, probe))
					continue;
				for (int i = 0; i < 4; i++)
				{
					int cx = c + i % 2, cz = iz + i / 2;
					if (!Corners.Add(Key(cx, cz)))
						continue;
					CastBeside(new Vector3(cx * Size, 0, cz * Size));
				}
			}
		}
		float span = Wrap ? 360 : HalfAngle * 2;
		int steps = Mathf.CeilToInt(span / ArcStep);
		for (int i = Wrap ? 0 : 1; i < steps; i++)
		{
			float a = (i * span / steps - span / 2) * Mathf.Deg2Rad;
			Cast(Right * Mathf.Sin(a) + Forward * Mathf.Cos(a));
		}
		RunAdditionalRays();
		BuildPointList();
	}

	/// <summary>
	/// Starts a scan from the origin's ground position and flat forward; ConePoints is kept until
	/// BuildPointList.
	/// </summary>
	public void BeginUpdate(Transform origin, MaxCheck checker, float radius, float angle, float deadZone)
	{
		Origin = origin.position;
		Origin.y = 0;
		Forward = origin.forward;
		Forward.y = 0;
		Forward = Forward.normalized;
		Right = new Vector3(Forward.z, 0, -Forward.x);
		Radius = radius;
		HalfAngle = angle / 2;
		DeadZone = deadZone;
		Wrap = angle >= 360;
		Rays.Clear();
	}

	/// <summary>
	/// Casts past a point given in fractional grid coordinates (row, column), out to the radius.
	/// </summary>
	public void TestWorldPoint(float gridX, float gridZ)
	{
		CastBeside(LevelGenerator.TableCoordinate.ToWorld(gridX, gridZ, LevelGenerator.CurrentLevelData.CollisionMaskSize, Size));
	}

	/// <summary>
	/// Two rays just either side of a point, so a box corner there is both grazed and passed.
	/// </summary>
	void CastBeside(Vector3 point)
	{
		Vector3 v = point - Origin;
		Cast(new Vector3(v.x * CornerCos - v.z * CornerSin, 0, v.z * CornerCos + v.x * CornerSin));
		Cast(new Vector3(v.x * CornerCos + v.z * CornerSin, 0, v.z * CornerCos - v.x * CornerSin));
	}

	public void RunAdditionalRays()
	{
		for (int i = 0; i < EdgeRays.Count; i++)
		{
			Cast(Right * EdgeRays[i].x + Forward * EdgeRays[i].z);
		}
	}

	/// <summary>
	/// Sorts the rays cast since BeginUpdate by angle into ConePoints, keeping those DoesAllowPoint
	/// allows.
	/// </summary>
	public void BuildPointList()
	{
		Rays.Sort((a, b) => a.Angle.CompareTo(b.Angle));
		ConePoints.Clear();
		for (int i = 0; i < Rays.Count; i++)
		{
			if (DoesAllowPoint(Rays[i]))
				ConePoints.Add(Rays[i].Point);
		}
	}

	public PointInfo GetFirstPoint()
	{
		return Rays.Count > 0 ? Rays[0].Point : default(PointInfo);
	}

	/// <summary>
	/// Walks the cells along one ray (in cell units) until a box blocks it or the radius is reached;
	/// rays outside the cone are dropped. The end never comes nearer than the dead zone.
	/// </summary>
	void Cast(Vector3 dir)
	{
		dir.y = 0;
		if (dir.sqrMagnitude < 1e-8f)
			return;
		dir = dir.normalized;
		RayInfo ray = new RayInfo { Angle = Mathf.Atan2(Vector3.Dot(dir, Right), Vector3.Dot(dir, Forward)) * Mathf.Rad2Deg };
		if (!Wrap && Mathf.Abs(ray.Angle) > HalfAngle + 0.01f)
			return;
		float x = Origin.x / Size, z = Origin.z / Size, max = Radius / Size, t = 0, hit = max;
		// A start on a cell edge counts as the cell the ray heads into.
		int ix = Mathf.FloorToInt(x + dir.x * 1e-4f), iz = Mathf.FloorToInt(z + dir.z * 1e-4f);
		float stepX = Mathf.Abs(1 / dir.x), stepZ = Mathf.Abs(1 / dir.z);
		float nextX = dir.x > 0 ? (ix + 1 - x) * stepX : dir.x < 0 ? (x - ix) * stepX : float.MaxValue;
		float nextZ = dir.z > 0 ? (iz + 1 - z) * stepZ : dir.z < 0 ? (z - iz) * stepZ : float.MaxValue;
		Vector3 first = Vector3.zero;
		while (t < max)
		{
			Box box = BoxAt(Boxes.GetLength(0) - 1 - iz, ix);
			if (box != null)
			{
				if (first == Vector3.zero && t > 1e-3f)
					first = Origin + dir * (t * Size);
				if (DoesBoxBlock(box, ray))
				{
					hit = t;
					break;
				}
			}
			if (nextX < nextZ)
			{
				t = nextX;
				nextX += stepX;
				ix += dir.x > 0 ? 1 : -1;
			}
			else
			{
				t = nextZ;
				nextZ += stepZ;
				iz += dir.z > 0 ? 1 : -1;
			}
		}
		ray.Point = new PointInfo { WorldPosition = Origin + dir * Mathf.Max(hit * Size, DeadZone), Direction = dir, FirstIntersection = first, TempFlag = ray.TempFlag };
		Rays.Add(ray);
	}
}
