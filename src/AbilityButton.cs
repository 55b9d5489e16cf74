using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One slot of the in-level ability bar; a press uses the ability when it is ready.
/// </summary>
public class AbilityButton : MonoBehaviour {
	public AbilityManager.AbilityID ID;

	public bool IsReady { get { return AbilityManager.IsReady(ID); } }

	Image fill;

	void Awake() {
		Button b = GetComponent<Button>();
		if (b) b.onClick.AddListener(Use);
		fill = GetComponent<Image>();
	}

	/// The button's image fills as the ability cools down.
	void Update() {
		if (fill) fill.fillAmount = AbilityManager.GetFillRatio(ID);
	}

	public void Use() {
		if (IsReady) AbilityManager.Use(ID);
	}
}
