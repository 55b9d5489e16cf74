/*
 * A throwable inventory item and its throw simulation. Selecting it starts a throw on the player;
 * ThrowItem then precomputes the arc with CreateLineData, spawns the prefab chosen by the level's
 * LandID and ResourceGO_ID, and hands both to a ThrowableAnim, which calls OnKill on landing.
 * Nested types carry the simulated result, and GetWithID rebuilds an item from a resource id.
 */
using UnityEngine;
using System.Collections.Generic;

public class Throwable : iCollectable {

	public Throwable () {
	}

    public bool AllowedToPickUp(EnemyIdentity i) {
        return false;
    }

    public void OnInventorySelect() {
        Player.Instance.BeginThrow(this);
    }


	public void PickPocket (Player p) {
	}


    int _ResourceID = 100;
    public class ThrowHitInfo {
        public List<VelocityChange> VelocityChanges = new List<VelocityChange>();

        public bool Cancel;
        public iRecieveThrows Collided;

        public float FinalTime;

        public Vector3 Destination;
    }

    public class VelocityChange {
        public Vector3 velocity;
        public Vector3 position;
        public float time;
    }




    /// <summary>
    /// Ids below 110 give a plain Throwable with that id, 110 gives SpecialGroup01, and anything
    /// above gives a default Throwable with id 100.
    /// </summary>
    public static Throwable GetWithID(int id) {
        if(id < 110) {
            Throwable t = new Throwable();
            t._ResourceID = id;
            return t;
        } else if(id == 110) {
            return new Throwable.SpecialGroup01();
        }


        return new Throwable();
    }





    /// <summary>
    /// The prefab index is the id minus 100, so id 103 loads prefab 3.
    /// </summary>
    public virtual int ResourceGO_ID { get { return ResourceID - 100; } }

    public virtual int ResourceID { get { return _ResourceID; } }

    public enum CollectableType {
        Throwable       = 1,
        Crystal         = 2,
        Critter         = 4,
        Bone            = 8,
        /// <summary>
        /// All combines Throwable, Crystal and Critter; Bone is not part of it.
        /// </summary>
        All             = Throwable | Crystal | Critter
    }

    public class SpecialGroup01 : Throwable {
        public SpecialGroup01() :base() {
        }

        public override int ResourceID {
            get {
                return 110;
            }
        }

        public override int ResourceGO_ID {
            get {
                // Random.Range with integers excludes the upper bound, so each read picks prefab
                // 2, 3 or 4.
                return Random.Range(2, 5);
            }
        }
    }

	public virtual void OnKill () {
		AssetCatalog.Instantiate("ThrownObject");
	}

    public virtual void OnKill(Vector3 pos) {
        Debug.Log("hi");
        // Spawns the debris effect at the landing point and, when it has a mesh emitter, fills the
        // emitter with the Rock pieces at start size 0.35.
        ParticleSystemMeshEmitter em = AssetCatalog.Instantiate("ThrownObject", pos).GetComponentInChildren<ParticleSystemMeshEmitter>();
        if (em) {
            em.prefabs = SmashablePrefabLink.LookupPieces("Rock");
            em.GetComponent<ParticleSystem>().startSize = 0.35f;
        }
    }

	public static void ThrowItem(Throwable item, Vector3 origin, Vector3 Destination) {
        // The target is flattened to ground height before the arc is computed.
        Destination.y = 0;

        //Holds the positions and the times they start
        ThrowHitInfo hitinfo = CreateLineData(origin, Destination);

        //Gets the base prefab for the object
        GameObject b = GameObject.Instantiate(Resources.Load<GameObject>(string.Format("Prefabs/Collectables/Throwables/{0}/{1}", LG_V3.LevelGenerator.CurrentLevelData.LandID, item.ResourceGO_ID)));
        if (b) {

            ThrowableAnim anim = b.AddComponent<ThrowableAnim>();
            anim.Thrown(hitinfo, item);
        }
	}

    public static ThrowHitInfo CreateLineData(Vector3 origin, Vector3 target) {
        List<Vector3> positions = new List<Vector3>();

        List<VelocityChange> velchange = new List<VelocityChange>();
        float MaxTime = 0.6f;
        // The launch velocity is what DORBEDEX_Tools.calculateBestThrowSpeed gives for a 0.6
        // second flight, the same cap later applied to FinalTime.
        Vector3 velocity = DORBEDEX_Tools.calculateBestThrowSpeed(origin, target, MaxTime);


        positions.Add(origin);
        velchange.Add(new VelocityChange() { velocity = velocity, position = origin, time = 0 });



        Vector3 LastPosition = origin;
        Vector3 CurrentPosition = origin;

        float dt = 0.025f;
        float CurrentTime = dt;
        bool KeepLooping = false;
        int ExtraLoops = -1;
        // Targets closer than 7 units are flagged Cancel from the start.
        bool Cancel = Vector3.Distance(origin, target) < 7;
        iRecieveThrows TopCollider = null;
        int ThrowableLayers = 1 << 21;
        RaycastHit rh;
        while (!KeepLooping) {
            CurrentPosition += velocity * dt + 0.5f * DORBEDEX_Tools.a * dt * dt;

            CurrentTime += dt;

            Vector3 dist = CurrentPosition - LastPosition;
            float distF = dist.magnitude;
            

            // After a throw receiver is hit, raycasting stops and the arc runs exactly three more
            // 0.025 steps before ending.
            if (ExtraLoops > 0) {
                ExtraLoops--;
                KeepLooping = ExtraLoops == 0;
            } else
            if (Physics.Raycast(LastPosition, dist.normalized, out rh, distF, ThrowableLayers)) {
                iRecieveThrows other = (rh.collider.gameObject.GetInterface<iRecieveThrows>() as iRecieveThrows);
                if (other != null) {
                    ExtraLoops = 3;
                    TopCollider = other;
                } else if(rh.collider.gameObject.layer == 15) {
                    Cancel = true;
                } else {
                    KeepLooping = true;
                    positions[positions.Count - 1] = rh.point;
                    CurrentPosition = rh.point;
                }
            }

            //Is positioned below the ground?
            KeepLooping =KeepLooping || CurrentPosition.y <= 0;

            LastPosition = CurrentPosition;
            if (!KeepLooping) {
                positions.Add(LastPosition);
            }
            
            velocity += DORBEDEX_Tools.a * dt;
        }


        if(CurrentTime > MaxTime) {
            CurrentTime = MaxTime;
        }

        // The result holds only two velocity changes, launch and end, and its Destination is
        // always the requested target rather than where the arc stopped.
        velchange.Add(new VelocityChange() { velocity = velocity, position = LastPosition, time = CurrentTime });

        ThrowHitInfo info = new ThrowHitInfo() {
            VelocityChanges = velchange,
            FinalTime = CurrentTime,
            Cancel = Cancel,
            Collided = TopCollider,
            Destination = target,
        };

        return info;
    }
}
