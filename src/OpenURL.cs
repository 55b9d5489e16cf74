/*
 * Opens URL with the platform's default handler when OnClick is called.
 */
using UnityEngine;

public class OpenURL : MonoBehaviour {

	public string URL;
	
	public void OnClick()
	{
		Application.OpenURL(URL);
	}
}
