using System.Collections;
using UnityEngine;

/// <summary>
/// The name prompt: the name typed on the keyboard goes through the profanity filter and, when clean, to the backend.
/// </summary>
public class NameEntryScreen : MonoBehaviour {

	/// <summary>
	/// True until the player leaves the first prompt; BrainCloudManager reads it to tell a first-prompt name apart.
	/// </summary>
	public static bool firstOpen = true;

	TouchScreenKeyboard keyboard;

	void Open(IDictionary dict) {
		keyboard = TouchScreenKeyboard.Open(BrainCloudManager.UserName);
	}

	void Update() {
		if (keyboard == null) return;
		if (keyboard.done || keyboard.wasCanceled) {
			// Cleared first: a rejected name reopens the keyboard from inside SendName.
			TouchScreenKeyboard k = keyboard;
			keyboard = null;
			if (k.done && !k.wasCanceled) SendName(k.text.Trim());
			else firstOpen = false;
		}
	}

	void SendName(string name) {
		if (name == string.Empty) return;
		BrainCloudManager.DoProfanityCheck(name, delegate (bool clean) {
			if (!clean) {
				keyboard = TouchScreenKeyboard.Open(name);
				return;
			}
			BrainCloudManager.UserName = name;
			CanvasController.self.CloseScreen(gameObject);
		}, null);
	}
}
