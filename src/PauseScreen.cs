/*
 * Pauses play while the pause panel is open and undoes each step when it closes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class PauseScreen : MonoBehaviour {

	public void Open (IDictionary Data)
	{
		PassiveData.Instance.EndRecord ();
		// A time scale of zero stops game time; Close sets it back to 1 rather than to any earlier
		// value.
		TimeController.Game_TimeScale = 0;
		//canvas elements
		CameraController.Instance.overrideTimeController = true;

		Player.Instance.ShowHideIndicator (false);

		GamePad.Clear ();
	}

	void Close ()
	{
		PassiveData.Instance.BeginRecord ();
		CameraController.Instance.overrideTimeController = false;
		TimeController.Game_TimeScale = 1f;
		Player.Instance.ShowHideIndicator (true);
		CanvasController.self.GetComponentInChildren<GameMenuController> ().ShowButtons ();
	}

	public void Resume ()
	{
		CanvasController.self.CloseCurrent ();
	}

	public void Quit ()
	{
		// Passes "LevelSelect" to the loading screen under key "s".
		CanvasController.self.OpenPanel (CanvasController.ScreenType.LoadingScreen, new Hashtable{{"s","LevelSelect"}});
	}
}
