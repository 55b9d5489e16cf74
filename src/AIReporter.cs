using UnityEngine;

/// <summary>
/// An actor that runs to a hunter with what it saw (BehaviourDefinitions.LookForReport).
/// </summary>
public class AIReporter : AIChaser
{
	/// <summary>
	/// The actor being reported to; null while there is none.
	/// </summary>
	[HideInInspector]
	public AIBase ReportTo;
}
