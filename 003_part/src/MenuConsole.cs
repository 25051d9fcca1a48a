/*
 * Opens the chat input frame and attaches this component to it, so that Update sends or dismisses
 * the typed text. Open closes any earlier console frame, copies the console's transmit index for
 * history browsing and shows the recent messages; OnDestroy hides them again when the frame's
 * object goes away. The static inputText is kept current by the text input callback and is what
 * Enter sends.
 */
using UnityEngine;

public class MenuConsole : MonoBehaviour {

  public static UIMenuFrame menuFrame;
  public static string inputText = string.Empty;
  static int transmitIndex;

  void Start () {
  }

  void Update () {
    // Enter sends only non-empty text, then clears it; the frame closes either way.
    if (cInput.GetKeyDown("Enter")) {
      if (inputText.Length > 0) {
        MasterConsole.DraftMessage(inputText);
        inputText = string.Empty;
      }
      if (menuFrame != null) {
        menuFrame.Close();
      }
    }
    if (cInput.GetKeyDown("Escape")) {
      if (menuFrame != null) {
        menuFrame.Close();
      }
    }
  }

  public void OnDestroy () {
    MasterConsole.HideRecentMessages();
  }

  public static UIMenuFrame Open (string inc_input="") {
    if (menuFrame != null) {
      menuFrame.Close();
    }
    menuFrame = UIMenuFrame.CreateFrame("MenuChat");
    menuFrame.gameObject.AddComponent<MenuConsole>();
    menuFrame.gridWidth = MasterConsole.GetWidth();
    menuFrame.gridHeight = MasterConsole.GetRowHeight() + 6;
    menuFrame.alignY = 0;
    menuFrame.alignX = 0;
    menuFrame.offsetY = menuFrame.gridHeight;
    // A local copy, so browsing history here does not change MasterConsole's own index.
    transmitIndex = MasterConsole.transmitIndex;

    UIMenuItem inputItem = menuFrame.CreateMenuItem(1);
    inputItem.textAnchor = TextAnchor.MiddleLeft;
    inputItem.SetSelected(2);
    UITextInput textInput = inputItem.gameObject.AddComponent<UITextInput>();
    inputItem.callbackDownSelected = delegate (GameObject inc_gob) {
      // A negative index leaves the text untouched.
      if (transmitIndex < 0) {
        return 0;
      }
      // The entry is loaded before the index moves back, so the first Down shows the starting
      // entry. With three entries starting at 2, Down shows entry 2, then 1, then 0, and stays on
      // 0.
      textInput.SetText(MasterConsole.messagesTransmit[transmitIndex]);
      if (transmitIndex > 0) {
        transmitIndex--;
      }
      textInput.carratIndex = textInput.inputText.Length;
      textInput.Focus();
      return 0;
    };
    inputItem.callbackUpSelected = delegate (GameObject inc_gob) {
      // Up moves forward and loads the next entry. On the last entry it changes nothing and
      // returns 1 instead of 0.
      if (transmitIndex < MasterConsole.messagesTransmit.Count - 1) {
        textInput.Focus();
        transmitIndex++;
        textInput.SetText(MasterConsole.messagesTransmit[transmitIndex]);
        return 0;
      }
      return 1;
    };

    inputText = inc_input;
    textInput.maxChars = 512;
    textInput.SetText(inputText);
    textInput.callbackInput = delegate (string inc_string) {
      inputText = inc_string;
    };

    MasterConsole.ShowRecentMessages();
    return menuFrame;
  }

}
