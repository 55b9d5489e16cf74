/*
 * Defines a helicopter chaser, set up through AddBehaviour calls before base.Start, and HeliCone,
 * which re-tilts its object toward the main camera's view every frame.
 */
using UnityEngine;

public class HeliCone : MonoBehaviour {
	void Update () {
        // Camera.main is null when no camera is tagged as main; the tilt is then skipped for that
        // frame.
        if (!Camera.main)
        {
            return;
        }
        Vector3 f = Camera.main.transform.forward;
        // The new up vector keeps the camera's horizontal heading with y fixed at 1; for example,
        // a forward of (0, -0.7, 0.7) gives an up of (0, 1, 0.7).
        transform.up = new Vector3(f.x, 1, f.z);
	}
}

public class Helicopter : AIChaser
{
	public float PatrolSpeed = 2;
	public float ReportSpeed = 2;
	
	public override void Start()
	{
		// Unlike Dog, Hunter and NativeWalker, this setup registers no KillMe behaviours. Its seek
		// also reuses PatrolSpeed.
		CanBeKilledByHulk = false;
		
		AddBehaviour(BehaviourDefinitions.Type.FacePatrolDirection, new BehaviourDefinitions.RotateToDirection(1));
		AddBehaviour(BehaviourDefinitions.Type.PatrolToTarget, new BehaviourDefinitions.MovetoTarget(2, PatrolSpeed));
		
		AddBehaviour(BehaviourDefinitions.Type.StateChangeToIdle, new BehaviourDefinitions.SetAnimTrigger(501, "DoHuh"));
		AddBehaviour(BehaviourDefinitions.Type.SeeRunner, new BehaviourDefinitions.SetAnimTrigger(502, "Startled"));
		
		AddBehaviour(BehaviourDefinitions.Type.SeekTarget, new BehaviourDefinitions.MovetoTarget(1000, PatrolSpeed));
		
		AddBehaviour(BehaviourDefinitions.Type.ChaseTarget, new BehaviourDefinitions.HelicopterChaseTarget(2000, ReportSpeed));
		
		AddBehaviour(BehaviourDefinitions.Type.DecoyAudio, new BehaviourDefinitions.RecieveAudioRing(2200, 1.0f, true, "StateChangeChase"));
		
		AddBehaviour(BehaviourDefinitions.Type.RecieveStun, new BehaviourDefinitions.Stun(4100));
		AudioManager.AttachSoundEffect("HelicopterLoopSFX", transform.position, this.transform, 60f);
		
		base.Start();
	}
	public override string ModelResource
	{
		get {
			return "Helicopter";
		}
	}
}
