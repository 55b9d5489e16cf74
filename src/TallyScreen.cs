/*
 * Fills the end-of-level tally screen and its optional share panel. Open shows the crystal, bone
 * and pack gains and, when a screenshot is supplied, reveals the share panel after a delay. SetUp
 * activates and lines up the tally items that match the given results. DoSocialPost stamps the
 * screenshot once with two icons and a sliced border, saves it as PNG and starts a share.
 * PostComplete, subscribed only while enabled, may pay a timed bonus and plays the panel's outro.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class TallyScreen : MonoBehaviour
{
	/// <summary>
	/// Maps each TallyType to the item that displays it. SetUp hides every entry and reactivates
	/// only those whose type appears in its input.
	/// </summary>
	public List<TallyItemLookup> ItemLookup = new List<TallyItemLookup>();

	public RectTransform ObjectiveHolder;
	public RectTransform ExtraStuffBG;

	public float ObjectiveSpacing = 75;
	public float ObjectiveSideSpacing = 15;
	/// <summary>
	/// -1 means the holder's width at the first SetUp becomes the lower clamp, and that width is
	/// kept for later calls.
	/// </summary>
	public float ObjectiveMinScale = -1;
	public float ObjectiveMaxSacle = 400;

	public float ExtraBGSpacing = 50;
	public float ExtraBGSideSpacing = 15;
	public float ExtraMinScale = -1;
	public float ExtraMaxScale = 600;

	public RectTransform ReturnButton;
	public RectTransform SocialPost;
	public RectTransform SocialRewardBanner;
	public Image SocialScreenshot;
	public Sprite socksIcon, logoIcon;
	public Sprite borderTexture;
	/// <summary>
	/// Socks icon: top-left corner offset from the post's top-left. Logo: bottom-right corner
	/// offset from the post's bottom-right. Both are in pixels.
	/// </summary>
	public Vector2 socksIconOffset, logoIconOffset;
	/// <summary>
	/// Insets in border-sprite pixels (x left, y bottom, z right, w top). Border pixels inside them
	/// are alpha-blended over the screenshot, and pixels in the outer margin replace it outright.
	/// </summary>
	public Vector4 borderDeadZone;

	public Transform ExtraStuffHolder;
	public Text BonusBoneText;
	public Text BonusCrystalText;
	public Text BonesGained;
	public Text GemsGained;
	public Text PackGained;

	int crystals;
	public Texture2D postTexture;
	bool postStamped;

	static int OutroHash = Animator.StringToHash("DoOutro");

	public enum TallyType
	{
		LBF_Count, Crystals, Bones, CritterKillCount, HumanKillCount, TimeToComplete,
		Destruction, ChaseCount, EscapeCount, BoostUseCount, HazardsDestoryed, Pack,
	}

	[System.Serializable]
	public struct TallyItemLookup
	{
		public TallyType Type;
		public TallyItem Button;
	}

	public void Quit()
	{
		CanvasController.self.OpenPanel(CanvasController.ScreenType.LoadingScreen, new System.Collections.Hashtable { { "s", "LevelSelect" } });
	}

	public void Open(System.Collections.IDictionary data)
	{
		// Each of "c", "b" and "p" must hold a boxed int; the casts throw on a missing key or
		// another type.
		GemsGained.text = "+" + ((int)data["c"]).ToString("N0");
		BonesGained.text = "+" + ((int)data["b"]).ToString("N0");
		PackGained.text = "+" + ((int)data["p"]).ToString("N0");

		crystals = (int)data["c"];

		if (data.Contains("h") && (Texture2D)data["h"] != null) {
			SetupSocialPost((Texture2D)data["h"], 2);
		} else {
			SocialPost.gameObject.SetActive(false);
		}

		if (GameMenuController.active) {
			GameMenuController.active.HideButtons(string.Empty);
		}
	}
	void OnEnable() {
		SocialManager.ShareComplete += PostComplete;
	}
	void OnDisable() {
		SocialManager.ShareComplete -= PostComplete;
	}

	public void SetUp(List<TallyObject> Items)
	{
		if (ObjectiveMinScale == -1) { ObjectiveMinScale = ObjectiveHolder.sizeDelta.x; }

		for (int i = 0 ; i < ItemLookup.Count ; i++) {
			TallyItemLookup item = ItemLookup[i];
			item.Button.gameObject.SetActive(false);
		}

		int j = 0;

		List<GameObject> topRow = new List<GameObject>();
		List<GameObject> bottomRow = new List<GameObject>();

		Debug.Log(Items.Count + ":" + ItemLookup.Count);

		for (int i = 0 ; i < Items.Count ; i++) {
			for (int x = 0 ; x < ItemLookup.Count ; x++) {

				if (Items[i].Type == ItemLookup[x].Type) {
					Debug.Log("setup type: " + Items[i].Type);
					TallyItemLookup item = ItemLookup[x];
					// j counts matches across all items, so the third item shown gets a 0.2 s
					// setup delay.
					item.Button.Setup(Items[i], j * .1f);
					topRow.Add(ItemLookup[x].Button.gameObject);
					j++;
				}
			}
		}

		float pos;
		Vector3 p;
		// Centers the row on zero: with 3 items and spacing 75, x becomes -75, 0, 75.
		pos = -(topRow.Count - 1) * ObjectiveSpacing / 2;

		for (int i = 0 ; i < topRow.Count ; i++) {
			p = topRow[i].transform.localPosition;
			p.x = pos;
			topRow[i].transform.localPosition = p;

			pos += ObjectiveSpacing;
		}

		// Width covers every slot plus side padding: 3 items give 3*75+2*15 = 255, which is then
		// clamped between ObjectiveMinScale and ObjectiveMaxSacle.
		ObjectiveHolder.sizeDelta = new Vector2(
			Mathf.Clamp((topRow.Count * ObjectiveSpacing) + (ObjectiveSideSpacing * 2), ObjectiveMinScale, ObjectiveMaxSacle),
			ObjectiveHolder.sizeDelta.y
		);

		// The row starts at half a spacing and the holder is shifted left by half the row's
		// length. With 2 items at spacing 50, the items sit at 25 and 75 and the holder moves to
		// -50, which centers them.
		pos = ExtraBGSpacing / 2;

		for (int i = 0 ; i < bottomRow.Count ; i++) {
			p = bottomRow[i].transform.localPosition;
			p.x = pos;
			bottomRow[i].transform.localPosition = p;

			pos += ExtraBGSpacing;
		}
		p = ExtraStuffHolder.localPosition;
		p.x = -(bottomRow.Count * ExtraBGSpacing) / 2;
		ExtraStuffHolder.localPosition = p;
	}


	public void SetupSocialPost(Texture2D tex, float delay)
	{
		StartCoroutine(DelayedSocialSetup(tex, delay));
	}
	public void DoSocialPost()
	{
		// AddIcons and AddBorder paint into postTexture in place, so this flag stops repeated
		// shares from stamping the same screenshot twice. DelayedSocialSetup clears it for each
		// new texture.
		if (!postStamped) {
			AddIcons(postTexture);
			AddBorder(postTexture);
			postStamped = true;
		}

		// The PNG must be on disk before PrepareShare gets the same path, and each post overwrites
		// that file.
		byte[] bytes = postTexture.EncodeToPNG();
		System.IO.File.WriteAllBytes(SocialManager.ScreenShotFilePath, bytes);

		SocialManager.PrepareShare(SocialManager.ScreenShotFilePath);
	}
	void PostComplete(bool cancelled)
	{
		if(!cancelled)
		{
			OnScreenDebug.Log("Shared?");

			// The bonus of 5 gems is given at most once per 30 minutes (30*60 seconds), timed by
			// the shared "HulkShareReward" timer. It is paid here: level select flies
			// crystalsOnReturn in as already paid.
			if(!GlobalTimer.Has("HulkShareReward") || GlobalTimer.GetTimeSinceLastSet("HulkShareReward") >= 30*60)
			{
				GlobalTimer.SetUseTime("HulkShareReward");
				PersistantPlayerData.HardTotal += 5;
				RewardDistributor.crystalsOnReturn += 5;

				crystals += 5;
				GemsGained.text = "+" + crystals.ToString("N0");
			}

			StartCoroutine(DelayedSocialOutro(0.48f));
		}

	}

	IEnumerator DelayedSocialSetup(Texture2D tex, float delay)
	{
		Sprite newSprite = Sprite.Create(tex, new Rect(0,0, tex.width, tex.height), Vector2.zero);
		// The preview sprite is set at once. The panel, postTexture and the postStamped reset all
		// wait for the delay.
		SocialScreenshot.sprite = newSprite;

		// The banner uses the same test as the payout in PostComplete, so it shows only when
		// sharing now would earn the bonus.
		if(SocialRewardBanner != null)
			SocialRewardBanner.gameObject.SetActive(!GlobalTimer.Has("HulkShareReward") || GlobalTimer.GetTimeSinceLastSet("HulkShareReward") >= 30*60);

		yield return new WaitForSeconds(delay);

		SocialPost.gameObject.SetActive(true);
		postTexture = tex;
		postStamped = false;
	}
	IEnumerator DelayedSocialOutro(float delay)
	{
		Animator anim = SocialPost.GetComponentInChildren<Animator>(true);
		anim.SetTrigger(OutroHash);
		// The wait lets the outro animation play before the panel is hidden.
		yield return new WaitForSeconds(delay);

		SocialPost.gameObject.SetActive(false);
	}
	/// <summary>
	/// Each icon is first copied out of its sprite's rect in the atlas into TCols, row by row, with
	/// a row width of rect.width. It is then blended onto the post as src*a + dst*(1-a).
	/// </summary>
	void AddIcons(Texture2D tex)
	{
		Color[] texcols = tex.GetPixels();
		Color[] TCols;
		Color[] Cols;
		int x = 0;
		int y = 0;
		int Index = 0;

		if(socksIcon != null)
		{
			Cols = socksIcon.texture.GetPixels();
			TCols = new Color[(int)(socksIcon.rect.size.x * socksIcon.rect.size.y)];

			for(int i=0 ; i<TCols.Length ; i++)
			{
				x = (i % (int)(socksIcon.rect.width)) + (int)socksIcon.rect.x;
				y = (i / (int)(socksIcon.rect.width)) + (int)socksIcon.rect.y;

				Index = (y * socksIcon.texture.width) + x;
				TCols[i] = Cols[Index];
			}

			for(int i=0 ; i<TCols.Length ; i++)
			{
				x = (i % (int)(socksIcon.rect.width)) + (int)socksIconOffset.x;
				// Pixel arrays run bottom-up. With post height 1024, icon height 64 and offset 20,
				// the icon lands on rows 940 to 1003, leaving 20 rows above it.
				y = (i / (int)(socksIcon.rect.width)) + (tex.height - ((int)socksIconOffset.y + (int)socksIcon.rect.height));

				Index = (y * tex.width) + x;
				texcols[Index] = (TCols[i] * TCols[i].a) + (texcols[Index] * (1-TCols[i].a));
			}
		}

		if(logoIcon != null)
		{
			Cols = logoIcon.texture.GetPixels();
			TCols = new Color[(int)(logoIcon.rect.size.x * logoIcon.rect.size.y)];

			for(int i=0 ; i<TCols.Length ; i++)
			{
				x = (i % (int)(logoIcon.rect.width)) + (int)logoIcon.rect.x;
				y = (i / (int)(logoIcon.rect.width)) + (int)logoIcon.rect.y;

				Index = (y * logoIcon.texture.width) + x;
				TCols[i] = Cols[Index];
			}

			for(int i=0 ; i<TCols.Length ; i++)
			{
				x = (i % (int)(logoIcon.rect.width)) + (tex.width - (int)logoIcon.rect.width) - (int)logoIconOffset.x;
				y = (i / (int)(logoIcon.rect.width)) + (int)logoIconOffset.y;

				Index = (y * tex.width) + x;
				texcols[Index] = (TCols[i] * TCols[i].a) + (texcols[Index] * (1-TCols[i].a));
			}
		}

		// Apply uploads the edited pixels, so the on-screen preview sprite built from this same
		// texture also shows the stamp.
		tex.SetPixels(texcols);
		tex.Apply();
	}
	/// <summary>
	/// Frames the screenshot with the border sprite in four passes: bottom band, top band, left
	/// column and right column. Corners are copied at full size, and the stretch between corners
	/// repeats one sprite column or row. The centre of the screenshot is left untouched.
	/// </summary>
	void AddBorder(Texture2D tex)
	{
		Color[] texcols = tex.GetPixels();
		Color[] TCols;
		Color[] Cols;
		int x = 0;
		int y = 0;
		int Index = 0;
		int newx = 0;
		int newy = 0;
		int newIndex;

		if(borderTexture != null)
		{
			Debug.Log("border's borders: " + borderTexture.border);

			Cols = borderTexture.texture.GetPixels();
			TCols = new Color[(int)(borderTexture.rect.size.x * borderTexture.rect.size.y)];

			for(int i=0 ; i<TCols.Length ; i++)
			{
				x = (i % (int)(borderTexture.rect.width)) + (int)borderTexture.rect.x;
				y = (i / (int)(borderTexture.rect.width)) + (int)borderTexture.rect.y;

				Index = (y * borderTexture.texture.width) + x;
				TCols[i] = Cols[Index];
			}

			//row up to upper border

			for(int i=0 ; i<tex.width * borderTexture.border.y ; i++)
			{
				x = i % tex.width;
				y = (int)Mathf.Floor(i / tex.width);

				// Maps a post column to a sprite column. With post width 100, sprite width 40 and
				// left and right borders of 10: x 5 stays 5, x 50 uses column 10, and x 95 uses
				// (95-90)+30 = 35.
				if(x <= borderTexture.border.x)
					newx = x;
				else if(x < tex.width - borderTexture.border.z)
					newx = (int)borderTexture.border.x;
				else
					newx = (x - (tex.width - (int)borderTexture.border.z)) + (int)(borderTexture.rect.width - borderTexture.border.z);

				newy = y;

				newIndex = newx + (newy * (int)borderTexture.rect.width);

				if(newx > borderDeadZone.x && newx < borderTexture.rect.width - borderDeadZone.z && newy > borderDeadZone.y)
					texcols[i] = ((TCols[newIndex] * TCols[newIndex].a) + (texcols[i] * (1-TCols[newIndex].a)));
				else
					texcols[i] = TCols[newIndex];
			}

			//row bottom

			for(int i=0 ; i<tex.width * borderTexture.border.w ; i++)
			{
				x = i % tex.width;
				// Covers the last border.w rows of the post, which newy maps onto the last
				// border.w rows of the sprite.
				y = (int)Mathf.Floor(i / tex.width) + (tex.height - (int)borderTexture.border.w);
				
				if(x <= borderTexture.border.x)
					newx = x;
				else if(x < tex.width - borderTexture.border.z)
					newx = (int)borderTexture.border.x;
				else
					newx = (x - (tex.width - (int)borderTexture.border.z)) + (int)(borderTexture.rect.width - borderTexture.border.z);

				newy = (int)Mathf.Floor(i / tex.width) + (int)borderTexture.rect.height - (int)borderTexture.border.w;

				newIndex = newx + (newy * (int)borderTexture.rect.width);

				Index = x + (y * tex.width);

				if(newx > borderDeadZone.x && newx < borderTexture.rect.width - borderDeadZone.z && newy < (int)borderTexture.rect.height - (int)borderDeadZone.w)
					texcols[Index] = ((TCols[newIndex] * TCols[newIndex].a) + (texcols[Index] * (1-TCols[newIndex].a)));
				else
					texcols[Index] = TCols[newIndex];
			}

			//column left

			for(int i=0 ; i<(tex.height - borderTexture.border.y - borderTexture.border.w) * borderTexture.border.x ; i++)
			{
				// Between the two bands, every row reads sprite row border.y, so that single row
				// is stretched over the post's height; the right column below does the same with
				// the sprite's last border.z columns.
				x = i % (int)borderTexture.border.x;
				y = (int)Mathf.Floor(i / (int)borderTexture.border.x) + (int)borderTexture.border.y;
				
				newx = x;
				newy = (int)borderTexture.border.y;

				newIndex = newx + (newy * (int)borderTexture.rect.width);

				Index = x + (y * tex.width);
				
				if(newx > borderDeadZone.x)
					texcols[Index] = ((TCols[newIndex] * TCols[newIndex].a) + (texcols[Index] * (1-TCols[newIndex].a)));
				else
					texcols[Index] = TCols[newIndex];
			}

			//column right

			for(int i=0 ; i<(tex.height - borderTexture.border.y - borderTexture.border.w) * borderTexture.border.z ; i++)
			{
				x = i % (int)borderTexture.border.z + tex.width - (int)borderTexture.border.z;
				y = (int)Mathf.Floor(i / (int)borderTexture.border.z) + (int)borderTexture.border.y;
				
				newx = i % (int)borderTexture.border.z + (int)borderTexture.rect.width - (int)borderTexture.border.z;
				newy = (int)borderTexture.border.y;
				
				newIndex = newx + (newy * (int)borderTexture.rect.width);

				Index = x + (y * tex.width);

				if(newx < borderTexture.rect.width - borderDeadZone.z)
					texcols[Index] = ((TCols[newIndex] * TCols[newIndex].a) + (texcols[Index] * (1-TCols[newIndex].a)));
				else
					texcols[Index] = TCols[newIndex];
			}

			tex.SetPixels(texcols);
			tex.Apply();
		}
	}
}
