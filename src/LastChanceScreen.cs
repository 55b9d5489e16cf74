/*
 * A panel that revives the player through Player.SavePlayer, either after an ad or by paying
 * GemCostAmount hard currency, or quits to LevelSelect through the loading screen. Open shows the
 * ad option when an ad is available and the gem option otherwise, and hides the HUD. Reviving
 * closes the panel and brings the HUD buttons back.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;

public class LastChanceScreen : MonoBehaviour {

    public GameObject VideoSave, GemSave;

    public Text GemCost;

    public int GemCostAmount = 100;

    /// <summary>
    /// Exactly one of the two revive options is shown.
    /// </summary>
    void Open(System.Collections.IDictionary dict) {
        bool v = true;

        v = AdManager.AdAvailable();

        VideoSave.SetActive(v);

        GemSave.SetActive(!v);

        if (GameMenuController.active)
            GameMenuController.active.HideButtons();
    }

    void OnGainFocus() {
        GemCost.text = GemCostAmount.ToString("N0");
        // The price turns red when hard currency is below GemCostAmount.
        GemCost.color = PersistantPlayerData.HardTotal < GemCostAmount ? Color.red : Color.white;
    }

    void SavePlayer(bool UsedAdd) {
        CanvasController.self.CloseCurrent();
        if (Player.Instance)
            Player.Instance.SavePlayer(UsedAdd);

        GameMenuController GMC =
            CanvasController.self.GetComponentInChildren<GameMenuController>();
        if (GMC)
            GMC.ShowButtons();
    }

    public void Quit() {
        CanvasController.self.OpenPanel(
            CanvasController.ScreenType.LoadingScreen,
            new System.Collections.Hashtable {
            { "s", "LevelSelect" } } );
            
        
            // Only a TribeCount above 5 is lowered: 8 becomes 7 and is submitted to the
            // leaderboard, while 5 stays 5. ReloadFlag is set only when SetTutLevel is -1.
            if(PersistantPlayerData.TribeCount > 5) {
                PersistantPlayerData.TribeCount--;
                if(LG_V3.LevelGenerator.CurrentLevelData.SetTutLevel == -1)
                    LG_V3.LevelGenerator.CurrentLevelData.ReloadFlag = true;
                
                SocialManager.SubmitLeaderBoardScore("TribalCount", PersistantPlayerData.TribeCount);
                SaveData.MarkForSave = true;
            }
    }

    public void PrepareVideo() {
        // When the ad callback returns, the result is logged and the player is revived as an ad
        // save.
        AdManager.ShowAd((bool completed) => {
            OnScreenDebug.Log("Ad Completed? " + completed);
            VideoWatched();
        });
    }

    public void VideoWatched() {
        SavePlayer(true);
    }

    public void CheckBones() {
        
        // Without enough gems the store opens and no revive happens.
        if (PersistantPlayerData.HardTotal < GemCostAmount) {
            CanvasController.self.OpenPanel(CanvasController.ScreenType.Store);
            return;
        }

        AnalyticsManager.LogGamePurchase("Respawn Purchase", GemCostAmount, "In-Game Purchase", false);

        // The gems are taken before reviving, and false marks the revive as not coming from an ad.
        PersistantPlayerData.HardTotal -= GemCostAmount;
        SavePlayer(false);
    }
}
