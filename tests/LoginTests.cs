/*
 * Exercises account login, friend requests and item redemption against a separate master service
 * process on a local port. MasterService is the class fixture: it starts the service through
 * dotnet with the port as its argument, then polls with TCP connects until the port accepts. Each
 * test instance points MasterLogin.masterURL at that port. Answer resets the response, makes one
 * call, and waits for a reply. Each test uses its own accounts, because the service keeps its data
 * for the whole class.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using Xunit;

/// <summary>The master service stand-in, run as its own process on a port of this machine.</summary>
public sealed class MasterService : IDisposable
{
	public const int port = 18390;
	/// <summary>
	/// The fixture owns the process and kills it in Dispose.
	/// </summary>
	readonly Process process;

	public MasterService()
	{
		process = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "MasterServer.dll") + " " + port) { RedirectStandardOutput = true, RedirectStandardError = true });
		// An empty handler and BeginOutputReadLine keep draining the redirected output, so the
		// child does not stall on a full pipe.
		process.OutputDataReceived += delegate { };
		process.BeginOutputReadLine();
		// Up to 100 tries 100 ms apart, about 10 s, for the service to accept connections.
		for (int i = 0; i < 100; i++) {
			try { new TcpClient("127.0.0.1", port).Dispose(); break; } catch (SocketException) { System.Threading.Thread.Sleep(100); }
		}
	}

	public void Dispose() { process.Kill(); process.WaitForExit(); }
}

public class LoginTests : IClassFixture<MasterService>
{
	public LoginTests()
	{
		World.Ensure();
		MasterLogin.masterURL = "http://127.0.0.1:" + MasterService.port + "/";
	}

	static string Answer(Action inc_call)
	{
		// Clearing the response first means a reply left over from an earlier call cannot be taken
		// as this call's answer.
		MasterLogin.loginResponse = string.Empty;
		inc_call();
		// The wait ends only when a response is present and loggedIn is something other than -2.
		Assert.True(World.RunUntil(() => MasterLogin.loginResponse != string.Empty && MasterLogin.loggedIn != -2), "no answer");
		return MasterLogin.loginResponse;
	}

	static void LogIn(string inc_email, string inc_pass)
	{
		// The creation's answer is not checked, so creating an account that already exists does
		// not stop the login that follows.
		Answer(() => MasterLogin.CreateUser(inc_email, inc_pass, inc_pass));
		Assert.Equal("Logged In", Answer(() => MasterLogin.LoginUser(inc_email, inc_pass)));
	}

	[Fact]
	public void AnAccountSignsInKeepsItsSessionAndRefusesAWrongPassword()
	{
		Assert.StartsWith("User Created", Answer(() => MasterLogin.CreateUser("ann@example.org", "pw1", "pw1")));
		Assert.Equal("Incorrect password.", Answer(() => MasterLogin.LoginUser("ann@example.org", "nope")));
		// A wrong password leaves loggedIn at 0.
		Assert.Equal(0, MasterLogin.loggedIn);
		Assert.Equal("Logged In", Answer(() => MasterLogin.LoginUser("ann@example.org", "pw1")));
		Assert.Equal(1, MasterLogin.loggedIn);
		// Setting loggedIn to -1 forgets the login in memory, so LoginCheck has to restore state 1
		// from the stored session.
		MasterLogin.loggedIn = -1;
		MasterLogin.LoginCheck();
		Assert.True(World.RunUntil(() => MasterLogin.loggedIn == 1), "the stored session was not kept");
		Assert.True(World.RunUntil(() => MasterLogin.items.Count > 0), "no user data after login");
	}

	[Fact]
	public void AFriendRequestByAliasIsAcceptedAndRemoved()
	{
		// The first account logs in and uploads an alias, so the second account can find it by
		// that alias.
		LogIn("fin@example.org", "pw");
		string finID = MasterLogin.userID;
		MasterSettings.SetPlayerAlias("Fin");
		MasterSettings.UploadSettings();
		World.Run(0.05f);
		// The short Run before each loading wait gives the request frames to begin before its
		// counter is polled for 0.
		Assert.True(World.RunUntil(() => MasterLogin.loading["set_settings"] == 0));
		// The client switches to the second account to send the request.
		LogIn("gil@example.org", "pw");
		MasterLogin.SendFriendRequest("Fin");
		World.Run(0.05f);
		Assert.True(World.RunUntil(() => MasterLogin.loading["send_friend_request"] == 0));
		// Logging back into the first account is what lets its pending request be read.
		Assert.Equal("Logged In", Answer(() => MasterLogin.LoginUser("fin@example.org", "pw")));
		Assert.True(World.RunUntil(() => MasterLogin.GetFriendRequestCount() == 1), "the request did not arrive");
		string gilID = "";
		// Only one request is expected, so the last key seen is the sender's id.
		foreach (string id in MasterLogin.GetFriendRequests().Keys) gilID = id;
		MasterLogin.AcceptFriendRequest(gilID);
		Assert.True(World.RunUntil(() => MasterLogin.GetFriends().ContainsKey(gilID)), "not friends after accepting");
		MasterLogin.RemoveFriend(gilID);
		Assert.True(World.RunUntil(() => !MasterLogin.GetFriends().ContainsKey(gilID)), "still friends after removing");
	}

	[Fact]
	public void ALockedClassIsNotUnlockedWithoutTokens()
	{
		LogIn("hal@example.org", "pw");
		Assert.True(World.RunUntil(() => MasterLogin.items.Count > 0));
		// The account has no tokens, so redeeming this locked class must fail.
		MasterLogin.RedeemItem("marline");
		World.Run(0.05f);
		Assert.True(World.RunUntil(() => MasterLogin.loading["redeem_item"] == 0));
		// User data is fetched again so the item list reflects the service, not the client's own
		// state.
		MasterLogin.GetMyUserData();
		World.Run(0.05f);
		Assert.True(World.RunUntil(() => MasterLogin.loading["get_my_user_data"] == 0));
		Assert.False(MasterLogin.items.ContainsKey("marline"));
	}
}
