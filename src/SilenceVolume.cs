/*
 * Keeps a static list of the box colliders of enabled volumes, so IsInSilence can test a point
 * against all their world bounds. Each instance adds itself on enable and removes itself on
 * disable or destroy. The subbed flag prevents double entries.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(BoxCollider))]
public class SilenceVolume : MonoBehaviour {
    static List<BoxCollider> SubbedBounds = new List<BoxCollider>();

    public static bool IsInSilence(Vector3 point)
    {
        for(int i = 0; i < SubbedBounds.Count; i++)
        {
            // Bounds are world-space and axis-aligned, so a rotated box counts its whole enclosing
            // box.
            if (SubbedBounds[i].bounds.Contains(point))
                return true;
        }

        return false;
    }

    bool subbed = false;

    void OnEnable()
    {
        if (!subbed)
        {
            SubbedBounds.Add(GetComponent<BoxCollider>());
            subbed = true;
        }
    }

    void OnDisable()
    {
        if (subbed)
        {
            Debug.Log("Bounds removed? " + SubbedBounds.Remove(GetComponent<BoxCollider>()));
            subbed = false;
        }
    }
    
    void OnDestroy()
    {
        if (subbed)
        {
            SubbedBounds.Remove(GetComponent<BoxCollider>());
            Debug.Log("Bounds removed");
            subbed = false;
        }
    }

    public static void ClearSubbedData()
    {
        // Empties the list without resetting each instance's subbed flag.
        SubbedBounds.Clear();
    }
}
