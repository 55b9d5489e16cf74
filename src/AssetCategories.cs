/// <summary>
/// Saved as int under "c"; PREFAB is the default and is left out when saving.
/// </summary>
public enum AssetCategories {
	PREFAB = 1,
	AUDIO_CLIP = 2
}
