/*
 * Base for screens. Escape closes the current panel unless the tutorial level is listed, then
 * opens OpenOnEscape if one is set. OpenScreen opens a panel by its type name.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ScreenDefault : MonoBehaviour {

	public CanvasController.ScreenType OpenOnEscape = CanvasController.ScreenType.None;
    public List<int> DontAllowCloseAtTutLevel = new List<int>();
    // Closes on escape.
    public virtual void CloseCurrent ()
    {
        if (!DontAllowCloseAtTutLevel.Contains(TutorialManager.Level))
            CanvasController.self.CloseCurrent ();
    }

	public virtual void OpenScreen(string newScreen)
	{
		try
		{
			// The match is case-insensitive; an unknown name makes Enum.Parse throw, and the catch
			// logs it.
			CanvasController.ScreenType st = (CanvasController.ScreenType)Enum.Parse (typeof(CanvasController.ScreenType), newScreen, true);
			CanvasController.self.OpenPanel (st, null);

		}
		catch
		{
			Debug.LogError (newScreen + " not a ScreenType enum! object: " + transform.name);
		}
	}

	protected virtual void Update()
	{
        
		if (Input.GetKeyDown (KeyCode.Escape)) {
			
					CloseCurrent ();
			// This runs whether or not the close went through.
			if (OpenOnEscape != CanvasController.ScreenType.None)
				CanvasController.self.OpenPanel (OpenOnEscape, null);
					
		}
	}
		
}
