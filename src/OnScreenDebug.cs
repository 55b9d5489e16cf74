/*
 * Keeps the ten newest log and error messages in static arrays and draws them as on-screen labels
 * while showLog is true. Log, LogError and Message also write to the Unity console, and each one
 * creates a persistent "Debugger" object hosting this component if there is no instance yet. The
 * newest message sits at index 0, and OnGUI prints from the oldest down, so the newest is the last
 * line.
 */
using UnityEngine;

public class OnScreenDebug : MonoBehaviour
{

    public static bool showLog = false;
    public static OnScreenDebug instance;
    private GUIStyle errorStyle;

    private static string message = string.Empty;
    private static string[] logMessage = new string[10];
    private static string[] errorLogMessage = new string[10];

    // Use this for initialization
    void Start()
    {
        instance = this;

        DontDestroyOnLoad(this.gameObject);

        errorStyle = new GUIStyle() { alignment = TextAnchor.UpperRight, normal = new GUIStyleState { textColor = Color.red } };
    }


    public static void Log(string m)
    {
        Debug.Log(m);
        if (instance == null)
        {
            instance = new GameObject("Debugger", typeof(OnScreenDebug)).GetComponent<OnScreenDebug>();
        }
        // Shifts every entry one slot toward the end, dropping the one at index 9, so index 0 is
        // free for the new message.
        for(int i = logMessage.Length -1; i>0;i--)
        {
            logMessage[i] = logMessage[i - 1];
        }
        logMessage[0] = m;
    }

    public static void LogError(string m)
    {
        Debug.LogError(m);
        if (instance == null)
        {
            instance = new GameObject("Debugger", typeof(OnScreenDebug)).GetComponent<OnScreenDebug>();
        }

        for (int i = errorLogMessage.Length - 1; i > 0; i--)
        {
            errorLogMessage[i] = errorLogMessage[i - 1];
        }

        errorLogMessage[0] = m;
    }

    /// <summary>
    /// Message is stored and echoed to the console, but OnGUI does not draw it.
    /// </summary>
    public static string Message
    {
        
        get
        {
            if (instance == null)
            {
                instance = new GameObject("Debugger", typeof(OnScreenDebug)).GetComponent<OnScreenDebug>();
            }
            return message;
        }
        set
        {
            if (instance == null)
            {
                instance = new GameObject("Debugger", typeof(OnScreenDebug)).GetComponent<OnScreenDebug>();
            }
            Debug.Log(value);
            message = value;
        }
    }

    void Update()
    {

    }

    void OnGUI()
    {
        // With showLog false the component disables itself, so OnGUI stops running until the
        // component is enabled again, even if showLog is later set to true.
        if(!showLog)
        {
            this.enabled = false;
            return;
        }
        Color oldColor = GUI.color;

        GUI.color = Color.blue;
        string s = string.Empty;
        for(int i = logMessage.Length - 1; i>=0;i--)
        {
            if(logMessage[i] != null && logMessage[i] != string.Empty)
            {
                s = s + logMessage[i] + "\n";
            }
        }
        GUI.Label(new Rect(new Vector2(10, 50), new Vector2(400, 1000)),s);

        GUI.color = Color.red;

        s = string.Empty;
        for (int i = errorLogMessage.Length - 1; i >= 0; i--)
        {
            if (errorLogMessage[i] != null && errorLogMessage[i] != string.Empty)
            {
                s = s + errorLogMessage[i] + "\n";
            }
        }

        // Errors are right-aligned in a 400-pixel-wide column that starts 410 pixels from the
        // right edge of the screen.
        GUI.Label(new Rect(new Vector2(Screen.width-410, 50), new Vector2(400, 1000)),s, errorStyle);

        GUI.color = oldColor;
    }
}
