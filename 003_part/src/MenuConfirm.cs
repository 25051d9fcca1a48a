/*
 * Shows a confirmation dialog: an optional message, then confirm and cancel buttons side by side.
 * Each button calls the caller's delegate with true or false and then closes the frame, and the
 * frame is returned to the caller.
 */
using UnityEngine;

public class MenuConfirm : MonoBehaviour {

  void Start () {
  }

  void Update () {
  }

  public static UIMenuFrame Open (DelegateBool inc_delegate, string inc_message="Are you sure?", string inc_confirm="Confirm", string inc_cancel="Cancel") {
    UIMenuFrame menuFrame = UIMenuFrame.CreateFrame("MenuConfirm");

    // An empty message leaves out the message row entirely.
    if (inc_message.Length > 0) {
      UIMenuItem menuItemMessage = menuFrame.CreateMenuItem();
      menuItemMessage.SetSelected(-2);
      menuItemMessage.createBg = 0;
      menuItemMessage.gridHeight = 2;
      // The row is 2 units high up to 60 characters and 3 units high beyond that; the check above
      // 30 characters sets the same value as the default.
      if (inc_message.Length > 30) {
        menuItemMessage.gridHeight = 2;
        if (inc_message.Length > 60) {
          menuItemMessage.gridHeight = 3;
        }
      }
      menuFrame.AddItemBottom(menuItemMessage);
      menuItemMessage.SetTextAnchor(TextAnchor.MiddleCenter);
      menuItemMessage.SetText(inc_message);
    }

    UIMenuItem menuItemConfirm = menuFrame.CreateMenuItem();
    menuItemConfirm.gridWidth = 0.5f;
    // An empty confirm label makes the left button unselectable and gives it no handler, so only
    // cancel can answer.
    if (inc_confirm == string.Empty) {
      menuItemConfirm.SetSelected(-2);
    } else {
      menuItemConfirm.SetText(inc_confirm);
      menuItemConfirm.bgColors[0].r = 0.1f;
      menuItemConfirm.bgColors[0].b = 0.1f;
      menuItemConfirm.bgColors[0].g = 0.2f;
      menuItemConfirm.bgColors[1].r = 0.15f;
      menuItemConfirm.bgColors[1].b = 0.15f;
      menuItemConfirm.bgColors[1].g = 0.25f;
      // The delegate runs before Close, so it can open another frame while this one is still up.
      menuItemConfirm.callbackPress = delegate (System.Object inc_str) {
        inc_delegate(true);
        menuFrame.Close();
      };
    }
    menuFrame.AddItemBottom(menuItemConfirm);

    UIMenuItem menuItemCancel = menuFrame.CreateMenuItem();
    // Cancel copies the confirm button's gridY and sits in the right half of the same row.
    menuItemCancel.gridY = menuItemConfirm.gridY;
    menuItemCancel.gridX = 0.5f;
    menuItemCancel.gridWidth = 0.5f;
    menuItemCancel.SetText(inc_cancel);
    menuItemCancel.callbackPress = delegate (System.Object inc_str) {
      inc_delegate(false);
      menuFrame.Close();
    };
    menuItemCancel.SetTextColor(MenuMain.colorClose);

    return menuFrame;
  }

}
