/*
 * Error panel whose retry closes it and then reruns promotion key entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class PromotionError : ScreenDefault {

	public void TryAgain()
	{
		CanvasController.self.CloseCurrent ();
		EnterPromotionKey.active.OnClick ();
	}
}
