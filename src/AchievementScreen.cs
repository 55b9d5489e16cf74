/*
 * Fills in the achievement rows and pays out their crystal rewards. AchievementScreen.Open calls
 * Initialize on every entry, which reads its achievement from SocialManager and sets the title,
 * hint, progress bar, earned markers and reward area. The reward button runs RewardCrystals, which
 * collects the gems, redraws the row through Initialize and spawns a flying currency item from the
 * button.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class AchievementEntry : MonoBehaviour {

    public AchievementEnum lookup;
	public Text achievementTitle;
	public Text description;
	public RectTransform emptyHolder;
	public RectTransform gemReward;
	public Image countFill;
	public Button rewardButton;
	public RectTransform earnedHolder;
	// The listener Initialize put on rewardButton, kept so the next Initialize takes off only this one.
	private UnityEngine.Events.UnityAction rewardAction;

	public void Initialize()
	{
        // When no achievement is found for lookup, setup is skipped and the row keeps whatever it
        // showed before.
        GameAchievement ga = SocialManager.GetAchievement(this.lookup);

        if (ga != null)
        {
            //the game achievement is null, something went wrong from the backend (or design forgot to make one available)
            //so just avoid setting anything up

            // find the current achievement unlockable level for this entry
            GameAchievement.GameAchievementPiece currentLevel = ga.GetCurrentUnlockLevel();

            achievementTitle.text = currentLevel.unlockLookup;
            description.text = currentLevel.unlockHint;
            // Progress is value over target, clamped to 0..1, so a value of 3 out of 5 fills 0.6
            // and a value of 7 out of 5 fills 1.
            countFill.fillAmount = Mathf.Clamp((ga.Value / (float)currentLevel.unlockValue), 0f, 1f);

            Text valueText = countFill.transform.parent.GetComponentInChildren<Text>();
            // The count is capped at the target too, so a value of 7 out of 5 reads 5/5.
            valueText.text = Mathf.Min(ga.Value, currentLevel.unlockValue).ToString() + "/" + currentLevel.unlockValue.ToString();

            // Reaching the current target counts as one level more, so levelValue 1 with a value
            // of 5 out of 5 gives 2.
            int achievementLevel = currentLevel.levelValue + (ga.Value >= currentLevel.unlockValue ? 1 : 0);

            for (int i = 0; i < emptyHolder.childCount; i++)
            {
                // Each level lights (4 - levels.Length) slots. With 3 levels and achievementLevel
                // 2, slots 0 and 1 show as earned and the rest show as empty. earnedHolder needs
                // at least as many children as emptyHolder.
                emptyHolder.GetChild(i).gameObject.SetActive(achievementLevel * (4 - ga.levels.Length) <= i);
                earnedHolder.GetChild(i).gameObject.SetActive(achievementLevel * (4 - ga.levels.Length) > i);
            }

            // Rows with gems waiting, or below level 3, show a figure. That figure is the waiting
            // gems if there are any; otherwise it is the current crystalGain, shown with the
            // button hidden.
            if (ga.uncollectedGems > 0 || achievementLevel < 3)
            {
                Text gemRewardText = gemReward.GetComponentInChildren<Text>(true);
                gemRewardText.text = (ga.uncollectedGems <= 0) ? currentLevel.crystalGain.ToString() : ga.uncollectedGems.ToString();
                if (ga.uncollectedGems > 0)
                {
                    rewardButton.gameObject.SetActive(true);
                    // Each call to Initialize replaces the listener, and RewardCrystals calls
                    // Initialize, so only one listener stays on the button.
                    if (rewardAction != null)
                        rewardButton.onClick.RemoveListener(rewardAction);
                    rewardAction = () => RewardCrystals(ga);
                    rewardButton.onClick.AddListener(rewardAction);
                }
                else
                    rewardButton.gameObject.SetActive(false);
            }
            else
            {
                // Nothing is waiting and the level is 3 or more, so the gem icons are hidden.
                foreach (Image i in gemReward.GetComponentsInChildren<Image>())
                    i.enabled = false;
                Text gemRewardText = gemReward.GetComponentInChildren<Text>(true);
                gemRewardText.text = "Complete!";
                rewardButton.gameObject.SetActive(false);
            }
        }
	}

	public void RewardCrystals(GameAchievement ga)
	{
		// This is read before CollectGems, so the flying item carries the amount as it stood when
		// the button was pressed.
		float returnValue = ga.uncollectedGems;
		ga.CollectGems ();
		Initialize ();
		AudioManager.PlaySoundEffect ("UIGetRewardsSFX", Vector3.zero, 1);
		RewardItem.ItemType ccType = RewardItem.ItemType.HardCurrency;
		Dictionary<string,object> cliData = new Dictionary<string, object> ();
		cliData.Add ("Count", returnValue);
		cliData.Add ("StartPosition", rewardButton.transform.position);
		RewardItem item = RewardItem.CreateItem (ccType, cliData);
		item.GenerateSprites (true, CanvasController.self);
	}
}

public class AchievementScreen : ScreenDefault {

	public AchievementEntry[] achievements;

	private void Open(IDictionary dict)
	{
		for (int i = 0; i < achievements.Length; i++)
			achievements[i].Initialize ();
	}
}
