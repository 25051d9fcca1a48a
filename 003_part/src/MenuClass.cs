/*
 * Builds the submarine class menus: a grid listing every selectable unit class, and a detail frame
 * for one class with its models, stats, equipped utilities and a select or unlock button. Pressing
 * a grid entry calls OpenClass, and the detail frame's button either requests the class or starts
 * the token redeem flow through MenuConfirm. The static fields hold the current list frame, the
 * newest detail frame and the component attached to the list frame. Both frames rebuild themselves
 * when their enable callback fires, so lock state, tokens and team are read again each time.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuClass : MonoBehaviour {
  public static UIMenuFrame menuFrame;
  public static UIMenuFrame menuFrameClassTop;
  public static MenuClass thisScript;
  /// <summary>
  /// Loaded once when the class is first used; every lock icon in both menus is a new instance of
  /// this one prefab.
  /// </summary>
  public static GameObject iconLock = Resources.Load("1prefabs/ui/icon/padlock") as GameObject;

  void Start () {
  }

  void Update () {
  }

  /// <summary>
  /// An inc_team of -2 (the default) means "use the local player's team". The frame is built top to
  /// bottom, mostly with AddItemBottom, so the order of the blocks below is the order on screen.
  /// </summary>
  public static void OpenClass (UnitClass inc_class, int inc_team=-2, DelegateGameObject inc_ob_del=null) {
    UIMenuFrame menuFrameClass = UIMenuFrame.CreateFrame("MenuClass");
    menuFrameClassTop = menuFrameClass;
    menuFrameClass.gridHeight += 4;

    // Closing and calling OpenClass again with the same arguments rebuilds the whole frame, so
    // lock icons, token costs and button text reflect the current state.
    menuFrameClass.callbackEnable = delegate (GameObject inc_ob) {
      menuFrameClass.Close();
      OpenClass(inc_class, inc_team, inc_ob_del);
    };

    SubTeam gotTeam = MasterPlayers.GetTeam(inc_team);
    // An unknown team ID falls back to the player's own team, as does the default -2.
    if (gotTeam == null || inc_team == -2) {
      gotTeam = MasterPlayers.GetMyTeam();
    }
    // With the default team, a selectable class whose IsLocked() is exactly 1 is shown in team 0's
    // colours instead of the player's.
    if (inc_team == -2 && inc_class.IsSelectable() > 0 && inc_class.IsLocked() == 1) {
      gotTeam = MasterPlayers.GetTeam(0);
    }

    // Stays -2 when no team could be found; the value is sent to the models as their team.
    int gotTeamID = -2;
    if (gotTeam) {
      gotTeamID = gotTeam.GetID();
    }

    UIMenuItem menuItemTitle = menuFrameClass.CreateMenuItem();
    menuItemTitle.SetSelected(-2);
    menuItemTitle.gridHeight = 1;
    menuItemTitle.SetText(inc_class.GetName());
    menuItemTitle.SetTextColor(Color.white);
    menuItemTitle.bgColors[0] = new Color(0, 0, 0, 0);
    menuItemTitle.SetTooltip("ID: " + inc_class.ID);
    menuItemTitle.tooltip.relativePos = new Vector3(1, 0, 2.5f);
    menuFrameClass.AddItemBottom(menuItemTitle);

    // The class model is instantiated up to three times: two small mirrored copies flanking the
    // title and one large spinning copy in the row below.
    GameObject gob = inc_class.GetModelFab();
    if (gob != null) {
      GameObject gobA;
      gobA = (GameObject) GameObject.Instantiate(gob);
      menuItemTitle.AddContent(gobA);
      gobA.SendMessage("SetTeam", gotTeamID, SendMessageOptions.DontRequireReceiver);
      gobA.transform.localPosition = new Vector3(-15, 0, -0.9f) + menuItemTitle.GetLocalCenter();
      // Dividing by colliderRadius keeps models of different sizes on screen at a similar size;
      // for example a radius of 2 gives a scale of 0.9.
      gobA.transform.localScale = new Vector3(1.8f, 1.8f, 1.8f) / inc_class.colliderRadius;
      gobA.transform.localRotation = Trans.QuatEul(0, 90, -90);

      GameObject gobB;
      gobB = (GameObject) GameObject.Instantiate(gob);
      menuItemTitle.AddContent(gobB);
      gobB.SendMessage("SetTeam", gotTeamID, SendMessageOptions.DontRequireReceiver);
      gobB.transform.localPosition = new Vector3(15, 0, -1) + menuItemTitle.GetLocalCenter();
      gobB.transform.localScale = gobA.transform.localScale;
      gobB.transform.localRotation = Trans.QuatEul(0, -90, 90);
    }

    UIMenuItem menuItem = menuFrameClass.CreateMenuItem();
    menuItem.SetSelected(-2);
    menuItem.createBg = 0;
    menuItem.gridHeight = 3;
    menuFrameClass.AddItemBottom(menuItem);

    if (gob != null) {
      GameObject gobC;
      gobC = (GameObject) GameObject.Instantiate(gob);
      menuItem.AddContent(gobC);
      gobC.SendMessage("SetTeam", gotTeamID, SendMessageOptions.DontRequireReceiver);
      gobC.transform.localPosition = new Vector3(0, 0, -8.2f) + menuItem.GetLocalCenter();
      gobC.transform.localScale = new Vector3(7, 7, 7) / inc_class.colliderRadius;
      // Random.Range(0,2) returns 0 or 1, so dir is 1 or -1. With 1 the model starts at yaw 150
      // and spins at +30 about Y; with -1 it starts at 210 and spins the other way.
      int dir = 1 + -2 * Random.Range(0,2);
      gobC.transform.localRotation = Trans.QuatEul(30, 180 - dir * 30, 0);
      TransSpinner spinner = gobC.AddComponent<TransSpinner>();
      spinner.useStartTime = 1;
      spinner.rotSpeed = new Vector3(0, dir * 30, 0);
    }

    // The select button exists only when IsSelectable() is exactly 1.
    if (inc_class.IsSelectable() == 1) {
      UIMenuItem menuItemSelect = menuFrameClass.CreateMenuItem();
      // Only teams with a teamID above 0 tint the button background, blending 38% toward the team
      // colour.
      if (gotTeam != null && gotTeam.teamID > 0) {
        menuItemSelect.bgColors[1] = Color.Lerp(menuItemSelect.bgColors[1], gotTeam.GetColor(), 0.38f);
      }

      bool canPickupClass = true;

      string pickupClassText = "Select Class";
      // Locked classes get a lock icon plus cost rows, and the button becomes an unlock, login or
      // shortage notice.
      if (inc_class.IsLocked() > 0) {
        GameObject lockIconA = (GameObject) GameObject.Instantiate(iconLock);
        menuItemSelect.AddContent(lockIconA);
        lockIconA.transform.localPosition = new Vector3(2.1f + menuFrameClass.gridWidth * -0.05f, 0, -0.4f) + menuItemSelect.GetLocalCenter();
        lockIconA.transform.localScale = new Vector3(0.62f, 0.62f, 0.62f);
        lockIconA.transform.localRotation = Trans.QuatEul(0, 0, 0);

        // Data key "p" holds the cost as token key to quantity; a class without it shows no cost
        // rows and stays unlockable.
        Dictionary<string, object> utilPayDict = (Dictionary<string, object>) inc_class.GetData("p");
        if (utilPayDict != null) {
          UIMenuItem menuItemCost = menuFrameClass.CreateMenuItem();
          menuItemCost.SetSelected(-2);
          menuItemCost.createBg = 0;
          menuItemCost.gridHeight = 0.5f;
          // The cost label is placed explicitly in the last half unit of the 3-unit-tall model row
          // (gridY + 2.5 with height 0.5), so it overlaps the bottom of the spinning model.
          menuItemCost.gridY = menuItem.gridY + 2.5f;
          menuItemCost.SetTextAnchor(TextAnchor.MiddleLeft);
          menuItemCost.SetText("Cost: ");
          menuItemCost.SetTextColor(MenuMain.colorClose);
          menuFrameClass.AddItem(menuItemCost);

          int tokenIndex = 0;
          foreach (KeyValuePair<string, object> pair in utilPayDict) {
            // The shortage check comes before the skips below, so a cost in a token with no
            // utility or icon still blocks unlocking. The cast needs the stored value to be a
            // boxed int.
            if ((int) pair.Value > MasterLogin.GetMyTokenQty(pair.Key)) {
              canPickupClass = false;
            }
            Utility gotTokenUtil = MasterUtils.GetUtility("token_" + pair.Key);
            if (gotTokenUtil == null) {
              continue;
            }
            GameObject gobToken = gotTokenUtil.GetIcon();
            if (gobToken == null) {
              continue;
            }
            UIMenuItem menuItemCostToken = menuFrameClass.CreateMenuItem();
            menuItemCostToken.bgColors[0] = new Color(0.1f, 0.1f, 0.1f, 0);
            menuItemCostToken.gridWidth = 0.5f;
            // Tokens are laid out two per row: tokenIndex goes 0, 1, 0, 1, and only for tokens
            // that are actually shown, because the skips happen before it is incremented.
            menuItemCostToken.gridX = tokenIndex * 0.5f;
            // An index of 0 starts a new row at the bottom on the left half; an index of 1 goes in
            // the right half, on the row GetMaxY reports.
            if (tokenIndex == 0) {
              menuFrameClass.AddItemBottom(menuItemCostToken);
            } else {
              menuFrameClass.AddItem(menuItemCostToken);
              menuItemCostToken.gridY = menuFrameClass.GetMaxY();
            }
            menuItemCostToken.AddContent(gobToken);
            gobToken.transform.localPosition = new Vector3(2.1f - menuFrameClass.gridWidth * 0.025f, 0, -0.4f) + menuItemCostToken.GetLocalCenter();
            gobToken.transform.localScale = new Vector3(2.62f, 2.62f, 2.62f);
            gobToken.transform.localRotation = Trans.QuatEul(-90, 0, 0);

            menuItemCostToken.SetTextAnchor(TextAnchor.MiddleLeft);
            // The four no-break spaces leave room for the token icon at the left edge. The word
            // "Token" is removed from the title, so only the amount and the token name are shown.
            menuItemCostToken.SetText(
              "\u00A0\u00A0\u00A0\u00A0" + (int) pair.Value
              + " " + gotTokenUtil.GetTitle().Replace("Token", string.Empty)
            );
            // Pressing a cost row opens the menu for that token's utility.
            menuItemCostToken.callbackPress = delegate (System.Object inc_str) {
              MenuUtil.Open(gotTokenUtil.gameObject);
            };

            tokenIndex++;
            if (tokenIndex > 1) {
              tokenIndex = 0;
            }
          }
        }

        // Later checks override earlier ones: "Unlock Class", then "Login to Unlock" when logged
        // out, then the shortage text when any cost exceeds the tokens owned.
        pickupClassText = "Unlock Class";
        if (MasterLogin.loggedIn < 1) {
          pickupClassText = "Login to Unlock";
        }
        if (canPickupClass == false) {
          pickupClassText = "\u00A0\u00A0\u00A0\u00A0Not enough tokens to unlock.";
          // Setting -2 makes the shortage row unselectable; the check below then skips its press
          // handler and focus.
          menuItemSelect.SetSelected(-2);
          menuItemSelect.SetTextAnchor(TextAnchor.MiddleLeft);
          menuItemSelect.SetTextColor(MenuMain.colorClose);
        }
      } else if (gotTeam) {
        menuItemSelect.SetTextColor(gotTeam.GetColor());
      }
      menuItemSelect.SetText(pickupClassText);
      menuFrameClass.AddItemBottom(menuItemSelect);

      // Only a still-selectable button gets a press handler and keyboard focus, which keeps the
      // Close item from taking focus at the end.
      if (menuItemSelect.selected > -2) {
        menuItemSelect.SetSelected(1);
        menuFrameClass.SetSelectedItem(menuItemSelect);
        menuItemSelect.callbackPress = delegate (System.Object inc_str) {
          // The lock is checked again at press time, so a class redeemed while the frame is open
          // is selected instead of redeemed a second time.
          if (inc_class.IsLocked() > 0) {
            if (MasterLogin.loggedIn < 1) {
              MenuLogin.Open();
            } else {
              // Tokens are spent only after the player confirms; cancelling does nothing.
              MenuConfirm.Open(delegate(bool inc_bool){
                if (inc_bool == true) {
                  MasterLogin.RedeemItem(inc_class.ID);
                }
              }, "Are you sure you want to spend your tokens"
              + " for the " + inc_class.GetName() + " class?"
              , "Redeem");
            }
          } else {
            // The class is always requested. When connected, every frame closes. Offline, the
            // class is also set locally and only this detail frame closes, which leaves the list
            // behind it.
            MasterPlayers.MakeClassRequest(inc_class.ID);
            if (MasterConnect.isConnected) {
              UIMenuFrame.CloseFrames();
            } else {
              MasterPlayers.SetMyClassID(inc_class.ID);
              menuFrameClass.Close();
            }
            // A player without a team (ID below 1) is given an automatic team request as well.
            if (MasterPlayers.GetMyTeamID() < 1) {
              MasterPlayers.MakeTeamRequestAuto();
            }
          }
        };
      }
    }

    if (inc_class.description != string.Empty) {
      UIMenuItem menuItem3 = menuFrameClass.CreateMenuItem();
      menuItem3.SetSelected(-2);
      menuItem3.createBg = 0;
      // The row height grows with the description length: up to 64 characters keeps the default,
      // 65 to 148 gives 1.6, and more gives 2.4. For example, 100 characters gives 1.6.
      if (inc_class.description.Length > 64) {
        menuItem3.gridHeight = 1.6f;
        if (inc_class.description.Length > 148) {
          menuItem3.gridHeight = 2.4f;
        }
      }
      menuFrameClass.AddItemBottom(menuItem3);
      menuItem3.SetText(inc_class.description);
    }

    UIMenuItem menuItem0 = menuFrameClass.CreateMenuItem();
    menuItem0.SetSelected(-2);
    menuItem0.createBg = 0;
    menuItem0.gridWidth = 0.5f;
    menuItem0.gridHeight = 0.5f;
    menuItem0.SetTextAnchor(TextAnchor.MiddleLeft);
    menuItem0.SetText("Hull Points: " + string.Format("{0:0}", inc_class.maxHull));
    menuFrameClass.AddItemBottom(menuItem0);

    // A maxEnergy of -2 hides the energy cap. Otherwise the item sits in the right half of the
    // hull points row by copying its gridY.
    if (inc_class.maxEnergy != -2) {
      UIMenuItem menuItem5 = menuFrameClass.CreateMenuItem();
      menuItem5.gridWidth = 0.5f;
      menuItem5.gridHeight = 0.5f;
      menuItem5.gridX = 0.5f;
      menuItem5.gridY = menuItem0.gridY;
      menuItem5.SetSelected(-2);
      menuItem5.createBg = 0;
      menuItem5.SetTextAnchor(TextAnchor.MiddleLeft);
      menuItem5.SetText("Energy Cap: " + string.Format("{0:0}", inc_class.maxEnergy));
    }

    UIMenuItem menuItem2 = menuFrameClass.CreateMenuItem();
    menuItem2.SetSelected(-2);
    menuItem2.createBg = 0;
    menuItem2.gridWidth = 0.5f;
    menuItem2.gridHeight = 0.5f;
    menuItem2.SetTextAnchor(TextAnchor.MiddleLeft);
    // Mass is shown multiplied by 1000 and rounded to a whole number, so a mass of 1.5 shows
    // "1500kg".
    menuItem2.SetText("Mass: " + string.Format("{0:0}", inc_class.mass * 1000) + "kg");
    menuFrameClass.AddItemBottom(menuItem2);

    UIMenuItem menuItem3f = menuFrameClass.CreateMenuItem();
    menuItem3f.gridWidth = 0.5f;
    menuItem3f.gridHeight = 0.5f;
    menuItem3f.gridX = 0.5f;
    // Friction shares the mass row in the right half and shows one or two decimals, for example 2
    // as "2.0" and 0.25 as "0.25".
    menuItem3f.gridY = menuItem2.gridY;
    menuItem3f.SetSelected(-2);
    menuItem3f.createBg = 0;
    menuItem3f.SetTextAnchor(TextAnchor.MiddleLeft);
    menuItem3f.SetText("Friction: " + string.Format("{0:0.0#}", inc_class.friction) + "");

    if (inc_class.utilDict.Count > 0) {
      UIMenuItem menuItem9 = menuFrameClass.CreateMenuItem();
      menuItem9.SetSelected(-2);
      menuItem9.createBg = 0;
      menuItem9.SetTextColor(MenuMain.colorClose);
      menuItem9.SetText("Equipped Utilities:");
      menuItem9.gridHeight = 0.6f;
      menuFrameClass.AddItemBottom(menuItem9);

      int utilCount = 0;
      // The dictionary values are utility IDs; the keys are not used here.
      foreach (KeyValuePair<int, int> pair in inc_class.utilDict) {

        int tempIDutil = (int) pair.Value;
        Utility gotUtil = MasterUtils.GetUtilFab(tempIDutil).GetComponent<Utility>();
        // Hidden utilities are skipped and do not advance utilCount, so the left/right pairing
        // counts only visible ones.
        if (gotUtil == null || gotUtil.hidden > 0) {
          continue;
        }
        
        utilCount++;

        UIMenuItem menuItemLine = menuFrameClass.CreateMenuItem();
        menuItemLine.gridWidth = 0.5f;
        // An even count goes in the right half of the row started by the previous odd-counted
        // utility, which was added at the bottom on the left.
        if (utilCount % 2 == 0) {
          menuItemLine.gridX = 0.5f;
          menuItemLine.gridY = menuFrameClass.GetMaxY();
          menuFrameClass.AddItem(menuItemLine);
        } else {
          menuFrameClass.AddItemBottom(menuItemLine);
        }
        menuItemLine.SetTextAnchor(TextAnchor.MiddleRight);
        menuItemLine.SetText(gotUtil.GetTitle());

        GameObject gobUtil = gotUtil.GetIcon();
        if (gobUtil != null) {
          menuItemLine.AddContent(gobUtil);
          // The icon sits 7.2 units left of the item's centre, opposite the right-anchored title.
          gobUtil.transform.localPosition = new Vector3(-2.8f - 4.4f, 0, -0.4f) + menuItemLine.GetLocalCenter();
          gobUtil.transform.localRotation = Trans.QuatEul(-90, 0, 0);
          gobUtil.transform.localScale = Vector3.one * 2.618f;
          gobUtil.SendMessage("SetTeam", gotTeamID, SendMessageOptions.DontRequireReceiver);
        }
        
        UnityEngine.Component utilParent = gotUtil;
        // Pressing a utility row opens the menu for that utility's game object.
        menuItemLine.callbackPress = delegate (System.Object inc_string) {
          MenuUtil.Open(utilParent.gameObject);
        };
      }
    }

    UIMenuItem menuItemClose = menuFrameClass.CreateMenuItem();
    menuItemClose.SetText("Close Menu");
    menuItemClose.callbackPress = delegate (System.Object inc_str) {
      menuFrameClass.Close();
    };

    menuItemClose.SetTextColor(MenuMain.colorClose);
    menuFrameClass.AddItemBottom(menuItemClose);

    // The Close item takes focus only when no select or unlock button claimed it above.
    if (menuFrameClass.selectedItem == null) {
      menuFrameClass.SetSelectedItem(menuItemClose);
    }
  }

  /// <summary>
  /// If the list frame reference is set, every open frame is closed; otherwise the list opens with
  /// the default team.
  /// </summary>
  public static void Toggle () {
    if (menuFrame != null) {
      UIMenuFrame.CloseFrames();
      return;
    }
    Open();
  }

  public static void Open (int inc_team=-2) {
    OpenClasses(inc_team);
  }

  /// <summary>
  /// Any previous list frame is closed first, so only one list exists at a time. The frame is two
  /// grid units wide, with entries half a unit wide.
  /// </summary>
  public static UIMenuFrame OpenClasses (int inc_team=-2) {
    if (menuFrame != null) {
      menuFrame.Close();
    }
    menuFrame = UIMenuFrame.CreateFrame("MenuClass");
    menuFrame.gridSizeX = 2;
    menuFrame.gridHeight += 8;
    // Re-enabling the frame runs Open again, which closes this frame and builds a fresh list for
    // the same team.
    menuFrame.callbackEnable = delegate (GameObject inc_ob) {
      Open(inc_team);
    };
    thisScript = menuFrame.gameObject.AddComponent<MenuClass>();

    UIMenuItem menuItemTitle = menuFrame.CreateMenuItem();
    menuItemTitle.SetSelected(-2);
    menuItemTitle.createBg = 0;
    menuItemTitle.gridHeight = 1;
    menuItemTitle.gridWidth = menuFrame.gridSizeX;
    menuItemTitle.SetText("Submarine Classes");
    menuItemTitle.SetTextColor(new Color(0.2f, 0.9f, 0.9f));
    menuFrame.AddItemBottom(menuItemTitle);

    UIMenuItem menuItemSelected = null;

    SubTeam gotTeam = MasterPlayers.GetTeam(inc_team);
    if (gotTeam == null || inc_team == -2) {
      gotTeam = MasterPlayers.GetMyTeam();
    }

    // curRow starts at -1 and goes 0 to 3, wrapping after four entries, so entries sit at x 0,
    // 0.5, 1.0 and 1.5 across the two-unit width.
    int perRow = 4;
    int curRow = -1;
    int count = 1;
    foreach (KeyValuePair<string, UnitClass> pair in MasterUnits.classes) {
      UnitClass gotClass = pair.Value;
      if (gotClass.IsSelectable() < 1) {
        continue;
      }
      curRow++;
      if (perRow <= curRow) {
        curRow = 0;
        count++;
      }
      UIMenuItem menuItem = menuFrame.CreateMenuItem();
      menuItem.textAnchor = TextAnchor.MiddleLeft;
      menuItem.gridWidth = 0.5f;
      menuItem.gridX = curRow * 0.5f;
      menuItem.callbackPress = delegate (System.Object inc_str) {
        OpenClass(gotClass);
      };
      // The first entry of a row starts a new bottom row. The others copy gridY from the previous
      // entry, which menuItemSelected holds, and attach with SetMenuFrame instead of adding
      // another row.
      if (curRow == 0) {
        menuFrame.AddItemBottom(menuItem);
      } else {
        menuItem.gridY = menuItemSelected.gridY;
        menuItem.SetMenuFrame(menuFrame);
      }

      GameObject gob = gotClass.GetModelFab();
      if (gob != null) {
        GameObject gobA;
        gobA = (GameObject) GameObject.Instantiate(gob);
        menuItem.AddContent(gobA);
        // The model uses the team's ID, or 0 when no team was found. With the default team, a
        // class whose IsLocked() is 1 is also forced to 0, matching the detail frame.
        int classTeamID = 0;
        if (gotTeam) {
          classTeamID = gotTeam.GetID();
        }
        if (inc_team == -2) {
          if (gotClass.IsLocked() == 1) {
            classTeamID = 0;
          }
        }
        gobA.SendMessage("SetTeam", classTeamID, SendMessageOptions.DontRequireReceiver);
        gobA.transform.localPosition = new Vector3(2.6f, -2.6f, -0.68f);
        gobA.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        gobA.transform.localRotation = Trans.QuatEul(270, 0, 0);
      }

      // The five leading no-break spaces leave room for the model at the left of the entry.
      string classString = "\u00A0\u00A0\u00A0\u00A0\u00A0"
        + gotClass.GetName();
      // Locked classes are dimmed and get a lock icon. The class currently in use, or the
      // preferred class when offline, is darkened, focused and marked with an asterisk.
      if (gotClass.IsLocked() > 0) {
        GameObject lockIconA = (GameObject) GameObject.Instantiate(iconLock);
        menuItem.AddContent(lockIconA);
        menuItem.bgColors[0] = new Color(0.2f, 0.2f, 0.2f, 0.2f);
        lockIconA.transform.localPosition = new Vector3(3.5f, -3.6f, -1.68f);
        lockIconA.transform.localScale = new Vector3(0.62f, 0.62f, 0.62f);
        lockIconA.transform.localRotation = Trans.QuatEul(0, 0, 0);
      } else if (gotClass.ID == MasterPlayers.GetMyClassID()
        || ((MasterConnect.isConnected == false) && gotClass.ID == MasterPlayers.GetClassPref())
      ) {
        menuItem.bgColors[0] = new Color(0.1f, 0.1f, 0.1f, 0.93f);
        menuItem.SetSelected(1);
        menuFrame.SetSelectedItem(menuItem);
        classString += "<color=#cccccc66>*</color>";
      } else {
        menuItem.bgColors[0] = new Color(0.3f, 0.3f, 0.3f, 0.33f);
      }
      menuItem.SetText(classString);
      menuItemSelected = menuItem;
    }
    {
      UIMenuItem menuItemClose = menuFrame.CreateMenuItem();
      // The Close item spans the full grid width, below the last row of classes.
      menuItemClose.gridWidth = menuFrame.gridSizeX;
      menuItemClose.SetText("Close Menu");
      menuItemClose.callbackPress = delegate (System.Object inc_str) {
        menuFrame.Close();
      };

      menuItemClose.SetTextColor(MenuMain.colorClose);
      menuFrame.AddItemBottom(menuItemClose);
    }

    return menuFrame;
  }

}
