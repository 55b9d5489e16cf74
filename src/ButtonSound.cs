/*
 * Plays the sound named by AssetCatalogName at the origin whenever the sibling Button is clicked;
 * an empty name stays silent.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(Button))]
public class ButtonSound : MonoBehaviour {

	public string AssetCatalogName = string.Empty;

	// Use this for initialization
	void Start () {
	
	Button b = GetComponent<Button>();
	b.onClick.AddListener(SpawnSound);
	}

	void SpawnSound()
	{
		if (string.IsNullOrEmpty(AssetCatalogName)) { return; }
		AudioManager.PlaySoundEffect(AssetCatalogName, Vector3.zero);
	}
}
