using System;
using System.Collections.Generic;
using UnityEngine;
using LG_V3;

/// <summary>
/// Builds a view outline for BasicScannerHandler: rays go from the scanner to every corner of the
/// blocking boxes in reach and round the circle, each ray's hits are sorted by distance, and the
/// handler's filter picks the points to keep. FinalizeList orders them into the outline.
/// </summary>
public class EdgeScanner
{
	public delegate void PointFilter(ref DORBEDEX_SortedList<Point, double> hits, Action<Point> addPoint);

	public class BetterList<T> : VolumeScannerGenerator.BetterList<T> { }

	public struct Double2
	{
		public double x, y;

		public Double2(double x, double y)
		{
			this.x = x;
			this.y = y;
		}

		/// <summary>
		/// The ground point (x, 0, y).
		/// </summary>
		public Vector3 World { get { return new Vector3((float)x, 0, (float)y); } }

		public static explicit operator Vector2(Double2 d)
		{
			return new Vector2((float)d.x, (float)d.y);
		}
	}

	public class Point
	{
		public Double2 Position, Direction;
		public double Distance;
		/// <summary>
		/// Sight value of the box hit; 0 for the ray's end at the radius.
		/// </summary>
		public int Type;
		/// <summary>
		/// isDestination: the hit is the corner the ray was aimed at. isCorner: the ray only grazes
		/// that box there, so it may go on.
		/// </summary>
		public bool isDestination, isCorner;
		internal double Angle;
	}

	public class ScannerRay
	{
		public Double2 Direction;
	}

	/// <summary>
	/// The collision mask shared by every EdgeScanner. Cells with a Sight other than 0 (open) and 2
	/// (low cover) block; row 0 is the far end of z.
	/// </summary>
	public static class Config
	{
		internal static LevelGenerator.LevelInstanceData.CollisionMaskObj[,] Mask;
		internal static int Size = 4;

		public static void UpdateBoxes(ref LevelGenerator.LevelInstanceData.CollisionMaskObj[,] mask, int cellSize)
		{
			Mask = mask;
			Size = cellSize;
		}

		internal static bool Blocks(int r, int c)
		{
			if (Mask == null || r < 0 || c < 0 || r >= Mask.GetLength(0) || c >= Mask.GetLength(1))
				return false;
			int s = Mask[r, c].Sight;
			return s != 0 && s != 2;
		}

		public static void DrawBoxes()
		{
			for (int iz = 0; Mask != null && iz < Mask.GetLength(0); iz++)
			{
				for (int c = 0; c < Mask.GetLength(1); c++)
				{
					if (!Blocks(Mask.GetLength(0) - 1 - iz, c))
						continue;
					Vector3 a = new Vector3(c, 0, iz) * Size, b = a + Vector3.right * Size, d = a + Vector3.forward * Size;
					Debug.DrawLine(a, b, Color.red);
					Debug.DrawLine(a, d, Color.red);
					Debug.DrawLine(b, d + Vector3.right * Size, Color.red);
					Debug.DrawLine(d, d + Vector3.right * Size, Color.red);
				}
			}
		}
	}

	/// <summary>
	/// Degrees between the rays cast round the circle.
	/// </summary>
	const double ArcStep = 2;

	Func<ScannerRay, bool> ValidRay;
	PointFilter Filter;
	DORBEDEX_SortedList<Point, double> Hits = new DORBEDEX_SortedList<Point, double>(DORBEDEX_SortedList<Point, double>.SortOrder.Acending);
	List<Point> Found = new List<Point>();
	BetterList<Point> Result = new BetterList<Point>();
	HashSet<long> Corners = new HashSet<long>();
	double RayAngle, GrazeDistance, Bias;

	public EdgeScanner(Func<ScannerRay, bool> validRay, PointFilter filter)
	{
		ValidRay = validRay;
		Filter = filter;
	}

	public void TestPoint(Vector3 origin, Vector3 target, float radius)
	{
		Debug.DrawLine(origin, target, Color.yellow);
		RunRay(radius, origin, new Double2(target.x - origin.x, target.z - origin.z));
	}

	/// <summary>
	/// One ray at each corner of the blocking boxes in reach, then one every ArcStep degrees.
	/// </summary>
	public void BasicEdgeScan(float radius, Vector3 origin)
	{
		int s = Config.Size, n = Mathf.CeilToInt(radius / s) + 1, ox = Mathf.FloorToInt(origin.x / s), oz = Mathf.FloorToInt(origin.z / s);
		Corners.Clear();
		for (int iz = oz - n; Config.Mask != null && iz <= oz + n; iz++)
		{
			for (int c = ox - n; c <= ox + n; c++)
			{
				if (!Config.Blocks(Config.Mask.GetLength(0) - 1 - iz, c))
					continue;
				for (int i = 0; i < 4; i++)
				{
					int cx = c + i % 2, cz = iz + i / 2;
					double dx = cx * s - origin.x, dz = cz * s - origin.z;
					if (dx * dx + dz * dz <= radius * radius && Corners.Add(((long)cx << 32) | (uint)cz))
						Cast(radius, origin, new Double2(dx, dz), cx, cz);
				}
			}
		}
		for (double a = 0; a < 360; a += ArcStep)
		{
			RunRay(radius, origin, new Double2(Math.Sin(a * Mathf.Deg2Rad), Math.Cos(a * Mathf.Deg2Rad)));
		}
	}

	public void RunRay(float radius, Vector3 origin, Double2 direction)
	{
		Cast(radius, origin, direction, int.MinValue, 0);
	}

	/// <summary>
	/// Casts one ray, when ValidRay accepts it, and hands its hits to the filter. (cx, cz) is the grid
	/// corner it is aimed at, if any.
	/// </summary>
	void Cast(float radius, Vector3 origin, Double2 dir, int cx, int cz)
	{
		double len = Math.Sqrt(dir.x * dir.x + dir.y * dir.y);
		if (len < 1e-9)
			return;
		dir = new Double2(dir.x / len, dir.y / len);
		if (!ValidRay(new ScannerRay { Direction = dir }))
			return;
		Hits.Clear();
		RayAngle = Math.Atan2(dir.x, dir.y);
		GrazeDistance = double.MaxValue;
		Hit(origin, dir, radius, 0, false, false);
		int s = Config.Size, n = Mathf.CeilToInt(radius / s) + 1, ox = Mathf.FloorToInt(origin.x / s), oz = Mathf.FloorToInt(origin.z / s);
		for (int iz = oz - n; Config.Mask != null && iz <= oz + n; iz++)
		{
			for (int c = ox - n; c <= ox + n; c++)
			{
				int r = Config.Mask.GetLength(0) - 1 - iz;
				if (!Config.Blocks(r, c))
					continue;
				int type = Config.Mask[r, c].Sight;
				double x0 = c * s - origin.x, z0 = iz * s - origin.z, x1 = x0 + s, z1 = z0 + s;
				if ((cx == c || cx == c + 1) && (cz == iz || cz == iz + 1))
				{
					// The ray grazes the box when all its corners lie on one side of the ray.
					double min = double.MaxValue, max = double.MinValue;
					for (int i = 0; i < 4; i++)
					{
						double side = dir.x * (i / 2 == 0 ? z0 : z1) - dir.y * (i % 2 == 0 ? x0 : x1);
						min = Math.Min(min, side);
						max = Math.Max(max, side);
					}
					bool graze = min > -1e-6 || max < 1e-6;
					double d = Math.Sqrt(Math.Pow(cx * s - origin.x, 2) + Math.Pow(cz * s - origin.z, 2));
					if (graze)
					{
						// Whatever the ray meets past the corner is seen just beside it, on the open side.
						GrazeDistance = d;
						Bias = min + max > 0 ? 1e-6 : -1e-6;
					}
					Hit(origin, dir, d, type, true, graze);
					continue;
				}
				double enter = 0, exit = radius;
				if (!Slab(dir.x, x0, x1, ref enter, ref exit) || !Slab(dir.y, z0, z1, ref enter, ref exit) || exit - enter < 1e-9)
					continue;
				Hit(origin, dir, enter, type, false, false);
			}
		}
		Filter(ref Hits, Keep);
	}

	static bool Slab(double d, double a, double b, ref double enter, ref double exit)
	{
		if (Math.Abs(d) < 1e-12)
			return a <= 0 && b >= 0;
		double t0 = a / d, t1 = b / d;
		enter = Math.Max(enter, Math.Min(t0, t1));
		exit = Math.Min(exit, Math.Max(t0, t1));
		return enter <= exit;
	}

	void Hit(Vector3 origin, Double2 dir, double distance, int type, bool destination, bool corner)
	{
		Point p = new Point { Distance = distance, Type = type, isDestination = destination, isCorner = corner, Direction = dir };
		p.Position = new Double2(origin.x + dir.x * distance, origin.z + dir.y * distance);
		Hits.Add(p, distance);
	}

	void Keep(Point p)
	{
		p.Angle = RayAngle + (p.Distance > GrazeDistance + 1e-9 ? Bias : 0);
		Found.Add(p);
	}

	/// <summary>
	/// Orders the points kept since the last call clockwise round the origin (seen from above),
	/// starting after the widest gap, so an open cone runs from one edge to the other.
	/// </summary>
	public BetterList<Point> FinalizeList(Double2 origin)
	{
		Found.Sort((a, b) => a.Angle.CompareTo(b.Angle));
		int start = 0;
		double gap = 0;
		for (int i = 0; i < Found.Count; i++)
		{
			double g = (i + 1 < Found.Count ? Found[i + 1].Angle : Found[0].Angle + 2 * Math.PI) - Found[i].Angle;
			if (g > gap)
			{
				gap = g;
				start = (i + 1) % Found.Count;
			}
		}
		Result.Clear();
		for (int i = 0; i < Found.Count; i++)
		{
			Result.Add(Found[(start + i) % Found.Count]);
		}
		Found.Clear();
		return Result;
	}
}
