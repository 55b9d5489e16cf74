/*
 * Listens for whistles and answers each one with an audio ring centred on itself and sized by its
 * radius. SetData reads the ID and an optional radius and registers the object in the current
 * level data until OnDestroy removes it. A three-second cooldown, counted down in AI time, sets
 * the flag passed with each ring.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LG_V3;

public class AudioSatelite : Destoryable, IHaveID, iCanHear
{
    public Transform Ring;
    float _Radius = 60f;
    float CD;
    float MaxCD = 3f;
    public override void Start()
    {
        base.Start();
        // The net scale works out to radius over largeRingDefaultSize, using the radius as it
        // stands when Start runs.
        var n = _Radius / CreateAudioRing.largeRingDefaultSize * .5f;
        Ring.localScale = Vector3.one * n * 2f;
    }
    public override void OnEnable()
    {
        LevelController.AutoSubscribe(this);
        base.OnEnable();
    }
    public override void OnDisable()
    {
        LevelController.AutoUnsubsribe(this);
        base.OnDisable();
    }
    public void OnDestroy()
    {
        LevelGenerator.CurrentLevelData.RegisteredObjects.Remove(I_ID);
    }
    void Update()
    {
        if(CD >0)
        {
            CD -= TimeController.DeltaTime(TimeController.AI);
        }
    }
    #region IHaveID Properties
    public int I_ID
    {
        get;
        private set;
    }
    public void SetData(System.Collections.IDictionary Data)
    {
        I_ID = int.Parse(Data["I_id"].ToString());
        LevelGenerator.CurrentLevelData.RegisteredObjects.Add(I_ID, this);
        if (Data.Contains("R"))
            _Radius = float.Parse(Data["R"].ToString());
    }
    #endregion
    public float RecievingRadius
    {
        get { return _Radius; }
    }

    public void RecieveWhistle(Vector3 position, float power, SoundType sType)
    {
        // A ring is made for every whistle; the flag is true only once the cooldown has run out.
        CreateAudioRing.CreateRingWithRadius(_Radius, transform.position, position, CD <= 0, SoundType.TripWire, 200, this);
        // The cooldown restarts only from zero, so whistles during the cooldown do not extend it.
        if (CD <= 0)
            CD = MaxCD;
    }


    public void AudioStun(Vector3 position, float killRadius, float time)
    {
    }

    Transform iCanHear.transform
    {
        get { return transform; }
    }


    GameObject IHaveID.gameObject
    {
        get { return gameObject; }
    }
}
