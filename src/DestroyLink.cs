/*
 * Destroys its own GameObject once the linked object is gone.
 */
using UnityEngine;

public class DestroyLink : MonoBehaviour
{
    public GameObject linkedObj;

    void Update()
    {
        // Unity's == also treats destroyed objects as null.
        if (linkedObj == null) Destroy(gameObject);
    }
}
