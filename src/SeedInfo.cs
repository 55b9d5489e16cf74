using UnityEngine;
using UnityEngine.UI;

public class SeedInfo : MonoBehaviour 
{
    private void Start() 
    {
        GetComponent<Text>().text = "XXX";
        // Without an active controller no handler is added, so the label keeps the placeholder.
        if (LevelLoadMenuController.active) {
            // The handler runs once, when the level has loaded; the loading screen then clears it.
            LevelLoadMenuController.OnLevelLoaded += () => { GetComponent<Text>().text = LG_V3.LevelGenerator.CurrentLevelData.SeedInfo.ToString(); };
        }
    }
}
