using UnityEngine;

/// <summary>
/// This class is empty and has no behaviour.
/// </summary>
public class Gameplay : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }
}
