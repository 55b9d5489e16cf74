/*
 * A serialisable path node that holds a position, a wait time and a whole-degree yaw. It offers a
 * copy helper, an in-place matrix transform and a Hashtable round trip that omits zero fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class NodeInfo
{
	public Vector3 position;

	public float WaitTime;

	public int Rotation;

	public NodeInfo()
	{
	}

	public static NodeInfo Copy(NodeInfo ni)
	{
		return new NodeInfo
		{
			position = ni.position,
			Rotation = ni.Rotation,
			WaitTime = ni.WaitTime
		};
	}

	public NodeInfo Transform(Matrix4x4 t)
	{
		// Only the position is transformed and Rotation is left as it was. The same instance is
		// returned, so calls can be chained.
		this.position = t.MultiplyPoint(this.position);
		return this;
	}

	public Hashtable ToDict()
	{
		Hashtable hashtable = new Hashtable();
		// Zero fields are omitted. Since a new NodeInfo starts at zero, FillData on a fresh node
		// restores them correctly.
		if (this.position != Vector3.zero)
		{
			hashtable.Add("p", new List<object>
			{
				(int)this.position.x,
				(int)this.position.y,
				(int)this.position.z
			});
		}
		if (this.WaitTime != 0f)
		{
			hashtable.Add("w", this.WaitTime);
		}
		if (this.Rotation != 0)
		{
			hashtable.Add("r", this.Rotation);
		}
		return hashtable;
	}

	public void FillData(IDictionary dict)
	{
		if (dict.Contains("p"))
		{
			IList list = dict["p"] as IList;
			this.position = new Vector3(float.Parse(list[0].ToString()), float.Parse(list[1].ToString()), float.Parse(list[2].ToString()));
		}
		if (dict.Contains("w"))
		{
			this.WaitTime = float.Parse(dict["w"].ToString());
		}
		if (dict.Contains("r"))
		{
			// The value is parsed as a float and then truncated, so a stored "90.7" gives 90.
			this.Rotation = (int)float.Parse(dict["r"].ToString());
		}
	}
}
