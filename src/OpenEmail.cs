/*
 * Opens the Android e-mail composer through the Etcetera plugin, prefilled with a fixed support
 * recipient, subject and body, for a button to call when a player reports a bug.
 */
using UnityEngine;

public class OpenEmail : MonoBehaviour {
	
	public void OpenBugReport()
	{
		Prime31.EtceteraAndroid.showEmailComposer("gamesupport@game-studio.example",
	                                              "Little Bigfoot Bug Report",
	                                              "Thanks for playing Little Bigfoot while we're in Beta. Looks like you've encountered a bug. If you let us know as much as you can we can work to resolve the issue as quickly as possible. Thanks again for playing!",
	                                              false);
	}
}
