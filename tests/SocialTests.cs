/*
 * Runs the single-player scene against the game server at SERVER_URL and in-process Facebook,
 * Twitter, ad and recording classes whose static fields record what the game sent them. The
 * constructor restarts the servers and sets up a Facebook player with three friends; Dispose
 * clears that static state so tests do not see each other's dialogs, posts or users. Other
 * players' scores are put on the server over HTTP before the game loads, and a helper plays one
 * game to its results so the leaderboard, rival score, ads and recording can be checked.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using Start;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The 1playerNew scene's social side (Facebook, Twitter, the friends' leaderboard), ads
	/// and recording, through the stand-ins.</summary>
	public class SocialTests : GameTest
	{
		/// <summary>
		/// Looked up on each use so it follows scene reloads.
		/// </summary>
		GameAreaSinglePlayer Area { get { return Host.Find("GameArea").GetComponent<GameAreaSinglePlayer>(); } }

		public SocialTests()
		{
			GameServer.Stop(); // a fresh server
			Servers.Start();
			// Static state is cleared before the players are set up, in case an earlier test left
			// any.
			Forget();
			string picture = GlobalVars.SERVER_URL + "picture";
			// Every user shares one picture address, which is later checked on the invited
			// friend's picture; each friend lists the player back.
			Facebook.user = new FacebookUser { id = "fb-ann", firstName = "Ann", pictureUrl = picture, friends = { "fb-bob", "fb-cid", "fb-dan" } };
			foreach (string n in new[] { "Bob", "Cid", "Dan" })
				Facebook.users["fb-" + n.ToLower()] = new FacebookUser { id = "fb-" + n.ToLower(), firstName = n, pictureUrl = picture, friends = { "fb-ann" } };
		}

		/// <summary>Clears what the Facebook and Twitter stand-ins keep across tests.</summary>
		static void Forget()
		{
			Facebook.user = null;
			Facebook.users.Clear();
			Facebook.dialogs.Clear();
			TwitterCombo.posts.Clear();
			TwitterCombo.loggedIn = false;
		}

		public override void Dispose()
		{
			Forget();
			base.Dispose();
		}

		/// <summary>Another phone's player, linked to the Facebook id, with the high score.</summary>
		static void OnServer(string fbid, string first, int highscore)
		{
			// Posts a form to the server's user endpoint; the progress field is JSON holding the
			// high score and level 4. Result blocks until the reply, and EnsureSuccessStatusCode
			// throws on a non-success status, failing the test.
			using var http = new HttpClient();
			var form = new FormUrlEncodedContent(new Dictionary<string, string> {
				{ "fbid", fbid }, { "first", first }, { "progress", "{\"stats1PM2HighScore\":" + highscore + ",\"generalLevel\":4}" } });
			http.PostAsync(GlobalVars.SERVER_URL + "user", form).Result.EnsureSuccessStatusCode();
		}

		/// <summary>A returning player (tutorials done) in the 1playerNew scene, with the saves given.</summary>
		void Game(params (string tag, int value)[] saves)
		{
			Boot();
			Host.Wait(4f);
			Host.Click("IntroScriptObject", "langEnglish");
			Host.Wait(1f);
			// Tutorial flags and the given saves go in before the scene loads and reads them;
			// every value is saved as an int.
			foreach (string t in new[] { "tut1", "tut2", "tut3", "tut4" }) ES2.Save(1, t);
			foreach (var s in saves) ES2.Save(s.value, s.tag);
			Host.Load("1playerNew");
			Host.Wait(2f);
		}

		/// <summary>Plays one game to its results: a slide next to a marble of the same colour, the time
		/// runs out, no more time.</summary>
		void PlayOne()
		{
			Host.Click("btnPlay2");
			Host.Wait(8f);
			Assert.Equal(1, Area.gameState);
			var b = (int[,])typeof(GameAreaSinglePlayer).GetField("tileValues", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Area);
			// Finds the first inner marble whose left neighbour has its colour and drags it 50
			// pixels right, away from that neighbour; done stops both loops after one drag, and
			// nothing is dragged if no such marble exists.
			for (int y = 1, done = 0; y < 7 && done == 0; y++)
				for (int x = 1; x < 7 && done == 0; x++)
					if (b[x, y] < 20 && b[x - 1, y] == b[x, y]) { Host.Drag(20 + 40 * x, 400 - 40 * y, 70 + 40 * x, 400 - 40 * y); done = 1; }
			// Up to 90 seconds for the more-time offer, state 7, which is declined; then up to 30
			// for state 0, and three more seconds.
			for (int i = 0; i < 90 && Area.gameState != 7; i++) Host.Wait(1f);
			Host.Click("btnCloseBuyMoreTime");
			for (int i = 0; i < 30 && Area.gameState != 0; i++) Host.Wait(1f);
			Host.Wait(3f);
		}

		static string Text(string path) { return Host.Find(path).GetComponent<UILabel>().text; }

		[Fact]
		public void ConnectUploadsTheScoreShowsFriendsAndSharesReachFacebookAndTwitter()
		{
			// The friend with 90000 ranks first; the one with 1 ranks just above the player, who
			// has no score yet.
			OnServer("fb-bob", "Bob", 90000);
			OnServer("fb-cid", "Cid", 1);
			Game();
			Host.Click("btnConnectFacebook");
			Host.Wait(3f);
			Assert.Equal(1, Saved<int>("srvFacebookReg"));
			Assert.Equal("Bob", Text("highscore001/txt-name"));
			Assert.Equal("Ann", Text("highscore003/txt-name")); // no score yet, below Cid
			PlayOne();
			Assert.Equal("90000", Text("rivalScore")); // Cid beaten in the game, Bob is next
			int score = (int)Area.score;
			Assert.True(score > 1);
			// the score uploaded at the game's end puts the player above Cid; Dan, not playing, is invited
			Host.Load("1playerNew");
			Host.Wait(3f);
			Assert.Equal("Ann", Text("highscore002/txt-name"));
			Assert.Equal(score.ToString(), Text("highscore002/group/txt-points"));
			// The third row's friend has a score and gets Brag; the fourth never posted one and
			// gets Invite.
			Assert.Equal("Brag", Text("highscore003/button-facebook-friend/txt-connect"));
			Assert.Equal("Invite", Text("highscore004/button-facebook-friend/txt-connect"));
			Assert.Equal("Dan", Text("highscore004/txt-name")); // named when the picture loads
			Assert.Equal(GlobalVars.SERVER_URL + "picture", Host.Find("highscore004/profile-picture").GetComponent<UITexture>().material.mainTexture.name);
			string[] buttons = { "highscore004/button-facebook-friend", "highscore003/button-facebook-friend", "btnShareFacebook", "btnShareTwitter" };
			foreach (string b in buttons) Host.Click(b);
			// Dialogs come in click order: the invite as apprequests, then the brag and the share
			// as stream.publish; Twitter gets one post.
			Assert.Equal(new[] { "apprequests", "stream.publish", "stream.publish" }, Facebook.dialogs.ConvertAll(d => d.Key));
			Assert.Equal("fb-dan", Facebook.dialogs[0].Value["to"]);
			Assert.Equal("fb-cid", Facebook.dialogs[1].Value["to"]);
			Assert.Single(TwitterCombo.posts);
			// Clicked buttons are disabled at once and enabled again after three seconds.
			foreach (string b in buttons) Assert.False(Host.Find(b).GetComponent<UIButton>().isEnabled);
			Host.Wait(3f);
			foreach (string b in buttons) Assert.True(Host.Find(b).GetComponent<UIButton>().isEnabled);
			NoErrors();
		}

		[Fact]
		public void WithTheServerStoppedTheOfflineTableShows()
		{
			Game();
			Host.Click("btnConnectFacebook");
			Host.Wait(3f);
			GameServer.Stop();
			// The finally block restarts the servers even when an assertion fails, so later tests
			// find them running; with the server stopped the table shows fixed entries, with the
			// player, named You, tenth.
			try
			{
				ES2.Delete("srvSyncTime");
				Host.Load("1playerNew");
				Host.Wait(3f);
				Assert.Equal("Lisa", Text("highscore001/txt-name"));
				Assert.Equal("You", Text("highscore010/txt-name"));
				NoErrors();
			}
			finally { Servers.Start(); }
		}

		[Fact]
		public void AnInterstitialFollowsTheAllowedGameOnlyForPlayersWhoNeverPaid()
		{
			// With pur saved the player sees no interstitial; with pur deleted and ga set again,
			// the next game shows exactly one and its close is tracked.
			Game(("ga", 1), ("pur", 1));
			PlayOne();
			Assert.Equal(0, Chartboost.ShownInterstitials);
			ES2.Delete("pur");
			ES2.Save(1, "ga");
			PlayOne();
			Assert.Equal(1, Chartboost.ShownInterstitials);
			Assert.Contains("Ad_Interstitial_Close", Chartboost.TrackedEvents);
			NoErrors();
		}

		[Fact]
		public void AGameIsRecordedPausedAndStoppedWithItsScore()
		{
			// With generalRecord saved as 1, recording starts with the game, pauses with it, and
			// stops at its end with the score as metadata.
			Game(("generalRecord", 1));
			Everyplay ep = Everyplay.SharedInstance;
			Host.Click("btnPlay2");
			Host.Wait(8f);
			Assert.True(ep.IsRecording());
			Host.Back();
			Assert.True(ep.IsPaused());
			Host.Click("btnResume");
			Host.Wait(1f);
			Assert.False(ep.IsPaused());
			for (int i = 0; i < 90 && Area.gameState != 7; i++) Host.Wait(1f);
			Host.Click("btnCloseBuyMoreTime");
			for (int i = 0; i < 30 && Area.gameState != 0; i++) Host.Wait(1f);
			Assert.False(ep.IsRecording());
			Assert.Equal(Area.score, ep.Metadata["score"]);
			Assert.True(Shown("btnReplay"));
			// Replay is checked by the playback count growing by one.
			int played = ep.Playbacks;
			Host.Click("btnReplay");
			Assert.Equal(played + 1, ep.Playbacks);
			NoErrors();
		}
	}
}
