/*
 * Builds the friends list menu. Open replaces the shared static frame with a header, then a row
 * holding a selected Requests button beside an Ignored Players label. The Requests button shows
 * the pending count and opens MenuFriendRequests. Next comes one button per id from
 * MasterLogin.GetFriendsOrderList, in that order, and finally a Close button. Pressing a friend's
 * button opens MenuFriend for that id.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuFriends : MonoBehaviour
{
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
        UIMenuItem item = menuFrame.CreateMenuItem(1);
        item.SetSelected(-2);
        item.createBg = 0;
        item.SetTextColor(color);
        item.gridHeight = 1f;
        item.SetText("Friends");
        UIMenuItem item2 = menuFrame.CreateMenuItem(0);
        item2.gridWidth = 0.5f;
        item2.SetSelected(1);
        menuFrame.SetSelectedItem(item2, 1);
        string text = "Requests";
        // For example, 3 pending requests give "Requests (3)", with the brackets drawn in the
        // close colour.
        text = text + "<color=#" + MaterialHelper.ColorToHex(MenuMain.colorClose) + "> (</color>" + MasterLogin.GetFriendRequestCount() + "<color=#" + MaterialHelper.ColorToHex(MenuMain.colorClose) + ">)</color>";
        item2.SetText(text);
        item2.callbackPress = delegate (object inc_str) {
            MenuFriendRequests.Open();
        };
        menuFrame.AddItemBottom(item2);
        UIMenuItem item3 = menuFrame.CreateMenuItem(0);
        item3.SetSelected(-2);
        item3.createBg = 0;
        item3.gridWidth = 0.5f;
        item3.gridX = 0.5f;
        // Ignored Players sits on the Requests row at x 0.5 and has no press callback or
        // background.
        item3.gridY = menuFrame.GetMaxY();
        item3.SetText("Ignored Players");
        item3.SetTextColor(MenuMain.colorClose);
        foreach (string friendID in MasterLogin.GetFriendsOrderList())
        {
            Dictionary<string, object> fDict = MasterLogin.GetFriend(friendID);
            UIMenuItem item4 = menuFrame.CreateMenuItem(0);
            item4.gridWidth = 0.75f;
            item4.SetTextAnchor(TextAnchor.MiddleLeft);
            string text2 = ((string) fDict["a"]) + " <color=#" + MaterialHelper.ColorToHex(MenuMain.colorClose) + ">-</color> ";
            // The statuses "on", "in" and "off" each add a coloured word after the dash; any other
            // value leaves the text ending at the dash.
            if (fDict["stat"].ToString() == "on")
            {
                text2 = text2 + "<color=#bbEEbb>on</color>";
            }
            if (fDict["stat"].ToString() == "in")
            {
                text2 = text2 + "<color=#33ff33>in</color>";
            }
            if (fDict["stat"].ToString() == "off")
            {
                text2 = text2 + "<color=#" + MaterialHelper.ColorToHex(MenuMain.colorClose) + ">off</color>";
            }
            item4.SetText(text2);
            // friendID is captured per foreach iteration, so each button opens its own friend.
            // MenuFriend.Open does nothing if the id is no longer found.
            item4.callbackPress = delegate (object inc_str) {
                MenuFriend.Open(friendID);
            };
            menuFrame.AddItemBottom(item4);
        }
        UIMenuItem item5 = menuFrame.CreateMenuItem(1);
        item5.SetText("Close Menu");
        item5.callbackPress = delegate (object inc_str) {
            menuFrame.Close();
        };
        item5.SetTextColor(MenuMain.colorClose);
    }
}
