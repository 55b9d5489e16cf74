/*
 * Displays one saved player figure (experience, soft total, hard total or pack count) in the
 * attached Text, chosen by dataType. Awake registers the component as the default reward
 * destination for its type, and OnEnable subscribes the parameterless UpdateText to SaveData
 * changes under the key from TypeLookup. Start caches the info panel's child Text templates, so
 * each refresh rewrites them from the originals. External callers can push an explicit value
 * through UpdateText(int), bypassing the saved value and the disableUpdates gate.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class ShowData : MonoBehaviour
{
    public enum DataType
    {
        Exp,
        Bones,
        Crystals,
        Pack,
    }
    public DataType dataType;

    public Button button;
    /// <summary>
    /// When true, the button no longer toggles the info panel and CloseMenu leaves it alone.
    /// </summary>
    public bool infoIsCount;

    /// <summary>
    /// Only blocks the parameterless refresh used by the change subscription; UpdateText(int) still
    /// writes.
    /// </summary>
    [HideInInspector]
    public bool disableUpdates;

    /// <summary>
    /// Original template strings, parallel by index to cachedText, so placeholders survive repeated
    /// refreshes.
    /// </summary>
    public string[] cachedInfo = null;
    public Text[] cachedText = null;

    public string replaceMainString = "LEVEL";
    public string replaceCurrentString = "CEXP";
    public string replaceTotalString = "TEXP";

    public RectTransform infoHolder;

    public Image fillImage;

    private Text _text;
    private Text text
    {
        get
        {
            if (!_text)
            {
                _text = GetComponent<Text>();
            }

            return _text;
        }
    }

    /// <summary>
    /// Each ShowData of a given type overwrites the same dictionary slot, so the last one to wake
    /// becomes the destination.
    /// </summary>
    void Awake()
    {
        switch (dataType)
        {
            case DataType.Bones:
                RewardItem.DefaultDestination[RewardItem.ItemType.Bone] = this;
                break;

            case DataType.Crystals:
                RewardItem.DefaultDestination[RewardItem.ItemType.Crystal] = this;
                break;

            case DataType.Pack:
                RewardItem.DefaultDestination[RewardItem.ItemType.PackMember] = this;
                break;

            case DataType.Exp:
                RewardItem.DefaultDestination[RewardItem.ItemType.Experience] = this;
                break;
        }
    }

    void Start()
    {
        
        if (infoHolder != null)
        {
            // Falls back to a Button on this object when none is assigned in the inspector.
            if (button == null)
            {
                button = GetComponent<Button>();
            }

            if (button != null)
            {
                button.onClick.AddListener(() =>
                {
                    if (!infoIsCount)
                    {
                        infoHolder.gameObject.SetActive(!infoHolder.gameObject.activeSelf);
                    }
                });
            }

            // The true argument includes inactive children, so templates are captured even while
            // the panel is hidden.
            cachedText = infoHolder.GetComponentsInChildren<Text>(true);
            cachedInfo = new string[cachedText.Length];

            for (int i = 0; i < cachedText.Length; i++)
            {
                cachedInfo[i] = cachedText[i].text;
            }
        }

        // OnEnable already refreshed before Start; this second pass runs with the templates now
        // cached.
        UpdateText();
    }


   

    public void CloseMenu()
    {
        if (infoHolder != null && !infoIsCount)
        {
            infoHolder.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// TypeLookup is recomputed here, so dataType must not change while enabled or the unsubscribe
    /// key would differ from the subscribed one.
    /// </summary>
    void OnDisable()
    {
        SaveData.UnsubscribeForChanges(TypeLookup(), UpdateText);
    }

    void OnEnable()
    {
        SaveData.SubscribeForChanges(TypeLookup(), UpdateText);
        UpdateText();
    }

    void UpdateText()
    {
        if (disableUpdates)
        {
            return;
        }

        switch (dataType)
        {
            case DataType.Exp:
                UpdateExp();
                break;

            case DataType.Bones:
                UpdateBones();
                break;

            case DataType.Crystals:
                UpdateCrystals();
                break;

            case DataType.Pack:
                UpdatePack();
                break;
        }
    }

    /// <summary>
    /// A count of -1 is the sentinel for reading the saved value, so -1 itself can never be shown.
    /// </summary>
    public void UpdateText(int count)
    {
        switch (dataType)
        {
            case DataType.Exp:
                UpdateExp(count);
                break;

            case DataType.Bones:
                UpdateBones(count);
                break;

            case DataType.Crystals:
                UpdateCrystals(count);
                break;

            case DataType.Pack:
                UpdatePack(count);
                break;
        }
    }

    void UpdateExp(int count = -1)
    {
        int exp = count != -1 ? count : PersistantPlayerData.Experience;
        
        int level;
        float percent;
        int expTotal;
        // Fills level, fill fraction and expTotal from the raw experience figure.
        SelleTra.GetLevelInfo(exp, out level, out percent, out expTotal);

        text.text = level.ToString();

        if (fillImage)
        {
            fillImage.fillAmount = percent;
        }

        if (infoHolder)
        {
            for (int i = 0; i < cachedText.Length; i++)
            {
                // Only this step restarts from the template; the two below build on its result.
                // Template "Lv LEVEL: CEXP/TEXP" with level 3, exp 250, expTotal 400 becomes "Lv
                // 3: 250/400".
                if (replaceMainString != string.Empty)
                {
                    cachedText[i].text = cachedInfo[i].Replace(replaceMainString, level.ToString());
                }

                if (replaceCurrentString != string.Empty)
                {
                    cachedText[i].text = cachedText[i].text.Replace(replaceCurrentString, exp.ToString());
                }


                if (replaceTotalString != string.Empty)
                {
                    cachedText[i].text = cachedText[i].text.Replace(replaceTotalString, expTotal.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Same sentinel rule as UpdateExp, reading the soft total; only the main placeholder is
    /// replaced.
    /// </summary>
    void UpdateBones(int count = -1)
    {
        int bone = count != -1 ? count : PersistantPlayerData.SoftTotal;
        
        text.text = bone.ToString();
        if (infoHolder)
        {
            for (int i = 0; i < cachedText.Length; i++)
            {
                if (replaceMainString != string.Empty)
                {
                    cachedText[i].text = cachedInfo[i].Replace(replaceMainString, bone.ToString());
                }
            }
        }
    }

    void UpdateCrystals(int count = -1)
    {
        int crystal = count != -1 ? count : PersistantPlayerData.HardTotal;
        
        text.text = crystal.ToString();
        if (infoHolder)
        {
            for (int i = 0; i < cachedText.Length; i++)
            {
                if (replaceMainString != string.Empty)
                {
                    cachedText[i].text = cachedInfo[i].Replace(replaceMainString, crystal.ToString());
                }
            }
        }
    }

    void UpdatePack(int count = -1)
    {
        // Pack count comes from the tribe count in saved data.
        int pack = count != -1 ? count : PersistantPlayerData.TribeCount;
        
        text.text = pack.ToString();
        if (infoHolder)
        {
            for (int i = 0; i < cachedText.Length; i++)
            {
                if (replaceMainString != string.Empty)
                {
                    cachedText[i].text = cachedInfo[i].Replace(replaceMainString, pack.ToString());
                }
            }
        }

    }

    /// <summary>
    /// These keys must match the keys SaveData publishes under; an unknown type yields an empty
    /// key.
    /// </summary>
    private string TypeLookup()
    {
        switch (dataType)
        {
            case DataType.Bones:
                return "softtotal";
            case DataType.Crystals:
                return "hardtotal";
            case DataType.Exp:
                return "Experience";
            case DataType.Pack:
                return "Pack";
            default:
                return string.Empty;
        }
    }

}
