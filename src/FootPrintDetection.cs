/*
 * Footprint that stays registered as detectable with the level controller while enabled and
 * destroys itself after fullLife seconds of AI time.
 */
using UnityEngine;


public class FootPrintDetection:MonoBehaviour, iDetectable
{
    public float lifeTime;
    private bool IsSubbed;
    public float fullLife = 10;
    void Update()
    {
        lifeTime += TimeController.DeltaTime(TimeController.AI);
        if (lifeTime > fullLife)
        {
            Destroy(gameObject);
        }
    }

    void OnEnable()
    {
        SubscribeDetectable();
    }

    void OnDisable()
    {
        UnsubscribeDetectable();
    }

    #region iDetectable Implementation


    /// <summary>
    /// Once expired it returns null, so readers going through this class treat the footprint as
    /// gone before Destroy takes effect.
    /// </summary>
    [HideInInspector]
    public new Transform transform
    {
        get
        {
            if (lifeTime > fullLife)
                return null;
            else
                return base.transform;
        }
    }

    public void SubscribeDetectable()
    {
        // IsSubbed prevents registering twice.
        if (IsSubbed)
            return;

        IsSubbed = true;
        LevelController.AutoSubscribe(this);
    }

    public void UnsubscribeDetectable()
    {

        if (!IsSubbed)
            return;

        IsSubbed = false;
        LevelController.AutoUnsubsribe(this);
    }

    GameObject iDetectable.gameObject
    {
        get { return base.gameObject; }
    }
    #endregion
}
