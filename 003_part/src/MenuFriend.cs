/*
 * Shows the detail menu for one friend. Open looks up the id with MasterLogin.GetFriend and
 * returns before touching any frame if the lookup gives null. Otherwise it replaces the shared
 * static frame with these items: a header built from the friend's "a" value, an in-game listing
 * with a Join button when the data has a "ser" entry, a Remove button behind a confirm dialog, and
 * Close.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuFriend : MonoBehaviour
{
    public static UIMenuFrame menuFrame;

    private void Start()
    {
    }

    private void Update()
    {
    }

    public static void Open(string inc_friend_id)
    {
        Dictionary<string, object> fDict = MasterLogin.GetFriend(inc_friend_id);
        if (fDict == null)
        {
            return;
        }
        if (menuFrame != null)
        {
            menuFrame.Close();
        }
        menuFrame = UIMenuFrame.CreateFrame("MenuFriends", 1);
        // The enable callback reopens the menu for the same id, so it is rebuilt from a fresh
        // GetFriend lookup.
        menuFrame.callbackEnable = delegate (GameObject inc_ob) {
            Open(inc_friend_id);
        };
        menuFrame.gridWidth += 20f;
        UIMenuItem item = menuFrame.CreateMenuItem(1);
        item.SetSelected(-2);
        item.createBg = 0;
        item.gridHeight = 1f;
        item.SetText("<color=#" + MaterialHelper.ColorToHex(MenuFriends.color) + ">Friend - </color>" + fDict["a"].ToString());
        // Join passes the "ser" dictionary captured when the menu was built, not one from a new
        // lookup.
        if (fDict.ContainsKey("ser"))
        {
            UIMenuItem item2 = menuFrame.CreateMenuItem(0);
            item2.SetSelected(-2);
            item2.createBg = 0;
            item2.gridHeight = 2f;
            item2.SetText("<color=#999999>in game:</color>\n" + MenuServers.GetListingText((Dictionary<string, object>) fDict["ser"]));
            item2.AddToBottom();
            UIMenuItem item3 = menuFrame.CreateMenuItem(1);
            item3.SetText("Join Game");
            item3.callbackPress = delegate (object inc_str) {
                MasterConnect.ConnectToListing((Dictionary<string, object>) fDict["ser"]);
            };
        }
        UIMenuItem item4 = menuFrame.CreateMenuItem(1);
        item4.SetText("Remove Friend");
        // Only the red channel of the second background colour is changed, which tints the Remove
        // button.
        item4.bgColors[1].r = 0.62f;
        item4.callbackPress = delegate (object inc_str) {
            MenuConfirm.Open(delegate (bool inc_bool) {
                if (inc_bool)
                {
                    MasterLogin.RemoveFriend(inc_friend_id);
                }
            }, "Are you sure you want to remove " + fDict["a"].ToString() + " from your friends?", "Remove", "Cancel");
        };
        UIMenuItem item5 = menuFrame.CreateMenuItem(1);
        item5.SetText("Close Menu");
        item5.callbackPress = delegate (object inc_str) {
            menuFrame.Close();
        };
        item5.SetTextColor(MenuMain.colorClose);
    }
}
