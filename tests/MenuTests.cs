/*
 * Drives the text menus by reading and clicking screen text in the shared World. The constructor
 * closes every frame and reopens the main menu before each test. Each test therefore starts there,
 * wherever the previous one ended. World.Click asserts the text exists, clicks it and runs 0.1 s.
 * Key and type input from TextScreen takes effect only on later frames, so each input is followed
 * by World.Run.
 */
using UnityEngine;
using Xunit;

public class MenuTests
{
	public MenuTests() { World.Ensure(); UIMenuFrame.CloseFrames(); MenuMain.Open(); World.Run(0.1f); }

	[Fact]
	public void MainMenuShowsItsItemsAndEscapeTogglesIt()
	{
		foreach (string item in new[] { "Submarines", "Join Servers", "Host Server", "Settings", "Quit", "Close Menu" })
			Assert.Contains(item, World.Screen());
		// The first Escape closes the main menu and the second reopens it.
		TextScreen.KeyHold("Escape", 0.05f);
		World.Run(0.2f);
		Assert.DoesNotContain("Host Server", World.Screen());
		TextScreen.KeyHold("Escape", 0.05f);
		World.Run(0.2f);
		Assert.Contains("Host Server", World.Screen());
	}

	[Fact]
	public void SettingsKeepTheAliasInPlayerPrefs()
	{
		World.Click("Settings");
		Assert.Contains("Player Alias:", World.Screen());
		// The alias button shows the stored alias, or "Enter Alias" when it is empty, so the test
		// clicks whichever label is on screen.
		World.Click(MasterSettings.GetAlias() == "" ? "Enter Alias" : MasterSettings.GetAlias());
		// Twenty backspaces clear any earlier alias of up to 20 characters before the new one is
		// typed.
		TextScreen.Type(new string('\b', 20) + "Nemo");
		World.Run(0.1f);
		World.Click("Save");
		// Save writes the alias to the set_alias pref and returns to the main menu.
		Assert.Equal("Nemo", PlayerPrefs.GetString("set_alias"));
		Assert.Contains("Host Server", World.Screen());
	}

	[Fact]
	public void HelpKeysListTheBoundKeys()
	{
		World.Click("Settings");
		World.Click("Controls");
		World.Click("Toggle Helpers");
		// The helper list must show the key that cInput reports for Forward.
		Assert.Contains(cInput.GetText("Forward", 1), World.Screen());
		// Toggles the helpers off again so later tests do not see them.
		MenuHelpKeys.Toggle();
	}

	// A rebind shows the new key as soon as it is pressed; Escape cancels one and the key stays.
	[Fact]
	public void ControlsRebindAKeyAndShowIt()
	{
		World.Click("Settings");
		World.Click("Controls");
		// Clicking the key text for Forward, W, starts a rebind and shows the prompt.
		World.Click("W");
		Assert.Contains("PRESS KEY", World.Screen());
		TextScreen.KeyHold("I", 0.05f);
		World.Run(0.3f);
		// The pressed key takes the binding at once, with no confirm step.
		Assert.Equal("I", cInput.GetText("Forward", 1));
		Assert.DoesNotContain("PRESS KEY", World.Screen());
		System.Threading.Thread.Sleep(200);   // the menu takes a click 0.15 s of real time after the last
		World.Click("I");
		// Escape cancels this second rebind, so Forward stays on I.
		TextScreen.KeyHold("Escape", 0.05f);
		World.Run(0.3f);
		Assert.Contains("I", World.Screen());
		Assert.DoesNotContain("PRESS KEY", World.Screen());
		System.Threading.Thread.Sleep(200);
		World.Click("I");
		// Binding back to W leaves the controls as later tests expect them.
		TextScreen.KeyHold("W", 0.05f);
		World.Run(0.3f);
		Assert.Equal("W", cInput.GetText("Forward", 1));
	}

	[Fact]
	public void ClassBrowserListsTheSelectableClasses()
	{
		World.Click("Submarines");
		Assert.Contains("Submarine Classes", World.Screen());
		Assert.Contains("Battlefish*", World.Screen());
		World.Click("Yamati");
		// Yamati is locked; the message shown depends on whether an account is logged in.
		Assert.Contains(World.Screen(), t => t == "Login to Unlock" || t == "Not enough tokens to unlock.");
		// A locked class offers no Select Class item.
		Assert.DoesNotContain("Select Class", World.Screen());
	}

	[Fact]
	public void ConfirmPassesTheChoiceToItsCallback()
	{
		bool? got = null;
		MenuConfirm.Open(delegate (bool b) { got = b; }, "Really?", "Yes", "No");
		World.Run(0.1f);
		World.Click("No");
		// Clicking No passes false to the callback, so got is no longer null.
		Assert.False(got);
		Assert.DoesNotContain("Really?", World.Screen());
	}

	[Fact]
	public void TextInputCallsEnterWithTheTypedText()
	{
		GameObject ob = new GameObject("input");
		UITextInput input = ob.AddComponent<UITextInput>();
		object entered = null;
		input.callbackEnter = delegate (object o) { entered = o; };
		// Without focus, the typed text would not reach the input. The newline submits it, and the
		// callback gets the text without the newline.
		input.Focus();
		TextScreen.Type("hello\n");
		World.Run(0.1f);
		Assert.Equal("hello", entered);
		Object.Destroy(ob);
	}

	[Fact]
	public void TheIntroShowsAndItsTunnelToggles()
	{
		Assert.True(IntroOcean.introOcean);
		// Toggle returns 1 when it opens the tunnel and -1 when it closes it.
		Assert.Equal(1, IntroScape.Toggle());
		World.Run(0.2f);
		Assert.All(IntroScape.introScape.GetComponent<IntroScape>().scapeTors, t => Assert.True(t));
		Assert.Equal(-1, IntroScape.Toggle());
		World.Run(0.1f);
		// Once closed, the static reference reads as false through Unity's destroyed-object check.
		Assert.False(IntroScape.introScape);
	}
}
