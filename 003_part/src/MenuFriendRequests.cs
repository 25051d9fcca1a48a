/*
 * Lists pending friend requests. Open replaces the shared static frame and adds a header. It then
 * adds one row per entry from MasterLogin.GetFriendRequests, or a placeholder line when
 * GetFriendRequestCount is zero, and ends with a Close button. Each row is a read-only label plus
 * Add and Deny buttons that act on that request's key; Add accepts at once, while Deny asks for
 * confirmation first.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuFriendRequests : MonoBehaviour
{
    /// <summary>
    /// Header colour for this menu; it has the same value as MenuFriends.color.
    /// </summary>
    public static Color color = new Color(0.95f, 0.87f, 0.12f, 1f);
    public static UIMenuFrame menuFrame;

    private void Start()
    {
    }

    private void Update()
    {
    }

    public static void Open()
    {
        if (menuFrame != null)
        {
            menuFrame.Close();
        }
        menuFrame = UIMenuFrame.CreateFrame("MenuFriends", 1);
        menuFrame.callbackEnable = delegate (GameObject inc_ob) {
            Open();
        };
        menuFrame.gridWidth += 80f;
        UIMenuItem item = menuFrame.CreateMenuItem(1);
        item.SetSelected(-2);
        item.createBg = 0;
        item.SetTextColor(color);
        item.gridHeight = 1f;
        item.SetText("Requests Menu");
        if (MasterLogin.GetFriendRequestCount() > 0)
        {
            foreach (KeyValuePair<string, object> reqEntry in MasterLogin.GetFriendRequests())
            {
                // reqKey and reqDict are new locals on each iteration, so each row's buttons act
                // on their own request.
                string reqKey = reqEntry.Key;
                Dictionary<string, object> reqDict = (Dictionary<string, object>) reqEntry.Value;
                UIMenuItem item2 = menuFrame.CreateMenuItem(0);
                item2.SetSelected(-2);
                item2.createBg = 0;
                // The row widths 0.6 + 0.2 + 0.2 fill one row: the label runs from 0 to 0.6, Add
                // starts at 0.6 and Deny at 0.8.
                item2.gridWidth = 0.6f;
                item2.SetTextAnchor(TextAnchor.MiddleLeft);
                item2.SetText("<color=#999999>Friend Request From: \n</color>" + ((string) reqDict["a"]));
                menuFrame.AddItemBottom(item2);
                UIMenuItem item3 = menuFrame.CreateMenuItem(0);
                item3.gridWidth = 0.2f;
                item3.gridX = 0.6f;
                // The button takes its gridY from GetMaxY after the label was added with
                // AddItemBottom, which lines it up with that label rather than starting a row of
                // its own.
                item3.gridY = menuFrame.GetMaxY();
                item3.SetText("Add");
                item3.callbackPress = delegate (object inc_str) {
                    MasterLogin.AcceptFriendRequest(reqKey);
                };
                menuFrame.AddItem(item3);
                UIMenuItem item4 = menuFrame.CreateMenuItem(0);
                item4.gridWidth = 0.2f;
                item4.gridX = 0.8f;
                item4.gridY = menuFrame.GetMaxY();
                item4.SetText("Deny");
                item4.SetTextColor(MenuMain.colorError);
                // The request is denied only if the confirm dialog reports true.
                item4.callbackPress = delegate (object inc_str) {
                    MenuConfirm.Open(delegate (bool inc_bool) {
                        if (inc_bool)
                        {
                            MasterLogin.DenyFriendRequest(reqKey);
                        }
                    }, "Are you sure you want to deny the friend request from " + ((string) reqDict["a"]) + "?", "Deny", "Cancel");
                };
                menuFrame.AddItem(item4);
            }
        }
        else
        {
            UIMenuItem item5 = menuFrame.CreateMenuItem(1);
            item5.SetSelected(-2);
            item5.createBg = 0;
            item5.SetText("No pending friend requests.");
        }
        UIMenuItem item6 = menuFrame.CreateMenuItem(1);
        item6.SetText("Close Menu");
        item6.callbackPress = delegate (object inc_str) {
            menuFrame.Close();
        };
        item6.SetTextColor(MenuMain.colorClose);
    }
}
