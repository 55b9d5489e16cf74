/*
 * Level hazard that emits an alarm sound ring when a player is inside its box trigger, or
 * something is thrown at it, while the alarm is on. SetData registers it under its id, sizes the
 * trigger to the wire length and starts its animation. While that animation plays, Update copies
 * the public LaserOn and ActivateAlarm flags into internal state. EnvironmentPass adds posts at
 * both ends, and a Hulk kill breaks the wire into color smashes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LG_V3;
using UnityEngine;

public class TripWire : MonoBehaviour, iRecieveThrows, IHaveID, iEnvironmentPass, iKillable
{
    public int I_ID { get; private set; }
    public bool LaserOn;
    public bool ActivateAlarm;
    /// <summary>
    /// -1 means no override; any other value sets the start time of the Animation's current clip in
    /// Start.
    /// </summary>
    public float OverrideOffset = -1;

    private bool _InternalAlarm;
    private bool _InternalLaserOn;
    public GameObject BoxCollider, Laser, Left, Right;

    /// <summary>
    /// Holds the player currently inside the trigger, so an alarm that switches on during the stay
    /// can fire at once.
    /// </summary>
    Player p;
    /// <summary>
    /// Set only by SetData, and EnvironmentPass uses it to place the posts, so SetData has to run
    /// first.
    /// </summary>
    float length;

    private static AnimationClip _Default;

    public static AnimationClip Default
    {
        get
        {
            if (!_Default)
            {
                _Default = Resources.Load<AnimationClip>("Animation/Tripwire/Sequence1");
            }

            return _Default;
        }
    }

    public Animation anim
    {
        get
        {
            if (!_anim)
            {
                _anim = GetComponent<Animation>();
            }

            return _anim;
        }
    }
    public Animation _anim;

    void Start()
    {
        if (OverrideOffset != -1)
        {
            anim[anim.clip.name].time = OverrideOffset;
        }
        var subscriber = BoxCollider.Subscriber();
        subscriber.Event_OnTriggerEnter += TriggerEnter;
        subscriber.Event_OnTriggerExit += TriggerExit;
        // The subscriber forwards the child collider's trigger events here, and the collider is
        // put in trigger mode so it reports overlaps.
        BoxCollider.GetComponent<BoxCollider>().isTrigger = true;
    }

    public void OnDestroy()
    {
        LevelGenerator.CurrentLevelData.RegisteredObjects.Remove(I_ID);
    }

    public void TriggerEnter(Collider other)
    {
        p = other.gameObject.GetComponent<Player>();
        // A player entering sets off the alarm only if it is already on; otherwise Update fires it
        // when the alarm switches on while p is still set.
        if (p && _InternalAlarm)
        {
            Trigger(p);
        }
    }

    public void TriggerExit(Collider other)
    {
        Player plyr = other.gameObject.GetComponent<Player>();
        if (plyr)
        {
            p = null;
        }
    }

    public void SetData(IDictionary d)
    {
        I_ID = int.Parse(d["I_id"].ToString());
        LevelGenerator.CurrentLevelData.RegisteredObjects.Add(I_ID, this);

        // Default length is 8. The trigger is centered half a length back on local Z and scaled by
        // length/4, so 8 gives a center of -4 and a Z scale of 2.
        length = 8;
        if (d.Contains("l"))
        {
            length = float.Parse(d["l"].ToString());
        }
        BoxCollider.transform.localPosition = new Vector3(0, 1.105095f, -(length / 2));
        BoxCollider.transform.localScale = new Vector3(1, 1, length / 4);

        AnimationClip ac;
        if (d.Contains("a"))
        {
            // Key "a" names a clip under Resources/Animation/Tripwire; without it the shared
            // Sequence1 clip is used.
            ac = Resources.Load<AnimationClip>("Animation/Tripwire/" + d["a"].ToString());
        }
        else
        {
            ac = Default;
        }
        anim.AddClip(ac, ac.name);

        float offset = 0f;
        if (d.Contains("o"))
        {
            offset = float.Parse(d["o"].ToString());
        }
        // Key "o" sets the start time in the clip in seconds, so wires that share a clip can run
        // out of phase.
        anim[ac.name].time = offset;

        anim.clip = ac;
        anim.Play();
        // Sampling and then calling Update right away apply the clip's starting pose and sync the
        // laser and alarm before the next frame.
        anim.Sample();
        Update();
    }

    void Update()
    {
        // Only changes are acted on, so SetActive and Trigger run once per transition, not every
        // frame.
        if (anim.isPlaying)
        {
            if (_InternalLaserOn != LaserOn)
            {
                _InternalLaserOn = LaserOn;
                Laser.SetActive(_InternalLaserOn);
            }

            if (_InternalAlarm != ActivateAlarm)
            {
                _InternalAlarm = ActivateAlarm;
                if (_InternalAlarm)
                {
                    if (p)
                        Trigger(p);
                }
            }

        }
    }

    public void ObjectThrown(iCollectable sent, Vector3 collisionPoint)
    {
        if (_InternalAlarm)
        {
            Trigger(null);
        }
    }

    void Trigger(Player p)
    {
        // Emits a TripWire sound ring of radius 35 just above the wire.
        CreateAudioRing.CreateRingWithRadius(35, transform.position + (Vector3.up * 0.1f), true, SoundType.TripWire, 200);
    }

    void Break()
    {
        // Removes the wire from level data and counts a destroyed hazard before spawning debris at
        // each post.
        LevelGenerator.CurrentLevelData.RemoveData(I_ID);
        PassiveData.Instance.hazardsDestroyed++;

        if (Left)
        {
            var g = AssetCatalog.Instantiate("ColorSmash", Left.transform.position, Quaternion.identity);
            var m = g.GetComponent<ParticleSystemMeshEmitter>();
            if (m != null)
            {
                m.prefabs = SmashablePrefabLink.LookupPieces("Item");
                m.prefabColors = SmashableColorLink.LookupLink("Cage5");
                m.transform.forward = Vector3.up;
            }
        }

        if (Right)
        {
            var g = AssetCatalog.Instantiate("ColorSmash", Right.transform.position, Quaternion.identity);
            var m = g.GetComponent<ParticleSystemMeshEmitter>();
            if (m != null)
            {
                m.prefabs = SmashablePrefabLink.LookupPieces("Item");
                m.prefabColors = SmashableColorLink.LookupLink("Cage5");
                m.transform.forward = Vector3.up;
            }
        }

        Destroy(this.gameObject);

    }

    public IEnumerator EnvironmentPass(string LandID, IDictionary Data)
    {
        // Loads this land's post prefab asynchronously; if it is missing, no posts are made and
        // Break spawns no debris.
        ResourceRequest rr = Resources.LoadAsync<GameObject>("Prefabs/Hazards/" + LandID + "/TripWire");
        yield return rr;

        if (!rr.asset)
        {
            yield break;
        }

        Left = (GameObject)Instantiate(rr.asset);
        Left.transform.parent = transform;
        Left.name = "Left";
        Left.transform.localEulerAngles = new Vector3(0, 0, 0);
        Left.transform.localPosition = new Vector3(0, 0, -length / 2);

        Right = (GameObject)Instantiate(rr.asset);
        Right.transform.parent = transform;
        Right.name = "Right";
        Right.transform.localEulerAngles = new Vector3(0, -180, 0);
        Right.transform.localPosition = new Vector3(0, 0, length / 2);

    }

    public bool CanBeKilledBySource(CauseOfDeath cod)
    {
        return cod == CauseOfDeath.Hulk;
    }

    public void Kill(CauseOfDeath cod, Vector3 pos)
    {
        if (cod == CauseOfDeath.Hulk)
            Break();
    }

    private void OnEnable()
    {
        // Subscribes as killable once per enable, and keeps the node so OnDisable can remove
        // exactly this entry.
        if (ThisNode == null)
        {
            ThisNode = LevelController.Subscribe<iKillable>(this);
        }
    }

    private void OnDisable()
    {
        if (ThisNode != null)
        {
            LevelController.Unsubscribe<iKillable>(ThisNode);
            ThisNode = null;
        }
    }

    private LinkedListNode<object> ThisNode;

    Transform iKillable.transform
    {
        get { return transform; }
    }


    GameObject IHaveID.gameObject
    {
        get { return gameObject; }
    }
}
