/*
 * Copies the main camera's position and rotation every frame. This keeps its first child, exposed
 * as the static Point, at a fixed offset in camera space. SetPointPos switches that offset between
 * a zoomed and a normal value.
 */
using UnityEngine;

public class PointFollowCamera : MonoBehaviour
{
    public static Transform Point;
    public static PointFollowCamera Instance;

    // Use this for initialization
    void Start()
    {
        Instance = this;
        Point = transform.GetChild(0);
        SetPointPos(false);
    }

    // Update is called once per frame
    void Update()
    {
        // Skips the frame when no camera is tagged main.
        if (!Camera.main)
            return;
        transform.position = Camera.main.transform.position;
        transform.rotation = Camera.main.transform.rotation;
    }

    public void SetPointPos(bool zoom)
    {
        if (zoom)
            Point.transform.localPosition = new Vector3(21.47f, 9.323f, 16.62f);
        else
            Point.transform.localPosition = new Vector3(16.49f, 6.668f, 13.06f);
    }


}
