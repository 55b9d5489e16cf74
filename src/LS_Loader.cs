/*
 * Loads the level-select scene in one coroutine started from Start. It sets progress to 0,
 * initialises the canvas, steps through the world manager's Loader, waits for atlases, runs mesh
 * staging, and then opens the LevelSelect panel at full progress.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LS_Loader : MonoBehaviour {

	// Use this for initialization
	void Start ()
    {
        StartCoroutine(LoadLS());
	}

    private IEnumerator LoadLS()
    {
        LevelLoadMenuController.active.UpdateProgress(0);
        CanvasController.self.INT_InstantInit();
        LS_WorldManager wm = GetComponent<LS_WorldManager>();
        //Load World Manager

        IEnumerator wait = wm.Loader();
        while (wait.MoveNext())
        {
            // Each step of the world manager's Loader is converted by DetermineWait before it is
            // yielded.
            yield return DetermineWait(wait);
        }
        while (AtlasManager.IsLoading) yield return 0;
        wait = AsyncMeshLoader.RunStaging();
        while (wait.MoveNext()) yield return wait.Current;
        
        CanvasController.self.OpenPanel(CanvasController.ScreenType.LevelSelect, null);
        LevelLoadMenuController.active.UpdateProgress(1f);
    }

    public EnumeratorObject Current;
    /// <summary>
    /// An AsyncOperation is wrapped in an AsyncOperationEO, an existing AsyncOperationEO is reused,
    /// and that object's Waiter is yielded. Any other value passes through unchanged, and Current
    /// is set to null.
    /// </summary>
    private object DetermineWait(IEnumerator wait)
    {
        if (wait.Current is AsyncOperation)
            Current = new AsyncOperationEO(wait.Current as AsyncOperation);
        else if (wait.Current is AsyncOperationEO)
            Current = wait.Current as AsyncOperationEO;
        else
            Current = null;
        return Current == null ? wait.Current : Current.Waiter;
    }
}
