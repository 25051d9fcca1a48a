// Stand-in for the engine's UI text and event system interfaces (UnityEngine.UI, UnityEngine.EventSystems): pointer events come from TextScreen.
namespace UnityEngine.UI {
	/// <summary>
	/// Here a plain behaviour that only holds the string, unlike Unity's Text, which is a Graphic
	/// that draws it with a font.
	/// </summary>
	public class Text : MonoBehaviour {
		public string text = "";
	}
}

namespace UnityEngine.EventSystems {
	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

	public class PointerEventData {
		public enum InputButton { Left, Right, Middle }
		public InputButton button;
		public Vector2 position;
		public int clickCount;
	}
}
