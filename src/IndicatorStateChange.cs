/*
 * Swaps an indicator's sprite and tint when the linked data reports a state change. The AllSprites
 * entry whose State matches the next state supplies a random sprite and a color.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class IndicatorStateChange : MonoBehaviour
{
    public StateSprites[] AllSprites;
    public Image ImageReplacer;
    public Image ColorReplacer;
    iIndicatorData Parent;

    public void Link(iIndicatorData indi)
    {
        // Relinking unhooks the previous data so only one source drives the visuals.
        if (Parent != null)
        {
            Parent.OnStateChange -= OnStateChange;
            Parent = null;
        }

        Parent = indi;

        Parent.OnStateChange += OnStateChange;
    }

    void OnDestroy()
    {
        if (Parent != null)
        {
            Parent.OnStateChange -= OnStateChange;
        }
    }

    private void OnStateChange(string CurrentState, string NextState)
    {
        for (int i = 0; i < AllSprites.Length; i++)
        {
            // Only the first matching entry applies; no match leaves the sprite and color
            // unchanged.
            if (AllSprites[i].State == NextState)
            {
                if (ImageReplacer && AllSprites[i].Sprites.Length > 0)
                {
                    // The integer Random.Range excludes its maximum, so any sprite in the list can
                    // be chosen; the image is then resized to that sprite's native size.
                    ImageReplacer.sprite = AllSprites[i].Sprites[UnityEngine.Random.Range(0, AllSprites[i].Sprites.Length)];
                    ImageReplacer.SetNativeSize();
                }
                if (ColorReplacer)
                {
                    ColorReplacer.color = AllSprites[i].color;
                }
                break;
            }
            
        }
    }

    /// <summary>
    /// Mapping edited in the inspector; color defaults to white.
    /// </summary>
    [Serializable]
    public class StateSprites
    {
        public string State;
        public Sprite[] Sprites;
        public Color color = Color.white;
    }
}
