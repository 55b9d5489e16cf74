/*
 * Stores two editable arrays of animation curves, one for cage counts and one for zone counts.
 */
using UnityEngine;

public class GeneratorMetaData : MonoBehaviour
{
    public AnimationCurve[] CageCountCurves = new AnimationCurve[0];

    public AnimationCurve[] ZoneCountCurve = new AnimationCurve[0];
}
