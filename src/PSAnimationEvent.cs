/*
 * An animation event spawns a configured prefab at the parent's position, or at this object's own
 * position when no parent is set. FullSmashableLookup takes a catalog instance or a passed-in
 * prefab and loads its ParticleSystemMeshEmitter with piece prefabs and colors looked up by name.
 */
using UnityEngine;

public class PSAnimationEvent : MonoBehaviour
{
    public FullSmashableLookup smashableLookup;
    public Transform parent;

	public void SpawnSystem(AnimationEvent animEvent)
    {
        GameObject g = smashableLookup.SpawnObject();
        if(g != null)
            g.transform.position = parent != null ? parent.position : this.transform.position;
    }
}

[System.Serializable]
public struct FullSmashableLookup
{
    public string AssetCatalogLookup;
    public string PrefabLookup;
    public string ColorLookup;

    public GameObject SpawnObject(GameObject prefab = null)
    {
        // A passed-in prefab skips the catalog and is returned as given.
        if (prefab == null && AssetCatalogLookup != string.Empty)
        {
            prefab = AssetCatalog.Instantiate(AssetCatalogLookup);
        }
        if (prefab == null) { return null; }

        ParticleSystemMeshEmitter mesh = prefab.GetComponentInChildren<ParticleSystemMeshEmitter>(true);

        // An empty lookup name or a lookup that returns null leaves the emitter's existing prefabs
        // or colors unchanged.
        if (PrefabLookup != string.Empty && mesh != null)
        {
            GameObject[] pieces = SmashablePrefabLink.LookupPieces(PrefabLookup);
            if (pieces != null)
            {
                mesh.prefabs = pieces;
            }
        }
        if (ColorLookup != string.Empty && mesh != null)
        {
            Color[] colors = SmashableColorLink.LookupLink(ColorLookup);
            if (colors != null)
            {
                mesh.prefabColors = colors;
            }
        }
        return prefab;
    }
}
