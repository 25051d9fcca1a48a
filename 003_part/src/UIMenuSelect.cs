/*
 * Gives keyboard navigation along a chain of menu items linked through previousItem and nextItem,
 * with one static SelectedItem. The item with menuOrder 1 selects itself on Start. The selected
 * item then moves the selection forward with Down or Tab and back with Up, and the chain ends
 * where a link is null.
 */
using UnityEngine;

public class UIMenuSelect : MonoBehaviour {
    public int menuOrder = 0;
    public int selected = 0;
    private int selectedFrame = -1;

    public UIMenuSelect previousItem;
    public UIMenuSelect nextItem;

    public static UIMenuSelect SelectedItem;

    void Start() {
        if (menuOrder == 1) {
            Select();
        }
    }

    void Update() {
        // Skips the frame in which this item was selected, so a key press that just moved the
        // selection here is not read again in the same frame and cannot skip an item.
        if (selected > 0 && selectedFrame != Time.frameCount) {
            if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.Tab)) {
                SelectNext();
            }

            if (Input.GetKeyDown(KeyCode.UpArrow)) {
                SelectPrevious();
            }
        }
    }


    void OnClick() {
        Select();
    }

    void Select() {
        if (SelectedItem != null) {
            SelectedItem.UnSelect();
        }

        if (transform.GetComponent<UIButton>() != null) {
            // Tells an attached button it is hovered; UnSelect sends false to undo this.
            transform.GetComponent<UIButton>().SendMessage("OnHover", true);
        }

        SelectedItem = this;
        selected = 1;
        selectedFrame = Time.frameCount;
    }

    void UnSelect() {
        // Clears the static reference; when moving, Select sets it again right after.
        SelectedItem = null;
        selected = 0;

        if (transform.GetComponent<UITypeInput>() != null) {
            transform.GetComponent<UITypeInput>().UnSelect();
        }

        if (transform.GetComponent<UIButton>() != null) {
            transform.GetComponent<UIButton>().SendMessage("OnHover", false);
        }
    }

    void SelectNext() {
        if (nextItem != null) {
            nextItem.Select();
        }
    }

    void SelectPrevious() {
        if (previousItem != null) {
            previousItem.Select();
        }
    }
}
