/*
 * A loading-screen panel that fades a fog material, optionally loads a scene, and hands over to
 * the Game panel at full progress. Open reads the scene from key "s": with a scene it fades the
 * fog in and then loads it, and without one it starts fully fogged. UpdateProgress(1) arms
 * LookForClose; the next Update resets the game time scale, opens the Game panel and fades the fog
 * out. The _CloudTime shader global, seeded randomly while still at float.MinValue, advances every
 * frame.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LevelLoadMenuController : MonoBehaviour {

    static public LevelLoadMenuController active;

    public static bool RunningFade;
    public static bool IsCloudy;

    public float fadeSpeed = 5;
    static float cloudTime = float.MinValue;
    static int cloudTimeSVar = -1;
    public Image ProgressBar;
    public Material fogMat;

    string OpenScene = string.Empty;

    private float TargetFill;

    public static System.Action OnLevelLoaded;

    void Awake() {
        // Any listeners left on OnLevelLoaded are dropped whenever a new instance wakes.
        OnLevelLoaded = null;
        if (cloudTime == float.MinValue) {
            cloudTime = UnityEngine.Random.Range(-1000f, 1000f);
            cloudTimeSVar = Shader.PropertyToID("_CloudTime");

            Shader.SetGlobalFloat(cloudTimeSVar, cloudTime);
        }
    }

    void Open(System.Collections.IDictionary dict) {
        active = this;
        ProgressBar.fillAmount = 0;

        // Without an assigned fogMat, it takes the material of the last child Image, including
        // inactive ones, whose material is non-null.
        if (fogMat == null)
            foreach (Image i in GetComponentsInChildren<Image>(true)) {
                if (i.material != null) {
                    fogMat = i.material;
                }
            }
        if (dict.Contains("s")) {
            OpenScene = (string)(dict["s"]);
        } else
            OpenScene = string.Empty;

        if (OpenScene == string.Empty) {
            fogMat.SetFloat("_Intensity", 1);
            for (int i = 0; i < transform.childCount; i++) {
                transform.GetChild(i).gameObject.SetActive(false);
            }
        } else {
            fogMat.SetFloat("_Intensity", 0);
            for (int i = 0; i < transform.childCount; i++) {
                transform.GetChild(i).gameObject.SetActive(false);
            }
            StartCoroutine(ModFog(true));
        }
    }

    [SerializeField]
    bool LookForClose = false;
    // Update is called once per frame
    void Update() {
        // Cloud time advances by 1 per minute of real play.
        cloudTime += Time.deltaTime / 60;
        Shader.SetGlobalFloat(cloudTimeSVar, cloudTime);

        if (LookForClose)
            if (TargetFill == 1) {
                LookForClose = false;
                TimeController.Game_TimeScale = 1;
                CanvasController.self.OpenPanel(CanvasController.ScreenType.Game);
                transform.SetAsLastSibling();

                if (fogMat != null) {
                    StartCoroutine(ModFog(false));
                } else {
                    CanvasController.self.CloseCurrent();
                }
                // OnLevelLoaded fires once and is then cleared, so its listeners do not fire on a
                // later load.
                if (OnLevelLoaded != null)
                    OnLevelLoaded();
                OnLevelLoaded = null;
            }
    }

    /// <summary>
    /// Intensity moves at fadeSpeed per second and is clamped to 0..1; with fadeSpeed 5 a fade
    /// takes about 0.2 seconds. RunningFade is true throughout, and IsCloudy ends equal to fadeIn.
    /// </summary>
    public IEnumerator ModFog(bool fadeIn) {
        RunningFade = true;
        IsCloudy = !fadeIn;
        float t = fadeIn ? 0 : 1;
        float endT = fadeIn ? 1 : 0;

        fogMat.SetFloat("_Intensity", t);
        while ((fadeIn && t < endT) || (!fadeIn && endT < t)) {

            yield return null;

            t += (fadeIn ? 1 : -1) * Time.deltaTime * fadeSpeed;
            fogMat.SetFloat("_Intensity", Mathf.Clamp(t, 0, 1));

        }

        // After the fade, an empty OpenScene closes the panel, "Null" does nothing, and any other
        // name is loaded as a scene.
        if (OpenScene == string.Empty)
            CanvasController.self.CloseCurrent();
        else if (OpenScene != "Null") {
            UnityEngine.SceneManagement.SceneManager.LoadScene(OpenScene);
        }
        RunningFade = false;
        IsCloudy = fadeIn;
    }

    IEnumerator DelayedLSelectOpen() {
        yield return new WaitForEndOfFrame();
        CanvasController.self.OpenPanel(CanvasController.ScreenType.LevelSelect);
        transform.SetAsLastSibling();
    }

    public void UpdateProgress(float r, bool Force = false) {
        Debug.Log("Update Progress to " + r);

        TargetFill = r;
        // The bar jumps straight to r, and r equal to 1 arms the Update handover.
        ProgressBar.fillAmount = r;
        if (r == 1) {
            LookForClose = true;
        }
    }

}
