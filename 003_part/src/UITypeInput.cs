/*
 * Edits a single line of text in a label while the menu item on the same object is selected, and
 * draws a blinking caret at the edit position. While selected, it sets MasterUI.disableInput to 1
 * every frame, and only UnSelect sets it back to 0. Typed characters come from Input.inputString,
 * or from the system clipboard when Ctrl+V is pressed. Enter or Return sends OnClick to submitOb
 * instead of adding a character. Start expects child objects named "Label" and "Background" and
 * puts the caret at the end of the initial text.
 */
using UnityEngine;
public class UITypeInput : MonoBehaviour {
	public UILabel inputField;
	public UISprite inputBG;
	public Transform thisTrans;
	public string inputText;
	public UITypeInput thisScript;
	public int carratLoc;
	public string carratChar;
	public double lastCarratTime;
	public int carratEnabled = 1;
	public UIMenuSelect menuItem;
	public GameObject submitOb;
	void Start () {
		inputField = transform.Find ("Label").GetComponent<UILabel> ();
		thisTrans = transform;
		thisScript = this;
		menuItem = transform.GetComponent<UIMenuSelect>();
		inputBG = transform.Find("Background").GetComponent<UISprite>();
        carratLoc = inputText.Length;
	}
	void Update () {
		if(menuItem.selected == 1){
			MasterUI.disableInput = 1;
		string typeIn = Input.inputString;
			if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
				if (Input.GetKeyDown(KeyCode.V)) {
					typeIn = GUIUtility.systemCopyBuffer;
				}
			}
         foreach (char c in typeIn) {
                // Backspace removes the character before the caret: "abc" with the caret at 2
                // becomes "ac", and the caret moves to 1.
                if (c == "\b"[0]) {
                    if (inputText.Length > 0 && carratLoc > 0) {
                        inputText = inputText.Substring(0, carratLoc - 1) + inputText.Substring(carratLoc, inputText.Length - carratLoc);
						carratLoc += -1;
						
		
                    }
                } else if ((c == "\n"[0]) || (c == "\r"[0])) {//return key
						submitOb.SendMessage("OnClick");
                }
                else
                {
                    // Other characters are inserted at the caret, which then moves past them.
                    inputText = inputText.Substring(0, carratLoc) + c + inputText.Substring(carratLoc, inputText.Length - carratLoc);
                    carratLoc += 1;
                }
         }
					if(Input.GetKeyDown(KeyCode.LeftArrow) && carratLoc > 0){
						carratLoc += -1;
					}
					if(Input.GetKeyDown(KeyCode.RightArrow) && carratLoc < inputText.Length){
						carratLoc += 1;
					}
				
					// Delete removes the character after the caret and leaves the caret where it
					// is.
					if(Input.GetKeyDown(KeyCode.Delete) && carratLoc < inputText.Length){
						inputText = inputText.Substring(0, carratLoc) + inputText.Substring(carratLoc+1, inputText.Length-carratLoc -1);
					}
			// The caret toggles between "|" and empty every 0.5 seconds of game time.
			if(lastCarratTime+0.5 < MasterTime.gameTime){
				lastCarratTime = MasterTime.gameTime;
				if(carratEnabled == 0){
					carratEnabled = 1;
					carratChar = "|";
				}else{
					carratEnabled = 0;
					carratChar = string.Empty;
				}
			}
					inputField.text = inputText;
					// The label shows the text split at the caret with the caret character
					// between: "ab" + "|" + "c".
					inputField.text = inputText.Substring(0, carratLoc);
					inputField.text += carratChar;
					inputField.text += inputText.Substring(carratLoc, inputText.Length-carratLoc);
		} else {
				inputField.text = inputText;
		}
	}
	public void SetText (string incString) {
		// The caret is moved to the end of the new text, so later edits stay within range.
		inputText = incString + string.Empty;
		carratLoc = inputText.Length;
	}
	public void UnSelect () {			
		MasterUI.disableInput = 0;
	}
}
