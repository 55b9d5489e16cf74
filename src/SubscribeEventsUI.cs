using UnityEngine;
using UnityEngine.EventSystems;
using System;

/// <summary>
/// Forwards pointer clicks on a UI object as an event (LBF_Tools.SubscriberUI).
/// </summary>
public class SubscribeEventsUI : MonoBehaviour, IPointerClickHandler {
	public event Action<PointerEventData> OnClick;

	public void OnPointerClick(PointerEventData eventData) {
		if (OnClick != null) OnClick(eventData);
	}
}
