/*
 * Sets up a chasing enemy by registering a fixed set of behaviours on the AIChaser base when Start
 * runs. These cover patrol, seek, chase, reactions to a hulking player, stun, killing the player
 * and five kinds of death. The movement behaviours take their speeds from the public fields. The
 * two hulk reactions share one condition on the current state and the player. The base Start runs
 * only after every behaviour has been added.
 */
using UnityEngine;
using System.Collections;

public class Trooper : AIChaser {

	
	/// <summary>
	/// These speeds are read once, in Start. Floats are passed by value, so changing them later
	/// leaves the registered behaviours unchanged.
	/// </summary>
	public float PatrolSpeed = 2f;
	
	public float SeekSpeed	= 2.0f;
	public float ChaseSpeed	= 5.0f;	
	
	public Trooper ()
	{
	
	}
	public override void Start ()
	{
		// Assigned before base.Start, so they are already in place when it runs.
		BoneDropLevelStep = 1;
		BoneDropPower = 1.2f;
		
		AddBehaviour(BehaviourDefinitions.Type.FacePatrolDirection, new BehaviourDefinitions.RotateToDirection(1));
		AddBehaviour(BehaviourDefinitions.Type.PatrolToTarget, new BehaviourDefinitions.MovetoTarget(2, PatrolSpeed, -1f));
		AddBehaviour(BehaviourDefinitions.Type.StateChangeToIdle, new BehaviourDefinitions.SetAnimTrigger( 501, "StateChangeIdle" ));
		AddBehaviour(BehaviourDefinitions.Type.SeeRunner, new BehaviourDefinitions.SetAnimTrigger( 502, "Startled" ));
		
		AddBehaviour(BehaviourDefinitions.Type.SeekTarget, new BehaviourDefinitions.MovetoTarget(1000, SeekSpeed, -1f));
		// The audio reaction is wrapped together with the "Anim" argument and the four chatter
		// clip names.
		AddBehaviour(BehaviourDefinitions.Type.HearAudio, new BehaviourDefinitions.AddSFXTo(new BehaviourDefinitions.RecieveAudioRing(1100, 1, true, "NoiseReact"),	"Anim", new string[]{
			"SOCKSChatter1SFX", "SOCKSChatter2SFX", "SOCKSChatter3SFX", "SOCKSChatter4SFX" }));
		AddBehaviour(BehaviourDefinitions.Type.ReportFromNative, new BehaviourDefinitions.RecieveReport(1600, SeekSpeed));
		
		
		AddBehaviour(BehaviourDefinitions.Type.ChaseTarget, new BehaviourDefinitions.MovetoTarget(2000, ChaseSpeed, -1f));
		AddBehaviour(BehaviourDefinitions.Type.HearAudioInChase, new BehaviourDefinitions.RecieveAudioRing(2001, 1, true, string.Empty));
		AddBehaviour(BehaviourDefinitions.Type.ReportFromHeli, new BehaviourDefinitions.RecieveReport(2100, ChaseSpeed));
		
		AddBehaviour(BehaviourDefinitions.Type.DecoyAudio, new BehaviourDefinitions.RecieveAudioRing(2200, 1, true, "StateChangeChase"));
		
		// Both CanSeeHulk entries use the same lambda, which is checked each time it is called.
		// They apply only while this trooper is Chasing and the player is hulking. Cower gets true
		// and Charge gets ChaseSpeed.
		AddBehaviour(BehaviourDefinitions.Type.CanSeeHulk, new BehaviourDefinitions.Cower(4000, 
							() => State == AIBase.GenericStateAI.Chasing && Player.Instance.IsHulking, true)); 
		AddBehaviour(BehaviourDefinitions.Type.CanSeeHulk, new BehaviourDefinitions.Charge(4000, 
			() => State == AIBase.GenericStateAI.Chasing && Player.Instance.IsHulking, ChaseSpeed)); 

		AddBehaviour(BehaviourDefinitions.Type.RecieveStun, new BehaviourDefinitions.Stun(4100));
		
		AddBehaviour(BehaviourDefinitions.Type.KillPlayer, new BehaviourDefinitions.KillPlayerBase(10000));		
		
		// Each KillMe takes a handler, null here for spikes and named static members for the
		// others. It also takes a Hashtable of sound and effect resource names keyed by "SFX",
		// "DropSFX" or "P1".
		AddBehaviour(BehaviourDefinitions.Type.KillMeOnSpikes, new BehaviourDefinitions.KillMe(
			1000000,
			null,
			new System.Collections.Hashtable() {
				{"SFX", "enemydeathSFX"}
		}));
		
		AddBehaviour(BehaviourDefinitions.Type.KillMeOnPitFall, new BehaviourDefinitions.KillMe(
			1000001,
			BehaviourDefinitions.KillMe.FallDeath,
			new System.Collections.Hashtable() {
				{"DropSFX", "PitfallDropManSFX"}
		}));
		
		AddBehaviour(BehaviourDefinitions.Type.KillMeOnBearTrap, new BehaviourDefinitions.KillMe(
			1000002,
			BehaviourDefinitions.KillMe.BearTrap,
			new System.Collections.Hashtable() {
				{"P1", "Enemydeath01"},
				{"SFX", "enemydeathSFX"}
		}));
		
		AddBehaviour(BehaviourDefinitions.Type.KillMeOnBallFall, new BehaviourDefinitions.KillMe(
			1000003,
			BehaviourDefinitions.KillMe.Pop,
			new System.Collections.Hashtable() {
				{"P1", "Enemydeath01"},
				{"SFX", "enemydeathSFX"}
		}));
				
		AddBehaviour(BehaviourDefinitions.Type.KillMeOnSpin, new BehaviourDefinitions.KillMe(
			1000004,
			BehaviourDefinitions.KillMe.BlastOff,
			new System.Collections.Hashtable() {
				{"P1", "Enemydeath01"},
				{"SFX", "enemydeathSFX"}
		}));
		
		// Called last, after every behaviour is registered.
		base.Start ();
	}
	/// <summary>
	/// Fixed model resource name for this enemy type.
	/// </summary>
	public override string ModelResource { get {return "FootSoldier";}}
}
