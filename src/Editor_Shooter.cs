/*
 * Holds a patrol path for a shooter spawn whose allowed identity is fixed to NativeShooter. The
 * object's transform is the first path node, and the points list holds the rest. ToDict writes
 * them in order under "p" as NodeInfo dictionaries, with "r" for a reversed path and "a" for the
 * mask. FillData restores the transform from the first node and refills points from the rest.
 * Dependancy reads the single table entry for NativeShooter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Editor_Shooter : MonoBehaviour, IHavePoints, CustomInspector
{
	private const EnemyIdentity Default = EnemyIdentity.NativeShooter;

	private bool _ReversePath;

	private List<NodeInfo> _points = new List<NodeInfo>();

	private float InitalWaitTime = 2f;

	private EnemyIdentity AllowedIdentitiesMask = EnemyIdentity.NativeShooter;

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
			return 150f;
		}
	}

	public static int TypeID_Static
	{
		get
		{
			return 2;
		}
	}

	public int Dependancy
	{
		get
		{
			return (int)LG_V3.LevelGenerator.Definitions.EnemyTypeToDependancy[EnemyIdentity.NativeShooter];
		}
	}

	public int TypeID
	{
		get
		{
			return Editor_Shooter.TypeID_Static;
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
		// The count adds one for the first node, which lives on the transform rather than in
		// points.
		UnityEngine.GUI.Label(new UnityEngine.Rect(5f, 5f, 200f, 20f), "Points: " + (points.Count + 1) + " valid points");
		// The reverse toggle is disabled while there are no extra points. GUI.enabled is reset
		// afterwards so later controls draw normally.
		UnityEngine.GUI.enabled = (points.Count > 0);
		_ReversePath = UnityEngine.GUI.Toggle(new UnityEngine.Rect(5f, 25f, 200f, 25f), _ReversePath, "Reverse Path");
		UnityEngine.GUI.enabled = true;
		return false;
	}

	public IDictionary ToDict()
	{
		Hashtable hashtable = new Hashtable();
		List<object> list = new List<object>();
		// list2 refers to the same list object, so the origin node and the points added below form
		// one sequence, with the origin first.
		List<object> list2 = list;
		NodeInfo nodeInfo = new NodeInfo();
		nodeInfo.position = base.transform.position;
		nodeInfo.WaitTime = InitalWaitTime;
		nodeInfo.Rotation = (int)base.transform.eulerAngles.y;
		list2.Add(nodeInfo.ToDict());
		for (int i = 0; i < _points.Count; i++)
		{
			list.Add(_points[i].ToDict());
		}
		// The origin node has already been added, so this check always passes and "p" is written
		// on every save.
		if (list.Count > 0)
		{
			hashtable.Add("p", list);
		}
		if (_ReversePath)
		{
			hashtable.Add("r", _ReversePath);
		}
		hashtable.Add("a", (int)AllowedIdentitiesMask);
		return hashtable;
	}

	public void FillData(IDictionary dict)
	{
		if (dict.Contains("r"))
		{
			_ReversePath = (bool)dict["r"];
		}
		if (dict.Contains("p"))
		{
			List<object> list = (List<object>)dict["p"];
			List<NodeInfo> list2 = new List<NodeInfo>();
			// Each element must be a dictionary; the foreach cast fails on any other element type.
			foreach (IDictionary dict2 in list)
			{
				NodeInfo nodeInfo = new NodeInfo();
				nodeInfo.FillData(dict2);
				list2.Add(nodeInfo);
			}
			// The path must hold at least one node, because the first one sets the transform. Only
			// its position and yaw are taken here.
			base.transform.position = list2[0].position;
			base.transform.rotation = UnityEngine.Quaternion.Euler(0f, list2[0].Rotation, 0f);
			// Points are replaced rather than appended, so loading the same data twice gives the
			// same path.
			_points.Clear();
			for (int i = 1; i < list2.Count; i++)
			{
				_points.Add(list2[i]);
			}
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
