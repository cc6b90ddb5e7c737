// Stand-in for the game's own server (GlobalVars.SERVER_URL): HTTP on 127.0.0.1 at an ephemeral
// port, keeping players, their progress, scores and friends in memory. ServerHandler POSTs forms
// to user, leaderboard, score and receipt and gets JSON back; a GET of picture answers a blank
// placeholder picture (1x1, transparent PNG), for the stand-in Facebook users' photos.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

public static class GameServer
{
	class Player
	{
		public string pid, fbid = "", first = "";
		public int version, highscore;
		public Dictionary<string, double> progress;
		public List<string> friends = new List<string>();
		public List<Dictionary<string, string>> scores = new List<Dictionary<string, string>>();
	}

	static readonly object gate = new object();
	static readonly List<Player> players = new List<Player>();
	static readonly HashSet<(string, string)> usedReceipts = new HashSet<(string, string)>();
	static readonly byte[] blankPicture = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");
	static HttpListener listener;

	/// <summary>The (purchaseData, signature) pairs the billing stand-in issued as paid.</summary>
	public static readonly HashSet<(string, string)> PaidReceipts = new HashSet<(string, string)>();
	/// <summary>Whether a receipt was issued paid; looks in PaidReceipts unless the start points it elsewhere.</summary>
	public static Func<string, string, bool> ReceiptIssuedPaid = (data, signature) => { lock (PaidReceipts) return PaidReceipts.Contains((data, signature)); };

	/// <summary>The server's address ("http://127.0.0.1:PORT/") while it runs; null when stopped.</summary>
	public static string Url { get; private set; }

	/// <summary>Starts an empty server (or keeps the running one) and gives its address.</summary>
	public static string Start()
	{
		lock (gate)
		{
			if (listener != null) return Url;
			players.Clear(); usedReceipts.Clear();
			for (int attempt = 0; listener == null; attempt++)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
				probe.Stop();
				var l = new HttpListener();
				l.Prefixes.Add(url);
				try { l.Start(); } catch (HttpListenerException) when (attempt < 5) { continue; }
				listener = l; Url = url;
			}
			HttpListener running = listener;
			Task.Run(() => Serve(running));
			return Url;
		}
	}

	/// <summary>Stops the server: its address refuses connections; its data is gone at the next Start.</summary>
	public static void Stop()
	{
		HttpListener l;
		lock (gate) { l = listener; listener = null; Url = null; }
		l?.Close();
	}

	static async Task Serve(HttpListener l)
	{
		while (true)
		{
			HttpListenerContext ctx;
			try { ctx = await l.GetContextAsync(); } catch (Exception) { return; }
			Answer(ctx);
		}
	}

	static void Answer(HttpListenerContext ctx)
	{
		var form = new Dictionary<string, string>();
		foreach (string pair in new StreamReader(ctx.Request.InputStream).ReadToEnd().Split('&', StringSplitOptions.RemoveEmptyEntries))
		{
			int eq = pair.IndexOf('=');
			form[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
		}
		string path = ctx.Request.Url.AbsolutePath.Trim('/');
		if (path == "picture") { Write(ctx, "image/png", blankPicture); return; }
		object reply;
		try { lock (gate) reply = Route(path, form); }
		catch (Exception e) { ctx.Response.StatusCode = 400; reply = new Dictionary<string, object> { { "error", e.Message } }; }
		if (reply == null) { ctx.Response.StatusCode = 404; reply = new Dictionary<string, object> { { "error", "not found" } }; }
		Write(ctx, "application/json", Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply)));
	}

	static void Write(HttpListenerContext ctx, string contentType, byte[] bytes)
	{
		ctx.Response.ContentType = contentType;
		try { ctx.Response.OutputStream.Write(bytes, 0, bytes.Length); ctx.Response.Close(); } catch (Exception) { }
	}

	static string F(Dictionary<string, string> form, string key) { return form.TryGetValue(key, out string v) ? v : ""; }
	static double Value(Player p, string tag, double otherwise) { return p.progress != null && p.progress.TryGetValue(tag, out double v) ? v : otherwise; }
	static int Highscore(Player p) { return Math.Max(p.highscore, (int)Value(p, "stats1PM2HighScore", 0)); }
	static Player ByPid(string pid) { return pid == "" ? null : players.Find(p => p.pid == pid); }

	static object Route(string path, Dictionary<string, string> form)
	{
		switch (path)
		{
			case "user": return User(form);
			case "leaderboard": return Leaderboard(form);
			case "score": return Score(form);
			case "receipt": return Receipt(form);
			default: return null;
		}
	}

	// Registers or finds the player (by Facebook id first), links the id, then either keeps the
	// sent progress or, when the server holds a version the client has not seen and it has at
	// least as many total points, answers with the server's progress.
	static object User(Dictionary<string, string> form)
	{
		string fbid = F(form, "fbid");
		Player byPid = ByPid(F(form, "pid"));
		Player p = fbid == "" ? byPid : players.Find(x => x.fbid == fbid);
		if (p == null && byPid != null && byPid.fbid == "") p = byPid;
		if (p == null) { p = new Player { pid = "p" + (players.Count + 1) }; players.Add(p); }
		int seen = p == byPid && int.TryParse(F(form, "ver"), out int v) ? v : 0;
		if (fbid != "") p.fbid = fbid;
		if (F(form, "first") != "") p.first = F(form, "first");
		var sent = JsonSerializer.Deserialize<Dictionary<string, double>>(F(form, "progress") == "" ? "{}" : F(form, "progress"));
		bool newer = p.progress != null && p.version > seen && Value(p, "stats1PM2Total", 0) >= (sent.TryGetValue("stats1PM2Total", out double t) ? t : 0);
		if (!newer) { p.progress = sent; p.version++; }
		return new Dictionary<string, object> { { "pid", p.pid }, { "fbid", p.fbid }, { "ver", p.version }, { "newer", newer }, { "progress", newer ? p.progress : null } };
	}

	// The player and the friends who play, by high score; the friends who do not play, to invite.
	static object Leaderboard(Dictionary<string, string> form)
	{
		Player me = ByPid(F(form, "pid"));
		List<string> friends = F(form, "friends").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
		if (me != null) me.friends = friends;
		var rows = players.Where(p => p.fbid != "" && (p == me || friends.Contains(p.fbid))).OrderByDescending(Highscore)
			.Select(p => new Dictionary<string, object> { { "first", p.first }, { "highscore", Highscore(p) }, { "fbid", p.fbid }, { "level", (int)Value(p, "generalLevel", 1) } }).ToList();
		List<string> invite = friends.Where(id => !players.Any(p => p.fbid == id)).ToList();
		return new Dictionary<string, object> { { "leaderboard", rows }, { "invite", invite } };
	}

	static object Score(Dictionary<string, string> form)
	{
		Player p = ByPid(F(form, "pid"));
		if (p == null) return new Dictionary<string, object> { { "ok", false } };
		p.scores.Add(form);
		p.highscore = Math.Max(p.highscore, (int)double.Parse(F(form, "score"), CultureInfo.InvariantCulture));
		return new Dictionary<string, object> { { "ok", true } };
	}

	// A receipt is good once, when billing issued it paid and it is for the product named.
	static object Receipt(Dictionary<string, string> form)
	{
		string data = F(form, "data"), signature = F(form, "signature");
		bool ok = ReceiptIssuedPaid(data, signature)
			&& JsonDocument.Parse(data).RootElement.GetProperty("productId").GetString() == F(form, "product")
			&& usedReceipts.Add((data, signature));
		return new Dictionary<string, object> { { "ok", ok } };
	}
}
