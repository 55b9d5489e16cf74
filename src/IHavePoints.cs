using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A level-editor actor with a route of points.
/// </summary>
public interface IHavePoints : CustomInspector {
	List<NodeInfo> points { get; set; }
	bool ReversePath { get; set; }
	string IconName { get; }
	Transform transform { get; }
	GameObject gameObject { get; }
}
