/*
 * Walks a patrol route of nodes read from "p", either a list or a single node, optionally mirrored
 * back by "r". While idle the actor waits at each node facing its rotation, then sends
 * PatrolToTarget events toward the next one, wrapping at the end. While seeking or chasing,
 * passing near the current node advances the index, so the patrol picks up further along. Injected
 * behaviour can set a wait lockout, visual target, speed or rotation.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class AIPatrol : AIPather
{
    [HideInInspector]
    public int ModType = -1;

    int PathIndex;

    /// <summary>
    /// The nodes the chaser will go to.
    /// </summary>
    NodeInfo[] CachedNodes = new NodeInfo[0];

    float CurrentWaitTime = 0;

    Vector3 _VisualTarget;
    public Vector3 VisualTarget 
    {
        get
        {
            return _VisualTarget;
        }
        set
        {
            _VisualTarget = value;
            // Height always snaps to the pathing layer offset.
            _VisualTarget.y = DORBEDEX_Tools.GetLayerOffset(DORBEDEX_Tools.GroundLayer.Pathing);
        }
    }


    public override void Start()
    {
        // ModType 0 gets no target anchor or indicator; others report an initial Idle-to-current
        // state change once the indicator is claimed.
        if (ModType != 0)
        {
            AddAnchorData("Target", new GetVector3(() => { return VisualTarget; }), 0);
            StartCoroutine(IndicatorHelper.Claim("TargetingV2", this, () =>
            {
                UpdateIndicatorFill();
                if (OnStateChange != null)
                {
                    OnStateChange("Idle", State.ToString());
                }
            }));
        }
        
        base.Start();
    }

    public override void OnSetData(IDictionary dict)
    {
        if (dict.Contains("p"))
        {
            NodeInfo n;
            List<NodeInfo> A = new List<NodeInfo>();
            if (dict["p"] is IList)
            {
                var iList = dict["p"] as List<object>;

                for (int i = 0; i < iList.Count; i++)
                {
                    var val = (IDictionary)iList[i];
                    n = new NodeInfo();
                    n.FillData(val);
                    A.Add(n);
                }
            }
            else if (dict["p"] is IDictionary)
            {
                var val = (IDictionary)dict["p"];
                n = new NodeInfo();
                n.FillData(val);
                A.Add(n);
            }
            
            List<NodeInfo> TempNodes = new List<NodeInfo>(A);
            if (dict.Contains("r"))
            {
                if ((bool)dict["r"])
                {
                    // With r set, the route returns through its inner nodes, so A,B,C,D becomes
                    // A,B,C,D,C,B and the index wrap supplies the step back to A.
                    for (int i = A.Count - 2; i > 0; i--)
                    {
                        TempNodes.Add(A[i]);
                    }
                }
            }

            CachedNodes = TempNodes.ToArray();
            // The first wait is random between 0.1 and node 0's wait time.
            CurrentWaitTime = UnityEngine.Random.Range(0.1f, CachedNodes[0].WaitTime);
        }

        if (dict.Contains("mode"))
        {
            ModType = int.Parse(dict["mode"].ToString());
        }
    }


    public override void OnUpdate()
    {
        if (State == GenericStateAI.Idle)
        {
            // When the wait runs out on a route with more than one node, it advances; otherwise,
            // and on every waiting frame, it faces the node's rotation.
            if (CurrentWaitTime > 0)
            {
                CurrentWaitTime -= TimeController.DeltaTime(TimeController.AI);
                if (CurrentWaitTime <= 0 && CachedNodes.Length > 1)
                {
                    AdvancePatrol();
                }
                else
                {
                    RecieveEvent(BehaviourDefinitions.Type.FacePatrolDirection, new Vector3(0, CachedNodes[PathIndex].Rotation, 0), null);
                }
            }
            else if (PathIndex < CachedNodes.Length)
            {
                if (!IsAtTarget(CachedNodes[PathIndex].position))
                {
                    RecieveEvent(BehaviourDefinitions.Type.PatrolToTarget, CachedNodes[PathIndex].position, null);
                }
            }
            else if (!IsAtTarget(PathTarget))
            {
                RecieveEvent(BehaviourDefinitions.Type.PatrolToTarget, PathTarget, null);
            }
        }
        else
        {
            if (CachedNodes.Length > 0)
            {
                // While seeking or chasing, coming within 5 units of the current node advances the
                // index without an event, so the patrol resumes at the next node.
                if (Vector3.Distance(transform.position, CachedNodes[PathIndex].position) <= 5)
                    AdvancePatrol(false);
            }
        }

        base.OnUpdate();
    }

    public override void OnTargetReached()
    {
        base.OnTargetReached();
        if (State == GenericStateAI.Idle && PathIndex < CachedNodes.Length)
        {
            // A node with zero wait is passed through at once.
            CurrentWaitTime = CachedNodes[PathIndex].WaitTime;
            if (CurrentWaitTime == 0)
                AdvancePatrol();
        }
    }

    public override void InternalStateChange(GenericStateAI state)
    {
        base.InternalStateChange(state);
        if (state == GenericStateAI.Idle)
        {
            // Returning to Idle drops any wait so the patrol resumes straight away.
            CurrentWaitTime = 0;
        }
    }
	public override void InjectBehaviour(System.Collections.IDictionary Injection)
	{
		base.InjectBehaviour(Injection);
		if(Injection.Contains("Lockout"))
		{
			// Lockout reuses the wait timer, so for that time the actor faces its current node's
			// rotation.
			CurrentWaitTime = (float)Injection["Lockout"];
		}

		if(Injection.Contains("VT"))
		{
			VisualTarget = ((Vector3)Injection["VT"]);
		}

		if(Injection.Contains("Speed"))
		{
			speed = (float)Injection["Speed"];
		}

		if(Injection.Contains("Rotation"))
		{
			// Rotation turns one eased step per call at rate 5, yaw only; SetRotation below snaps
			// at once.
			float turningSpeed = 5;
			Quaternion rotation = transform.rotation;
			rotation = Quaternion.Slerp(rotation, Quaternion.Euler((Vector3)Injection["Rotation"]), turningSpeed * Time.deltaTime);
			Vector3 euler = rotation.eulerAngles;
			euler.z = 0;
			euler.x = 0;
			rotation = Quaternion.Euler(euler);

			transform.rotation = rotation;
		}

		if(Injection.Contains("SetRotation"))
		{
			Quaternion rotation = Quaternion.LookRotation((Vector3)Injection["SetRotation"]);
			Vector3 euler = rotation.eulerAngles;
			euler.z = 0;
			euler.x = 0;
			rotation = Quaternion.Euler(euler);
			transform.rotation = rotation;
		}
	}

    public void SetVisualTarget(Vector3 t)
    {
        // Ignored while LookingForTargets is off.
        if (!LookingForTargets)
        {
            return;
        }

        VisualTarget = t;
    }

    /// <summary>
    /// Wraps to node 0 past the end; DoEvent false moves the index without sending the actor there.
    /// </summary>
    void AdvancePatrol(bool DoEvent = true)
    {
        PathIndex++;
        if (PathIndex >= CachedNodes.Length)
        {
            PathIndex = 0;
        }
        if (DoEvent)
            RecieveEvent(BehaviourDefinitions.Type.PatrolToTarget, CachedNodes[PathIndex].position, null);
    }
}
