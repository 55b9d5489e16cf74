/*
 * Configures a walker built on AIReporter. It patrols and chases with the two speeds and registers
 * LookForReport and RecieveReport. Its in-chase hearing goes through a condition that picks
 * between cowering and an audio ring.
 */
using System;
using System.Collections;
using UnityEngine;

public class NativeWalker : AIReporter
{
	public float PatrolSpeed = 2f;
	/// <summary>
	/// This one value drives both the chase movement and the report behaviour.
	/// </summary>
	public float ReportSpeed = 2f;
	public override void Start()
	{
		AddBehaviour(BehaviourDefinitions.Type.FacePatrolDirection, new BehaviourDefinitions.RotateToDirection(1));
		// The -1f third argument matches Hunter's MovetoTarget calls; patrol and seek share
		// PatrolSpeed here.
		AddBehaviour(BehaviourDefinitions.Type.PatrolToTarget, new BehaviourDefinitions.MovetoTarget(2, this.PatrolSpeed, -1f));
		AddBehaviour(BehaviourDefinitions.Type.StateChangeToIdle, new BehaviourDefinitions.SetAnimTrigger(501, "DoHuh"));
		AddBehaviour(BehaviourDefinitions.Type.SeeRunner, new BehaviourDefinitions.SetAnimTrigger(502, "Startled"));
		AddBehaviour(BehaviourDefinitions.Type.SeekTarget, new BehaviourDefinitions.MovetoTarget(1000, this.PatrolSpeed, -1f));
		AddBehaviour(BehaviourDefinitions.Type.HearAudio, new BehaviourDefinitions.RecieveAudioRing(1600, 1f, true, "NoiseReact"));
		AddBehaviour(BehaviourDefinitions.Type.ChaseTarget, new BehaviourDefinitions.MovetoTarget(2000, this.ReportSpeed, -1f));
		
		// The selector returns 0 only while chasing with ReportTo unset, and 1 otherwise. The two
		// behaviours follow in that order: Cower, then RecieveAudioRing.
		AddBehaviour(BehaviourDefinitions.Type.HearAudioInChase, new BehaviourDefinitions.DetermineBehaviourOnCondition(2100, delegate {
			if (base.State == AIBase.GenericStateAI.Chasing && this.ReportTo == null) {
				return 0;
			}
			return 1;
		},
		new BehaviourDefinitions.Cower(2100, delegate {
			// This Cower passes false as its last argument, while the CanSeeHulk one below passes
			// true. Its ring also passes false where the other rings pass true.
			return base.State == AIBase.GenericStateAI.Chasing; }, false),
			new BehaviourDefinitions.RecieveAudioRing(2100, 1f, false, string.Empty)));
		
		AddBehaviour(BehaviourDefinitions.Type.DecoyAudio, new BehaviourDefinitions.RecieveAudioRing(2200, 1f, true, "StateChangeChase"));
		AddBehaviour(BehaviourDefinitions.Type.RecieveStun, new BehaviourDefinitions.Stun(4100));
		// LookForReport fills the StateChangeToChase slot, with 40f passed in.
		AddBehaviour(BehaviourDefinitions.Type.StateChangeToChase, new BehaviourDefinitions.LookForReport(5100, 40f));
		AddBehaviour(BehaviourDefinitions.Type.ReportFromNative, new BehaviourDefinitions.RecieveReport(6100, this.ReportSpeed));
		// Only the Chasing state is checked here, not Player.Instance.IsHulking as in Hunter.
		AddBehaviour(BehaviourDefinitions.Type.CanSeeHulk, new BehaviourDefinitions.Cower(10000, () => {
            return base.State == AIBase.GenericStateAI.Chasing;
        }, true));
		AddBehaviour(BehaviourDefinitions.Type.KillMe, new BehaviourDefinitions.KillMe(1000000, null, new Hashtable
        {
            {"SFX","enemydeathSFX"}
        }));
		// A fall death gets only DropSFX. Every other KillMe table here sets SFX, with a different
		// sound for blast-off.
		AddBehaviour(BehaviourDefinitions.Type.KillMeFallDeath, new BehaviourDefinitions.KillMe(1000001, BehaviourDefinitions.KillMe.FallDeath, new Hashtable
        {
            {"DropSFX","PitfallDropManSFX"}
        }));
		AddBehaviour(BehaviourDefinitions.Type.KillMeBearTrap, new BehaviourDefinitions.KillMe(1000002, BehaviourDefinitions.KillMe.BearTrap, new Hashtable
		{
			{"SFX","enemydeathSFX"},
		}));
		AddBehaviour(BehaviourDefinitions.Type.KillMePop, new BehaviourDefinitions.KillMe(1000003, BehaviourDefinitions.KillMe.Pop, new Hashtable
        {
			{"SFX","enemydeathSFX"},
		}));
		
		
		AddBehaviour(BehaviourDefinitions.Type.KillMeBlastOff, new BehaviourDefinitions.KillMe(1000004, BehaviourDefinitions.KillMe.BlastOff, new Hashtable
		{
			{"SFX","WilhelmScreamSFX"},
		}));
		
		// base.Start runs only after the whole behaviour set is registered.
		base.Start();
	}
	public override string ModelResource
	{
		get {
			return "NativeWalker";
		}
	}
}
