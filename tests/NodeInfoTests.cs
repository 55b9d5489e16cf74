/*
 * Checks that a NodeInfo survives a trip through its Hashtable form, that ToDict omits zero-valued
 * fields so FillData keeps the target's own values, and that Transform moves the node in place.
 */
using System.Collections;
using UnityEngine;
using Xunit;

public class NodeInfoTests
{
	[Fact]
	public void RoundTripsThroughItsDictionaryAndMovesWithATransform()
	{
		NodeInfo node = new NodeInfo { position = new Vector3(3, 0, -7), WaitTime = 1.5f, Rotation = 90 };
		NodeInfo back = new NodeInfo();
		back.FillData(node.ToDict());
		Assert.Equal(node.position, back.position);
		Assert.Equal(1.5f, back.WaitTime);
		Assert.Equal(90, back.Rotation);

		Assert.Same(back, back.Transform(Matrix4x4.TRS(new Vector3(10, 0, 0), Quaternion.identity, Vector3.one)));
		// A translation of 10 along x turns (3, 0, -7) into (13, 0, -7).
		Assert.Equal(new Vector3(13, 0, -7), back.position);
	}

	[Fact]
	public void LeavesOutZeroFieldsSoTheyKeepTheirValueOnLoad()
	{
		Hashtable dict = new NodeInfo().ToDict();
		Assert.Empty(dict);
		NodeInfo kept = new NodeInfo { WaitTime = 2f };
		kept.FillData(dict);
		Assert.Equal(2f, kept.WaitTime);
	}
}
