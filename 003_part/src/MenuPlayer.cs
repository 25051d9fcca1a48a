/*
 * Builds player menus: a list of given players, and a detail frame for one player with team,
 * friend, Steam and moderation actions. OpenPlayerList creates a frame headed "Players" and adds
 * one button per player that opens OpenPlayer for that player and closes the list. It returns that
 * frame. OpenPlayer chooses its buttons from the viewer's own permissions, read through
 * MasterPlayers.GetMyPlayer, and from the target's state. It sends the resulting requests through
 * MasterPlayers and MasterLogin. Bans and admin changes go through MenuConfirm before any request
 * is sent.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuPlayer : MonoBehaviour {
    
	void Start () {
	}

    /// <summary>
    /// Convenience overload whose delegate turns a player id into a SubPlayer through
    /// MasterPlayers.GetPlayer and opens that player's detail menu.
    /// </summary>
    public static UIMenuFrame OpenPlayerList(List<SubPlayer> inc_list) {
        return MenuPlayer.OpenPlayerList( delegate(int inc_int) {
            MenuPlayer.OpenPlayer( MasterPlayers.GetPlayer(inc_int) );
        },
        inc_list);
    }

    public static UIMenuFrame OpenPlayerList(DelegateInt inc_int_del, List<SubPlayer> inc_list) {
        UIMenuFrame tframe = UIMenuFrame.CreateFrame("MenuPlayerList");
        SubTeam team = MasterPlayers.GetTeam(MasterPlayers.GetMyTeamID());

        UIMenuItem tempi = tframe.CreateMenuItem();
        tempi.SetSelected(-2);
        tempi.createBg = 0;
        tempi.gridHeight = 1;
        tempi.SetText( "Players" );
        tempi.SetTextColor(new Color(0.9f,0.9f,0.9f,1.0f));
        tframe.AddItemBottom(tempi);
        // Registers the header under "title" in itemsDict, so a caller holding the returned frame
        // can find it by key.
        tframe.itemsDict["title"] = tempi;
        
        int my_id = MasterPlayers.myID;

        foreach ( SubPlayer ply in inc_list ) { 
            UIMenuItem tempi2 = tframe.CreateMenuItem();
            string nameDisplay = ply.GetName();
            // A per-iteration local, so each button's closure opens its own player.
            SubPlayer tplayer = ply;

            int cur_player_id = ply.GetID();

            tempi2.callbackPress = delegate(object inc_str) {
                MenuPlayer.OpenPlayer(tplayer);
                tframe.Close();
            };

            // The viewer's own row gets its team colour blended 60% toward translucent grey, is
            // selected, and has "*" prefixed, so "Diver" shows as "*Diver".
            if ( ply.GetID() == my_id ) {
                tempi2.bgColors[0] = Color.Lerp(ply.GetTeamColor(),new Color(0.3f,0.3f,0.3f,0.33f),0.6f);
                tempi2.SetSelected(1);
                nameDisplay = "*" + nameDisplay;
            }
            tempi2.SetText( nameDisplay );
            tempi2.SetTextColor(ply.GetTeamColor());
            // Every row's second background colour is the team colour blended 86% toward grey,
            // leaving a faint tint.
            tempi2.bgColors[1] = Color.Lerp(ply.GetTeamColor(),new Color(0.3f,0.3f,0.3f,0.33f),0.86f);
            tframe.AddItemBottom(tempi2);
        }

        UIMenuItem tempi3 = tframe.CreateMenuItem();
        tempi3.SetText( "Close Menu" );
        tempi3.callbackPress = delegate(object inc_str) {
            tframe.Close();
        };
        tempi3.SetTextColor(MenuMain.colorClose);
        tframe.AddItemBottom(tempi3);
        return tframe;
    }

    public static void OpenPlayer(SubPlayer inc_player) {
        // The frame name includes the player ID, so each player's menu gets a distinct name.
        UIMenuFrame tframe = UIMenuFrame.CreateFrame("MenuPlayer" + inc_player.playerID);
        SubTeam team = inc_player.GetTeam();

        UIMenuItem tempi = tframe.CreateMenuItem();
        tempi.SetSelected(-2);
        tempi.createBg = 0;
        tempi.gridHeight = 0.5f;
        string label = "Player:";
        // The header reads "(YOU) Player:" on the viewer's own entry and is tinted with that
        // player's team colour.
        if ( inc_player.playerID == MasterPlayers.myID ) {
            label = "(YOU) Player:";
        }
        tempi.SetText( label );
        tempi.SetTextColor( team.GetColor() );
        tframe.AddItemBottom(tempi);

        UIMenuItem tempi2 = tframe.CreateMenuItem();
        tempi2.SetSelected(-2);
        tempi2.createBg = 0;
        tempi2.gridHeight = 1;
        tempi2.SetText( inc_player.GetName() );
        tframe.AddItemBottom(tempi2);

        for ( int i = 0; i < 1; i ++ ) {
            // Change Team is offered to viewers with "players" permission, or to the player
            // themselves.
            if ( MasterPlayers.GetMyPlayer().GetPermission("players") > 0 || MasterPlayers.myID == inc_player.playerID ) {
                UIMenuItem tempiButton = tframe.CreateMenuItem(1);
                tempiButton.SetText( "Change Team" );
                tempiButton.bgColors[1] = team.GetColor();
                tempiButton.callbackPress = delegate(object inc_string) {
                    // The picker starts from the player's current team, and the chosen id goes to
                    // RequestJoin for the viewed player, not the viewer.
                    MenuTeam.OpenSelect(delegate(int inc_team_id) {
                        MasterPlayers.RequestJoin(inc_player.playerID,inc_team_id,string.Empty);
                    }, inc_player.teamID, true);
                    tframe.Close();
                };
            }
        }

        if ( MasterLogin.loggedIn > 0 ) {
            UIMenuItem tempiFriend = tframe.CreateMenuItem();
            tempiFriend.gridWidth = 0.5f;
            // An empty ID means the name matched no friend alias, so the button offers a friend
            // request by name; otherwise it opens the Friend menu for that ID.
            string userID = MasterLogin.GetFriendIDByAlias(inc_player.GetName());
            if ( userID == string.Empty ) {
                tempiFriend.SetText("Request Friend");
                tempiFriend.callbackPress = delegate(object inc_Str) {
                    MasterLogin.SendFriendRequest( inc_player.GetName() );
                    tframe.Close();
                };
            } else {
                tempiFriend.SetText("Friend Menu");
                tempiFriend.callbackPress = delegate(object inc_Str) {
                    MenuFriend.Open(userID);
                };
            }
            tframe.AddItemBottom(tempiFriend);
        }

        // Shown only when the player has a Steam ID; the button goes in the right half at the
        // frame's GetMaxY, next to the half-width friend button.
        if ( inc_player.steamID != string.Empty ) {
            UIMenuItem tempiSteam = tframe.CreateMenuItem();
            tempiSteam.gridX = 0.5f;
            tempiSteam.gridWidth = 0.5f;
            tempiSteam.gridY = tframe.GetMaxY();

            tempiSteam.SetTextAnchor(TextAnchor.MiddleRight);
            tempiSteam.SetText( "Steam Profile" );
            tempiSteam.callbackPress = delegate(object inc_Str) {
                // When logged in through Steam, the profile is opened through
                // MasterLogin.SteamOpenProfile; otherwise the public steamcommunity profile URL is
                // opened.
                if ( MasterLogin.IsLoggedInSteam() ) {
                    MasterLogin.SteamOpenProfile(inc_player.steamID);
                } else {
                    MasterLogin.OpenExternalURL("http://steamcommunity.com/profiles/" + inc_player.steamID + "/");
                }
            };
            // Clones the "steam" icon from MasterUI.icon_dict; if the clone is not a GameObject
            // the as-cast gives null and no icon is added.
            GameObject temp_ico = GameObject.Instantiate(MasterUI.icon_dict["steam"]) as GameObject;
            if ( temp_ico != null ) {
                tempiSteam.AddContent(temp_ico);
                // Places the icon 6.2 left of the item's centre at z -1.6, rotated -90 degrees
                // about X.
                temp_ico.transform.localPosition = new Vector3(-6.2f,0.0f,-1.6f) + tempiSteam.GetLocalCenter();
                temp_ico.transform.localRotation = Trans.QuatEul(-90.0f,0.0f,0.0f);
                temp_ico.transform.localScale = Vector3.one*1.0f;
            }
        }

        // The kick button is always shown: admins see "Kick" and others "Vote Kick", and both send
        // the same RequestKick.
        UIMenuItem tempiKick = tframe.CreateMenuItem();
        tempiKick.gridWidth = 0.5f;
        tframe.AddItemBottom(tempiKick);
        
        if ( MasterPlayers.GetMyPlayer().GetPermission("admin") > 0 ) {
            tempiKick.SetText("Kick");
        } else {
            tempiKick.SetText("Vote Kick");
        }
        tempiKick.bgColors[1] = new Color(0.8f,0.3f,0.3f,0.55f);
        tempiKick.callbackPress = delegate(object inc_string) {
            MasterPlayers.RequestKick(inc_player.playerID);
            tframe.Close();
        };

        // Ban appears for admins only, in the right half of Kick's row, and needs confirmation.
        if ( MasterPlayers.GetMyPlayer().GetPermission("admin") > 0 ) {
            UIMenuItem tempiBan = tframe.CreateMenuItem();
            tempiBan.gridWidth = 0.5f;
            tempiBan.gridX = 0.5f;
            tempiBan.gridY = tempiKick.gridY;
            tempiBan.SetText("Ban");
            tempiBan.bgColors[1] = new Color(0.04f,0.0f,0.0f,0.99f);
            tempiBan.callbackPress = delegate(object inc_string) {
                MenuConfirm.Open( delegate(bool inc_bool) {
                    if ( inc_bool ) {
                        MasterPlayers.RequestBan(inc_player.playerID,string.Empty);
                        tframe.Close();
                    }
                }, "Are you sure you want to ban \r\n" + inc_player.GetName() + "?","Ban","Cancel" );
            };
        }

        for ( int i = 0; i < 1; i++ ) {
            if ( MasterPlayers.GetMyPlayer().GetPermission("admin") > 0 ) {
                UIMenuItem temp_mod = tframe.CreateMenuItem();
                temp_mod.gridWidth = 0.5f;
                tframe.AddItemBottom(temp_mod);
                // A target whose admin permission is below 1 gets Promote, which sets it to 1;
                // otherwise Demote sets it to 0. Both need confirmation.
                if ( inc_player.GetPermission("admin") < 1 ) {
                    temp_mod.SetText("Promote Admin");
                    temp_mod.callbackPress = delegate(object inc_string) {
                        MenuConfirm.Open( delegate(bool inc_bool) {
                            if ( inc_bool ) {
                                MasterPlayers.RequestPermission(inc_player.playerID,"admin",1);
                                tframe.Close();
                            }
                        }, "Are you sure to promote user as admin?\r\n" + inc_player.GetName(),"Promote","Cancel" );
                    };
                } else {
                    temp_mod.SetText("Demote Admin");
                    temp_mod.SetTextColor(new Color(0.9f,0.3f,0.3f));
                    temp_mod.callbackPress = delegate(object inc_string) {
                        MenuConfirm.Open( delegate(bool inc_bool) {
                            if ( inc_bool ) {
                                MasterPlayers.RequestPermission(inc_player.playerID,"admin",0);
                                tframe.Close();
                            }
                        }, "Are you sure you want to demote user from admin?\r\n" + inc_player.GetName(),"Demote","Cancel" );
                    };
                }
            }
        }

        UIMenuItem tempiBack = tframe.CreateMenuItem(1);
        tempiBack.SetText( "Close Menu" );
        tempiBack.callbackPress = delegate(object inc_str) {
            tframe.Close();
        };
        tempiBack.SetTextColor(MenuMain.colorClose);
    }
}
