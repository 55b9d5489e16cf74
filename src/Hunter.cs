/*
 * Configures the Hunter chaser by registering its behaviours in Start and then calling base.Start.
 * Compared with NativeWalker, it has separate seek and chase speeds and wraps its noise reaction
 * with two sound names. It takes reports at SeekSpeed and registers KillPlayerBase.
 */
using System;
using System.Collections;
using UnityEngine;

public class Hunter : AIChaser
{
	/// <summary>
	/// These speeds are copied into the behaviours once, in Start; later edits do not reach
	/// behaviours that are already built.
	/// </summary>
	public float PatrolSpeed = 2f;
	public float SeekSpeed = 2f;
	public float ChaseSpeed = 5f;

	public override void Start()
	{
		AddBehaviour(BehaviourDefinitions.Type.FacePatrolDirection, new BehaviourDefinitions.RotateToDirection(1));
		// All three MovetoTarget behaviours here pass -1f as the third argument, where Dog passes
		// a value derived from IdleToSeekPressure.
		AddBehaviour(BehaviourDefinitions.Type.PatrolToTarget, new BehaviourDefinitions.MovetoTarget(2, this.PatrolSpeed, -1f));
		AddBehaviour(BehaviourDefinitions.Type.StateChangeToIdle, new BehaviourDefinitions.SetAnimTrigger(501, "DoHuh"));
		AddBehaviour(BehaviourDefinitions.Type.SeeRunner, new BehaviourDefinitions.SetAnimTrigger(502, "Startled"));
		AddBehaviour(BehaviourDefinitions.Type.SeekTarget, new BehaviourDefinitions.MovetoTarget(1000, this.SeekSpeed, -1f));
		// Only the AddSFXTo wrapper is registered for HearAudio. It carries the audio ring
		// together with the "Anim" string and both Huh sound names.
		AddBehaviour(BehaviourDefinitions.Type.HearAudio, 
            new BehaviourDefinitions.AddSFXTo(
		    new BehaviourDefinitions.RecieveAudioRing(1100, 1f, true, "NoiseReact"),
            "Anim",
            new string[]
			{
				"HunterHuh1SFX",
				"HunterHuh2SFX"
			}));
		// This passes SeekSpeed, not ChaseSpeed, to the report behaviour.
		AddBehaviour(BehaviourDefinitions.Type.ReportFromNative, new BehaviourDefinitions.RecieveReport(1600, this.SeekSpeed));
		AddBehaviour(BehaviourDefinitions.Type.ChaseTarget, new BehaviourDefinitions.MovetoTarget(2000, this.ChaseSpeed, -1f));
		AddBehaviour(BehaviourDefinitions.Type.HearAudioInChase, new BehaviourDefinitions.RecieveAudioRing(2100, 1f, true, string.Empty));
		AddBehaviour(BehaviourDefinitions.Type.DecoyAudio, new BehaviourDefinitions.RecieveAudioRing(2200, 1f, true, "StateChangeChase"));
		// The cower condition holds only while this hunter is chasing and the player is hulking.
		// NativeWalker's version leaves out the hulking test.
		AddBehaviour(BehaviourDefinitions.Type.CanSeeHulk, new BehaviourDefinitions.Cower(4000, () => {
            return State == GenericStateAI.Chasing && Player.Instance.IsHulking;
        }, true));
        AddBehaviour(BehaviourDefinitions.Type.RecieveStun, new BehaviourDefinitions.Stun(4100));
        AddBehaviour(BehaviourDefinitions.Type.KillPlayer, new BehaviourDefinitions.KillPlayerBase(10000));
        AddBehaviour(BehaviourDefinitions.Type.KillMe, new BehaviourDefinitions.KillMe(1000000, null, new Hashtable
		{
			{
				"SFX",
				"enemydeathSFX"
			}
		}));
		// The fall-death table carries P1 and DropSFX but no SFX key. Every other KillMe table in
		// this file sets SFX.
		AddBehaviour(BehaviourDefinitions.Type.KillMeFallDeath, new BehaviourDefinitions.KillMe(1000001, BehaviourDefinitions.KillMe.FallDeath, new Hashtable
		{
			{
				"P1",
				"Enemydeath02"
			},
			{
				"DropSFX",
				"PitfallDropManSFX"
			}
		}));
		AddBehaviour(BehaviourDefinitions.Type.KillMeBearTrap, new BehaviourDefinitions.KillMe(1000002, BehaviourDefinitions.KillMe.BearTrap, new Hashtable
		{
			{
				"P1",
				"Enemydeath02"
			},
			{
				"SFX",
				"enemydeathSFX"
			}
		}));
		AddBehaviour(BehaviourDefinitions.Type.KillMePop, new BehaviourDefinitions.KillMe(1000003, BehaviourDefinitions.KillMe.Pop, new Hashtable
		{
			{
				"P1",
				"Enemydeath02"
			},
			{
				"SFX",
				"enemydeathSFX"
			}
		}));
		AddBehaviour(BehaviourDefinitions.Type.KillMeBlastOff, new BehaviourDefinitions.KillMe(1000004, BehaviourDefinitions.KillMe.BlastOff, new Hashtable
		{
			{
				"P1",
				"Enemydeath02"
			},
			{
				"SFX",
				"enemydeathSFX"
			}
		}));
		base.Start();
	}
	public override string ModelResource
	{
		get
		{
			return "Hunter";
		}
	}
}
