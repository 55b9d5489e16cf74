using UnityEngine;

public class GameAchievement {
	public struct GameAchievementPiece {
		public int levelValue;
		public float unlockValue; // if the achievement is say, Destroy 100 enemies, the unlockValue would be 100
		public int crystalGain; // how many crystals unlocking this level will get us
		// for a visual
		public string unlockHint; 
		public string unlockLookup;
		public string iOSLookup;
		public string androidLookup;
		public string amazonLookup;

		public string platformLookup(int id) {
			switch (id) {
				case 1:
					return iOSLookup;
				case 2:
					return androidLookup;
				case 3:
					return amazonLookup;
				default:
					return string.Empty;
			}
		}
	}
	public float currentValue = 0;
	public float defaultValue = 0;
	public string saveName;
	public GameAchievement.GameAchievementPiece[] levels;
	public int uncollectedGems = 0;

	public GameAchievement(string name, GameAchievement.GameAchievementPiece[] unlockLevels) {
		saveName = name + "Achievement";

		currentValue = (float) SaveData.Get<double>(saveName, defaultValue);
		uncollectedGems = SaveData.Get<int>(saveName + "Crystals", 0);
		levels = unlockLevels;
		for (int i = 0; i < levels.Length; i++) {
			levels[i].levelValue = i; // for comparison functions
		}
	}

	public float Value {
		get {
			return currentValue;
		}
		set {
			if (value > currentValue) {
				// compare new value to all unlockLevels
				for (int i = 0; i < levels.Length; i++) {
					if (levels[i].unlockValue > currentValue && levels[i].unlockValue <= value) {
						// we have a new unlock, update all things that need to be updated
						uncollectedGems += levels[i].crystalGain;
						SaveData.Set(saveName + "Crystals", uncollectedGems);
						SocialManager.NewAchievement = true;
					}
				}

				int platform = 2;

				for (int i = 0; i < levels.Length; i++) {
					float percent = levels[i].unlockValue;
					SocialManager.UpdateAchievement(levels[i].platformLookup(platform), Mathf.Clamp((value / percent) * 100, 0, 100));
				}
				// all of the achievement values above are for the FACEBOOK/GAMEKIT/GPG stuff, for leadboards and these crazy achievement sting boys, there is 
				// need for a uniquie achievement check, since this would just be our local data. So, quite simply
				currentValue = value;
				SaveData.Set(saveName, currentValue);
			}
		}
	}

	public GameAchievementPiece GetCurrentUnlockLevel() {
		for (int i = 0; i < levels.Length; i++) {
			if (Value < levels[i].unlockValue) {
				return levels[i];
			}
		}
		return levels[levels.Length - 1];
	}

	public void CollectGems() {
		if (uncollectedGems > 0) {
			PersistantPlayerData.HardTotal += uncollectedGems;
			uncollectedGems = 0;
			SaveData.Set(saveName + "Crystals", 0);
		}
	}
}
