/*
 * Holds a patrol path for a placed enemy spawn. The object's own transform is the first node, and
 * the points list holds the nodes after it. ToDict writes the whole path under "p" as NodeInfo
 * dictionaries, along with a reverse flag, a guard flag, the allowed enemy identity mask and an
 * optional mode. FillData reads the same keys and moves the first node back onto the transform.
 * DrawData edits the reverse flag and four identity toggles, and Dependancy turns the resulting
 * mask into dependency bits through a lookup table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Editor_Pacer : MonoBehaviour, IHavePoints, CustomInspector
{
	private const EnemyIdentity Default = EnemyIdentity.Hunter | EnemyIdentity.Camouflage | EnemyIdentity.Heavy | EnemyIdentity.Trooper;

	private bool _ReversePath;

	private List<NodeInfo> _points = new List<NodeInfo>();

	/// <summary>
	/// This is the wait time of the first node, which is the object itself. It is saved with that
	/// node rather than in the points list.
	/// </summary>
	private float InitalWaitTime = 2f;

	public bool GuardAllowed = true;

	/// <summary>
	/// The mask starts with exactly the four identities that DrawData can toggle.
	/// </summary>
	private EnemyIdentity AllowedIdentitiesMask = EnemyIdentity.Hunter | EnemyIdentity.Camouflage | EnemyIdentity.Heavy | EnemyIdentity.Trooper;

	/// <summary>
	/// -1 means no mode. Any other value, loaded from "mode", is saved back and makes Dependancy
	/// return -1.
	/// </summary>
	private int ModType = -1;

	public List<UnityEngine.Object> Temporaries = new List<UnityEngine.Object>();

	public List<NodeInfo> points
	{
		get
		{
			return _points;
		}
		set
		{
			_points = value;
		}
	}

	public bool ReversePath
	{
		get
		{
			return _ReversePath;
		}
		set
		{
			_ReversePath = value;
		}
	}

	public float RectHeight
	{
		get
		{
			return 255f;
		}
	}

	public int Dependancy
	{
		get
		{
			// Returns -1 when a mode is set or Hunter is allowed. Otherwise, each identity fully
			// set in the mask and found in the table adds its dependency bits. For a mask of
			// Trooper and Heavy, the result is the OR of both table entries; if neither is in the
			// table, the result falls back to -1.
			if (ModType != -1)
			{
				return -1;
			}
			if ((AllowedIdentitiesMask & EnemyIdentity.Hunter) == EnemyIdentity.Hunter)
			{
				return -1;
			}
			int dependencyMask = 0;
			int[] array = System.Enum.GetValues(typeof(EnemyIdentity)) as int[];
			for (int i = 0; i < array.Length; i++)
			{
				// The equality test requires every bit of the enum value to be set in the mask, so
				// a multi-bit member only counts when all of its bits are allowed.
				if (((int)AllowedIdentitiesMask & array[i]) == array[i] && LG_V3.LevelGenerator.Definitions.EnemyTypeToDependancy.ContainsKey((EnemyIdentity)array[i]))
				{
					dependencyMask |= (int)LG_V3.LevelGenerator.Definitions.EnemyTypeToDependancy[(EnemyIdentity)array[i]];
				}
			}
			if (dependencyMask == 0)
			{
				dependencyMask = -1;
			}
			return dependencyMask;
		}
	}

	public static int TypeID_Static
	{
		get
		{
			return 1;
		}
	}

	public int TypeID
	{
		get
		{
			return Editor_Pacer.TypeID_Static;
		}
	}

	UnityEngine.Transform IHavePoints.transform
	{
		get
		{
			return transform;
		}
	}

	UnityEngine.GameObject IHavePoints.gameObject
	{
		get
		{
			return gameObject;
		}
	}

	public virtual bool DrawData()
	{
		UnityEngine.GUI.Label(new UnityEngine.Rect(5f, 5f, 200f, 20f), "Points: " + points.Count + " valid points");
		// The reverse toggle is greyed out while there are no extra points. GUI.enabled is
		// restored right after so that later controls stay editable.
		UnityEngine.GUI.enabled = points.Count > 0;
		_ReversePath = UnityEngine.GUI.Toggle(new UnityEngine.Rect(5f, 25f, 200f, 25f), _ReversePath, "Reverse Path");
		UnityEngine.GUI.enabled = true;
		// The mask is cleared and rebuilt from the four toggles on every call. After this method
		// runs, it holds only those four identities. The old value is kept in a local so it can
		// feed each toggle's shown state.
		EnemyIdentity allowedIdentitiesMask = AllowedIdentitiesMask;
		AllowedIdentitiesMask = (EnemyIdentity)0;
		bool wasAllowed = (allowedIdentitiesMask & EnemyIdentity.Hunter) == EnemyIdentity.Hunter;
		if (UnityEngine.GUI.Toggle(new UnityEngine.Rect(5f, 50f, 200f, 25f), wasAllowed, "Allow Hunter"))
		{
			AllowedIdentitiesMask |= EnemyIdentity.Hunter;
		}
		wasAllowed = ((allowedIdentitiesMask & EnemyIdentity.Trooper) == EnemyIdentity.Trooper);
		if (UnityEngine.GUI.Toggle(new UnityEngine.Rect(5f, 75f, 200f, 25f), wasAllowed, "Allow Trooper"))
		{
			AllowedIdentitiesMask |= EnemyIdentity.Trooper;
		}
		wasAllowed = ((allowedIdentitiesMask & EnemyIdentity.Camouflage) == EnemyIdentity.Camouflage);
		if (UnityEngine.GUI.Toggle(new UnityEngine.Rect(5f, 100f, 200f, 25f), wasAllowed, "Allow Camouflage"))
		{
			AllowedIdentitiesMask |= EnemyIdentity.Camouflage;
		}
		wasAllowed = ((allowedIdentitiesMask & EnemyIdentity.Heavy) == EnemyIdentity.Heavy);
		if (UnityEngine.GUI.Toggle(new UnityEngine.Rect(5f, 125f, 200f, 25f), wasAllowed, "Allow Heavy"))
		{
			AllowedIdentitiesMask |= EnemyIdentity.Heavy;
		}
		return false;
	}

	public IDictionary ToDict()
	{
		Hashtable hashtable = new Hashtable();
		// The first entry is built from the transform, so the list is never empty and "p" is
		// written on every save, even with no extra points.
		List<object> list = new List<object>
		{
			new NodeInfo
			{
				position = base.transform.position,
				WaitTime = InitalWaitTime,
				Rotation = (int)base.transform.eulerAngles.y
			}.ToDict()
		};
		for (int i = 0; i < _points.Count; i++)
		{
			list.Add(_points[i].ToDict());
		}
		if (list.Count > 0)
		{
			hashtable.Add("p", list);
		}
		if (_ReversePath)
		{
			hashtable.Add("r", _ReversePath);
		}
		if (!GuardAllowed)
		{
			hashtable.Add("g", GuardAllowed);
		}
		// The mask is written on every save, even when it equals its default.
		hashtable.Add("a", (int)AllowedIdentitiesMask);
		if (ModType != -1)
		{
			hashtable.Add("mode", ModType);
		}
		return hashtable;
	}

	public void FillData(IDictionary dict)
	{
		if (dict.Contains("r"))
		{
			// These casts expect boxed bool values, as ToDict writes them; a string such as "true"
			// would fail the cast.
			_ReversePath = (bool)dict["r"];
		}
		if (dict.Contains("g"))
		{
			GuardAllowed = (bool)dict["g"];
		}
		if (dict.Contains("mode"))
		{
			ModType = int.Parse(dict["mode"].ToString());
		}
		if (dict.Contains("p"))
		{
			List<object> list = (List<object>)dict["p"];
			List<NodeInfo> list2 = new List<NodeInfo>();
			foreach (IDictionary dict2 in list)
			{
				NodeInfo nodeInfo = new NodeInfo();
				nodeInfo.FillData(dict2);
				list2.Add(nodeInfo);
			}
			// The first node moves and turns the object and supplies InitalWaitTime. The list must
			// therefore hold at least one node, since an empty list has no index 0.
			base.transform.position = list2[0].position;
			base.transform.rotation = UnityEngine.Quaternion.Euler(0f, list2[0].Rotation, 0f);
			InitalWaitTime = list2[0].WaitTime;
			// The list is cleared in place, so any other holder of this list sees the loaded
			// points.
			_points.Clear();
			for (int i = 1; i < list2.Count; i++)
			{
				_points.Add(list2[i]);
			}
		}
		if (dict.Contains("a"))
		{
			AllowedIdentitiesMask = (EnemyIdentity)int.Parse(dict["a"].ToString());
		}
	}

	public string IconName
	{
		get
		{
			return "Pacer";
		}
	}

	public void AddTemporary(UnityEngine.Object o)
	{
		Temporaries.Add(o);
	}

	public void OnDestroy()
	{
		for (int i = 0; i < Temporaries.Count; i++)
		{
			UnityEngine.Object.DestroyImmediate(Temporaries[i]);
		}
	}
}
