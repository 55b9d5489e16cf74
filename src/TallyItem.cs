using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// One results tile of TallyScreen; it pops in after its delay and shows the new value.
/// </summary>
public class TallyItem : MonoBehaviour {
	public Text Value;

	public void Setup(TallyObject data, float delay) {
		gameObject.SetActive(true);
		transform.localScale = Vector3.zero;
		StartCoroutine(Show(data, delay));
	}

	IEnumerator Show(TallyObject data, float delay) {
		yield return new WaitForSeconds(delay);
		transform.localScale = Vector3.one;
		if (Value) Value.text = data.New.ToString("N0");
	}
}
