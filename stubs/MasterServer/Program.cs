// Stand-in for the game's master web service (accounts and sign-in, server list, server tokens, player data,
// friends, awarded tokens, stored settings): form posts on http://127.0.0.1:<port>/ answered from in-memory state.
// "ss_action" posts answer plain text (session cookie in Set-Cookie); "act" posts answer JSON with the keys MasterLogin,
// MasterSettings and the menus read. Steam sign-in and purchases are refused / unpaid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

class Account
{
	public int id;
	public string email;
	public byte[] salt, hash;
	public Dictionary<string, string> settings = new Dictionary<string, string>();
	public Dictionary<string, object> items = new Dictionary<string, object>();
	public Dictionary<string, Dictionary<string, int>> tokens = new Dictionary<string, Dictionary<string, int>>();
	public HashSet<int> friends = new HashSet<int>(), requestsFrom = new HashSet<int>();
	public int resetRequests;
	public DateTime lastSeen = DateTime.MinValue;
	public string Alias()
	{
		string a;
		return settings.TryGetValue("set_alias", out a) && a != string.Empty ? a : "Nameless Noob";
	}
}

class GameServer { public string id; public int owner; public DateTime seen; public Dictionary<string, object> listing; }
class ServerToken { public int uid; public string serId, ip; }

static class MasterServer
{
	const string CookieName = "wordpress_logged_in_local";
	static readonly TimeSpan OnlineFor = TimeSpan.FromMinutes(15), ListedFor = TimeSpan.FromSeconds(1900);
	static readonly Dictionary<int, Account> accounts = new Dictionary<int, Account>();
	static readonly Dictionary<string, int> sessions = new Dictionary<string, int>();       // cookie value -> user id
	static readonly Dictionary<string, GameServer> servers = new Dictionary<string, GameServer>();
	static readonly Dictionary<string, ServerToken> serverTokens = new Dictionary<string, ServerToken>();
	static readonly Dictionary<int, string> userToken = new Dictionary<int, string>();     // user id -> current server token
	static readonly HashSet<string> awardBatches = new HashSet<string>();
	// This service's price list: the tokens each class beyond the four every account starts with costs to unlock
	// (sent as "classes": {id: {"p": {token: qty}}}); the demon classes cost "dem" tokens, the others "alpha" tokens.
	static readonly Dictionary<string, Dictionary<string, int>> classPrices =
		"yamati marline galant e08 trident aegis enforcer thelan tiber wherrier cannoneer jackill salvolus felix galea severus beadal proto_a proto_d"
		.Split(' ').ToDictionary(c => c, c => new Dictionary<string, int> { { "alpha", 20 } })
		.Concat("crymzyn waspring demolith vagyr fleming".Split(' ').ToDictionary(c => c, c => new Dictionary<string, int> { { "dem", 20 } }))
		.ToDictionary(kv => kv.Key, kv => kv.Value);
	static int nextUser = 1, nextServer = 1;

	static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("Master service stand-in listening on http://127.0.0.1:" + port + "/");
		while (true) {
			HttpListenerContext ctx = listener.GetContext();
			try { Handle(ctx); }
			catch (Exception e) {
				Console.WriteLine("error: " + e.Message);
				try { Reply(ctx, 500, "text/plain", "Server error", null); } catch (Exception) { }
			}
		}
	}

	static void Handle(HttpListenerContext ctx)
	{
		string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
		Dictionary<string, string> form = ParseForm(body);
		string ip = ctx.Request.RemoteEndPoint.Address.MapToIPv4().ToString();
		string cookie = SessionCookie(ctx.Request.Headers["Cookie"]);
		Account me = null;
		int uid;
		if (cookie != null && sessions.TryGetValue(cookie, out uid)) { me = accounts[uid]; me.lastSeen = DateTime.UtcNow; }

		string v;
		if (form.TryGetValue("ss_action", out v)) {
			string setCookie = null;
			string text = SsAction(v, form, cookie, me, ref setCookie);
			Console.WriteLine("ss_action " + v + " -> " + text);
			Reply(ctx, 200, "text/plain", text, setCookie);
			return;
		}
		string act = form.TryGetValue("act", out v) ? v : string.Empty;
		Dictionary<string, object> res = Act(act, form, me, ip);
		if (me != null && act != "get_settings") {
			res["friends"] = FriendsOf(me);
			string t;
			if (userToken.TryGetValue(me.id, out t)) res["stk"] = t;
		}
		string json = JsonSerializer.Serialize(res);
		Console.WriteLine("act " + act + " (" + (me == null ? "no session" : "user " + me.id) + ") -> " + json);
		Reply(ctx, 200, "application/json", json, null);
	}

	// ---------- sign-in (plain text answers) ----------

	static string SsAction(string action, Dictionary<string, string> form, string cookie, Account me, ref string setCookie)
	{
		string email = Get(form, "email").Trim(), pass = Get(form, "pass");
		switch (action) {
		case "CreateUser":
			if (email == string.Empty || !email.Contains("@")) return "Please enter a valid email address.";
			if (pass == string.Empty) return "Please enter a password.";
			if (pass != Get(form, "passconf")) return "The passwords do not match.";
			if (FindByEmail(email) != null) return "An account with that email address already exists.";
			Account a = new Account { id = nextUser++, email = email, salt = RandomNumberGenerator.GetBytes(16) };
			a.hash = Hash(pass, a.salt);
			foreach (string item in new[] { "battlefish", "runaboat", "lancast", "grenadier" }) a.items[item] = "init";
			accounts[a.id] = a;
			return "1";
		case "LoginUser":
			Account u = FindByEmail(email);
			if (u == null) return "No account with that email address.";
			if (!CryptographicOperations.FixedTimeEquals(Hash(pass, u.salt), u.hash)) return "Incorrect password.";
			string session = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
			sessions[session] = u.id;
			u.lastSeen = DateTime.UtcNow;
			setCookie = CookieName + "=" + session + "; path=/; HttpOnly";
			return u.id.ToString();
		case "LoginCheck":
			return me == null ? "0" : me.id.ToString();
		case "LogoutUser":
			if (me != null) sessions.Remove(cookie);
			return "Logged Out";
		}
		return "0";
	}

	// ---------- "act" posts (JSON answers) ----------

	static Dictionary<string, object> Act(string act, Dictionary<string, string> form, Account me, string ip)
	{
		Dictionary<string, object> res = new Dictionary<string, object>();
		switch (act) {
		case "get_servers":
			Dictionary<string, object> list = new Dictionary<string, object>();
			foreach (GameServer s in servers.Values.ToList()) {
				if (DateTime.UtcNow - s.seen > ListedFor) servers.Remove(s.id);
				else list[s.id] = s.listing;
			}
			res["ser_list"] = list;
			return res;
		case "forgot_pass":
			Account fa = FindByEmail(Get(form, "em").Trim());
			if (fa == null) return Error(res, "No account with that email address.");
			fa.resetRequests++;
			res["notes"] = new Dictionary<string, object> { { "0", "Password reset requested for " + fa.email + ". This local service sends no email." } };
			return res;
		case "login_steam":
			return Error(res, "Steam sign-in is not available on this service.");
		case "steam_purch":
			return Error(res, "Purchases are not available on this service.");
		case "steam_purch_final":
			res["success"] = 0;
			return Error(res, "Purchase not authorised.");
		}
		if (me == null) return Error(res, "Not logged in.");

		switch (act) {
		case "register_server": {
			string port = Get(form, "port");
			GameServer s = servers.Values.FirstOrDefault(x => (string)x.listing["ip"] == ip && (string)x.listing["port"] == port);
			if (s == null) { s = new GameServer { id = (nextServer++).ToString() }; servers[s.id] = s; }
			s.owner = me.id;
			s.seen = DateTime.UtcNow;
			string title = Get(form, "title").Trim();
			s.listing = new Dictionary<string, object> {
				{ "id", s.id }, { "title", title == string.Empty ? me.Alias() + "'s game" : title }, { "zone", Get(form, "zone") },
				{ "plays", Get(form, "plays") }, { "maxplay", Get(form, "maxplay") }, { "ip", ip }, { "port", port },
				{ "local", Get(form, "local") }, { "pure", Get(form, "pure") }, { "off", Get(form, "pure") == "1" ? 1 : 0 } };
			res["ser_data"] = s.listing;
			return res;
		}
		case "deregister_server":
			foreach (GameServer s in servers.Values.Where(x => x.owner == me.id).ToList()) servers.Remove(s.id);
			res["success"] = 1;
			return res;
		case "get_server_token": {
			// A user keeps one token, pointed at the server last asked for, so a second request doesn't void the first.
			string t;
			if (!userToken.TryGetValue(me.id, out t)) userToken[me.id] = t = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
			string serId = Get(form, "ser_id");
			serverTokens[t] = new ServerToken { uid = me.id, serId = serId, ip = ip };
			res["public_ip"] = ip;
			GameServer s;
			if (servers.TryGetValue(serId, out s)) res["server_data"] = s.listing;
			return res;
		}
		case "blank_server_token": {
			string t;
			if (userToken.TryGetValue(me.id, out t)) serverTokens[t].serId = string.Empty;
			res["success"] = 1;
			return res;
		}
		case "end_server_token": {
			string t;
			if (userToken.TryGetValue(me.id, out t)) { serverTokens.Remove(t); userToken.Remove(me.id); }
			res["success"] = 1;
			return res;
		}
		case "get_player_data": {
			// A host asks about a connecting player: the token must be that player's, seen from the IP the player reports.
			ServerToken st;
			int cli;
			if (!serverTokens.TryGetValue(Get(form, "cli_token"), out st) || !int.TryParse(Get(form, "cli_userid"), out cli) || st.uid != cli || st.ip != Get(form, "cli_ip"))
				return Error(res, "Unable to verify that player.");
			GameServer s;
			if (st.serId != string.Empty && servers.TryGetValue(st.serId, out s) && s.owner != me.id)
				return Error(res, "That player's token is for another server.");
			res["alias"] = accounts[cli].Alias();
			res["items"] = accounts[cli].items;
			return res;
		}
		case "get_my_user_data":
			res["items"] = me.items;
			res["tokens"] = me.tokens.ToDictionary(kv => kv.Key, kv => (object)kv.Value);
			res["classes"] = classPrices.ToDictionary(kv => kv.Key, kv => (object)new Dictionary<string, object> { { "p", kv.Value } });
			return res;
		case "redeem_item": {
			string item = Get(form, "item").Trim();
			if (item == string.Empty) return Error(res, "No item named.");
			if (me.items.ContainsKey(item)) return Error(res, "You already have that item.");
			// A class is bought with the tokens it costs, out of the current ("c") count of the awarded tokens.
			Dictionary<string, int> price;
			if (!classPrices.TryGetValue(item, out price)) return Error(res, "That item cannot be redeemed with tokens.");
			foreach (KeyValuePair<string, int> p in price)
				if (!me.tokens.ContainsKey(p.Key) || me.tokens[p.Key]["c"] < p.Value) return Error(res, "Not enough " + p.Key + " tokens: " + item + " costs " + p.Value + ".");
			foreach (KeyValuePair<string, int> p in price) me.tokens[p.Key]["c"] -= p.Value;
			me.items[item] = "init";
			return Note(res, "Unlocked " + item + ".");
		}
		case "award_tokens": {
			// Only a logged-in host of an official (dedicated) listed server may award; a batch time repeated answers 409.
			if (!servers.Values.Any(s => s.owner == me.id && (int)s.listing["off"] > 0)) return Error(res, "Only official servers award tokens.");
			string batch = me.id + ":" + Get(form, "time");
			if (awardBatches.Contains(batch)) { res["error"] = "409"; return res; }
			Dictionary<string, Dictionary<string, int>> awards;
			try { awards = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, int>>>(Get(form, "awards")); }
			catch (JsonException) { return Error(res, "Awards could not be read."); }
			awardBatches.Add(batch);
			foreach (KeyValuePair<string, Dictionary<string, int>> user in awards) {
				int awardee;
				Account a;
				if (!int.TryParse(user.Key, out awardee) || !accounts.TryGetValue(awardee, out a)) continue;
				foreach (KeyValuePair<string, int> tok in user.Value) {
					Dictionary<string, int> have;
					if (!a.tokens.TryGetValue(tok.Key, out have)) a.tokens[tok.Key] = have = new Dictionary<string, int> { { "c", 0 }, { "t", 0 } };
					have["c"] += tok.Value;
					if (tok.Value > 0) have["t"] += tok.Value;
				}
			}
			res["success"] = 1;
			return res;
		}
		case "set_settings":
			foreach (KeyValuePair<string, string> f in form) if (f.Key != "act") me.settings[f.Key] = f.Value;
			res["success"] = 1;
			return res;
		case "get_settings":
			foreach (KeyValuePair<string, string> f in me.settings) res[f.Key] = f.Value;
			return res;
		case "logout_all":
			foreach (string c in sessions.Where(kv => kv.Value == me.id).Select(kv => kv.Key).ToList()) sessions.Remove(c);
			me.lastSeen = DateTime.MinValue;
			res["success"] = 1;
			return res;
		case "send_friend_request": {
			string alias = Get(form, "alias").Trim();
			Account to = accounts.Values.FirstOrDefault(a => a.settings.ContainsKey("set_alias") && string.Equals(a.settings["set_alias"], alias, StringComparison.OrdinalIgnoreCase));
			if (to == null) return Error(res, "No player with the alias " + alias + ".");
			if (to == me) return Error(res, "You cannot befriend yourself.");
			if (me.friends.Contains(to.id)) return Error(res, to.Alias() + " is already your friend.");
			if (me.requestsFrom.Remove(to.id)) { MakeFriends(me, to); return Note(res, "You are now friends with " + to.Alias() + "."); }
			to.requestsFrom.Add(me.id);
			return Note(res, "Friend request sent to " + to.Alias() + ".");
		}
		case "accept_friend_request": {
			int from;
			if (!int.TryParse(Get(form, "uid"), out from) || !me.requestsFrom.Remove(from)) return Error(res, "No such friend request.");
			MakeFriends(me, accounts[from]);
			return Note(res, "You are now friends with " + accounts[from].Alias() + ".");
		}
		case "deny_friend_request": {
			int from;
			if (!int.TryParse(Get(form, "uid"), out from) || !me.requestsFrom.Remove(from)) return Error(res, "No such friend request.");
			return Note(res, "Friend request denied.");
		}
		case "remove_friend": {
			int other;
			if (!int.TryParse(Get(form, "uid"), out other) || !me.friends.Remove(other)) return Error(res, "That player is not your friend.");
			accounts[other].friends.Remove(me.id);
			return Note(res, accounts[other].Alias() + " was removed from your friends.");
		}
		}
		return Error(res, "Unknown action " + act + ".");
	}

	// {"f": {id: {"a": alias, "stat": "in"|"on"|"off", "ser": listing while in a listed game}}, "r": {id: {"a": alias}}}
	static Dictionary<string, object> FriendsOf(Account me)
	{
		Dictionary<string, object> f = new Dictionary<string, object>(), r = new Dictionary<string, object>();
		foreach (int id in me.friends) {
			Account a = accounts[id];
			Dictionary<string, object> entry = new Dictionary<string, object> { { "a", a.Alias() } };
			string t;
			GameServer s = null;
			bool online = sessions.ContainsValue(id) && DateTime.UtcNow - a.lastSeen < OnlineFor;
			if (online && userToken.TryGetValue(id, out t) && servers.TryGetValue(serverTokens[t].serId, out s)) { entry["stat"] = "in"; entry["ser"] = s.listing; }
			else entry["stat"] = online ? "on" : "off";
			f[id.ToString()] = entry;
		}
		foreach (int id in me.requestsFrom) r[id.ToString()] = new Dictionary<string, object> { { "a", accounts[id].Alias() } };
		return new Dictionary<string, object> { { "f", f }, { "r", r } };
	}

	static void MakeFriends(Account a, Account b)
	{
		a.friends.Add(b.id);
		b.friends.Add(a.id);
		b.requestsFrom.Remove(a.id);
	}

	static Dictionary<string, object> Error(Dictionary<string, object> res, string text)
	{
		res["errors"] = new Dictionary<string, object> { { "0", text } };
		return res;
	}

	static Dictionary<string, object> Note(Dictionary<string, object> res, string text)
	{
		res["success"] = 1;
		res["notes"] = new Dictionary<string, object> { { "0", text } };
		return res;
	}

	// ---------- helpers ----------

	static Account FindByEmail(string email)
	{
		return accounts.Values.FirstOrDefault(a => string.Equals(a.email, email, StringComparison.OrdinalIgnoreCase));
	}

	static byte[] Hash(string pass, byte[] salt)
	{
		return Rfc2898DeriveBytes.Pbkdf2(pass, salt, 100000, HashAlgorithmName.SHA256, 32);
	}

	static string Get(Dictionary<string, string> form, string key)
	{
		string v;
		return form.TryGetValue(key, out v) ? v : string.Empty;
	}

	// The body is what WWWForm sends for text fields: application/x-www-form-urlencoded.
	static Dictionary<string, string> ParseForm(string body)
	{
		Dictionary<string, string> form = new Dictionary<string, string>();
		foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
			int eq = pair.IndexOf('=');
			string k = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
			form[k] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
		}
		return form;
	}

	// The client sends back the whole Set-Cookie value it was given; the session is the value of the logged-in cookie.
	static string SessionCookie(string header)
	{
		if (header == null) return null;
		foreach (string part in header.Split(';')) {
			string p = part.Trim();
			if (p.StartsWith(CookieName + "=")) return p.Substring(CookieName.Length + 1);
		}
		return null;
	}

	static void Reply(HttpListenerContext ctx, int status, string type, string text, string setCookie)
	{
		byte[] data = Encoding.UTF8.GetBytes(text);
		ctx.Response.StatusCode = status;
		ctx.Response.ContentType = type + "; charset=utf-8";
		if (setCookie != null) ctx.Response.Headers.Add("Set-Cookie", setCookie);
		ctx.Response.ContentLength64 = data.Length;
		ctx.Response.OutputStream.Write(data, 0, data.Length);
		ctx.Response.Close();
	}
}
