/*
 * A text box read from Unity's Input while its UIMenuItem is selected. Typed characters are
 * inserted at a caret index, Backspace and Delete remove characters around the caret, the arrow
 * keys move it, and Enter or Return sends OnClick to submitOb. While selected, it sets
 * MasterUI.disableInput to 1; UnSelect sets it back to 0. The label shows the text with a "|" at
 * the caret that blinks every half second.
 */
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang;

[System.Serializable]
public class FieldInput : MonoBehaviour
{
    public UILabel inputField;
    public UISprite inputBG;
    public Transform thisTrans;
    public string inputText;
    public FieldInput thisScript;
    public int carratLoc;
    public string carratChar;
    public double lastCarratTime;
    public int carratEnabled = 1;
    public UIMenuItem menuItem;
    public GameObject submitOb;
    public virtual void Start()
    {
        inputField = (UILabel)((Transform)transform.Find("Label")).GetComponent(typeof(UILabel));
        thisTrans = transform;
        thisScript = this;
        menuItem = (UIMenuItem)transform.GetComponent(typeof(UIMenuItem));
        inputBG = (UISprite)((Transform)transform.Find("Background")).GetComponent(typeof(UISprite));
        // The caret starts at the end of the preset text.
        carratLoc = inputText.Length;
    }
    public virtual void Update()
    {
        if (menuItem.selected != 0)
        {
            MasterUI.disableInput = 1;
            foreach (char c in Input.inputString)
            {
                if (c == ((char)'\b'))
                {
                    if (inputText.Length > 0 && carratLoc > 0)
                    {
                        // For "abc" with the caret at 2, this gives "a" + "c" = "ac", and the
                        // caret moves to 1.
                        inputText = inputText.Substring(0, carratLoc - 1) + inputText.Substring(carratLoc, inputText.Length - carratLoc);
                        carratLoc += -1;
                    }
                }
                else
                {
                    if (c == ((char)'\n') || c == ((char)'\r'))
                    {
                        // Enter does not insert a character; it only triggers the submit object.
                        submitOb.SendMessage("OnClick");
                    }
                    else
                    {
                        // For "ac" with the caret at 1, typing 'b' gives "abc", and the caret
                        // moves to 2.
                        inputText = inputText.Substring(0, carratLoc) + c + inputText.Substring(carratLoc, inputText.Length - carratLoc);
                        carratLoc++;
                    }
                }
            }
            if (Input.GetKeyDown(KeyCode.LeftArrow) && carratLoc > 0)
            {
                carratLoc += -1;
            }
            if (Input.GetKeyDown(KeyCode.RightArrow) && carratLoc < inputText.Length)
            {
                carratLoc++;
            }
            if (Input.GetKeyDown(KeyCode.Delete) && carratLoc < inputText.Length)
            {
                // Delete removes the character after the caret, and the caret stays where it is.
                inputText = inputText.Substring(0, carratLoc) + inputText.Substring(carratLoc + 1, inputText.Length - carratLoc - 1);
            }

            // The caret toggles on or off once at least 0.5 seconds of MasterTime.gameTime have
            // passed since the last toggle.
            if ((lastCarratTime + .5f) < MasterTime.gameTime)
            {
                lastCarratTime = MasterTime.gameTime;
                if (carratEnabled == 0)
                {
                    carratEnabled = 1;
                    carratChar = "|";
                }
                else
                {
                    carratEnabled = 0;
                    carratChar = string.Empty;
                }
            }


            inputField.text = inputText;
            inputField.text = inputText.Substring(0, carratLoc);
            inputField.text = inputField.text + carratChar;
            // The displayed text is the part before the caret, then the caret character, then the
            // part after it.
            inputField.text = inputField.text + inputText.Substring(carratLoc, inputText.Length - carratLoc);
        }
        else
        {
            // When not selected, the label shows the plain text with no caret.
            inputField.text = inputText;
        }
    }
    public virtual void SetText(string incString)
    {
        // Appending string.Empty turns a null argument into "", so the Length read below does not
        // throw.
        inputText = incString + string.Empty;
        carratLoc = inputText.Length;
    }
    public virtual void UnSelect()
    {
        MasterUI.disableInput = 0;
    }
    public virtual void Main()
    {
    }
}
