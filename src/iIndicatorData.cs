using System;
using UnityEngine;

/// <summary>
/// Owner of a world-space indicator; the Indicator* components link to it.
/// </summary>
public interface iIndicatorData {
	Action<float> FillChange { get; set; }
	Action<string, string> OnStateChange { get; set; }
	Action OnDeath { get; set; }
	bool ShouldFade(string keyword);
	void GetAnchorData(string keyword, out Vector3 pos, out float offset);
}
