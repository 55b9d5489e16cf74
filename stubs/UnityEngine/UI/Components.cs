// Stand-in for UnityEngine.UI.Button, GraphicRaycaster and BaseMeshEffect (Unity UI). Nothing raycasts; whoever drives the run calls onClick.Invoke().
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI {
	public class Button : UIBehaviour {
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class GraphicRaycaster : UIBehaviour {
		public virtual int sortOrderPriority { get { return int.MinValue; } }
	}

	public abstract class BaseMeshEffect : UIBehaviour {
		protected Graphic graphic { get { return GetComponent<Graphic>(); } }
		public abstract void ModifyMesh(VertexHelper vh);
	}
}
