/// <summary>
/// Fills the character selection grid. Awake hooks the BG click to CloseCurrentMenu, which closes
/// any open swap button menu. On enable or focus, the panel resets its position, Clean destroys
/// every child except BG, and Fill instantiates Prefab once per showable character, sorted
/// ascending by selection priority.
/// </summary>
public class CharacterSelectionFill : UnityEngine.MonoBehaviour
{
	public UnityEngine.GameObject Prefab;
	public UnityEngine.GameObject BG;

	private void Awake()
	{
		DORBEDEX_Tools.SubscriberUI(BG).OnClick += OnClick;
	}

	public void Open(System.Collections.IDictionary data)
	{
		Clean();
	}

	public void OnGainFocus()
	{
		transform.localPosition = UnityEngine.Vector3.zero;
		Clean();
		Fill();
	}

	public void OnClick(UnityEngine.EventSystems.PointerEventData evd)
	{
		CloseCurrentMenu();
	}

	public void Clean()
	{
		foreach (UnityEngine.Transform T in transform)
		{
			if (T.gameObject != BG)
				Destroy(T.gameObject);
		}
	}

	public void Fill()
	{
		var SortedChars = new DORBEDEX_SortedList<CharacterManager.CharacterInfo, int>(DORBEDEX_SortedList<CharacterManager.CharacterInfo, int>.SortOrder.Acending);
		foreach (var ci in CharacterManager.AllCharacters)
			SortedChars.Add(ci, ci.GetSelectionPriority());

		// Columns fall at x -195, -65, 65 and 195; the next step reaches 325, which is over 200,
		// so each row holds four buttons, with rows 135 apart starting at y -25.
		const float w = 130;
		const float mW = 200;
		const float SX = -195;
		const float h = 135;
		float cX = SX;
		float cY = -25;
		float iD = 0; //Instance Delay - This is to make loading an item slightly delayed to cheeckerboard the loading

		foreach (var ci in SortedChars)
		{
			// A null CanShowInSelection means the character is always shown.
			if (ci.CanShowInSelection != null && !ci.CanShowInSelection(ci))
				continue;

			var csB = UnityEngine.Object.Instantiate(Prefab).GetComponent<CharacterSelectionSwapButton>();
			csB.gameObject.SetActive(true);
			csB.Set(ci, iD);
			csB.transform.SetParent(transform, false);
			(csB.transform as UnityEngine.RectTransform).anchoredPosition = new UnityEngine.Vector2(cX, cY);

			cX += w; //Move by width
			if (cX > mW) //check max width
			{
				cX = SX; //reset to start
				cY -= h; //shift dowm one
			}

			// Shown buttons get delays of 0, 0.01, 0.02 and so on; skipped characters do not
			// advance the delay.
			iD += .01f;
		}
	}

	private void OnEnable()
	{
		OnGainFocus();
	}

	public void CloseCurrentMenu()
	{
		if (CharacterSelectionSwapButton.Selected != null)
		{
			CharacterSelectionSwapButton.Selected.SetAnimState(0);
			CharacterSelectionSwapButton.Selected = null;
		}
	}
}
