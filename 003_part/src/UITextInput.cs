using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A text field on a UIMenuItem. Clicking the item (or Focus, or the item's selected state 2 at start) makes it the
/// one field taking typed text: characters from Input.inputString go in at the caret up to maxChars, Backspace and
/// Delete remove, Left/Right move the caret, Ctrl+V pastes; each change calls callbackInput with the text and Return
/// calls callbackEnter with it. While a field takes text the game's controls are off (MasterUI.disableInput).
/// characterMode: 0 any text, 1 letters and digits, 2 a password shown as stars, 3 a number.
/// The item shows the text, with a caret while focused, or the placeholder while empty.
/// </summary>
public class UITextInput : MonoBehaviour, IPointerClickHandler {
	public enum CharacterMode { ALL = 0, ALPHANUMERIC = 1, PASSWORD = 2, NUM = 3 }

	public static UITextInput focused;

	public string inputText = string.Empty;
	public string placeholder = string.Empty;
	public int characterMode = 0;
	public int maxChars = 64;
	public int carratIndex = 0;
	public DelegateString callbackInput;
	public DelegateObject callbackEnter;
	public UIMenuItem menuItem;

	private int takenFrame = -1;

	void Awake() {
		menuItem = gameObject.GetComponent<UIMenuItem>();
	}

	void Start() {
		if (menuItem != null && menuItem.selected == 2) {
			Focus();
		}
		Show();
	}

	void Update() {
		TakeInput();
	}

	void OnDisable() {
		if (focused == this) {
			Unfocus();
		}
	}

	public void OnPointerClick(PointerEventData data) {
		Focus();
	}

	public void Focus() {
		if (focused != null && focused != this) {
			focused.Unfocus();
		}
		focused = this;
		MasterUI.disableInput = 1;
		if (menuItem != null && menuItem.selected != 2) {
			menuItem.SetSelected(2);
		}
		Show();
	}

	public void Unfocus() {
		if (focused == this) {
			focused = null;
			MasterUI.disableInput = 0;
		}
		if (menuItem != null && menuItem.selected == 2) {
			menuItem.SetSelected(0);
		}
		Show();
	}

	/// <summary>
	/// Replaces the text (callbackInput hears of a change) and puts the caret at its end.
	/// </summary>
	public void SetText(string inc_text) {
		string prevText = inputText;
		inputText = inc_text == null ? string.Empty : inc_text;
		carratIndex = inputText.Length;
		if (inputText != prevText && callbackInput != null) {
			callbackInput(inputText);
		}
		Show();
	}

	/// <summary>
	/// Takes this frame's keys once (the menu frames call it first, so their scripts read the new text).
	/// </summary>
	public void TakeInput() {
		if (focused != this || takenFrame == Time.frameCount) { return; }
		takenFrame = Time.frameCount;
		string typed = Input.inputString;
		if ((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) && Input.GetKeyDown(KeyCode.V)) {
			typed = ClipboardHelper.clipBoard;
		}
		string prevText = inputText;
		int enter = 0;
		carratIndex = Mathf.Clamp(carratIndex, 0, inputText.Length);
		foreach (char c in typed) {
			if (c == '\b') {
				if (carratIndex > 0) {
					inputText = inputText.Remove(carratIndex - 1, 1);
					carratIndex--;
				}
			} else if (c == '\n' || c == '\r') {
				enter = 1;
			} else if (inputText.Length < maxChars && IsAllowed(c)) {
				inputText = inputText.Insert(carratIndex, c.ToString());
				carratIndex++;
			}
		}
		if (Input.GetKeyDown(KeyCode.LeftArrow) && carratIndex > 0) {
			carratIndex--;
		}
		if (Input.GetKeyDown(KeyCode.RightArrow) && carratIndex < inputText.Length) {
			carratIndex++;
		}
		if (Input.GetKeyDown(KeyCode.Delete) && carratIndex < inputText.Length) {
			inputText = inputText.Remove(carratIndex, 1);
		}
		if (inputText != prevText && callbackInput != null) {
			callbackInput(inputText);
		}
		Show();
		if (enter > 0 && callbackEnter != null) {
			callbackEnter(inputText);
		}
	}

	private bool IsAllowed(char c) {
		if (char.IsControl(c)) { return false; }
		if (characterMode == (int)CharacterMode.NUM) {
			return char.IsDigit(c) || c == '.' || c == '-';
		}
		if (characterMode == (int)CharacterMode.ALPHANUMERIC) {
			return char.IsLetterOrDigit(c);
		}
		return true;
	}

	private void Show() {
		if (menuItem == null) { return; }
		string shown = characterMode == (int)CharacterMode.PASSWORD ? new string('*', inputText.Length) : inputText;
		if (focused == this) {
			shown = shown.Insert(Mathf.Clamp(carratIndex, 0, shown.Length), "|");
		} else if (shown.Length == 0) {
			shown = placeholder;
		}
		if (menuItem.text != shown) {
			menuItem.SetText(shown);
		}
	}
}
