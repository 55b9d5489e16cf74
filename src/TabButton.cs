/*
 * Makes a group of tabs where only one at a time shows its content and highlight image, and each
 * tab lists the others in otherTabs. A tab activates itself in Awake when no other tab is active
 * yet. A screen can also pick a tab through the Tab entry of the data it receives in Open.
 * Otherwise tabs switch when their child Button is clicked, unless the group is locked.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TabButton : MonoBehaviour {

	public GameObject myContent;
	public Image selectedImage;
	public TabButton[] otherTabs;
	private bool activated;

	private bool Locked = false;
	void Awake()
	{
		bool found = false;
		for(int i = 0; i < otherTabs.Length; i++)
		{
			if(otherTabs[i].activated)
			{
				found = true;
			}
		}
		
		if(!found)
		{
			SetThisAsActive();
		}
	}

	public void Open(System.Collections.IDictionary Data)
	{
		// Data comes from the screen's Open broadcast. A Tab value equal to this object's name
		// selects this tab, and any Lock entry blocks clicks until the next open.
		if(Data.Contains("Tab") && (Data["Tab"].ToString() == gameObject.name))
		{
			SetThisAsActive();
		}
		Locked = Data.Contains("Lock");

		// Re-applies the current state, so active content is shown again and gets OnGainFocus each
		// time the screen opens.
		SetActive(activated);
	}

	private void SetActive(bool p)
	{
		activated = p;
		if(myContent != null)
		{
			myContent.SetActive(activated);

			if(activated)
			{
				myContent.BroadcastMessage("OnGainFocus", SendMessageOptions.DontRequireReceiver);
			}
			if(selectedImage != null)
			{
				selectedImage.enabled = activated;
			}
			if(activated) {
				transform.SetAsFirstSibling();
			}
		}
	}

	private void SetThisAsActive()
	{
		SetActive(true);
		for(int i = 0; i < otherTabs.Length; i ++)
		{
			otherTabs[i].SetActive(false);
		}
	}

	// Use this for initialization
	void Start () {
		Button b = GetComponentInChildren<Button>(true);
		if(b)
		{
			b.onClick.AddListener(() => { OnClick(); });
		}
	}
	
	private void OnClick()
	{
		if(activated || Locked) { return; }
		
		for(int i = 0; i < otherTabs.Length; i++)
		{
			TabButton tb = otherTabs[i];
			if(tb != null)
			{
				tb.transform.SetAsFirstSibling();
				tb.activated = false;
				if(tb.selectedImage != null)
				{
					tb.selectedImage.enabled = false;
				}
				if(tb.myContent != null)
				{
					tb.myContent.gameObject.SetActive(false);
				}
			}
		}
		transform.SetAsLastSibling();
		activated = true;
		if(selectedImage != null)
		{
			selectedImage.enabled = true;
		}
		myContent.SetActive(true);
		myContent.BroadcastMessage("OnGainFocus", SendMessageOptions.DontRequireReceiver);
	}
}
