// A stand-in for the Unity engine: UI holders (nothing is drawn) and the pointer event types.
// The host plays the EventSystem's part and calls the handlers.
namespace UnityEngine.UI {
	public class Graphic : Behaviour {
		public Color color = Color.white;
	}

	public class Text : Graphic {
		public string text = "";
	}

	public class Image : Graphic {
	}
}

namespace UnityEngine.EventSystems {
	public interface IEventSystemHandler {
	}

	public interface IPointerClickHandler : IEventSystemHandler {
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IPointerEnterHandler : IEventSystemHandler {
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler : IEventSystemHandler {
		void OnPointerExit(PointerEventData eventData);
	}

	public interface IBeginDragHandler : IEventSystemHandler {
		void OnBeginDrag(PointerEventData eventData);
	}

	public interface IDragHandler : IEventSystemHandler {
		void OnDrag(PointerEventData eventData);
	}

	public interface IEndDragHandler : IEventSystemHandler {
		void OnEndDrag(PointerEventData eventData);
	}

	public struct RaycastResult {
		public GameObject gameObject;

		public bool isValid { get { return gameObject != null; } }
	}

	public class PointerEventData {
		public enum InputButton { Left, Right, Middle }

		public InputButton button;
		public int clickCount = 1;
		public RaycastResult pointerCurrentRaycast;
	}
}
