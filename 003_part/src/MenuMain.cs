/*
 * Builds the game's main menu as a UIMenuFrame whose items depend on connection and login state,
 * and keeps that one frame in the static menuFrame. Open closes any existing frame and rebuilds
 * every item from scratch, and Refresh and Toggle both lead into it. The frame's enable callback
 * also calls Open, so the menu is rebuilt whenever it is re-enabled. Offline it lists up to five
 * quick-join servers; connected it shows the current server, the loaded zone and Teams. The other
 * buttons open further menus, and a MenuMain component added to the frame calls
 * MasterLogin.CheckServerList every Update.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuMain : MonoBehaviour {
    public static double lastTimeRefresh = 0.0;
    public static int refreshesS = 0;
    /// <summary>
    /// The one shared main-menu frame; null until the first Open, and Toggle treats any non-null
    /// value as open.
    /// </summary>
    public static UIMenuFrame menuFrame;
    /// <summary>
    /// Component that Open attaches to the current frame's GameObject; its Update does the
    /// server-list polling.
    /// </summary>
    public static MenuMain menuMain;
    /// <summary>
    /// Grey used for close buttons here and in other menus, and for the bracket and star marks in
    /// the Friends label.
    /// </summary>
    public static Color colorClose = new Color(0.62f,0.62f,0.62f,1.00f);
    public static Color colorError = new Color(0.82f,0.11f,0.11f,1.00f);

    void Start () {
        
    }
	
	/// <summary>
	/// Runs every frame on the component that Open adds to the menu frame, not on any standalone
	/// instance.
	/// </summary>
	void Update () {
        MasterLogin.CheckServerList();
	}

    /// <summary>
    /// Rebuilds only when a frame exists and its active value is positive, so calling it while the
    /// menu is not active does nothing.
    /// </summary>
    public static void Refresh() {
        if ( menuFrame != null && menuFrame.active > 0 ) {
            MenuMain.Open();
        }
    }

    /// <summary>
    /// Decides only on whether the menuFrame reference is set, not on the frame's active value.
    /// </summary>
    public static void Toggle() {
        if ( MenuMain.menuFrame != null ) {
            MenuMain.menuFrame.Close();
        } else {
            MenuMain.Open();
        }
    }

    public static void Open() {
        // Closes the previous frame first, so repeated Open calls leave a single main menu rather
        // than stacked copies.
        if ( menuFrame != null ) {
            menuFrame.Close();
        }
        
        MenuMain.menuFrame = UIMenuFrame.CreateFrame("MenuMain");
        // Re-enabling the frame runs Open again, so its items show the current connection and
        // login state rather than the state at first build.
        MenuMain.menuFrame.callbackEnable = delegate(GameObject inc_ob) {
            MenuMain.Open();
        };
        MenuMain.menuMain = menuFrame.gameObject.AddComponent<MenuMain>();
        // Enlarges the frame's default grid before any items are added.
        MenuMain.menuFrame.gridWidth += 80.0f;
        MenuMain.menuFrame.gridHeight += 4.0f;

        // Header row with no background and zero height; it holds the animated 3D title instead of
        // text.
        UIMenuItem tempi = MenuMain.menuFrame.CreateMenuItem();

        tempi.SetSelected(-2);
        tempi.createBg = 0;
        tempi.gridHeight = 0.0f;
        MenuMain.menuFrame.AddItemBottom(tempi);

        GameObject tempOb = new GameObject("MenuMain_title");
        tempi.AddContent(tempOb);
        // Places the title 5% of the frame width across, 0.38 up and at z -1.
        tempOb.transform.localPosition = new Vector3(MenuMain.menuFrame.gridWidth*0.05f,0.38f,-1.0f); 
        tempOb.AddComponent<MenuMainTitle>(); 

        if ( ! MasterConnect.isConnected ) {
            // The quick-join list appears only when offline and the server list has entries.
            if ( MasterLogin.serverList.Count > 0 ) {
                UIMenuItem tempiType = MenuMain.menuFrame.CreateMenuItem();

                tempiType.SetSelected(-2);
                tempiType.createBg = 0;
                tempiType.SetText("Quick Join Games:");
                tempiType.SetTextColor(new Color(0.66f,0.88f,0.66f,1.0f));
                tempiType.gridHeight = 0.5f;
                MenuMain.menuFrame.AddItemBottom(tempiType);

                // inc is incremented before the test, so the break fires on the sixth entry. With
                // 8 listings, the first 5 in dictionary order are shown; with 3 listings, all 3
                // are shown.
                int count = 5;
                int inc = 0;
                foreach ( KeyValuePair<string, object> pair in MasterLogin.serverList ) {
                    inc += 1;
                    if ( count < inc ) { break; }

                    // Each listing value must be a Dictionary<string,object> or the cast throws;
                    // listingData is declared inside the loop, so each button's closure connects
                    // to its own listing.
                    Dictionary<string,object> listingData = (Dictionary<string,object>)pair.Value;

                    UIMenuItem tempi2 = MenuMain.menuFrame.CreateMenuItem();

                    tempi2.callbackPress = delegate(object inc_obj) { 
                        MasterConnect.ConnectToListing(listingData); 
                    };

                    tempi2.gridHeight = 1.5f;

                    MenuMain.menuFrame.AddItemBottom(tempi2);
                    tempi2.SetText(MenuServers.GetListingText(listingData));
                }
            }
        } else {
            // When connected, the info row is built from MasterLogin.serverData.
            Dictionary<string,object> tempd = MasterLogin.serverData;
            UIMenuItem tempi2 = MenuMain.menuFrame.CreateMenuItem();
            tempi2.SetSelected(-2);
            tempi2.bgColors[0] = new Color(0,0,0,0);
            tempi2.SetTooltip("Current Server Info");
            // A "title" key marks a listed server; its text also appends ip:port, so the "ip" and
            // "port" keys are expected to be present too.
            if (tempd.ContainsKey("title")) {
                tempi2.gridHeight = 1.5f;
                tempi2.SetText(MenuServers.GetListingText(tempd) + "\n" + tempd["ip"].ToString() + ":" + tempd["port"].ToString());
            } else {
                tempi2.gridHeight = 1.0f;
                if ( MasterConnect.connectIP != "127.0.0.1" ) {
                    tempi2.SetText("Connected To: " + MasterConnect.connectIP + ":" + MasterConnect.connectPort );
                } else {
                    tempi2.SetText("Hosting Private Server\nLocal Address: " + MasterConnect.localIP + ":" + MasterConnect.connectPort );
                }
            }
            MenuMain.menuFrame.AddItemBottom(tempi2);

            SubZone loadedZone = MasterGame.GetLoadedZone();
            // The zone button appears only when a zone is loaded, and pressing it opens that
            // zone's own menu.
            if ( loadedZone != null ) {
                UIMenuItem tempiZone = menuFrame.CreateMenuItem();
                tempiZone.SetSelected(1);
                tempiZone.SetText( "Zone - " + loadedZone.title );
                tempiZone.SetTextColor( MasterGame.GetLoadedZone().GetColor() );
                tempiZone.callbackPress = delegate(object inc_obj){ 
                    loadedZone.OpenZoneMenu(); 
                };
                MenuMain.menuFrame.AddItemBottom(tempiZone);
            }

            UIMenuItem tempiTeam = MenuMain.menuFrame.CreateMenuItem();
            // Teams takes the left half of its row.
            tempiTeam.gridWidth = 0.5f;
            tempiTeam.SetText( "Teams" );
            tempiTeam.SetTextColor(new Color(0.9f,0.2f,0.9f,1.0f));
            tempiTeam.callbackPress = delegate(object inc_obj) { MenuTeam.Open(); };
            MenuMain.menuFrame.AddItemBottom(tempiTeam);   
        }

        UIMenuItem tempiClasses = MenuMain.menuFrame.CreateMenuItem();
        // When connected, Submarines goes in the right half at the frame's GetMaxY, next to Teams;
        // offline it is added as its own bottom row.
        if ( MasterConnect.isConnected ) {
            tempiClasses.gridY = MenuMain.menuFrame.GetMaxY();
            tempiClasses.gridX = 0.5f;
            tempiClasses.gridWidth = 0.5f;
        } else {
            MenuMain.menuFrame.AddItemBottom(tempiClasses);
        }    
        tempiClasses.callbackPress = delegate(object inc_obj) {
            MenuClass.Open(-2);
        };
        tempiClasses.SetText( "Submarines" );
        tempiClasses.SetTextColor(new Color(0.2f,0.9f,0.9f,1.0f));
        tempiClasses.Refresh();

        UIMenuItem tempiLogin = MenuMain.menuFrame.CreateMenuItem(1);
        tempiLogin.callbackPress = delegate(object inc_obj) {
            MenuLogin.Open();
        };
        // The label is built from Unity rich-text colour tags using MenuLogin.color, and is
        // replaced below when a user is logged in.
        tempiLogin.SetText( "<color=#"+MaterialHelper.ColorToHex(MenuLogin.color)+">User Login</color>" );

        if ( MasterLogin.loggedIn > 0 ) {
            tempiLogin.SetText( "<color=#"+MaterialHelper.ColorToHex(MenuLogin.color)+">User:</color> " + MasterLogin.GetUsername() );
            UIMenuItem tempiFriends = MenuMain.menuFrame.CreateMenuItem(1);
            tempiFriends.callbackPress = delegate(object inc_obj) {
                MenuFriends.Open();
            };
            string full_text = "<color=#"+MaterialHelper.ColorToHex(MenuFriends.color)+">Friends</color>";
            // Example: 3 friends online and 2 pending requests give "Friends (3) *2", with the
            // brackets and star in colorClose.
            int fcount = MasterLogin.GetFriendsOnlineCount();
            if ( fcount > 0 ) {
                full_text += "<color=#"+MaterialHelper.ColorToHex(MenuMain.colorClose)+"> (</color>" + fcount + "<color=#"+MaterialHelper.ColorToHex(MenuMain.colorClose)+">)</color>";
            }
            if ( MasterLogin.GetFriendRequestCount() > 0 ) {
                full_text += "<color=#"+MaterialHelper.ColorToHex(MenuMain.colorClose)+"> *</color>" + MasterLogin.GetFriendRequestCount();
            }
            tempiFriends.SetText( full_text );
        }

        UIMenuItem tempiServ = MenuMain.menuFrame.CreateMenuItem(1);
        tempiServ.callbackPress = delegate(object inc_obj) {
            MenuServers.Open();
        };
        tempiServ.SetText( "Join Servers" );
        tempiServ.SetTextColor( MenuServers.color );

        // The host button is shown when offline, when this instance is the network server, or for
        // a client whose own player has "ban" or "zone" permission.
        if ( (! MasterConnect.isConnected) || Network.isServer || ( MasterConnect.IsClient() && ( MasterPlayers.GetMyPlayer().GetPermission("ban") > 0 || MasterPlayers.GetMyPlayer().GetPermission("zone") > 0 ) ) ) {
            UIMenuItem tempiHost = MenuMain.menuFrame.CreateMenuItem(1);
            tempiHost.callbackPress = delegate(object inc_obj) {
                MenuHost.Open();
            };
            // Offline the button offers hosting; when connected it opens the same menu as Server
            // Settings.
            if ( ! MasterConnect.isConnected ) {
                tempiHost.SetText( "Host Server" );
            } else {
                tempiHost.SetText( "Server Settings" );
            }
            tempiHost.SetTextColor(new Color(0.1f,0.9f,0.1f,1.0f));
        }

        UIMenuItem tempiSettings = MenuMain.menuFrame.CreateMenuItem(1);
        tempiSettings.callbackPress = delegate(object inc_obj) {
            MenuSettings.Open();
        };
        tempiSettings.SetText( "Settings" );
        tempiSettings.SetTextColor(new Color(0.8f,0.99f,0.8f,1.0f));

        UIMenuItem tempiQuit = menuFrame.CreateMenuItem();
        tempiQuit.gridWidth = 0.5f;
        // Quit asks for confirmation first. If connected, confirming disconnects rather than
        // closing the application.
        tempiQuit.callbackPress = delegate(object inc_obj) {
            MenuConfirm.Open( delegate(bool inc_bool) {
                if ( inc_bool ) {
                    if ( MasterConnect.isConnected ) {
                        MasterConnect.DisconnectFromServer();
                    } else {
                        Application.Quit();
                    }
                }
            }, "Are you sure you want to Quit?","Quit","Cancel" );
        };
        tempiQuit.SetText( "Quit" );
        tempiQuit.SetTextColor(new Color(0.99f,0.2f,0.2f,1.0f));
        // The label suffix names the real effect for the client or server role; otherwise it stays
        // plain "Quit".
        if ( MasterConnect.IsClient() ) {
            tempiQuit.SetText( "Quit (Disconnect)" );
        } else if ( MasterConnect.IsServer() ) {
            tempiQuit.SetText( "Quit (End Server)" );
        }
        tempiQuit.Refresh();

        MenuMain.menuFrame.AddItemBottom(tempiQuit);   

        UIMenuItem tempiBack = MenuMain.menuFrame.CreateMenuItem();
        // Close Menu copies Quit's gridY after Quit is added, so it sits in the right half of the
        // same row.
        tempiBack.gridY = tempiQuit.gridY;
        tempiBack.gridX = 0.5f;
        tempiBack.gridWidth = 0.5f;
        tempiBack.SetText( "Close Menu" );
        tempiBack.callbackPress = delegate(object inc_obj) { 
            MenuMain.menuFrame.Close(); 
        };
        tempiBack.SetTextColor(new Color(0.66f,0.66f,0.66f,1.0f));
    }
}
