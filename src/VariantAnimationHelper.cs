/*
 * Picks a weighted random variant when an animator state starts a new loop, or on entry if
 * CheckOnStateEnter is set, and writes its blend tree value to a float parameter.
 */
using UnityEngine;

public class VariantAnimationHelper : StateMachineBehaviour {

	[System.Serializable]
	public struct VariantLookup
	{
		public int blendTreeLookup;
		public float switchOdds;
	}

	public bool CheckOnStateEnter;
	public string variableLookup;
	int vLookup = -1;
	float last;

	public VariantLookup[] variantLookup = new VariantLookup[]{new VariantLookup(){blendTreeLookup = 0, switchOdds=1}};
	
	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// The integer part of normalizedTime changes once per completed loop, so this fires at
		// each loop boundary.
		if((int)last != (int)stateInfo.normalizedTime)
		{
			UpdateVariant(animator);
		}
		last = stateInfo.normalizedTime;
		base.OnStateUpdate (animator, stateInfo, layerIndex);
	}
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if(vLookup == -1)
		{
			// The parameter hash is computed on the first enter and reused, and UpdateVariant
			// relies on it being set.
			vLookup = Animator.StringToHash(variableLookup);
		}
		last = stateInfo.normalizedTime;
		if(CheckOnStateEnter)
		{
			UpdateVariant(animator);
		}
		base.OnStateEnter (animator, stateInfo, layerIndex);
	}

	public void UpdateVariant(Animator animator)
	{
		if(variantLookup.Length > 1)
		{
			float random = 0.0f;
			float cumulativeOdds = 0.0f;
			float switchOdds = 0.0f;
			for(int i = 0; i < variantLookup.Length; i++)
			{
				switchOdds += variantLookup[i].switchOdds;
			}
			// For odds {1, 3} the total is 4, so a roll of 2.5 passes cumulative 1 and stops at 4,
			// choosing the second entry.
			random = Random.Range(0, switchOdds);
			for(int i = 0; i < variantLookup.Length; i++)
			{
				cumulativeOdds += variantLookup[i].switchOdds;
				if(cumulativeOdds >= random)
				{
					animator.SetFloat(vLookup, (float)variantLookup[i].blendTreeLookup);
					break;
				}
			}
		}
	}
}
