/*
 * Builds extra shadow meshes for groups of cells whose Sight value is 2, each group seen from an
 * existing VolumeScanner. BuildIDMask first labels every such group with an ID, and CheckForSub
 * then attaches a pooled child scanner for each (scanner, group) pair it is called with. Each
 * child's DoUpdate runs two passes through the shared generator: a cone pass that finds points
 * around its group, then a pass back toward the viewer that keeps only rays crossing the group.
 * The first active instance acts as the static manager and, in LateUpdate, pools children that
 * received no CheckForSub since the previous LateUpdate.
 */
using System.Collections.Generic;
using static LG_V3.LevelGenerator;
using UnityEngine;

public class SmallBlockerVolumeScan : VolumeScanner
{
	private class TempScannerHolder
	{
		public VolumeScanner vc;

		public int ID;

		public int Subs;

		public SmallBlockerVolumeScan Scanner;
	}

	/// <summary>
	/// The instance that runs the static holder bookkeeping in LateUpdate; any instance can take
	/// over once it is cleared.
	/// </summary>
	private static SmallBlockerVolumeScan Manager;

	/// <summary>
	/// One entry per (source scanner, group ID) pair; Subs counts CheckForSub calls since the last
	/// LateUpdate.
	/// </summary>
	private static List<TempScannerHolder> Holders = new List<TempScannerHolder>();

	private static List<TempScannerHolder> ToRemove = new List<TempScannerHolder>();

	/// <summary>
	/// Group ID per collision-mask cell: 0 for cells outside any group, otherwise 1 up to the group
	/// count.
	/// </summary>
	private static int[,] CoordToID = new int[0, 0];

	private static bool SetUp = false;

	private static List<GameObject> Pooled = new List<GameObject>();

	public int SightID;

	private int TestPhase;

	private Transform Helper;

	private float BoxSize = 12f;

	private VolumeScannerGenerator.BetterList<VolumeScannerGenerator.PointInfo> FinalPoints = new VolumeScannerGenerator.BetterList<VolumeScannerGenerator.PointInfo>();

	private List<Vector2> TestPoints = new List<Vector2>();

	private List<Vector3> ClampBoxes = new List<Vector3>();

	/// <summary>
	/// Flood-fills eight-connected cells with Sight 2 so that each separate group gets the next ID.
	/// For example, two separate patches become 1 and 2. SetUp stays false when the mask has no
	/// such cell, and CheckForSub then does nothing.
	/// </summary>
	public static void BuildIDMask()
	{
		LevelInstanceData.CollisionMaskObj[,] collisionMask = CurrentLevelData.CollisionMask;
		bool[,] exp = new bool[collisionMask.GetLength(0), collisionMask.GetLength(1)];
		CoordToID = new int[collisionMask.GetLength(0), collisionMask.GetLength(1)];
		int groupCount = 0;
		for (int i = 0; i < collisionMask.GetLength(0); i++)
		{
			for (int j = 0; j < collisionMask.GetLength(1); j++)
			{
				if (exp[i, j])
				{
					continue;
				}
				if (collisionMask[i, j].Sight == 2)
				{
					groupCount++;
					RecursiveSight(groupCount, i, j, ref exp, ref collisionMask);
				}
				exp[i, j] = true;
			}
		}
		SetUp = groupCount != 0;
	}

	/// <summary>
	/// Marks a cell as explored before testing it, so a cell with a different Sight value is not
	/// visited again and a group cell is never labelled twice.
	/// </summary>
	private static void RecursiveSight(int id, int r, int c, ref bool[,] Exp, ref LevelInstanceData.CollisionMaskObj[,] sight)
	{
		if (Exp[r, c])
		{
			return;
		}
		Exp[r, c] = true;
		if (sight[r, c].Sight != 2)
		{
			return;
		}
		CoordToID[r, c] = id;
		for (int i = r - 1; i <= r + 1; i++)
		{
			if (i < 0 || i >= Exp.GetLength(0))
			{
				continue;
			}
			for (int j = c - 1; j <= c + 1; j++)
			{
				if (j >= 0 && j < Exp.GetLength(1))
				{
					RecursiveSight(id, i, j, ref Exp, ref sight);
				}
			}
		}
	}

	/// <summary>
	/// Must be called every frame to keep the child scanner alive, because LateUpdate resets Subs
	/// to zero and releases holders that stay at zero. A cell outside every group yields ID 0, and
	/// a child with SightID 0 returns early from DoUpdate.
	/// </summary>
	public static void CheckForSub(VolumeScanner scan, int row, int column)
	{
		if (SetUp)
		{
			int groupID = CoordToID[row, column];
			int holderIndex;
			for (holderIndex = 0; holderIndex < Holders.Count && !(Holders[holderIndex].vc == scan && Holders[holderIndex].ID == groupID); holderIndex++)
			{
			}
			if (holderIndex < Holders.Count)
			{
				Holders[holderIndex].Subs++;
				return;
			}
			TempScannerHolder tempScannerHolder = new TempScannerHolder();
			tempScannerHolder.Subs = 1;
			tempScannerHolder.ID = groupID;
			tempScannerHolder.vc = scan;
			// SightID is set before Init because Init collects test points only from cells
			// carrying that ID.
			tempScannerHolder.Scanner = GetScanner();
			tempScannerHolder.Scanner.SightID = groupID;
			tempScannerHolder.Scanner.transform.parent = scan.transform;
			tempScannerHolder.Scanner.transform.localPosition = Vector3.zero;
			tempScannerHolder.Scanner.transform.localRotation = Quaternion.identity;
			tempScannerHolder.Scanner.Init();
			tempScannerHolder.Scanner.CopyProperties(scan);
			Holders.Add(tempScannerHolder);
		}
	}

	/// <summary>
	/// Only leading pooled entries that Unity reports as destroyed are discarded; the first live
	/// one is then reactivated.
	/// </summary>
	public static SmallBlockerVolumeScan GetScanner()
	{
		if (Pooled.Count > 0)
		{
			while (Pooled.Count > 0 && !Pooled[0])
			{
				Pooled.RemoveAt(0);
			}
		}
		GameObject scannerObject;
		if (Pooled.Count == 0)
		{
			scannerObject = new GameObject("SmallBlockerScanner");
			scannerObject.AddComponent<MeshFilter>();
			MeshRenderer meshRenderer = scannerObject.AddComponent<MeshRenderer>();
			meshRenderer.sharedMaterial = Resources.Load<Material>("GameMaterials/DuckerShadow");
			scannerObject.AddComponent<SmallBlockerVolumeScan>();
		}
		else
		{
			scannerObject = Pooled[0];
			scannerObject.SetActive(value: true);
			Pooled.RemoveAt(0);
		}
		return scannerObject.GetComponent<SmallBlockerVolumeScan>();
	}

	public override bool IsBoxValid(VolumeScannerGenerator.Box box, VolumeScannerGenerator.RayInfo r)
	{
		return true;
	}

	/// <summary>
	/// In the second pass, only rays that crossed this scanner's own group produce points.
	/// </summary>
	public override bool DoesAllowPoint(VolumeScannerGenerator.RayInfo r)
	{
		if (TestPhase == 0)
		{
			return true;
		}
		return r.TempFlag;
	}

	/// <summary>
	/// Passing through a Sight-2 cell of this group flags the ray. In the first pass, blockers and
	/// unknown types stop it, and a ducker stops it only after the flag is set and only when the
	/// ducker belongs to another group. The second pass ignores all boxes.
	/// </summary>
	public override bool DoesBoxBlock(VolumeScannerGenerator.Box box, VolumeScannerGenerator.RayInfo r)
	{
		if (box.Type == 2 && CoordToID[box.Wr, box.Wc] == SightID)
		{
			r.TempFlag = true;
		}
		if (TestPhase == 0)
		{
			switch ((VolumeType)box.Type)
			{
			case VolumeType.Blocker:
				return true;
			case VolumeType.Ducker:
				return r.TempFlag && CoordToID[box.Wr, box.Wc] != SightID;
			default:
				return true;
			}
		}
		return false;
	}

	private void Init()
	{
		if (!Helper)
		{
			Helper = new GameObject("Helper").transform;
			Helper.parent = base.transform;
		}
		Vector3 localPosition = base.transform.localPosition;
		localPosition.y = 0.01f;
		base.transform.localPosition = localPosition;
		TestPoints.Clear();
		ClampBoxes.Clear();
		// With BoxSize 12 the offset is 1.5, so the corners lie at -1 and 2 around the cell
		// origin.
		float cornerOffset = BoxSize / 2f / 4f;
		List<Vector2> list = new List<Vector2>
		{
			new Vector2(0.5f - cornerOffset, 0.5f - cornerOffset),
			new Vector2(0.5f + cornerOffset, 0.5f - cornerOffset),
			new Vector2(0.5f - cornerOffset, 0.5f + cornerOffset),
			new Vector2(0.5f + cornerOffset, 0.5f + cornerOffset)
		};
		for (int i = 0; i < CoordToID.GetLength(0); i++)
		{
			for (int j = 0; j < CoordToID.GetLength(1); j++)
			{
				if (CoordToID[i, j] != SightID)
				{
					continue;
				}
				// Records the world position of each group cell; DoUpdate clips its rays against
				// these boxes.
				ClampBoxes.Add(TableCoordinate.ToWorld((float)i, (float)j, CurrentLevelData.CollisionMaskSize, 4));
				for (int corner = 0; corner < list.Count; corner++)
				{
					Vector2 item = default(Vector2);
					// For cell (i, j) this yields (i-2, j-1), (i+1, j-1), (i-2, j+2) and (i+1,
					// j+2).
					item[0] = (float)i + list[corner][0] - 1f;
					item[1] = (float)j + list[corner][1];
					if (!TestPoints.Contains(item))
					{
						TestPoints.Add(item);
					}
				}
				// The loop runs only for k = i-1, adding (i-1, j) and (i-1, j+1) when they lie
				// inside the table.
				for (int k = -1 + i; k < i + 1; k++)
				{
					if (k < 0)
					{
						continue;
					}
					for (int l = j; l < j + 2; l++)
					{
						if (l < CoordToID.GetLength(1))
						{
							Vector2 item2 = default(Vector2);
							item2[0] = k;
							item2[1] = l;
							if (!TestPoints.Contains(item2))
							{
								TestPoints.Add(item2);
							}
						}
					}
				}
			}
		}
	}

	public override void DoUpdate()
	{
		if (SightID == 0)
		{
			return;
		}
		// Viewer cell in table coordinates; the second pass aims rays back at it.
		Vector2 viewerCoord = TableCoordinate.FromWorldFloat(base.transform.position, CurrentLevelData.CollisionMaskSize, 4);
		Gen.BeginUpdate(base.transform, MaxChecker, Radius, Angle, DeadZone);
		TestPhase = 0;
		for (int i = 0; i < TestPoints.Count; i++)
		{
			Gen.TestWorldPoint(TestPoints[i][0], TestPoints[i][1]);
		}
		Gen.RunAdditionalRays();
		Gen.BuildPointList();
		FinalPoints.Clear();
		float nearestSqrDistance = 0f;
		Vector3 edgePoint = (Vector3)Vector2.zero;
		Vector3 point = default(Vector3);
		Bounds bounds = new Bounds((Vector3)Vector2.zero, new Vector3(BoxSize, BoxSize, BoxSize));
		Ray ray = default(Ray);
		// Each accepted cone point adds two entries: the first hit toward the viewer, then the
		// matching edge point. This pairing matches the TwoPoint mesh type set in Awake.
		TestPhase = 1;
		for (int j = 0; j < Gen.ConePoints.Count; j++)
		{
			Helper.transform.position = Gen.ConePoints[j].WorldPosition;
			Helper.transform.LookAt(base.transform.position, Vector3.up);
			Gen.BeginUpdate(Helper, MaxChecker, Radius, 360f, DeadZone);
			Gen.TestWorldPoint(viewerCoord.x, viewerCoord.y);
			VolumeScannerGenerator.PointInfo firstPoint = Gen.GetFirstPoint();
			firstPoint.WorldPosition = firstPoint.FirstIntersection;
			// A zero first intersection, or a ray that never crossed this group, leaves no shadow
			// pair.
			if (firstPoint.WorldPosition == Vector3.zero || !firstPoint.TempFlag)
			{
				continue;
			}
			FinalPoints.Add(firstPoint);
			VolumeScannerGenerator.PointInfo pointInfo = Gen.ConePoints[j];
			nearestSqrDistance = float.MaxValue;
			ray.origin = Helper.transform.position;
			ray.direction = Helper.forward;
			// When no clamp box is hit, the edge point stays at the cone point's own position.
			edgePoint = ray.origin;
			for (int k = 0; k < ClampBoxes.Count; k++)
			{
				// Bounds are 12 units wide and offset by (2, 0, 2) from each cell's ToWorld
				// position; the nearest hit to the cone point wins.
				bounds.center = ClampBoxes[k] + new Vector3(2f, 0f, 2f);
				if (!bounds.IntersectRay(ray, out var distance))
				{
					continue;
				}
				point = ray.GetPoint(distance);
				float sqrMagnitude = (point - pointInfo.WorldPosition).sqrMagnitude;
				if (sqrMagnitude < nearestSqrDistance)
				{
					nearestSqrDistance = sqrMagnitude;
					edgePoint = point;
				}
			}
			// Pulls points beyond Radius back onto the circle around the viewer along the same
			// direction.
			if ((edgePoint - base.transform.position).sqrMagnitude > Radius * Radius)
			{
				ray.origin = base.transform.position;
				ray.direction = edgePoint - base.transform.position;
				edgePoint = ray.GetPoint(Radius);
			}
			pointInfo.WorldPosition = edgePoint;
			FinalPoints.Add(pointInfo);
		}
		// The mesh is rebuilt only when the vertex count changes; otherwise only its positions are
		// updated.
		if (LastVertexCount != FinalPoints.Count)
		{
			Build(FinalPoints.Count);
		}
		if (LastVertexCount != 0)
		{
			Update(FinalPoints);
		}
	}

	private void Awake()
	{
		Layer = LBF_Tools.GroundLayer.DuckerShadow;
		Type = MeshType.TwoPoint;
		List<Vector3> list = new List<Vector3>();
		list.Add(new Vector3(-1f, -1f, -1f));
		Ignores = list;
	}

	/// <summary>
	/// Releases the manager role so that another enabled instance claims it in its next LateUpdate.
	/// </summary>
	private void OnDisable()
	{
		if (Manager == this)
		{
			Manager = null;
		}
	}

	private void LateUpdate()
	{
		if (Manager == null)
		{
			Manager = this;
		}
		if (!(this == Manager))
		{
			return;
		}
		for (int i = 0; i < Holders.Count; i++)
		{
			if (!Holders[i].vc)
			{
				ToRemove.Add(Holders[i]);
			}
			else if (Holders[i].Subs == 0)
			{
				ToRemove.Add(Holders[i]);
			}
			else
			{
				Holders[i].Scanner.CopyProperties(Holders[i].vc);
			}
			// Zeroed on every holder, so a holder is pooled in the next LateUpdate unless
			// CheckForSub raises it again first.
			Holders[i].Subs = 0;
		}
		for (int j = 0; j < ToRemove.Count; j++)
		{
			if ((bool)ToRemove[j].Scanner)
			{
				Pooled.Add(ToRemove[j].Scanner.gameObject);
				ToRemove[j].Scanner.gameObject.SetActive(value: false);
				// Detached from the source scanner so that a pooled object does not follow it, or
				// get destroyed with it.
				ToRemove[j].Scanner.transform.parent = null;
			}
			Holders.Remove(ToRemove[j]);
		}
		ToRemove.Clear();
	}
}
