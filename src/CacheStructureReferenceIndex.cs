/*
 * Indexes the parts of one cache variant prefab for CacheStructure. Its spawns array supplies
 * arrangements during generation, FindInstances locates the roof holder and spawn area by name,
 * and Fade tints every roof piece. DestroyStruct removes or detaches parts when the cache is
 * smashed. Start gathers the roof pieces that Fade works on, so Fade depends on Start having run.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class CacheStructureReferenceIndex : MonoBehaviour
{
    CacheStructure myCache;
    //colliders
    public BoxCollider spawnArea;
    public BoxCollider enterTrigger;
    public BoxCollider hulkTrigger;

    //transforms
    public GameObject topHalfHolder;
    public GameObject[] DestroyOnHulk;
    public GameObject[] SeperateOnHulk;

    //cache spawn arrangements
    public CacheStructure.CacheSpawn[] spawns;

    //mesh vars dynamically set
    [SerializeField]
    Material[] topMats;
    public GameObject HideOnEnter;

    VertexColorSub[] Roofs;

    void Start()
    {
        myCache = GetComponentInParent<CacheStructure>();
        // Roof pieces include inactive children; the material list keeps each distinct material
        // once.
        Roofs = topHalfHolder.GetComponentsInChildren<VertexColorSub>(true);
        if (topHalfHolder != null)
        {
            MeshRenderer[] mr = topHalfHolder.GetComponentsInChildren<MeshRenderer>();
            List<Material> mats = new List<Material>();
            foreach (MeshRenderer m in mr)
            {
                foreach (Material t in m.materials)
                {
                    if (!mats.Contains(t))
                    {
                        mats.Add(t);
                    }
                }
            }
            topMats = mats.ToArray();
        }
    }

    //populate variables on the fly
    public void FindInstances()
    {
        // If "HideMe" is missing, topHalfHolder becomes null; if "SpawnArea" is missing, spawnArea
        // keeps its previous value.
        topHalfHolder = FindObject("HideMe");
        GameObject sArea = FindObject("SpawnArea");
        if (sArea)
            spawnArea = sArea.GetComponent<BoxCollider>();
    }

    //Search for transform instances
    //Search for object in all children
    GameObject FindObject(string name)
    {
        // Only active transforms, this one included, are searched, and the first name match in
        // hierarchy order wins.
        Transform[] childT = this.GetComponentsInChildren<Transform>();
        for (int i = 0; i < childT.Length; i++)
        {
            if (childT[i].name == name)
            {
                return childT[i].gameObject;
            }
        }
        return null;
    }

    //fading roof structures and style
    public void Fade(float alpha)
    {
        // Alpha 0..1 maps to a byte, so 0.2 gives 51; the white tint keeps each roof's colours and
        // changes only transparency.
        Color32 f = new Color32(255, 255, 255, (byte)(alpha * 255));
        for (int i = 0; i < Roofs.Length; i++)
        {
            Roofs[i].Tint = f;
        }
    }

    //Destory cache structure and separate special objects
    public string smashablePrefabLookup = "Cache_L1_1";
    public void DestroyStruct(bool destOnStart = false)
    {
        // A live smash keeps the SeperateOnHulk objects by reparenting them here; rebuilding an
        // already smashed cache destroys them instead.
        if (destOnStart == false)
        {

            for (int i = 0; i < SeperateOnHulk.Length; i++)
            {
                if (SeperateOnHulk[i] != null)
                {
                    SeperateOnHulk[i].transform.parent = this.transform;
                }
            }
        }
        else
        {
            for (int i = 0; i < SeperateOnHulk.Length; i++)
            {
                if (SeperateOnHulk[i] != null)
                {
                    Destroy(SeperateOnHulk[i]);
                }
            }
        }


        for (int i = 0; i < DestroyOnHulk.Length; i++)
        {
            if (DestroyOnHulk[i] != null)
            {
                Destroy(DestroyOnHulk[i]);
            }
        }
        // DestroyOnHulk is emptied so that a repeated call destroys nothing further.
        DestroyOnHulk = new GameObject[] { };
        topMats = new Material[] { };
        // Only a live smash records the state, since on load it is already saved.
        if (myCache != null && destOnStart == false)
        {
            myCache.CacheDestroy();
        }
        SmashableColorLink scl = this.GetComponent<SmashableColorLink>();
        // With a SmashableColorLink, the smash effect uses its colours and smashablePrefabLookup.
        if (scl != null)
        {
            Destoryable.ColorDestroy(transform.position, smashablePrefabLookup, "CacheSmash", scl.colors);
        }
    }
}
