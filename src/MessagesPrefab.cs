/*
 * Fills one message row from a MessageStructure with a title, body text and an optional link
 * button.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessagesPrefab : MonoBehaviour {
	
	public RectTransform titleHolder;
	public RectTransform messageHolder;
	public RectTransform iconHolder;
	public RectTransform buttonHolder;
	public float buffer;

	public RectTransform rectTransform
	{
		get
		{
			// This looks up the RectTransform on every access instead of caching it.
			return GetComponent<RectTransform> ();
		}
	}

	public void Setup(MessageStructure ms)
	{
		if (titleHolder != null)
		{
			titleHolder.GetComponentInChildren<Text> (true).text = ms.title;
		}
		Debug.Log ("message title set");
		if (messageHolder != null)
		{
			messageHolder.GetComponentInChildren<Text> (true).text = ms.message;
		}
		Debug.Log ("message copy set");
		if (buttonHolder != null)
		{
			// The button is shown only when the message has a URL.
			buttonHolder.gameObject.SetActive(!string.IsNullOrEmpty (ms.url));
			if (!string.IsNullOrEmpty (ms.url))
			{
				Button bt = buttonHolder.GetComponentInChildren<Button> (true);
				// Old listeners are cleared first, so a reused row opens only its own URL.
				bt.onClick.RemoveAllListeners ();
				bt.onClick.AddListener (() => {
					Application.OpenURL (ms.url);
				});
				// Without urlText, the button keeps its existing label.
				if (!string.IsNullOrEmpty (ms.urlText))
					buttonHolder.GetComponentInChildren<Text> (true).text = ms.urlText;
			}
		}
		Debug.Log ("Entry setup?");
	}
}
