using UnityEngine;
using UnityEngine.UI;

public class FPS : MonoBehaviour
{
    int frameCount = 0;
    float dt = 0.0f;
    float fps = 0.0f;
    float updateRate = 4.0f;  // 4 updates per sec.
    Text t;


    // Use this for initialization
    void Start()
    {
        t = GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        frameCount++;
        dt += Time.deltaTime;
        // Averages over at least a quarter second. Each reading starts a fresh window, since all
        // accumulated time was used in the reading.
        if (dt > 1.0 / updateRate)
        {
            fps = frameCount / dt;
            frameCount = 0;
            dt = 0.0f;
            if (t)
            {
                t.text = ((int)fps).ToString();
            }
        }
    }
    private void OnGUI()
    {
        // Falls back to an IMGUI label in the bottom-right corner when there is no Text component
        // on this object.
        if (!t)
        {
            GUI.Label(new Rect(UnityEngine.Screen.width - 50, UnityEngine.Screen.height - 20, 50, 20), ((int)fps).ToString());
        }
    }
}
