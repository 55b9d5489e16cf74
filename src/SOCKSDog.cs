/*
 * Sets up a second hound on AISniffer with the same flags and behaviour set as Dog, entry for
 * entry and argument for argument. It differs only in the death sound used in every KillMe table
 * and in the model name it returns.
 */
using UnityEngine;
using System.Collections;

public class SOCKSDog : AISniffer
{
	/// <summary>
	/// The speeds are copied into the behaviours during Start, so runtime edits made afterwards do
	/// not change movement.
	/// </summary>
	public float PatrolSpeed = 2;
	public float SeekSpeed = 2;
	public float ChaseSpeed = 5;

	public override void Start()
	{
		DropsBones = false;
		HasExtraSpaceIfTarget = true;
		AddBehaviour(BehaviourDefinitions.Type.FacePatrolDirection, new BehaviourDefinitions.RotateToDirection(1));
		AddBehaviour(BehaviourDefinitions.Type.PatrolToTarget, new BehaviourDefinitions.MovetoTarget(2, PatrolSpeed));
		// Passing IdleToSeekPressure minus 0.001 keeps this value just under that threshold; 2
		// would give 1.999.
		AddBehaviour(BehaviourDefinitions.Type.FoundFootPrint, new BehaviourDefinitions.MovetoTarget(3, PatrolSpeed, IdleToSeekPressure-0.001f));
		AddBehaviour(BehaviourDefinitions.Type.StateChangeToIdle, new BehaviourDefinitions.SetAnimTrigger(501, "StateChangeIdle"));

		AddBehaviour(BehaviourDefinitions.Type.SeekTarget, new BehaviourDefinitions.MovetoTarget(1000, SeekSpeed));
		AddBehaviour(BehaviourDefinitions.Type.HearAudio, new BehaviourDefinitions.RecieveAudioRing(1100, 1.0f, true, "StateChangeSeek"));
		AddBehaviour(BehaviourDefinitions.Type.StateChangeToSeekFromIdle, new BehaviourDefinitions.SetAnimTrigger(1500, "StateChangeSeek"));

		AddBehaviour(BehaviourDefinitions.Type.ChaseTarget, new BehaviourDefinitions.MovetoTarget(2000, ChaseSpeed));
		AddBehaviour(BehaviourDefinitions.Type.StateChangeToChase, new BehaviourDefinitions.SetAnimTrigger(2001, "StateChangeChase"));
		AddBehaviour(BehaviourDefinitions.Type.HearAudioInChase, new BehaviourDefinitions.RecieveAudioRing(2100, 1.0f, true, string.Empty));
		AddBehaviour(BehaviourDefinitions.Type.DecoyAudio, new BehaviourDefinitions.RecieveAudioRing(2200, 1.0f, true, "StateChangeChase"));

		AddBehaviour(BehaviourDefinitions.Type.CanSeeHulk, new BehaviourDefinitions.Bark(4000, (BehaviourDefinitions.SubStateLock.GetBool)delegate()
		{
			// This requires both the Chasing state and a hulking player on the same frame.
			return this.State == GenericStateAI.Chasing && Player.Instance.IsHulking;
		}));
		AddBehaviour(BehaviourDefinitions.Type.RecieveStun, new BehaviourDefinitions.Stun(4100));
		
		// Every death table below uses DobermanWhineSFX. P1 is added only for the trap, pop and
		// blast-off deaths.
		AddBehaviour(BehaviourDefinitions.Type.KillMe, new BehaviourDefinitions.KillMe(1000000, null,
		new Hashtable()
		{
			{"SFX", "DobermanWhineSFX"}
		}));
		
		AddBehaviour(BehaviourDefinitions.Type.KillMeFallDeath, new BehaviourDefinitions.KillMe(1000001, BehaviourDefinitions.KillMe.FallDeath,
		new Hashtable()
		{
			{"SFX", "DobermanWhineSFX"}
		}));
		
		AddBehaviour(BehaviourDefinitions.Type.KillMeBearTrap, new BehaviourDefinitions.KillMe(1000002, BehaviourDefinitions.KillMe.BearTrap,
		new Hashtable()
		{
			{"P1", "Enemydeath03"},
			{"SFX", "DobermanWhineSFX"}	
		}));
		
		AddBehaviour(BehaviourDefinitions.Type.KillMePop, new BehaviourDefinitions.KillMe(1000003, BehaviourDefinitions.KillMe.Pop,
		new Hashtable()
		{
			{"P1", "Enemydeath03"},
			{"SFX", "DobermanWhineSFX"}	
		}));
		
		AddBehaviour(BehaviourDefinitions.Type.KillMeBlastOff, new BehaviourDefinitions.KillMe(1000004, BehaviourDefinitions.KillMe.BlastOff,
		new Hashtable()
		{
			{"P1", "Enemydeath03"},
			{"SFX", "DobermanWhineSFX"}	
		}));

		// This is called after all flags and behaviours are in place.
		base.Start();
	}

	public override string ModelResource
	{
		get {
			return "SOCKSHound";
		}
	}
}
