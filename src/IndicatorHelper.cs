using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Gives an iIndicatorData owner its world indicator. Claim loads the prefab
/// Prefabs/Indicators/&lt;key&gt;, puts a copy on the shared canvas, links every Indicator* component
/// in it to the owner and then runs onClaimed. With no such prefab nothing is linked and onClaimed
/// does not run.
/// </summary>
public static class IndicatorHelper
{
	public static IEnumerator Claim(string key, iIndicatorData owner, Action onClaimed)
	{
		ResourceRequest request = Resources.LoadAsync<GameObject>("Prefabs/Indicators/" + key);
		yield return request;
		GameObject prefab = request.asset as GameObject;
		if (!prefab)
			yield break;

		GameObject indicator = UnityEngine.Object.Instantiate(prefab);
		if (LBF_Tools.CanvasInstance)
			indicator.transform.SetParent(LBF_Tools.CanvasInstance.transform);
		foreach (IndicatorDestroyer part in indicator.GetComponentsInChildren<IndicatorDestroyer>(true))
			part.Link(owner);
		foreach (IndicatorFade part in indicator.GetComponentsInChildren<IndicatorFade>(true))
			part.Link(owner);
		foreach (IndicatorFiller part in indicator.GetComponentsInChildren<IndicatorFiller>(true))
			part.Link(owner);
		foreach (IndicatorPosition part in indicator.GetComponentsInChildren<IndicatorPosition>(true))
			part.Link(owner);
		foreach (IndicatorStateChange part in indicator.GetComponentsInChildren<IndicatorStateChange>(true))
			part.Link(owner);
		if (onClaimed != null)
			onClaimed();
	}
}
