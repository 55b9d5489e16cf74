// Stand-in for UnityEngine.EventSystems (Unity UI): UIBehaviour, EventSystem, PointerEventData and the pointer handler interfaces. Nothing sends events; whoever drives the run calls the handlers.
namespace UnityEngine.EventSystems {
	public abstract class UIBehaviour : MonoBehaviour {
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class EventSystem : UIBehaviour {
		public int pixelDragThreshold = 10;
	}

	public class PointerEventData {
		public Vector2 position, pressPosition, delta;
		public int pointerId;
		public bool eligibleForClick;

		/// <summary>
		/// The event system passed in is ignored and not stored, unlike Unity, which keeps it with
		/// the event data.
		/// </summary>
		public PointerEventData(EventSystem eventSystem) { }
	}

	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}
