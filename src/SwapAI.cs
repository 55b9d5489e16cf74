/*
 * Holds an active and an inactive sprite, a target Image, and a public click hook.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwapAI : MonoBehaviour {

    public Sprite Active;
    public Sprite NotActive;
    public Image Changer;

    void Start()
    {
    }
	
	public void OnClick()
    {
    }


}
