/*
 * Builds and refreshes the key-binding screen. Open closes any existing controls frame and creates
 * a new one with three columns of rows, one row per binding index. Each row has a label and two
 * buttons that start cInput.ChangeKey for slot 1 or slot 2. Open also attaches a MenuControls
 * component to the new frame, so its Update and LateUpdate run while that frame exists. Those
 * per-frame methods watch cInput.scanning: during a scan they keep pushing the static _clickDelay
 * forward, and once a scan ends they call Open again so every label is re-read from
 * cInput.GetText.
 */
using UnityEngine;

public class MenuControls : MonoBehaviour
{
    /// <summary>
    /// Realtime, in seconds, before which the binding buttons ignore presses. It is static so the
    /// closures created in Open and the component's Update share one value.
    /// </summary>
    private static double _clickDelay;
    /// <summary>
    /// Scan state seen at the end of the previous frame: 1 means scanning and 0 means not. The
    /// starting value of -1 means Update cannot trigger a rebuild before LateUpdate has run once.
    /// </summary>
    private int prevScanning = -1;
    /// <summary>
    /// The single controls frame currently open; Open replaces it on every call.
    /// </summary>
    public static UIMenuFrame menuFrameControls = null;

    private void Start()
    {
    }

    public void Update()
    {
        // While scanning, this keeps the deadline 0.15 s ahead of now, so it ends up 0.15 s after
        // the last scanning frame. For example, if the scan ends at 12.40, presses before 12.55
        // are ignored.
        if (cInput.scanning)
        {
            _clickDelay = Time.realtimeSinceStartup + 0.15;
        }
        // Unity runs Update before LateUpdate, so prevScanning holds the previous frame's state
        // here. A 1 with scanning now false marks the frame in which the scan finished, and Open
        // rebuilds the menu so the new key text shows.
        if ((this.prevScanning > 0) && !cInput.scanning)
        {
            Open();
        }
    }

    public void LateUpdate()
    {
        if (cInput.scanning)
        {
            this.prevScanning = 1;
        }
        else
        {
            this.prevScanning = 0;
        }
    }

    public static void SaveControls()
    {
        MasterSettings.SaveSettings();
        MasterSettings.UploadSettings();
    }

    public static void Open()
    {
        // Closing the previous frame first keeps only one controls frame alive, since the static
        // field tracks only the newest one.
        if (menuFrameControls != null)
        {
            menuFrameControls.Close();
        }
        menuFrameControls = UIMenuFrame.CreateFrame("MenuSettings_controls", 1);
        // The grid is 9 units wide, three columns each made of a label, a primary cell and a
        // secondary cell. Its 18.5 height matches the Close button at gridY 17 plus that button's
        // 1.5 height.
        menuFrameControls.gridHeight -= 12f;
        menuFrameControls.gridWidth = 120f;
        menuFrameControls.gridSizeX = 9f;
        menuFrameControls.gridSizeY = 18.5f;
        // The added component runs the scan watching in Update and LateUpdate for this frame's
        // GameObject.
        menuFrameControls.gameObject.AddComponent<MenuControls>();
        // Whenever the frame fires its enable callback, the whole menu is rebuilt from scratch
        // rather than reused.
        menuFrameControls.callbackEnable = delegate (GameObject inc_ob) {
            Open();
        };
        // Three non-selectable, background-less headers, each 3 units wide at x 0, 3 and 6, sit
        // above the matching binding columns.
        UIMenuItem item = menuFrameControls.CreateMenuItem(0);
        item.SetSelected(-2);
        item.createBg = 0;
        item.SetText("Movement Controls");
        item.SetTextColor(MenuSettings.color);
        item.gridX = 0f;
        item.gridWidth = 3f;
        item.SetMenuFrame(menuFrameControls);
        UIMenuItem item2 = menuFrameControls.CreateMenuItem(0);
        item2.SetSelected(-2);
        item2.createBg = 0;
        item2.SetText("Utility Controls");
        item2.SetTextColor(MenuSettings.color);
        item2.gridX = 3f;
        item2.gridWidth = 3f;
        item2.SetMenuFrame(menuFrameControls);
        UIMenuItem item3 = menuFrameControls.CreateMenuItem(0);
        item3.SetSelected(-2);
        item3.createBg = 0;
        item3.SetText("Other Controls");
        item3.SetTextColor(MenuSettings.color);
        item3.gridX = 6f;
        item3.gridWidth = 3f;
        item3.SetMenuFrame(menuFrameControls);
        // inc_y is incremented before each row, so the first binding of each column lands at gridY
        // 1, under its header.
        float inc_x = 0f;
        float inc_y = 0f;
        // The first column covers binding indices 0 to 10, which is 11 rows at gridY 1 to 11.
        for (int x = 0; x < 11; x++)
        {
            inc_y += 1f;
            // A C# for-loop variable is a single variable shared by every iteration, so a closure
            // capturing x directly would see 11 after the loop. This copy gives each row's buttons
            // their own index.
            int thisKno = x;
            UIMenuItem item4 = menuFrameControls.CreateMenuItem(0);
            item4.SetSelected(-2);
            item4.createBg = 0;
            item4.gridX = inc_x;
            item4.gridY = inc_y;
            // GetText column 0 is the row label; columns 1 and 2 are the primary and secondary key
            // text shown on the buttons.
            item4.SetText(cInput.GetText(x, 0));
            item4.SetMenuFrame(menuFrameControls);
            UIMenuItem keyPrimItem = menuFrameControls.CreateMenuItem(0);
            keyPrimItem.gridX = inc_x + 1f;
            keyPrimItem.gridY = inc_y;
            // Clicks are ignored until _clickDelay has passed. Otherwise the button shows PRESS
            // KEY and asks cInput to capture a key for slot 1 of this index. The label is
            // refreshed later, when Update sees the scan end and calls Open.
            keyPrimItem.callbackPress = delegate (object inc_str) {
                if (Time.realtimeSinceStartup > _clickDelay)
                {
                    keyPrimItem.SetText("PRESS KEY");
                    cInput.ChangeKey(thisKno, 1);
                }
            };
            keyPrimItem.SetText(cInput.GetText(x, 1));
            keyPrimItem.SetMenuFrame(menuFrameControls);
            UIMenuItem keySecItem = menuFrameControls.CreateMenuItem(0);
            keySecItem.gridX = inc_x + 2f;
            keySecItem.gridY = inc_y;
            // Works the same as the primary button, but for slot 2.
            keySecItem.callbackPress = delegate (object inc_str) {
                if (Time.realtimeSinceStartup > _clickDelay)
                {
                    keySecItem.SetText("PRESS KEY");
                    cInput.ChangeKey(thisKno, 2);
                }
            };
            keySecItem.SetText(cInput.GetText(x, 2));
            keySecItem.SetMenuFrame(menuFrameControls);
        }
        inc_x = 3f;
        inc_y = 0f;
        // The second column, at x 3, covers indices 11 to 26, which is 16 rows at gridY 1 to 16.
        for (int x = 11; x < 27; x++)
        {
            inc_y += 1f;
            int thisKno = x;
            UIMenuItem item4 = menuFrameControls.CreateMenuItem(0);
            item4.SetSelected(-2);
            item4.createBg = 0;
            item4.gridX = inc_x;
            item4.gridY = inc_y;
            item4.SetText(cInput.GetText(x, 0));
            item4.SetMenuFrame(menuFrameControls);
            UIMenuItem keyPrimItem = menuFrameControls.CreateMenuItem(0);
            keyPrimItem.gridX = inc_x + 1f;
            keyPrimItem.gridY = inc_y;
            keyPrimItem.callbackPress = delegate (object inc_str) {
                if (Time.realtimeSinceStartup > _clickDelay)
                {
                    keyPrimItem.SetText("PRESS KEY");
                    cInput.ChangeKey(thisKno, 1);
                }
            };
            keyPrimItem.SetText(cInput.GetText(x, 1));
            keyPrimItem.SetMenuFrame(menuFrameControls);
            UIMenuItem keySecItem = menuFrameControls.CreateMenuItem(0);
            keySecItem.gridX = inc_x + 2f;
            keySecItem.gridY = inc_y;
            keySecItem.callbackPress = delegate (object inc_str) {
                if (Time.realtimeSinceStartup > _clickDelay)
                {
                    keySecItem.SetText("PRESS KEY");
                    cInput.ChangeKey(thisKno, 2);
                }
            };
            keySecItem.SetText(cInput.GetText(x, 2));
            keySecItem.SetMenuFrame(menuFrameControls);
        }
        inc_x = 6f;
        inc_y = 0f;
        // The third column, at x 6, runs from 0x1b to 0x23, that is indices 27 to 35, which is 9
        // rows.
        for (int x = 0x1b; x < 0x24; x++)
        {
            inc_y += 1f;
            int thisKno = x;
            UIMenuItem item4 = menuFrameControls.CreateMenuItem(0);
            item4.SetSelected(-2);
            item4.createBg = 0;
            item4.gridX = inc_x;
            item4.gridY = inc_y;
            item4.SetText(cInput.GetText(x, 0));
            item4.SetMenuFrame(menuFrameControls);
            UIMenuItem keyPrimItem = menuFrameControls.CreateMenuItem(0);
            keyPrimItem.gridX = inc_x + 1f;
            keyPrimItem.gridY = inc_y;
            keyPrimItem.callbackPress = delegate (object inc_str) {
                if (Time.realtimeSinceStartup > _clickDelay)
                {
                    keyPrimItem.SetText("PRESS KEY");
                    cInput.ChangeKey(thisKno, 1);
                }
            };
            keyPrimItem.SetText(cInput.GetText(x, 1));
            keyPrimItem.SetMenuFrame(menuFrameControls);
            UIMenuItem keySecItem = menuFrameControls.CreateMenuItem(0);
            keySecItem.gridX = inc_x + 2f;
            keySecItem.gridY = inc_y;
            keySecItem.callbackPress = delegate (object inc_str) {
                if (Time.realtimeSinceStartup > _clickDelay)
                {
                    keySecItem.SetText("PRESS KEY");
                    cInput.ChangeKey(thisKno, 2);
                }
            };
            keySecItem.SetText(cInput.GetText(x, 2));
            keySecItem.SetMenuFrame(menuFrameControls);
        }
        UIMenuItem item5 = menuFrameControls.CreateMenuItem(0);
        // ResetInputs runs only when the confirm dialog reports true; Cancel changes nothing.
        item5.callbackPress = delegate (object inc_str) {
            MenuConfirm.Open(delegate (bool inc_bool) {
                if (inc_bool)
                {
                    cInput.ResetInputs();
                }
            }, "Are you sure you want to reset controls to default?", "Reset", "Cancel");
        };
        item5.gridY = 15f;
        item5.gridX = 0f;
        item5.gridWidth = 1.5f;
        item5.gridHeight = 2f;
        item5.SetText("Set Defaults");
        item5.SetTextColor(MenuSettings.color);
        item5.SetMenuFrame(menuFrameControls);
        UIMenuItem item6 = menuFrameControls.CreateMenuItem(0);
        item6.callbackPress = delegate (object inc_str) {
            MenuHelpKeys.Toggle();
        };
        item6.gridY = 15f;
        item6.gridX = 1.5f;
        item6.gridWidth = 1.5f;
        item6.gridHeight = 2f;
        item6.SetText("Toggle Helpers");
        item6.SetMenuFrame(menuFrameControls);
        UIMenuItem item7 = menuFrameControls.CreateMenuItem(0);
        item7.callbackPress = delegate (object inc_str) {
            menuFrameControls.Close();
        };
        // A full-width Close button on the bottom row, at gridY 17.
        item7.gridY = 17f;
        item7.gridX = 0f;
        item7.gridWidth = 9f;
        item7.gridHeight = 1.5f;
        item7.SetText("Close Menu");
        item7.SetTextColor(MenuMain.colorClose);
        item7.SetMenuFrame(menuFrameControls);
    }
}
