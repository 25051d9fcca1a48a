/*
 * Builds the login frame, whose content depends on MasterLogin.loggedIn. When logged out it shows
 * email and password inputs with login, create-user and reset-password actions; when logged in it
 * shows the username with two logout actions. Each action calls MasterLogin, all but login behind
 * a MenuConfirm dialog. Server replies come back through PromptLoginResponse, which stores the
 * text and rebuilds the frame so the reply appears under the title.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Net.Sockets;

public class MenuLogin : MonoBehaviour
{
	/// <summary>
	/// Current frame. Open closes it before making a new one, and PromptLoginResponse rebuilds only
	/// while it is set.
	/// </summary>
	public static UIMenuFrame menuFrame;
	public static MenuLogin menuLogin;
	public static Color color = new Color(0.94f,0.50f,0.00f,1f);
	/// <summary>
	/// Last response text. Empty or "0" shows no message row, and the text is kept across rebuilds
	/// until replaced.
	/// </summary>
	public static string loginResponse = string.Empty;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	/// <summary>
	/// The text is stored even when no frame reference exists, so it shows the next time Open runs.
	/// </summary>
	public static void PromptLoginResponse(string inc_string)
	{
		loginResponse = inc_string;

		if(menuFrame != null){
			Open();
		}
	}


	public static void Open()
	{
		if(menuFrame != null){
			menuFrame.Close();
		}

		menuFrame = UIMenuFrame.CreateFrame("MenuLogin",1);
		menuLogin = menuFrame.gameObject.AddComponent<MenuLogin>();
		menuFrame.gridWidth = 380;

		UIMenuItem itemLoginTitle = menuFrame.CreateMenuItem(0);
		itemLoginTitle.SetSelected(-2);
		itemLoginTitle.createBg = 0;
		itemLoginTitle.SetTextColor(color);		

		itemLoginTitle.gridHeight = 1;
		itemLoginTitle.SetText("Login Menu");
		menuFrame.AddItemBottom(itemLoginTitle);


		if(loginResponse != string.Empty && loginResponse != "0"){
			UIMenuItem itemLoginResponse = menuFrame.CreateMenuItem(0);
			itemLoginResponse.SetSelected(-2);
			itemLoginResponse.createBg = 0;
			itemLoginResponse.gridHeight = 1;
			itemLoginResponse.SetText(loginResponse);
			menuFrame.AddItemBottom(itemLoginResponse);
		}


		if(MasterLogin.loggedIn < 1){
			UIMenuItem itemEmail = menuFrame.CreateMenuItem(1);
			UITextInput emailInput = itemEmail.gameObject.AddComponent<UITextInput>();

			emailInput.placeholder = "<color=#999999>Email Address</color>";
			// Prefilled with the stored username.
			emailInput.SetText(MasterLogin.GetUsername());

			UIMenuItem itemPassword = menuFrame.CreateMenuItem(1);
			UITextInput passInput = itemPassword.gameObject.AddComponent<UITextInput>();


			passInput.placeholder = "<color=#999999>Password</color>";
			passInput.characterMode = 2;

			// Reads both inputs when fired, so the current text is sent. The Login button reuses
			// this same delegate.
			passInput.callbackEnter = delegate(object inc_str) {
				MasterLogin.LoginUser(emailInput.inputText, passInput.inputText);
			};


			UIMenuItem itemLoginUser = menuFrame.CreateMenuItem(0);
			itemLoginUser.SetText("Login");
			itemLoginUser.SetTextColor(color);
			itemLoginUser.callbackPress = passInput.callbackEnter;
			menuFrame.AddItemBottom(itemLoginUser);


			UIMenuItem itemCreateUser = menuFrame.CreateMenuItem(0);
			itemCreateUser.gridWidth = 0.5f;
			itemCreateUser.SetText("Create New User");

			itemCreateUser.callbackPress = delegate(object inc_str) {
				string messageCreateUser = "New user for " + emailInput.inputText + " with the typed password?";
				string textOK = "Create User";

				// With either field empty, the OK text is blanked and the message changed, but the
				// dialog still opens with the same create callback.
				if(emailInput.inputText == string.Empty || passInput.inputText == string.Empty){
					textOK = string.Empty;

					messageCreateUser = "You must enter an email address and password to create a new user.";
				}

				MenuConfirm.Open(delegate(bool inc_bool) {
					if (inc_bool)
					{
	                    MasterLogin.CreateUser(emailInput.inputText, passInput.inputText, passInput.inputText);
					}
				}, messageCreateUser, textOK, "Cancel");
			};

			menuFrame.AddItemBottom(itemCreateUser);


			UIMenuItem itemForgotPass = menuFrame.CreateMenuItem(0);
			itemForgotPass.gridWidth = 0.5f;
			itemForgotPass.gridX = 0.5f;
			// Shares the create-user row, taking the right half of the width.
			itemForgotPass.gridY = itemCreateUser.gridY;
			itemForgotPass.SetText("Reset Password");

			itemForgotPass.callbackPress = delegate(object inc_str) {
				MenuConfirm.Open(delegate(bool inc_bool) {
					if (inc_bool)
					{
	                    MasterLogin.ForgotPassword(emailInput.inputText);
					}
				}, "Send recovery email to " + emailInput.inputText + "?", "Send Email", "Cancel");
			};

			menuFrame.AddItem(itemForgotPass);

			// The email item starts out selected.
			menuFrame.SetSelectedItem(itemEmail, 1);
		}else{
			UIMenuItem itemLoggedIn = menuFrame.CreateMenuItem(0);
			itemLoggedIn.SetSelected(-2);
			itemLoggedIn.createBg = 0;
			itemLoggedIn.SetTextColor(new Color(0.94f,0.30f,0.00f,1.0f));
			
			itemLoggedIn.gridHeight = 2;
			itemLoggedIn.SetText("Logged in as:\n"+MasterLogin.GetUsername());
			menuFrame.AddItemBottom(itemLoggedIn);


			UIMenuItem itemLogout = menuFrame.CreateMenuItem(0);
			itemLogout.gridWidth = 0.5f;
			itemLogout.SetText("Logout");
			itemLogout.SetTextColor(MenuMain.colorError);

			itemLogout.callbackPress = delegate(object inc_str) {
				MenuConfirm.Open(delegate(bool inc_bool) {
					if (inc_bool)
					{
	                    MasterLogin.LogoutUser();
					}
				}, "Are you sure you want to log out, " + MasterLogin.GetUsername() + "?","Log Off","Cancel");
			};

			menuFrame.AddItemBottom(itemLogout);

			UIMenuItem itemLogoutAll = menuFrame.CreateMenuItem(0);
			itemLogoutAll.gridWidth = 0.5f;
			itemLogoutAll.gridX = 0.5f;
			itemLogoutAll.gridY = menuFrame.GetMaxY();
			itemLogoutAll.SetText("Logout Everywhere");
			itemLogoutAll.SetTextColor(MenuMain.colorClose);

			itemLogoutAll.callbackPress = delegate(object inc_str) {
				MenuConfirm.Open(delegate(bool inc_bool) {
					if (inc_bool)
					{
	                    MasterLogin.SendLogoutAll();
					}
				}, "Are you sure you want to logout all of your sessions, "+ MasterLogin.GetUsername() +"?","Log Out","Cancel");
			};
			menuFrame.AddItem(itemLogoutAll);
		}

		// The account-management row appears only when IsLoggedInSteam is false. Pressing it opens
		// an external page through MasterLogin.OpenExternalURL.
		if(MasterLogin.IsLoggedInSteam() == false){
			UIMenuItem itemPeldeRel = menuFrame.CreateMenuItem(0);
			itemPeldeRel.gridHeight = 1;
			itemPeldeRel.SetText("<color=#999999>Manage your account at </color><color=#dd12d9>Nova</color><color=#11dddd>Portal</color>.example");

			itemPeldeRel.callbackPress = delegate(object inc_str) {
				MasterLogin.OpenExternalURL("https://novaportal.example/my-account/");
			};

			menuFrame.AddItemBottom(itemPeldeRel);
		}

		UIMenuItem itemClose = menuFrame.CreateMenuItem(0);
		itemClose.SetText("Close Menu");
		
		itemClose.callbackPress = delegate(object inc_str) {
			menuFrame.Close();
		};

		itemClose.SetTextColor(MenuMain.colorClose);
		menuFrame.AddItemBottom(itemClose);
	}
}
