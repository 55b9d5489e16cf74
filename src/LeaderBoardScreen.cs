/*
 * Shows the global and friends leaderboards as rows cloned from one template entry. Open hides the
 * template and, once a user name is set, requests each board that has no data and no pending
 * request. ReadInGlobalData and ReadInFriendData store the entries, clear the matching retrieving
 * flag and lay out one row per entry. RefreshBoard reruns Open on the screen found under the
 * canvas.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class LeaderboardPrefab : MonoBehaviour {

	RectTransform rt;

	public Text nameText;
	public Text packText;
	public RectTransform xpHolder;
	public float buffer;

	public RectTransform rectTransform
	{
		get
		{
			// The RectTransform is looked up on first use and then cached.
			if (rt == null)
				rt = GetComponent<RectTransform> ();
			return rt;
		}
	}

	public void Setup(LeaderboardEntry entry,int placing)
	{
		// The placing is prefixed as rich text, so placing 3 gives <size=16>3.</size> followed by
		// the name.
		nameText.text = "<size=16>" +placing + ".</size> " +  entry.playerName;
		packText.text = entry.score.ToString ();
		// The level readout is optional; without xpHolder or a Text under it, the row shows only
		// the name and score.
		if (xpHolder)
		{
			Text xpText = xpHolder.GetComponentInChildren<Text> ();
			if (xpText)
				xpText.text = entry.level.ToString ();
		}
	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}

public class LeaderboardScreen : ScreenDefault {

	public LeaderboardPrefab EntryPrefab;
	public RectTransform globalHolder;
	public RectTransform friendHolder;
	public RectTransform unnamedHolder;
	public LeaderboardEntry[] globalData = null;
	public LeaderboardEntry[] friendData = null;

	bool retrievingGlobal = false;
	bool retrievingFriends = false;

	void Open(IDictionary dict)
	{
		// The template stays hidden; each clone is switched on individually.
		if (EntryPrefab.gameObject.activeSelf)
			EntryPrefab.gameObject.SetActive (false);
		// With an empty user name, no request is made and unnamedHolder is shown instead.
		if (BrainCloudManager.UserName != string.Empty) {
			// Loaded data or a pending request both block another fetch of the same board.
			if (globalData == null && !retrievingGlobal)
				RetrieveGlobalData ();
			if (friendData == null && !retrievingFriends)
				RetrieveFriendData ();
			if (unnamedHolder)
				unnamedHolder.gameObject.SetActive (false);
		} else {
			if (unnamedHolder)
				unnamedHolder.gameObject.SetActive (true);	
		}
	}

	public void RetrieveGlobalData()
	{
		Debug.Log ("getting Global Data");
		// The second argument selects the board: false here, true in RetrieveFriendData.
		SocialManager.ShowLeaderBoard (SocialManager.PackLeaderBoardID, false);
		retrievingGlobal = true;
	}

	public void RetrieveFriendData()
	{
		Debug.Log ("getting Friend Data");
		SocialManager.ShowLeaderBoard (SocialManager.PackLeaderBoardID, true);
		retrievingFriends = true;
	}

	public void ReadInGlobalData(LeaderboardEntry[] entries)
	{
		Debug.Log ("reading in global data: " + entries.Length);
		globalData = entries;
		retrievingGlobal = false;
		RectTransform rt = globalHolder.GetComponent<RectTransform> ();
		// The holder height only grows. For example, 10 entries of height 40 with buffer 5 ask for
		// 450, and a holder that is already taller keeps its height.
		rt.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, Mathf.Max (entries.Length * (EntryPrefab.rectTransform.sizeDelta.y + EntryPrefab.buffer), rt.sizeDelta.y));
		for (int i = 0; i < entries.Length; ++i) {
			// Passing worldPositionStays as true makes each clone start at the template's
			// position.
			LeaderboardPrefab go = (Instantiate (EntryPrefab.gameObject, globalHolder, true) as GameObject).GetComponent<LeaderboardPrefab> ();
			go.gameObject.SetActive (true);
			go.Setup (entries [i], i + 1);
			RectTransform gort = go.rectTransform;
			// Row i drops by i times (height + buffer), so row 0 stays in place and row 2 drops 90
			// in the example above.
			gort.localPosition -= new Vector3 (0, (EntryPrefab.rectTransform.sizeDelta.y + EntryPrefab.buffer) * i);
		}
	}

	public void ReadInFriendData(LeaderboardEntry[] entries)
	{
		Debug.Log ("reading in friend data: " + entries.Length);
		friendData = entries;
		retrievingFriends = false;
		RectTransform rt = friendHolder.GetComponent<RectTransform> ();
		rt.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, Mathf.Max (entries.Length * (EntryPrefab.rectTransform.sizeDelta.y + EntryPrefab.buffer), rt.sizeDelta.y));
		for (int i = 0; i < entries.Length; ++i) {
			LeaderboardPrefab go = (Instantiate (EntryPrefab.gameObject, friendHolder, true) as GameObject).GetComponent<LeaderboardPrefab> ();
			go.gameObject.SetActive (true);
			go.Setup (entries [i], i+1);
			RectTransform gort = go.rectTransform;
			gort.localPosition -= new Vector3 (0, (EntryPrefab.rectTransform.sizeDelta.y + EntryPrefab.buffer) * i);
		}
	}
	/// <summary>
	/// Presents panel to change to user's player name.
	/// </summary>
	public void PrepareNameSet()
	{
		CanvasController.self.OpenPanel (CanvasController.ScreenType.NameEntry,null);
	}

	public static void RefreshBoard()
	{
		if (CanvasController.self != null)
		{
			LeaderboardScreen ls = CanvasController.self.GetComponentInChildren<LeaderboardScreen> ();
			// Open ignores its argument; boards that are already loaded are not fetched again.
			if (ls)
				ls.Open (null);
		}
	}
}
