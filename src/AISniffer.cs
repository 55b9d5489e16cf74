using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A dog: its scanners also find footprints. While idle it follows the freshest one
/// (FoundFootPrint); once alerted the footprints lead its search. It counts in
/// Player.DogsFollowing until its pressure has cooled to nothing.
/// </summary>
public class AISniffer : AIChaser
{
	bool Following;

	public override void Start()
	{
		AllowedDetections.Add(typeof(FootPrintDetection));
		base.Start();
	}

	public override void RunScannerTargets(Scanner c, List<iDetectable> Targets)
	{
		base.RunScannerTargets(c, Targets);
		FootPrintDetection print = null;
		foreach (iDetectable t in Targets)
		{
			if (t is Player)
				return;
			FootPrintDetection f = t as FootPrintDetection;
			if (f && (!print || f.lifeTime < print.lifeTime))
				print = f;
		}
		if (!print)
			return;
		SetFollowing(true);
		if (State == GenericStateAI.Idle)
			RecieveEvent(BehaviourDefinitions.Type.FoundFootPrint, print.transform.position, null);
		else
			SetVisualTarget(print.transform.position);
	}

	public override void OnUpdate()
	{
		if (CurrentPressure == 0)
			SetFollowing(false);
		base.OnUpdate();
	}

	public override void OnKill(CauseOfDeath cod, System.Collections.Hashtable Data)
	{
		base.OnKill(cod, Data);
		SetFollowing(false);
	}

	/// A hound that goes with its level stops following, so the next level's prints start plain.
	public override void OnDisable()
	{
		base.OnDisable();
		SetFollowing(false);
	}

	/// The player may have gone with the level first; its count still lowers the prints' flag.
	void SetFollowing(bool following)
	{
		if (Following != following && !ReferenceEquals(Player.Instance, null))
		{
			Following = following;
			Player.Instance.DogsFollowing += following ? 1 : -1;
		}
	}
}
