/*
 * Animator state behaviour that fires a named trigger over and over while its state is active. The
 * delay is drawn at random between delayMin and delayMax on each state entry and counted in game
 * time from TimeController.
 */
using UnityEngine;

public class DelayedAnimationTrigger : StateMachineBehaviour
{
    public string triggerName = "Wiggle";
    public float delayMin = 2f;
    public float delayMax = 2.5f;
    [SerializeField]
    private float currentTime;
    int triggerHash = -1;
    [SerializeField]
    float currentDelay = 1f;

    override public void OnStateEnter(Animator anim, AnimatorStateInfo stateInfo, int layer)
    {
        // The trigger name is hashed once and cached; -1 marks it as not yet hashed.
        if(triggerHash == -1)
        {
            triggerHash = Animator.StringToHash(triggerName);
        }

        currentDelay = Random.Range(delayMin, delayMax);
        currentTime = 0;
        base.OnStateEnter(anim, stateInfo, layer);
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        currentTime += TimeController.DeltaTime(TimeController.Game);
        if (currentTime >= currentDelay)
        {
            // Resetting keeps the same delay, so a 2.3 s draw fires every 2.3 s until the state is
            // entered again.
            currentTime = 0;
            animator.SetTrigger(triggerHash);
        }

        base.OnStateUpdate(animator, stateInfo, layerIndex);
    }
}
