using UnityEngine;
using System.Collections;

/// <summary>
/// The first scene's screen (prefab GameLoad): loads what the menus rest on, the colour data, the
/// asset catalogue, the managers and the cloud save, then fades to level select.
/// </summary>
public class SplashScreen : MonoBehaviour {

	IEnumerator Start ()
	{
		yield return ColorDataManager.Import(true);
		yield return AssetCatalog.Initialize();
		IDLookup.MasterInit();
		BrainCloudManager.LoadInSaveData();
		CanvasController.self.OpenPanel(CanvasController.ScreenType.LoadingScreen, new Hashtable() { { "s", "LevelSelect" } });
	}
}
