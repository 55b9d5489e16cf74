using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using MiniJSON;
using Pathfinding;
using UnityEngine;

namespace LG_V3
{
	/// <summary>
	/// Builds levels from the pieces in Resources/LevelGeneration/Pieces (format in LG_Tools.cs) and loads them. Pathing
	/// cells are 8 world units and collision cells 4; row 0 of every grid is its far (largest z) edge and column 0 its
	/// x = 0 edge, so a level of n cells covers x and z from 0 to 8n.
	/// </summary>
	public class LevelGenerator
	{
		public const int CellSize = 8;
		const int CollisionCell = 4, Margin = 2, Work = 64;
		/// <summary>
		/// Beyond the farthest an actor's scanner reaches (20).
		/// </summary>
		const float SightRange = 24;
		const string ExitPath = "Prefabs/Misc/Exit", BlockerPath = "Prefabs/Misc/Blocker", FillerPath = "Prefabs/Misc/Filler";
		static readonly string[] HookNames = { "PreProccessData", "PreProccess", "PreProcessData", "SetupBlocker" };

		static List<SerializedPiece> Pieces;
		static IDictionary Tables;
		static Dictionary<string, List<MethodInfo>> Hooks = new Dictionary<string, List<MethodInfo>>();
		static bool SavesLevel;

		public static bool Ready { get; private set; }
		public static bool IsLoadingLevel;
		/// <summary>
		/// The level being loaded or played; null until the first load.
		/// </summary>
		public static LevelInstanceData CurrentLevelData { get; private set; }

		public enum ModStage
		{
			Triggerables,
			Pickups,
			PathingPass,
			EnemyInventory
		}

		/// <summary>
		/// Loads the pieces, the random tables and, when present, the resource summary.
		/// </summary>
		public static IEnumerator Init()
		{
			Pieces = new List<SerializedPiece>();
			IDictionary all = Load("Pieces");
			if (all != null)
			{
				foreach (DictionaryEntry e in all)
				{
					Pieces.Add(SerializedPiece.Create(e.Value, e.Key.ToString()));
				}
			}
			Tables = Load("Tables");
			TextAsset summary = Resources.Load<TextAsset>("LevelGeneration/ResourceSummary");
			if (summary)
			{
				IEnumerator wait = ResourceSummary.LoadSummary(summary.text);
				while (wait.MoveNext())
					yield return wait.Current;
			}
			Ready = true;
		}

		static IDictionary Load(string name)
		{
			TextAsset ta = Resources.Load<TextAsset>("LevelGeneration/" + name);
			return ta ? Json.Deserialize(ta.text) as IDictionary : null;
		}

		/// <summary>
		/// Lays pieces that isValid allows into a level, places the player start and the exit, runs the objects' pre-process
		/// hooks and the modifier stages, and hands the level to onDone; HasError and Error tell when it failed. Everything
		/// is drawn from the options' Seed, UnityEngine.Random included (the hooks use it), so a seed always gives the same
		/// level.
		/// </summary>
		public static IEnumerator GenerateAsync(LevelGenerationOptions opts, Action<LevelInstanceData> onDone)
		{
			if (!Ready)
			{
				IEnumerator wait = Init();
				while (wait.MoveNext())
					yield return wait.Current;
			}
			yield return null;
			int next = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
			UnityEngine.Random.InitState(opts.Seed);
			LevelInstanceData data = Generate(opts);
			UnityEngine.Random.InitState(next);
			onDone(data);
		}

		class Placement
		{
			public SerializedPiece Piece;
			public int Turns, Row, Column;
			public List<int[]> Cells;
		}

		static LevelInstanceData Generate(LevelGenerationOptions opts)
		{
			LevelInstanceData d = new LevelInstanceData { Seed = opts.Seed, LandID = opts.LandID, Random = new System.Random(opts.Seed) };
			System.Random rnd = d.Random;
			List<SerializedPiece> valid = Pieces.FindAll(p => p.isValid(opts.Difficulty, opts._Dependancies));
			if (valid.Count == 0)
				return d.Fail("No piece for difficulty " + opts.Difficulty + " and dependancies " + opts._Dependancies);

			// Each piece after the first touches the ground already laid, so the ground stays one connected area.
			int[,] work = new int[Work, Work];
			List<Placement> laid = new List<Placement>();
			List<SerializedPiece> bag = new List<SerializedPiece>();
			int want = 3 + Math.Min(Math.Max(opts.Difficulty, 0), 9) / 3;
			for (int tries = 0; laid.Count < want && tries < want * 3; tries++)
			{
				if (bag.Count == 0)
					bag.AddRange(valid);
				SerializedPiece piece = bag[rnd.Next(bag.Count)];
				bag.Remove(piece);
				int n = piece.GroundMask.GetLength(0);
				List<Placement> choices = new List<Placement>();
				for (int t = 0; t < 4; t++)
				{
					List<int[]> cells = Cells(piece, t);
					for (int r = 0; r + n <= Work; r++)
					{
						for (int c = 0; c + n <= Work; c++)
						{
							if (laid.Count == 0 ? r == (Work - n) / 2 && c == r : Fits(work, cells, r, c))
								choices.Add(new Placement { Piece = piece, Turns = t, Row = r, Column = c, Cells = cells });
						}
					}
				}
				if (choices.Count == 0)
					continue;
				Placement pl = choices[rnd.Next(choices.Count)];
				foreach (int[] cell in pl.Cells)
					work[pl.Row + cell[0], pl.Column + cell[1]] = cell[2];
				laid.Add(pl);
			}

			// The level is the laid ground, centred in a square with a margin.
			int minR = Work, minC = Work, maxR = 0, maxC = 0;
			foreach (Placement pl in laid)
			{
				foreach (int[] cell in pl.Cells)
				{
					minR = Math.Min(minR, pl.Row + cell[0]);
					maxR = Math.Max(maxR, pl.Row + cell[0]);
					minC = Math.Min(minC, pl.Column + cell[1]);
					maxC = Math.Max(maxC, pl.Column + cell[1]);
				}
			}
			int size = Math.Max(maxR - minR, maxC - minC) + 1 + 2 * Margin;
			d.Allocate(size);
			foreach (Placement pl in laid)
			{
				pl.Row += (size - 1 - maxR + minR) / 2 - minR;
				pl.Column += (size - 1 - maxC + minC) / 2 - minC;
				foreach (int[] cell in pl.Cells)
				{
					d.GroundMask[pl.Row + cell[0], pl.Column + cell[1]] = cell[2];
					d.RoamerMask[pl.Row + cell[0], pl.Column + cell[1]] = true;
				}
				int n = pl.Piece.GroundMask.GetLength(0);
				Matrix4x4 m = Matrix4x4.TRS(new Vector3(pl.Column * CellSize, 0, (size - pl.Row - n) * CellSize), Quaternion.identity, Vector3.one) * Turn(n, pl.Turns);
				foreach (object entry in pl.Piece.ObjectData)
				{
					LevelObjectData o = Resolve((Hashtable)Normal(entry, true), m, pl.Turns * 90, opts._Dependancies, rnd);
					if (o != null)
						d.AddToObjectData(o);
				}
			}

			// Start and exit go on free ground as far apart as the ground allows; the start keeps as clear of the enemies'
			// routes and first sight as the ground allows.
			HashSet<int> used = new HashSet<int>();
			foreach (LevelObjectData o in d.ObjectData.Values)
				used.Add(d.Cell(o.Position));
			List<int> free = new List<int>();
			for (int i = 0; i < size * size; i++)
			{
				if (d.GroundMask[i / size, i % size] > 0 && !used.Contains(i))
					free.Add(i);
			}
			if (free.Count < 2)
				return d.Fail("No room for the start and the exit");
			List<Vector3> watched = Watched(d);
			float[] room = new float[free.Count];
			float most = 0;
			for (int i = 0; i < free.Count; i++)
			{
				room[i] = Room(d, free[i], watched);
				most = Math.Max(most, room[i]);
			}
			List<int> clear = new List<int>();
			for (int i = 0; i < free.Count; i++)
			{
				if (room[i] >= most)
					clear.Add(free[i]);
			}
			int start = Farthest(d, free[rnd.Next(free.Count)], clear);
			int exit = Farthest(d, start, free);
			d.PlayerStartPosition = new TableCoordinate(start / size, start % size);
			d.Exit = new TableCoordinate(exit / size, exit % size);
			d.AddToObjectData(new LevelObjectData { ID = ExitPath, Position = TableCoordinate.ToWorld(d.Exit, size, CellSize) + new Vector3(4, 0, 4) });

			// Ground-less cells are filled with blockers (those beside the ground) and fillers, up to 3 by 3 cells each,
			// where the land has art for them.
			bool[,] done = new bool[size, size];
			for (int r = 0; r < size; r++)
			{
				for (int c = 0; c < size; c++)
				{
					if (done[r, c] || d.GroundMask[r, c] > 0)
						continue;
					int w = 1, h = 1;
					while (w < 3 && c + w < size && !done[r, c + w] && d.GroundMask[r, c + w] == 0)
						w++;
					while (h < 3 && r + h < size && Empty(d, done, r + h, c, w))
						h++;
					bool edge = false;
					for (int i = r; i < r + h; i++)
					{
						for (int j = c; j < c + w; j++)
						{
							done[i, j] = true;
							edge |= d.Ground(i - 1, j) || d.Ground(i + 1, j) || d.Ground(i, j - 1) || d.Ground(i, j + 1);
						}
					}
					string dims = Math.Min(w, h) + "x" + Math.Max(w, h);
					if (ResourceSummary.GetMaxCount("Prefabs/Environment/" + d.LandID + (edge ? "/Blockers/" + dims : "/Fillers/" + dims + "/Background") + "/Type1") < 1)
						continue;
					Hashtable f = new Hashtable { { "x", w }, { "y", h }, { "t", 1 } };
					if (edge)
						f["f"] = false;
					else
						f["b"] = true;
					d.AddToObjectData(new LevelObjectData { ID = edge ? BlockerPath : FillerPath, Position = TableCoordinate.ToWorld(r + h - 1, c, size, CellSize), Data = f });
				}
			}

			foreach (int id in new List<int>(d.ObjectData.Keys))
				RunHooks(d.ObjectData[id], d);
			RunStages(d, start);
			foreach (LevelObjectData o in d.ObjectData.Values)
			{
				if (o.ID == Definitions.TypePaths[Editor_Cage.TypeID_Static])
					d.NumberOfLBF++;
			}
			return d;
		}

		static bool Empty(LevelInstanceData d, bool[,] done, int r, int c, int w)
		{
			for (int j = c; j < c + w; j++)
			{
				if (done[r, j] || d.GroundMask[r, j] > 0)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Turns an n-cell piece about its centre by quarter turns.
		/// </summary>
		static Matrix4x4 Turn(int n, int turns)
		{
			Vector3 c = new Vector3(n * CellSize / 2f, 0, n * CellSize / 2f);
			return Matrix4x4.TRS(c, Quaternion.Euler(0, turns * 90, 0), Vector3.one) * Matrix4x4.TRS(-c, Quaternion.identity, Vector3.one);
		}

		/// <summary>
		/// The ground cells of a turned piece as {row, column, ground value} within its square.
		/// </summary>
		static List<int[]> Cells(SerializedPiece p, int turns)
		{
			int[,] mask = p.GroundMask;
			int n = mask.GetLength(0);
			Matrix4x4 t = Turn(n, turns);
			List<int[]> cells = new List<int[]>();
			for (int r = 0; r < n; r++)
			{
				for (int c = 0; c < n; c++)
				{
					if (mask[r, c] <= 0)
						continue;
					TableCoordinate tc = TableCoordinate.FromWorld(t.MultiplyPoint3x4(new Vector3(c * CellSize + 4, 0, (n - 1 - r) * CellSize + 4)), n, CellSize);
					cells.Add(new[] { tc.row, tc.column, mask[r, c] });
				}
			}
			return cells;
		}

		static bool Fits(int[,] work, List<int[]> cells, int row, int column)
		{
			bool touches = false;
			foreach (int[] cell in cells)
			{
				int r = row + cell[0], c = column + cell[1];
				if (work[r, c] > 0)
					return false;
				touches |= r > 0 && work[r - 1, c] > 0 || r < Work - 1 && work[r + 1, c] > 0 || c > 0 && work[r, c - 1] > 0 || c < Work - 1 && work[r, c + 1] > 0;
			}
			return touches;
		}

		/// <summary>
		/// Turns a piece entry into a level object: its prefab from its type id "i", its place ("P" or "p", and "r") moved
		/// into the level and taken out of its data. Enemies get a kind out of their "a" mask among those the dependancies
		/// unlock, written back to "a", and keep their route "p" as world nodes; a collectable (15) gets a kind out of its
		/// "t" mask; a cage without "t" a type the dependancies unlock.
		/// </summary>
		static LevelObjectData Resolve(Hashtable h, Matrix4x4 m, int turn, int deps, System.Random rnd)
		{
			int type = Convert.ToInt32(h["i"]), mask;
			h.Remove("i");
			LevelObjectData o = new LevelObjectData { Data = h };
			if (Definitions.EnemyDefaults.TryGetValue(type, out mask))
			{
				List<object> route = new List<object>(), world = new List<object>();
				if (h["p"] is IDictionary)
					route.Add(h["p"]);
				else if (h["p"] is IList && ((IList)h["p"]).Count > 0 && ((IList)h["p"])[0] is IDictionary)
					route.AddRange((List<object>)h["p"]);
				else if (h.Contains("p"))
				{
					Hashtable node = new Hashtable { { "p", h["p"] } };
					if (h.Contains("r"))
						node["r"] = h["r"];
					h.Remove("r");
					route.Add(node);
				}
				foreach (IDictionary n in route)
				{
					NodeInfo ni = new NodeInfo();
					ni.FillData(n);
					ni.Transform(m);
					ni.position = Round(ni.position);
					ni.Rotation = (ni.Rotation + turn) % 360;
					if (world.Count == 0)
					{
						o.Position = ni.position;
						o.Rotation = ni.Rotation;
					}
					world.Add(ni.ToDict());
				}
				h["p"] = world;
				int allowed = h.Contains("a") ? Convert.ToInt32(h["a"]) : mask;
				List<int> kinds = new List<int>();
				foreach (int k in Definitions.EnemyPaths.Keys)
				{
					if ((allowed & k) != 0 && Unlocked(k, deps))
						kinds.Add(k);
				}
				if (kinds.Count == 0)
				{
					foreach (int k in Definitions.EnemyPaths.Keys)
					{
						if ((allowed & k) != 0)
							kinds.Add(k);
					}
				}
				if (kinds.Count == 0)
					return null;
				int kind = kinds[rnd.Next(kinds.Count)];
				h["a"] = kind;
				o.ID = Definitions.EnemyPaths[kind];
				o.IsEnemy = true;
				return o;
			}
			if (type == 15)
				o.ID = Collectable(h.Contains("t") ? Convert.ToInt32(h["t"]) : (int)Throwable.CollectableType.All, rnd);
			else
				Definitions.TypePaths.TryGetValue(type, out o.ID);
			if (o.ID == null)
				return null;
			if (type == 10 && !h.Contains("t"))
			{
				List<int> types = new List<int>();
				for (int i = 0; i < Definitions.CageUnlocks.Length; i++)
				{
					if ((deps & Definitions.CageUnlocks[i]) == Definitions.CageUnlocks[i])
						types.Add(i);
				}
				h["t"] = types[rnd.Next(types.Count)];
			}
			o.Position = Round(m.MultiplyPoint3x4(ToVector(h.Contains("P") ? h["P"] : h["p"])));
			o.Rotation = ((h.Contains("r") ? ToFloat(h["r"]) : 0) + turn) % 360;
			h.Remove("P");
			h.Remove("p");
			h.Remove("r");
			return o;
		}

		static bool Unlocked(int kind, int deps)
		{
			LevelGenerationDependanies need;
			return !Definitions.EnemyTypeToDependancy.TryGetValue((EnemyIdentity)kind, out need) || (deps & (int)need) == (int)need;
		}

		/// <summary>
		/// The prefab of one kind drawn from a Throwable.CollectableType mask, or null for an empty mask.
		/// </summary>
		static string Collectable(int kinds, System.Random rnd)
		{
			List<string[]> paths = new List<string[]>();
			foreach (KeyValuePair<int, string[]> k in Definitions.CollectablePaths)
			{
				if ((kinds & k.Key) != 0)
					paths.Add(k.Value);
			}
			if (paths.Count == 0)
				return null;
			string[] kind = paths[rnd.Next(paths.Count)];
			return kind.Length == 1 ? kind[0] : kind[rnd.Next(kind.Length)];
		}

		/// <summary>
		/// The free cell farthest over the ground from the cell from (cells as row * size + column).
		/// </summary>
		static int Farthest(LevelInstanceData d, int from, List<int> free)
		{
			int best = from;
			int[] dist = Distances(d, from, false);
			foreach (int i in free)
			{
				if (dist[i] > dist[best])
					best = i;
			}
			return best;
		}

		/// <summary>
		/// Points along the enemies' routes (a route goes round back to its first node) and the security cameras.
		/// </summary>
		static List<Vector3> Watched(LevelInstanceData d)
		{
			List<Vector3> points = new List<Vector3>();
			foreach (LevelObjectData o in d.ObjectData.Values)
			{
				if (o.ID == Definitions.TypePaths[Editor_Camera.TypeID_Static])
					points.Add(o.Position);
				if (!o.IsEnemy)
					continue;
				List<Vector3> route = new List<Vector3>();
				foreach (IDictionary n in (IList)o.Data["p"])
					route.Add(ToVector(n["p"]));
				for (int i = 0; i < route.Count; i++)
				{
					Vector3 a = route[i], b = route[(i + 1) % route.Count];
					int steps = (int)Math.Ceiling(Vector3.Distance(a, b) / 2);
					for (int k = 0; k <= steps; k++)
						points.Add(Vector3.Lerp(a, b, steps == 0 ? 0 : (float)k / steps));
				}
			}
			return points;
		}

		/// <summary>
		/// How far the centre of a cell (row * size + column) lies from the nearest watched point, at most SightRange.
		/// </summary>
		static float Room(LevelInstanceData d, int cell, List<Vector3> watched)
		{
			int size = d.CurrentTerrainGridSize;
			Vector3 c = TableCoordinate.ToWorld(cell / size, cell % size, size, CellSize) + new Vector3(4, 0, 4);
			float room = SightRange;
			foreach (Vector3 p in watched)
				room = Math.Min(room, Vector3.Distance(new Vector3(p.x, 0, p.z), c));
			return room;
		}

		/// <summary>
		/// Steps over the ground from the cell from to every cell (-1 where it can't go); with blockers, small blocker cells
		/// can't be crossed.
		/// </summary>
		static int[] Distances(LevelInstanceData d, int from, bool blockers)
		{
			int size = d.CurrentTerrainGridSize;
			int[] dist = new int[size * size];
			for (int i = 0; i < dist.Length; i++)
				dist[i] = -1;
			Queue<int> open = new Queue<int>();
			dist[from] = 0;
			open.Enqueue(from);
			while (open.Count > 0)
			{
				int at = open.Dequeue(), r = at / size, c = at % size;
				int[] next = { r > 0 ? at - size : -1, r < size - 1 ? at + size : -1, c > 0 ? at - 1 : -1, c < size - 1 ? at + 1 : -1 };
				foreach (int n in next)
				{
					if (n < 0 || dist[n] >= 0 || !d.Ground(n / size, n % size) || blockers && d.GroundData_PathingMask[n / size, n % size] == GroundType.SmallBlocker)
						continue;
					dist[n] = dist[at] + 1;
					open.Enqueue(n);
				}
			}
			return dist;
		}

		/// <summary>
		/// Runs the static pre-process hooks of the components on the object's prefab, under any of their names.
		/// </summary>
		static void RunHooks(LevelObjectData o, LevelInstanceData d)
		{
			List<MethodInfo> hooks;
			if (!Hooks.TryGetValue(o.ID, out hooks))
			{
				hooks = Hooks[o.ID] = new List<MethodInfo>();
				GameObject prefab = Resources.Load<GameObject>(o.ID);
				if (prefab)
				{
					foreach (MonoBehaviour mb in prefab.GetComponents<MonoBehaviour>())
					{
						foreach (string name in HookNames)
						{
							MethodInfo mi = mb.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy, null, new[] { typeof(Matrix4x4), typeof(IDictionary), typeof(LevelInstanceData) }, null);
							if (mi != null && !hooks.Contains(mi))
								hooks.Add(mi);
						}
					}
				}
			}
			object id = o.Data["I_id"];
			Matrix4x4 m = Matrix4x4.TRS(o.Position, Quaternion.Euler(0, o.Rotation, 0), Vector3.one);
			foreach (MethodInfo mi in hooks)
			{
				try
				{
					mi.Invoke(null, new object[] { m, o.Data, d });
				}
				catch (TargetInvocationException e)
				{
					Debug.LogError(o.ID + ": " + e.InnerException);
				}
			}
			// Hooks that rewrite the data (SquirrelController, CacheStructure) clear its id too.
			o.Data["I_id"] = id;
		}

		/// <summary>
		/// The modifier stages, in order. Triggerables: cells that traps hold. Pickups ({pickup data with "p" and the
		/// CollectableType mask "t", Matrix4x4, a CollectableType left out, whether it may lie on a trap}): a collectable
		/// placed there. PathingPass (positions): each must be reachable from the start around the small blockers.
		/// EnemyInventory (iCollectables): each goes to the "Inv" of an enemy allowed to carry it.
		/// </summary>
		static void RunStages(LevelInstanceData d, int start)
		{
			int size = d.CurrentTerrainGridSize;
			HashSet<int> traps = new HashSet<int>();
			foreach (object t in d.Modifiers(ModStage.Triggerables))
				traps.Add(((TableCoordinate)t).row * size + ((TableCoordinate)t).column);
			foreach (object[] p in d.Modifiers(ModStage.Pickups).ToArray())
			{
				Hashtable h = (Hashtable)Normal(p[0], true);
				Vector3 at = Round(((Matrix4x4)p[1]).MultiplyPoint3x4(h.Contains("p") ? ToVector(h["p"]) : Vector3.zero));
				if (traps.Contains(d.Cell(at)) && !(bool)p[3])
					continue;
				string path = Collectable((h.Contains("t") ? Convert.ToInt32(h["t"]) : (int)Throwable.CollectableType.All) & ~Convert.ToInt32(p[2]), d.Random);
				if (path == null)
					continue;
				h.Remove("p");
				LevelObjectData o = new LevelObjectData { ID = path, Position = at, Data = h };
				d.AddToObjectData(o);
				RunHooks(o, d);
			}
			int[] dist = Distances(d, start, true);
			foreach (object v in d.Modifiers(ModStage.PathingPass))
			{
				int cell = d.Cell((Vector3)v);
				if (cell < 0 || dist[cell] < 0)
				{
					d.Fail("Nothing reaches " + (Vector3)v);
					return;
				}
			}
			foreach (object item in d.Modifiers(ModStage.EnemyInventory))
			{
				iCollectable c = (iCollectable)item;
				List<LevelObjectData> carriers = new List<LevelObjectData>();
				foreach (LevelObjectData o in d.ObjectData.Values)
				{
					if (o.IsEnemy && !o.Data.Contains("Inv") && c.AllowedToPickUp((EnemyIdentity)Convert.ToInt32(o.Data["a"])))
						carriers.Add(o);
				}
				if (carriers.Count == 0)
				{
					d.Fail("No enemy can carry " + c);
					return;
				}
				carriers[d.Random.Next(carriers.Count)].Data["Inv"] = LevelInstanceData.InventoryIndex(c);
			}
		}

		public static void AddModifier(ModStage stage, object payload, LevelInstanceData data)
		{
			data.Modifiers(stage).Add(payload);
		}

		public static void ModifyPathingMask(Vector3 worldPos, GroundType type, LevelInstanceData data)
		{
			int cell = data.Cell(worldPos);
			if (cell >= 0)
				data.GroundData_PathingMask[cell / data.CurrentTerrainGridSize, cell % data.CurrentTerrainGridSize] = type;
		}

		public static void ModifyRoamingMask(Vector3 worldPos, bool value, LevelInstanceData data)
		{
			int cell = data.Cell(worldPos);
			if (cell >= 0)
				data.RoamerMask[cell / data.CurrentTerrainGridSize, cell % data.CurrentTerrainGridSize] = value;
		}

		/// <summary>
		/// Marks (set) or clears the collision cell under worldPos: flags, the occupant bits the callers pass, are added or
		/// taken away, and with useSight its Sight becomes sight, or 0 when clearing. A change of Sight makes the sight cones
		/// rebuild their boxes. Does nothing without a loaded level.
		/// </summary>
		public static void ModifyCollisionMask(Vector3 worldPos, bool set, LevelInstanceData data, int sight, bool useSight, uint flags)
		{
			if (data == null || data.CollisionMask == null)
				return;
			TableCoordinate t = TableCoordinate.FromWorld(worldPos, data.CollisionMaskSize, CollisionCell);
			if (t.row < 0 || t.column < 0 || t.row >= data.CollisionMaskSize || t.column >= data.CollisionMaskSize)
				return;
			LevelInstanceData.CollisionMaskObj o = data.CollisionMask[t.row, t.column];
			o.Flags = set ? o.Flags | flags : o.Flags & ~flags;
			if (useSight && o.Sight != (set ? sight : 0))
			{
				o.Sight = set ? sight : 0;
				VolumeScanner.RebuildFlag = BasicScannerHandler.RebuildFlag = true;
			}
		}

		/// <summary>
		/// Makes the manifest the current level and builds it: its masks, the A* grid over the collision mask (4-unit
		/// nodes; walls unwalkable, all else tag 0), the ground and every object's prefab under LevelObjects, each given
		/// its data through SetData and its EnvironmentPass run. Yields float progress and passes the engine's yields on.
		/// The player starts at the centre of the start cell, or where CommitChanges kept it.
		/// </summary>
		public static IEnumerator LoadFromManifestAsync(LevelInstanceData manifest, int notoriety)
		{
			IsLoadingLevel = true;
			if (!SavesLevel)
			{
				SaveData.PreSave += () =>
				{
					if (CurrentLevelData != null && CurrentLevelData.LevelObjects)
						CurrentLevelData.Store();
				};
				SavesLevel = true;
			}
			CurrentLevelData = manifest;
			manifest.Begin(notoriety);
			int n = manifest.CollisionMaskSize;
			if (!AstarPath.active)
				new GameObject("AstarPath").AddComponent<AstarPath>();
			GridGraph g = AstarPath.active.graphs[0] as GridGraph;
			g.width = g.depth = n;
			g.nodeSize = CollisionCell;
			g.center = new Vector3(n * CollisionCell / 2f, 0, n * CollisionCell / 2f);
			AstarPath.active.Scan();
			for (int z = 0; z < n; z++)
			{
				for (int x = 0; x < n; x++)
					g.FastGetNode(x, z).Walkable = manifest.CollisionMask[n - 1 - z, x].Sight == 0;
			}
			yield return 0f;

			GameObject root = manifest.LevelObjects = new GameObject("LevelObjects");
			ResourceRequest rr = Resources.LoadAsync<GameObject>("Prefabs/Environment/" + manifest.LandID + "/Ground");
			yield return rr;
			if (rr.asset)
				(UnityEngine.Object.Instantiate(rr.asset) as GameObject).transform.SetParent(root.transform, false);
			Vector3 start = manifest.SavedPosition != null ? ToVector(manifest.SavedPosition) : TableCoordinate.ToWorld(manifest.PlayerStartPosition, manifest.CurrentTerrainGridSize, CellSize) + new Vector3(4, 0, 4);
			Player.StartPosition = start;
			if (Player.Instance)
			{
				Player.Instance.transform.position = start;
				// The player's models (the little, hulk and stealth ones) load with the level.
				IEnumerator models = Player.Instance.LoadResources();
				while (models.MoveNext())
					yield return models.Current;
			}

			List<int> ids = new List<int>(manifest.ObjectData.Keys);
			ids.Sort();
			for (int i = 0; i < ids.Count; i++)
			{
				LevelObjectData o;
				if (manifest.ObjectData.TryGetValue(ids[i], out o))
				{
					rr = Resources.LoadAsync<GameObject>(o.ID);
					yield return rr;
					if (!rr.asset)
						Debug.LogWarning("No level object at " + o.ID);
					else
					{
						GameObject go = UnityEngine.Object.Instantiate(rr.asset) as GameObject;
						go.transform.position = o.Position;
						go.transform.rotation = Quaternion.Euler(0, o.Rotation, 0);
						go.transform.SetParent(root.transform, true);
						SetData(go, o.Data);
						foreach (MonoBehaviour mb in LBF_Tools.GetInterfaces<iEnvironmentPass>(go))
						{
							IEnumerator pass = ((iEnvironmentPass)mb).EnvironmentPass(manifest.LandID, o.Data);
							while (pass.MoveNext())
								yield return pass.Current is float ? (object)((float)i / ids.Count) : pass.Current;
						}
					}
				}
				yield return (float)(i + 1) / ids.Count;
			}
			if (Player.Instance && manifest.SavedInventory != null)
			{
				foreach (object index in manifest.SavedInventory)
					Player.Instance.AddToInventory(LevelInstanceData.InventoryItem(Convert.ToInt32(index)));
			}
			IsLoadingLevel = false;
		}

		/// <summary>
		/// Calls every SetData(IDictionary), public or private, on the object and its active children, as BroadcastMessage
		/// would.
		/// </summary>
		static void SetData(GameObject go, IDictionary data)
		{
			foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>())
			{
				MethodInfo mi = mb.GetType().GetMethod("SetData", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(IDictionary) }, null);
				try
				{
					if (mi != null)
						mi.Invoke(mb, new object[] { data });
				}
				catch (TargetInvocationException e)
				{
					Debug.LogError(go.name + ": " + e.InnerException);
				}
			}
		}

		/// <summary>
		/// A copy of JSON-like data with whole numbers as int and dictionaries as Hashtable at the top and string-keyed
		/// Dictionary below (kept in order, so walks over them repeat).
		/// </summary>
		static object Normal(object v, bool top = false)
		{
			if (v is long && (long)v >= int.MinValue && (long)v <= int.MaxValue)
				return (int)(long)v;
			IDictionary d = v as IDictionary;
			if (d != null)
			{
				IDictionary res = top ? (IDictionary)new Hashtable() : new Dictionary<string, object>();
				foreach (DictionaryEntry e in d)
					res[e.Key.ToString()] = Normal(e.Value);
				return res;
			}
			IList l = v as IList;
			if (l != null)
			{
				List<object> res = new List<object>();
				foreach (object o in l)
					res.Add(Normal(o));
				return res;
			}
			return v;
		}

		static float ToFloat(object o)
		{
			return Convert.ToSingle(o, System.Globalization.CultureInfo.InvariantCulture);
		}

		static Vector3 ToVector(object o)
		{
			IList l = o as IList;
			return l == null ? Vector3.zero : new Vector3(ToFloat(l[0]), ToFloat(l[1]), ToFloat(l[2]));
		}

		static List<object> FromVector(Vector3 v)
		{
			return new List<object> { v.x, v.y, v.z };
		}

		static Vector3 Round(Vector3 v)
		{
			return new Vector3((float)Math.Round(v.x, 3), (float)Math.Round(v.y, 3), (float)Math.Round(v.z, 3));
		}

		static int Int(IDictionary d, string key, int value)
		{
			return d.Contains(key) ? Convert.ToInt32(d[key]) : value;
		}

		static bool Bool(IDictionary d, string key, bool value)
		{
			return d.Contains(key) ? Convert.ToBoolean(d[key]) : value;
		}

		public static class Definitions
		{
			public static Dictionary<EnemyIdentity, LevelGenerationDependanies> EnemyTypeToDependancy = new Dictionary<EnemyIdentity, LevelGenerationDependanies>
			{
				{ EnemyIdentity.Trooper, LevelGenerationDependanies.UnlockedTrooper },
				{ EnemyIdentity.Camouflage, LevelGenerationDependanies.UnlockedTrooper },
				{ EnemyIdentity.Heavy, LevelGenerationDependanies.UnlockedTrooper },
				{ EnemyIdentity.ShockTrooper, LevelGenerationDependanies.UnlockedTrooper },
				// The natives' bit, as Editor_Native and Editor_Cache write it.
				{ EnemyIdentity.NativeShooter, (LevelGenerationDependanies)1024 },
				{ EnemyIdentity.NativeDog, LevelGenerationDependanies.UnlockedDog },
				{ EnemyIdentity.SocksDog, LevelGenerationDependanies.UnlockedSocksDog }
			};

			/// <summary>
			/// The prefab of each piece object type id (the editors' TypeID) that is not an enemy.
			/// </summary>
			public static Dictionary<int, string> TypePaths = new Dictionary<int, string>
			{
				{ 6, "Prefabs/Hazards/PitFall" }, { 7, "Prefabs/Hazards/BearTrap" }, { 8, "Prefabs/Hazards/Camera" },
				{ 9, "Prefabs/Hazards/FallTrap" }, { 10, "Prefabs/Collectables/Cage" }, { 11, "Prefabs/Collectables/Evidence" },
				{ 12, "Prefabs/Collectables/Secret" }, { 13, "Prefabs/Collectables/Critter" }, { 14, "Prefabs/Misc/Bush" },
				{ 16, "Prefabs/Misc/SmallBlocker" }, { 17, "Prefabs/Hazards/TripWire" }, { 19, "Prefabs/Hazards/Audio Satelite" },
				{ 20, "Prefabs/Collectables/Crystal" }, { 21, "Prefabs/Misc/Cache" }, { 22, "Prefabs/Misc/Interactable" },
				{ 23, "Prefabs/Misc/TutVolume" }, { 24, "Prefabs/Misc/ReBlocker" }, { 25, "Prefabs/Misc/TapPoint" }
			};

			/// <summary>
			/// The enemy type ids with the kinds (EnemyIdentity bits, 64 the camera crew and 512 the native walker) they
			/// may be when their entry has no "a".
			/// </summary>
			public static Dictionary<int, int> EnemyDefaults = new Dictionary<int, int>
			{
				{ 0, 15 }, { 1, 15 }, { 2, 32 }, { 3, 64 }, { 4, 384 }, { 5, 15 }, { 18, 512 }
			};

			public static Dictionary<int, string> EnemyPaths = new Dictionary<int, string>
			{
				{ 1, "Prefabs/Actors/FootSoldier" }, { 2, "Prefabs/Actors/FootSoldierCamo" }, { 4, "Prefabs/Actors/FootSoldierHeavy" },
				{ 8, "Prefabs/Actors/Hunter" }, { 16, "Prefabs/Actors/ShockTrooper" }, { 32, "Prefabs/Actors/NativeShooter" },
				{ 64, "Prefabs/Actors/CameraCrew" }, { 128, "Prefabs/Actors/NativeHound" }, { 256, "Prefabs/Actors/SOCKSHound" },
				{ 512, "Prefabs/Actors/NativeWalker" }
			};

			/// <summary>
			/// The prefabs of each Throwable.CollectableType bit; a throwable lies as a flag (a random throwable) or a rock.
			/// </summary>
			public static Dictionary<int, string[]> CollectablePaths = new Dictionary<int, string[]>
			{
				{ 1, new[] { "Prefabs/Collectables/ThrowableFlag", "Prefabs/Collectables/Rock" } }, { 2, new[] { "Prefabs/Collectables/Crystal" } },
				{ 4, new[] { "Prefabs/Collectables/Critter" } }, { 8, new[] { "Prefabs/Collectables/Bones" } }
			};

			/// <summary>
			/// The unlock each Cage.Type (Basic, Timed, Glass, Locked, Alarmed) needs; the Alarmed cage rings the trip wire's
			/// alarm and comes with its bit (1).
			/// </summary>
			public static int[] CageUnlocks = { 0, (int)LevelGenerationDependanies.UnlockedTimedCage, (int)LevelGenerationDependanies.UnlockedGlassCage, (int)LevelGenerationDependanies.UnlockedLockedCage, (int)LevelGenerationDependanies.UnlockedTrooper };
		}

		public static class RandomGenerator
		{
			/// <summary>
			/// Draws a result from a table of Resources/LevelGeneration/Tables: the row with the largest key at or below value
			/// holds a weight for each result 0, 1, …, and the first result whose running weight passes the roll is returned;
			/// default(T) when there is no such row. The last two arguments are null at every call and are not used.
			/// </summary>
			public static T GetFirst<T>(string table, int value, System.Random random, object a = null, object b = null)
			{
				IDictionary rows = Tables == null ? null : Tables[table] as IDictionary;
				IList row = null;
				int best = int.MinValue;
				if (rows != null)
				{
					foreach (DictionaryEntry e in rows)
					{
						int key = int.Parse(e.Key.ToString());
						if (key <= value && key > best)
						{
							best = key;
							row = e.Value as IList;
						}
					}
				}
				if (row == null || row.Count == 0)
					return default(T);
				float total = 0;
				foreach (object w in row)
					total += ToFloat(w);
				float roll = (float)random.NextDouble() * total;
				int i = 0;
				for (; i < row.Count - 1; i++)
				{
					roll -= ToFloat(row[i]);
					if (roll < 0)
						break;
				}
				return (T)Convert.ChangeType(i, typeof(T));
			}
		}

		/// <summary>
		/// A cell of a grid; see LevelGenerator for the layout. A grid size of -1 is the current level's, a cell size of -1
		/// a pathing cell's (8).
		/// </summary>
		public struct TableCoordinate
		{
			public int row, column;

			public TableCoordinate(int row, int column)
			{
				this.row = row;
				this.column = column;
			}

			static int Grid(int size)
			{
				return size > 0 ? size : CurrentLevelData != null ? CurrentLevelData.CurrentTerrainGridSize : 0;
			}

			static int Cell(int size)
			{
				return size > 0 ? size : CellSize;
			}

			public static TableCoordinate FromWorld(Vector3 world, int gridSize, int cellSize = -1)
			{
				int c = Cell(cellSize);
				return new TableCoordinate(Grid(gridSize) - 1 - (int)Math.Floor(world.z / c), (int)Math.Floor(world.x / c));
			}

			/// <summary>
			/// Fractional (row, column), the inverse of ToWorld.
			/// </summary>
			public static Vector2 FromWorldFloat(Vector3 world, int gridSize, int cellSize)
			{
				int c = Cell(cellSize);
				return new Vector2(Grid(gridSize) - 1 - world.z / c, world.x / c);
			}

			/// <summary>
			/// The cell's corner with the least x and z.
			/// </summary>
			public static Vector3 ToWorld(TableCoordinate coordinate, int gridSize, int cellSize)
			{
				return ToWorld(coordinate.row, coordinate.column, gridSize, cellSize);
			}

			public static Vector3 ToWorld(float row, float column, int gridSize, int cellSize)
			{
				int c = Cell(cellSize);
				return new Vector3(column * c, 0, (Grid(gridSize) - 1 - row) * c);
			}
		}

		/// <summary>
		/// One placed object: its prefab path, place, facing (y degrees) and the data its SetData and EnvironmentPass read.
		/// </summary>
		public class LevelObjectData
		{
			public Hashtable Data = new Hashtable();
			public bool IsEnemy;
			public string ID;
			public Vector3 Position;
			public float Rotation;

			public static LevelObjectData FromHash(IDictionary h)
			{
				return new LevelObjectData
				{
					ID = h["i"].ToString(),
					Position = ToVector(h["p"]),
					Rotation = h.Contains("r") ? ToFloat(h["r"]) : 0,
					IsEnemy = Bool(h, "e", false),
					Data = h["d"] is IDictionary ? (Hashtable)Normal(h["d"], true) : new Hashtable()
				};
			}

			public IDictionary ToHash()
			{
				Dictionary<string, object> h = new Dictionary<string, object> { { "i", ID }, { "p", FromVector(Position) }, { "d", Data } };
				if (Rotation != 0)
					h["r"] = Rotation;
				if (IsEnemy)
					h["e"] = true;
				return h;
			}
		}

		/// <summary>
		/// A level: the manifest that is saved (masks, objects, counts) and, once loaded, its live state.
		/// </summary>
		public class LevelInstanceData
		{
			public class CollisionMaskObj
			{
				/// <summary>
				/// 0 open, 1 blocks sight and steps, 2 low cover.
				/// </summary>
				public int Sight;
				public uint Flags;
			}

			public int Version = 1;
			public int Seed;
			public string LandID = "Land01";
			public string SaveID { get; set; }
			public bool HasError;
			public string Error = string.Empty;
			public System.Random Random;
			public int GeneratedNotoriety;
			public int CurrentTerrainGridSize;
			/// <summary>
			/// Each pathing cell's ground value from its piece; 0 where there is no ground.
			/// </summary>
			public int[,] GroundMask;
			public GroundType[,] GroundData_PathingMask;
			public bool[,] RoamerMask;
			public CollisionMaskObj[,] CollisionMask;
			public int CollisionMaskSize;
			public TableCoordinate PlayerStartPosition, Exit;
			public Vector3 ExitPos;
			public Dictionary<int, IHaveID> RegisteredObjects = new Dictionary<int, IHaveID>();
			public Dictionary<int, LevelObjectData> ObjectData = new Dictionary<int, LevelObjectData>();
			public GameObject LevelObjects;
			public int NumberOfLBF, NumberOfLBF_Collected, NumberOfBones, NumberOfCrystalCollect;
			/// <summary>
			/// Gains of this run, added to the totals by CommitChanges.
			/// </summary>
			public int ToAddCount, ToAddBones, ToAddCrystal, CollectedEvidence;
			public IDictionary GameOverStats;
			public bool ReloadFlag, DidPlay, AllowSaveMe = true;
			public int SetTutLevel = -1;
			/// <summary>
			/// The player's place and inventory (InventoryItem indexes) kept by CommitChanges for the next load.
			/// </summary>
			public List<object> SavedPosition, SavedInventory;
			int NextID;
			Dictionary<string, object> GenObjects = new Dictionary<string, object>();
			Dictionary<ModStage, List<object>> Mods = new Dictionary<ModStage, List<object>>();

			/// <summary>
			/// The bones the player holds: the banked ones and this run's.
			/// </summary>
			public int PotentialBones { get { return NumberOfBones + ToAddBones; } }
			public string SeedInfo { get { return LandID + " " + Seed; } }

			internal LevelInstanceData Fail(string error)
			{
				HasError = true;
				Error = error;
				return this;
			}

			internal void Allocate(int size)
			{
				CurrentTerrainGridSize = size;
				GroundMask = new int[size, size];
				GroundData_PathingMask = new GroundType[size, size];
				RoamerMask = new bool[size, size];
			}

			internal bool Ground(int r, int c)
			{
				return r >= 0 && c >= 0 && r < CurrentTerrainGridSize && c < CurrentTerrainGridSize && GroundMask[r, c] > 0;
			}

			/// <summary>
			/// The pathing cell under pos as row * size + column, or -1 off the level.
			/// </summary>
			internal int Cell(Vector3 pos)
			{
				TableCoordinate t = TableCoordinate.FromWorld(pos, CurrentTerrainGridSize, CellSize);
				int n = CurrentTerrainGridSize;
				return t.row < 0 || t.column < 0 || t.row >= n || t.column >= n ? -1 : t.row * n + t.column;
			}

			internal List<object> Modifiers(ModStage stage)
			{
				List<object> l;
				if (!Mods.TryGetValue(stage, out l))
					l = Mods[stage] = new List<object>();
				return l;
			}

			/// <summary>
			/// Made on first use and shared by the pre-process hooks of one generation.
			/// </summary>
			public T GetGenObject<T>(string key) where T : new()
			{
				object o;
				if (!GenObjects.TryGetValue(key, out o))
					o = GenObjects[key] = new T();
				return (T)o;
			}

			/// <summary>
			/// Adds the object under a new id, which its data gets as "I_id".
			/// </summary>
			public int AddToObjectData(LevelObjectData o)
			{
				int id = NextID++;
				o.Data["I_id"] = id;
				ObjectData[id] = o;
				return id;
			}

			/// <summary>
			/// The saved data of an object, which its changes are written into; an empty one when it is gone.
			/// </summary>
			public IDictionary GetObjectData(int id)
			{
				LevelObjectData o;
				return ObjectData.TryGetValue(id, out o) ? o.Data : new Hashtable();
			}

			/// <summary>
			/// The object will not come back when the level is loaded again.
			/// </summary>
			public void RemoveData(int id)
			{
				ObjectData.Remove(id);
			}

			/// <summary>
			/// Index 0 is a Key; others are Throwable resource ids.
			/// </summary>
			public static iCollectable InventoryItem(int index)
			{
				return index == 0 ? (iCollectable)new Key() : Throwable.GetWithID(index);
			}

			public static int InventoryIndex(iCollectable item)
			{
				return item is Throwable ? ((Throwable)item).ResourceID : item is Key ? 0 : -1;
			}

			/// <summary>
			/// Banks this run's gains and saves; with keepPlayer the player's place and inventory are kept for the next load.
			/// </summary>
			public void CommitChanges(Vector3 playerPos, List<iCollectable> inventory, bool keepPlayer)
			{
				NumberOfLBF_Collected += ToAddCount;
				NumberOfBones += ToAddBones;
				NumberOfCrystalCollect += ToAddCrystal;
				ToAddCount = ToAddBones = ToAddCrystal = 0;
				SavedPosition = keepPlayer ? FromVector(playerPos) : null;
				SavedInventory = null;
				if (keepPlayer)
				{
					SavedInventory = new List<object>();
					foreach (iCollectable c in inventory)
					{
						if (InventoryIndex(c) >= 0)
							SavedInventory.Add(InventoryIndex(c));
					}
				}
				Save();
			}

			/// <summary>
			/// Writes the manifest to SaveData under SaveID, if it has one, and saves.
			/// </summary>
			public void Save()
			{
				if (Store())
					SaveData.MarkForSave = true;
			}

			internal bool Store()
			{
				if (string.IsNullOrEmpty(SaveID))
					return false;
				SaveData.Set(SaveID, Serialize());
				return true;
			}

			/// <summary>
			/// The level is over: its objects are no longer tracked and engine saves stop writing it; the counts stay for
			/// the tally.
			/// </summary>
			public void Unload()
			{
				LevelObjects = null;
				RegisteredObjects.Clear();
			}

			/// <summary>
			/// Readies the manifest to be loaded: this run's state cleared, the level random seeded again and the collision
			/// mask built from the ground (a cell without ground blocks).
			/// </summary>
			internal void Begin(int notoriety)
			{
				GeneratedNotoriety = notoriety;
				Random = new System.Random(Seed);
				RegisteredObjects.Clear();
				ToAddCount = ToAddBones = ToAddCrystal = CollectedEvidence = 0;
				int n = CollisionMaskSize = CurrentTerrainGridSize * 2;
				CollisionMask = new CollisionMaskObj[n, n];
				for (int r = 0; r < n; r++)
				{
					for (int c = 0; c < n; c++)
						CollisionMask[r, c] = new CollisionMaskObj { Sight = GroundMask[r / 2, c / 2] > 0 ? 0 : 1 };
				}
				VolumeScanner.RebuildFlag = BasicScannerHandler.RebuildFlag = true;
			}

			public IDictionary Serialize()
			{
				int n = CurrentTerrainGridSize;
				int[,] pathing = new int[n, n], roaming = new int[n, n];
				for (int r = 0; r < n; r++)
				{
					for (int c = 0; c < n; c++)
					{
						pathing[r, c] = (int)GroundData_PathingMask[r, c];
						roaming[r, c] = RoamerMask[r, c] ? 1 : 0;
					}
				}
				Dictionary<string, object> objects = new Dictionary<string, object>();
				foreach (KeyValuePair<int, LevelObjectData> o in ObjectData)
					objects[o.Key.ToString()] = o.Value.ToHash();
				Dictionary<string, object> h = new Dictionary<string, object>
				{
					{ "v", Version }, { "l", LandID }, { "s", Seed }, { "n", NextID },
					{ "m", LG_Tools.MaskToString(GroundMask, "|", n) }, { "g", LG_Tools.MaskToString(pathing, "|", n) }, { "rm", LG_Tools.MaskToString(roaming, "|", n) },
					{ "ps", new List<object> { PlayerStartPosition.row, PlayerStartPosition.column } }, { "ex", new List<object> { Exit.row, Exit.column } },
					{ "o", objects }, { "c", NumberOfLBF }, { "cc", NumberOfLBF_Collected }, { "b", NumberOfBones }, { "cr", NumberOfCrystalCollect },
					{ "t", SetTutLevel }, { "sm", AllowSaveMe }, { "dp", DidPlay }, { "rf", ReloadFlag }
				};
				if (GameOverStats != null)
					h["go"] = GameOverStats;
				if (SavedPosition != null)
					h["pp"] = SavedPosition;
				if (SavedInventory != null)
					h["inv"] = SavedInventory;
				return h;
			}

			/// <summary>
			/// Reads what Serialize wrote; "g" and "rm" may be left out (no marks, roaming on all ground). Without a
			/// ground mask "m" the result has HasError set.
			/// </summary>
			public static LevelInstanceData Deserialize(IDictionary d)
			{
				LevelInstanceData l = new LevelInstanceData();
				if (d == null || !d.Contains("m"))
					return l.Fail("No level data");
				l.Version = Int(d, "v", 0);
				l.Seed = Int(d, "s", 0);
				l.LandID = d.Contains("l") ? d["l"].ToString() : l.LandID;
				l.NextID = Int(d, "n", 0);
				string m = d["m"].ToString();
				int n = m.Split('|')[0].Length;
				l.Allocate(n);
				l.GroundMask = LG_Tools.StringToMask(m, "|", n);
				int[,] pathing = d.Contains("g") ? LG_Tools.StringToMask(d["g"].ToString(), "|", n) : new int[n, n];
				int[,] roaming = d.Contains("rm") ? LG_Tools.StringToMask(d["rm"].ToString(), "|", n) : l.GroundMask;
				for (int r = 0; r < n; r++)
				{
					for (int c = 0; c < n; c++)
					{
						l.GroundData_PathingMask[r, c] = (GroundType)pathing[r, c];
						l.RoamerMask[r, c] = roaming[r, c] > 0;
					}
				}
				IList ps = d["ps"] as IList, ex = d["ex"] as IList;
				if (ps != null)
					l.PlayerStartPosition = new TableCoordinate(Convert.ToInt32(ps[0]), Convert.ToInt32(ps[1]));
				if (ex != null)
					l.Exit = new TableCoordinate(Convert.ToInt32(ex[0]), Convert.ToInt32(ex[1]));
				IDictionary objects = d["o"] as IDictionary;
				if (objects != null)
				{
					foreach (DictionaryEntry e in objects)
					{
						int id = int.Parse(e.Key.ToString());
						l.ObjectData[id] = LevelObjectData.FromHash((IDictionary)e.Value);
						l.NextID = Math.Max(l.NextID, id + 1);
					}
				}
				l.NumberOfLBF = Int(d, "c", 0);
				l.NumberOfLBF_Collected = Int(d, "cc", 0);
				l.NumberOfBones = Int(d, "b", 0);
				l.NumberOfCrystalCollect = Int(d, "cr", 0);
				l.SetTutLevel = Int(d, "t", -1);
				l.AllowSaveMe = Bool(d, "sm", true);
				l.DidPlay = Bool(d, "dp", false);
				l.ReloadFlag = Bool(d, "rf", false);
				l.GameOverStats = Normal(d["go"]) as IDictionary;
				l.SavedPosition = Normal(d["pp"]) as List<object>;
				l.SavedInventory = Normal(d["inv"]) as List<object>;
				l.Random = new System.Random(l.Seed);
				return l;
			}
		}
	}
}
