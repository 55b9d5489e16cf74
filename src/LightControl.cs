/*
 * Enables its Light at Start only when LightType includes the flag for the level's night or day
 * setting; Continuous holds both flags, so the light stays on either way.
 */
using UnityEngine;

public class LightControl : MonoBehaviour {

    [System.Flags]
    public enum LightSourceTime
    {
        Day         = 1 << 0,
        Night       = 1 << 1,
        Continuous  = Day | Night
    }

    public LightSourceTime LightType = LightSourceTime.Continuous;

	// Use this for initialization
	void Start () {
        Light L = GetComponent<Light>();
        if (L)
        {
            if(QuickGenerate.LevelInfo.isNight)
            {
                L.enabled = ((LightType & LightSourceTime.Night) == LightSourceTime.Night);
            }
            else
            {
                L.enabled = ((LightType & LightSourceTime.Day) == LightSourceTime.Day);
            }
        }
	}
}
