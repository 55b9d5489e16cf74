/// <summary>
/// Holds three serializable tuning values: a scanner setting and two pressure thresholds.
/// </summary>
[System.Serializable]
public class NightModifications
{
    public float DecreaseWarningScanners;
    public float IdleToSeekPressure = -1f;
    public float SeekToChasePressure = -1f;
}
