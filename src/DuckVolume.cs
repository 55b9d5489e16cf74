/*
 * Defines trigger volumes where the player can duck, kept in a static list of enabled volumes.
 * Entering a volume registers it with that player. Leaving it, or disabling it, removes it.
 * SnapPosition gives a ground position and outward normal next to the volume.
 */
using UnityEngine;
using System.Collections.Generic;

public class DuckVolume : MonoBehaviour, iTrigger
{
    public static List<DuckVolume> Volumes = new List<DuckVolume>();
    /// <summary>
    /// The one player the volume last registered with; a new entering player replaces it.
    /// </summary>
    Player Subbed;
    BoxCollider Collider;

    void Start()
    {
        Collider = this.GetComponent<BoxCollider>();
    }

    public bool Contains(Vector3 pos)
    {
        // Uses the collider cached in Start, so it must not be called before Start runs.
        return Collider.bounds.Contains(pos);
    }

    void OnEnable()
    {
        Volumes.Add(this);
    }

    void OnDisable()
    {
        Volumes.Remove(this);

        if (Subbed)
        {
            Subbed.RemoveDuck(this);
        }
    }

    public SnapPoint SnapPosition(Vector3 Ppos)
    {
        var nPos = Ppos;
        Vector3 n = Vector3.zero;

        var bPos = this.transform.position + new Vector3(2, 0, 2);


        var MaxNP_Distance = 2.5f;
        var ShortestDis = 4f;
        var nP_ShortestDis = 4f;
        var resultops = Vector3.zero;

        // Per axis: a player 2.5 or more below the reference point gets a normal of -1, and 4 or
        // more below is clamped to reference-4 (the same holds above). Example: reference x=10,
        // player x=5 gives normal -1 and x=6, while player x=7 gives normal -1 and keeps x=7.
        for (int i = 0; i < 3; i++)
        {
            var distA = (bPos[i] - ShortestDis) - Ppos[i];
            var distB = (bPos[i] + ShortestDis) - Ppos[i];

            var distC = (bPos[i] - MaxNP_Distance) - Ppos[i];
            var distD = (bPos[i] + MaxNP_Distance) - Ppos[i];

            if(distC >= 0)
            {
                n[i] -= 1;

                if(distA >= 0)
                {
                    nPos[i] = bPos[i] - nP_ShortestDis;
                }
            }
            else if(distD <= 0)
            {
                n[i] += 1;

                if (distB <= 0)
                {
                    nPos[i] = bPos[i] + nP_ShortestDis;
                }
            }

            distA = Mathf.Abs(distA);
            distB = Mathf.Abs(distB);
            resultops[i] = (distA < distB) ? -distA : distB;
        }

        nPos.y = 0;
        // Normalizing turns a corner case such as (-1,0,-1) into a diagonal unit normal.
        n.Normalize();

        return new SnapPoint(nPos, n);
    }

    public void TriggerExit(Collider c)
    {
        Player p = c.gameObject.GetComponent<Player>();

        // Only the player this volume registered is removed, so other players leaving have no
        // effect.
        if (p == Subbed)
        {
            if (Subbed)
            {
                Subbed.RemoveDuck(this);
            }
        }
    }

    public void TriggerEnter(Collider c)
    {
        Player p = c.gameObject.GetComponent<Player>();

        if (p)
        {
            if (Subbed)
            {
                Subbed.RemoveDuck(this);
            }

            Subbed = p;

            if (Subbed)
            {
                Subbed.AddDuck(this);
            }
        }
    }
    
    public struct SnapPoint
    {
        public Vector3 position;
        public Vector3 normal;

        public SnapPoint(Vector3 pos, Vector3 norm)
        {
            position = pos;
            normal = norm;
        }
    }
}
