/*
 * Drives the 1playerNew scene through simulated taps, drags and waits, then checks saved values,
 * labels and the game area's fields. Each test boots the game, picks English on the intro and
 * loads the scene, either as a new player who meets the tutorial or as a returning one whose
 * tutorial flags and level are saved first. Board helpers read the private tileValues grid by
 * reflection and turn cells into screen points, so moves are chosen from the live colours. Some
 * tests call the game's rule methods directly on a board they paint themselves, to check scoring,
 * reshuffling, levels, missions and boost prices apart from play.
 */
using System;
using System.Linq;
using System.Reflection;
using Start;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The 1playerNew scene: the game, levels, missions, boosts and the tutorial.</summary>
	public class SinglePlayerTests : GameTest
	{
		/// <summary>
		/// Looked up on every use, not cached, so after Host.Load it reaches the new scene's game
		/// area rather than the one from before the reload.
		/// </summary>
		GameAreaSinglePlayer Area { get { return Host.Find("GameArea").GetComponent<GameAreaSinglePlayer>(); } }
		Tutorial Tut { get { return Host.Find("GameArea").GetComponent<Tutorial>(); } }
		/// <summary>
		/// Reads an instance field of any visibility by name; GetField returns null for a name that
		/// does not exist, so a misspelt field fails with a NullReferenceException, and a wrong T
		/// with an InvalidCastException.
		/// </summary>
		static T Get<T>(object o, string field) { return (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o); }
		/// <summary>
		/// Invokes an instance method of any visibility by name; if more than one overload has that
		/// name, GetMethod throws AmbiguousMatchException.
		/// </summary>
		static object Call(object o, string method, params object[] args) { return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(o, args); }
		/// <summary>
		/// The game's own array, not a copy: writes through it change the board the game plays on,
		/// which Score relies on.
		/// </summary>
		int[,] Board { get { return Get<int[,]>(Area, "tileValues"); } }

		/// <summary>A player past the intro; with tutorials done and the level given, a returning one.</summary>
		void Start(bool returning, int level = 1)
		{
			// The 320 by 480 screen is what Cell's arithmetic assumes: eight 40-pixel columns fill
			// the 320-pixel width.
			Boot(320, 480);
			Host.Wait(4f);
			Host.Click("IntroScriptObject", "langEnglish");
			Host.Wait(1f);
			if (returning)
			{
				// Saved before the scene loads, so the scene starts with the tutorials marked done
				// and the given level.
				foreach (string t in new[] { "tut1", "tut2", "tut3", "tut4" }) ES2.Save(1, t);
				ES2.Save(level, "generalLevel");
			}
			Host.Load("1playerNew");
			Host.Wait(2f);
		}

		/// <summary>
		/// Screen point used for board cell (x, y): columns 40 pixels apart from 20, rows 40 pixels
		/// apart going down from 400 as y grows; cell (2, 3) gives (100, 280).
		/// </summary>
		static Vector2 Cell(int x, int y) { return new Vector2(20 + 40 * x, 400 - 40 * y); }

		/// <summary>Drags the marble at the cell one cell away from a neighbour of its colour; false when it has none.</summary>
		bool MoveAt(int x, int y)
		{
			int[,] b = Board;
			int v = b[x, y];
			// Values of 20 and above are special marbles, which are not dragged; only cells 1 to 6
			// are tried so that all four neighbours lie inside the 8 by 8 board.
			if (v >= 20 || x < 1 || y < 1 || x > 6 || y > 6) return false;
			// Neighbours are checked left, right, then row y-1 and row y+1, and the first match
			// wins. The 50-pixel drag, more than one cell, points away from that neighbour: a
			// matching left neighbour gives +50 in x, a matching y-1 neighbour gives -50 in screen
			// y, which is toward row y+1.
			Vector2 d = b[x - 1, y] == v ? new Vector2(50, 0) : b[x + 1, y] == v ? new Vector2(-50, 0)
				: b[x, y - 1] == v ? new Vector2(0, -50) : b[x, y + 1] == v ? new Vector2(0, 50) : Vector2.zero;
			if (d == Vector2.zero) return false;
			Vector2 p = Cell(x, y);
			Host.Drag(p.x, p.y, p.x + d.x, p.y + d.y);
			return true;
		}

		/// <summary>Taps the first special marble on the board; false when there is none.</summary>
		bool TouchSpecial()
		{
			int[,] b = Board;
			// All 64 cells, edges included, scanned from row 0, so the special marble in the
			// lowest row, then the lowest column, is the one tapped.
			for (int y = 0; y < 8; y++)
				for (int x = 0; x < 8; x++)
					if (b[x, y] >= 20) { Vector2 p = Cell(x, y); Host.Touch(p.x, p.y); return true; }
			return false;
		}

		bool AnyMove()
		{
			// Only the inner 6 by 6 cells, the ones MoveAt accepts; the first accepted cell is
			// dragged, so at most one move is made per call.
			for (int y = 1; y < 7; y++)
				for (int x = 1; x < 7; x++)
					if (MoveAt(x, y)) return true;
			return false;
		}


		/// <summary>From the results panel (level 3: boosts unlocked) to a running game with the boost chosen.</summary>
		void PlayWithBoost(params int[] boosts)
		{
			// Leaves the results panel for the boost screen; each number given selects that
			// boost's button before Play is pressed.
			Host.Click("GameArea", "nextClicked");
			Host.Wait(1f);
			foreach (int b in boosts) Host.Click("btnBoost" + b);
			Host.Click("btnPlay");
			// Eight seconds lets the game reach state 1, the running game, which callers assert.
			Host.Wait(8f);
		}

		[Fact]
		public void BoostsCostTheirPriceWhenAffordable()
		{
			Start(true, 3);
			Assert.Contains(Host.Labels(), l => l.EndsWith("txtGems: 10000"));
			PlayWithBoost(1, 2);
			// Both boosts are charged when the game starts: 10000 - 1000 - 1200 leaves 7800 gems.
			Assert.Equal(10000 - 1000 - 1200, Saved<int>("generalGems"));
			Assert.Equal(1, Area.gameState);
			Assert.InRange(Area.playtime, 60, 65); // boost 1 adds 5 seconds
			Assert.Equal(20, Board[0, 0]); // boost 2: question marks in the top corners
			Host.Touch(Cell(0, 0).x, Cell(0, 0).y); // a special marble tapped does its work
			Host.Wait(2f);
			Assert.Equal(1, Area.amountSpecialQuestion);
			Assert.NotEqual(20, Board[0, 0]);
			NoErrors();
		}

		/// <summary>Waits (in game seconds) until the condition holds or the time is up.</summary>
		void WaitFor(Func<bool> done, int seconds = 90)
		{
			// Polls once per game second and returns quietly when the time runs out, so the
			// caller's next assertion is what reports a timeout; the condition is checked before
			// each wait, so one already true costs no time.
			for (int i = 0; i < seconds && !done(); i++) Host.Wait(1f);
		}

		/// <summary>Makes a match, lets the time run out, declines more time and waits for the results.</summary>
		void PlayToEnd()
		{
			Assert.True(AnyMove());
			// State 7 is the more-time offer shown when the clock runs out.
			WaitFor(() => Area.gameState == 7);
			Host.Click("btnCloseBuyMoreTime");
			// Waiting for the saved games count as well as the results panel makes sure the
			// end-of-game statistics are written before the caller reads them.
			WaitFor(() => Host.Find("PanelFirst").activeSelf && ES2.Exists("stats1PM2GamesCount"), 30);
			Host.Wait(6f);
		}

		[Fact]
		public void LevelUpAfterAGamePaysGemsAndShowsThePopup()
		{
			Start(true, 2);
			// A high saved total, reloaded into the scene, so that this one game's points are
			// expected to reach level 3.
			ES2.Save(9990UL, "stats1PM2Total");
			Host.Load("1playerNew");
			Host.Wait(2f);
			Host.Click("btnPlay2");
			Host.Wait(8f);
			Assert.True(AnyMove());
			WaitFor(() => Area.gameState == 7);
			Host.Wait(2f);
			Host.Click("btnBuyMoreTime"); // more time for gems: the bar refills
			Host.Wait(3f);
			Assert.Equal(1, Area.gameState);
			// Accepting the offer costs EXTRA_TIME_START_PRICE from the 10000 starting gems and
			// puts the game back into state 1.
			Assert.Equal(10000 - GlobalVars.EXTRA_TIME_START_PRICE, Saved<int>("generalGems"));
			Assert.True(Area.barGameTimeSlider.sliderValue > 0.1f); // 12 of 60 seconds
			WaitFor(() => Area.gameState == 7);
			Host.Click("btnCloseBuyMoreTime");
			// Declining the second offer ends the game; the level-up pays LEVELUP_GEM_REWARD[3] on
			// top of the remaining gems, so the gem check is a lower bound rather than an exact
			// sum.
			WaitFor(() => Host.Find("popupLevelUp").activeSelf, 30);
			Assert.Equal(3, Saved<int>("generalLevel"));
			Assert.True(Saved<int>("generalGems") >= 10000 - GlobalVars.EXTRA_TIME_START_PRICE + GlobalVars.LEVELUP_GEM_REWARD[3]);
			Assert.True(Host.Find("popupLevelUp").activeSelf);
			NoErrors();
		}

		[Fact]
		public void MissionsCountPayAndTheNextSetLoads()
		{
			Start(true);
			Host.Click("btnMissions");
			Host.Wait(1f);
			Host.Click("Mission1btnSkip"); // bought with gems
			// Skipping mission 1 costs 200 gems and sets its progress to 1.
			Assert.Equal(10000 - 200, Saved<int>("generalGems"));
			Assert.Equal(1f, Saved<float>("mission1"));
			Host.Click("GameArea", "missionsCloseClicked");
			Host.Wait(1f);
			Host.Click("btnPlay2");
			Host.Wait(8f);
			PlayToEnd();
			Assert.Equal(1f, Saved<float>("mission2")); // a match
			Assert.Equal(1f, Saved<float>("mission3")); // a game played
			// With missions 1 to 3 done, set 1 is recorded as finished and the pause screen shows
			// mission 4, the first of the next set.
			Assert.Equal(1, Saved<int>("lastMissionSet"));
			Assert.True(Host.Find("SliderMagicPoints").GetComponent<UISlider>().sliderValue > 0f); // the level bar filled
			Assert.Contains(Host.Labels(), l => l.EndsWith("PauseMission1/txt-description: mission4txt"));
			NoErrors();
		}

		[Fact]
		public void GameScoresPausesAndEndsWithResults()
		{
			Start(true, 3);
			PlayWithBoost();
			Assert.Equal(1, Area.gameState);
			Assert.True(AnyMove());
			Host.Wait(2f);
			Assert.True(Area.score > 0);
			// The score label is zero-padded to seven digits; it must start with 0 but not be all
			// zeros.
			Assert.Contains(Host.Labels(), l => l.StartsWith("Hud/labelGameScore: 0") && !l.EndsWith(": 0000000"));
			// Back pauses the game, which is state 2.
			Host.Back();
			Assert.Equal(2, Area.gameState);
			Host.Click("btnResume");
			Host.Wait(1f);
			Assert.Equal(1, Area.gameState);
			// a line-mode marble on the left edge goes off at the end
			Get<GameObject[,]>(Area, "tiles")[0, 4].GetComponent<Tile>().tileType = Board[0, 4] = 60;
			// The tile object and the value grid were both set to 60 above so the two agree; the
			// loop waits up to 70 game seconds for state 7.
			for (int i = 0; i < 70 && Area.gameState != 7; i++) Host.Wait(1f);
			Assert.Equal(7, Area.gameState); // more time offered
			Host.Click("btnCloseBuyMoreTime");
			for (int i = 0; i < 30 && !ES2.Exists("stats1PM2HighScore"); i++) Host.Wait(1f);
			// The saved high score must equal the score at the end, including whatever the line
			// marble added.
			Assert.Equal(Area.score, Saved<float>("stats1PM2HighScore"));
			WaitFor(() => Host.Find("PanelFirst").activeSelf, 10);
			Assert.Contains("PanelFirst/txtGameEndScore: " + Area.score, Host.Labels()); // the results
			NoErrors();
		}

		[Fact]
		public void PauseRestartsOrExitsToTheMainMenu()
		{
			Start(true);
			Host.Click("btnPlay2");
			Host.Wait(8f);
			Host.Back();
			// Restart and Home each ask for confirmation through popupExit before acting.
			Host.Click("btnPauseRestart");
			Host.Click("popupExit/button-yes");
			Host.Wait(3f);
			Assert.Equal("1playerNew", Host.Scene);
			// Restart leaves the player in 1playerNew in state 0, before Play.
			Assert.Equal(0, Area.gameState);
			Host.Click("btnPlay2");
			Host.Wait(8f);
			Host.Back();
			Host.Click("btnPauseHome");
			Host.Click("popupExit/button-yes");
			Host.Wait(3f);
			Assert.Equal("MainMenuNew", Host.Scene);
			NoErrors();
		}

		// The rules the jobs rest on.

		/// <summary>A board without any two equal neighbours, with the cells given painted in colour 7;
		/// returns the points hasMatches gives it.</summary>
		float Score(params (int x, int y)[] cells)
		{
			int[,] b = Board, del = Get<int[,]>(Area, "deleteTiles");
			for (int y = 0; y < 8; y++)
				for (int x = 0; x < 8; x++) { b[x, y] = (x + 2 * y) % 6 + 1; del[x, y] = 0; }
			// Colour 7 appears nowhere else on the board, so the painted cells are the only
			// possible match.
			foreach (var c in cells) b[c.x, c.y] = 7;
			float before = Area.score;
			// hasMatches is private; the points are the change in score it makes, whatever the
			// score was before.
			Call(Area, "hasMatches");
			return Area.score - before;
		}

		/// <summary>
		/// n cells from (x, y) stepping by (dx, dy): Line(0, 3, 1, 0, 3) gives (0,3), (1,3), (2,3).
		/// </summary>
		static (int, int)[] Line(int x, int y, int dx, int dy, int n) { return Enumerable.Range(0, n).Select(i => (x + dx * i, y + dy * i)).ToArray(); }

		[Fact]
		public void MatchesOf3To8AndShapesScoreAsGlobalVarsSays()
		{
			Start(false); // the tutorial board: no new marbles are made from the matches
			int[] points = { GlobalVars.POINTS_MATCH_3, GlobalVars.POINTS_MATCH_4, GlobalVars.POINTS_MATCH_5, GlobalVars.POINTS_MATCH_6, GlobalVars.POINTS_MATCH_7, GlobalVars.POINTS_MATCH_8 };
			// Each length is scored once as a run along row 3 and once down column 3; at n = 8
			// these span the whole board.
			for (int n = 3; n <= 8; n++)
			{
				Assert.Equal(points[n - 3], Score(Line(0, 3, 1, 0, n)));
				Assert.Equal(points[n - 3], Score(Line(3, 0, 0, 1, n)));
			}
			// A shape scores its bonus plus POINTS_ONE_TILE_BONUS_SHAPE for each of its five
			// marbles.
			int shape = GlobalVars.POINTS_BONUS_L_SHAPE + 5 * GlobalVars.POINTS_ONE_TILE_BONUS_SHAPE;
			// L: the row and the column share their first marble; the other 10 of 16 cells score one each.
			Assert.Equal(shape + 10 * GlobalVars.POINTS_ONE_TILE, Score(Line(0, 0, 1, 0, 3).Concat(Line(0, 1, 0, 1, 2)).ToArray()));
			Assert.Equal(1, Area.amountBonusLShapes);
			// T: the column (1,1), (1,2) hangs from the middle of the row (0,0) to (2,0).
			Assert.Equal(GlobalVars.POINTS_BONUS_T_SHAPE + 5 * GlobalVars.POINTS_ONE_TILE_BONUS_SHAPE + 10 * GlobalVars.POINTS_ONE_TILE, Score(Line(0, 0, 1, 0, 3).Concat(Line(1, 1, 0, 1, 2)).ToArray()));
			Assert.Equal(1, Area.amountBonusTShapes);
			// X: the row (0,1) to (2,1) crossed at its middle by (1,0) and (1,2).
			Assert.Equal(GlobalVars.POINTS_BONUS_X_SHAPE + 5 * GlobalVars.POINTS_ONE_TILE_BONUS_SHAPE + 10 * GlobalVars.POINTS_ONE_TILE, Score(Line(0, 1, 1, 0, 3).Concat(new[] { (1, 0), (1, 2) }).ToArray()));
			Assert.Equal(1, Area.amountBonusXShapes);
			NoErrors();
		}

		[Fact]
		public void ABoardWithoutMovesIsReshuffled()
		{
			Start(true);
			Host.Click("btnPlay2");
			Host.Wait(8f);
			// Paints a board with no two equal neighbours and no cells in colour 7, on which
			// canMakeMoves finds no move.
			Score();
			Assert.False(Area.canMakeMoves());
			// Clearing the private flag lets the game check the board again; within three seconds
			// it must have a move and be ready.
			typeof(GameAreaSinglePlayer).GetField("tilesAlreadyChecked", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Area, false);
			Host.Wait(3f);
			Assert.True(Area.canMakeMoves());
			Assert.True(Area.tilesReady);
			NoErrors();
		}

		[Fact]
		public void LevelLimitsRaiseTheLevelAndPayGems()
		{
			Start(true);
			LevelManager level = Host.Find("Level").GetComponent<LevelManager>();
			// LEVEL_LIMITS[n] is the total that reaches level n: one point short keeps level 1,
			// the last point gives level 2 and pays LEVELUP_GEM_REWARD[2].
			level.addMagicPoints(GlobalVars.LEVEL_LIMITS[2] - 1);
			Assert.Equal(1, level.generalLevel);
			level.addMagicPoints(1);
			Assert.Equal(2, level.generalLevel);
			Assert.Equal(10000 + GlobalVars.LEVELUP_GEM_REWARD[2], Saved<int>("generalGems"));
			level.addMagicPoints(GlobalVars.LEVEL_LIMITS[3] - GlobalVars.LEVEL_LIMITS[2]);
			Assert.Equal(3, Saved<int>("generalLevel"));
			// At level 3 the saved multiplier is 3 as well.
			Assert.Equal(3, Saved<int>("generalMultiplier"));
			NoErrors();
		}

		[Fact]
		public void AFinishedMissionSetPaysItsReward()
		{
			Start(true);
			MissionManager missions = Host.Find("Missions").GetComponent<MissionManager>();
			// Mission 1 can be completed before, and not after, its set is finished; completing
			// all three moves the active set to 2.
			Assert.True(missions.canMissionBeCompleted(1));
			for (int m = 1; m <= 3; m++) missions.completeMission(m, true, false);
			Assert.False(missions.canMissionBeCompleted(1));
			Assert.Equal(2, missions.getActiveMissionSet());
			// The set's reward is checked only after 15 seconds; the total then equals the first
			// set's magic-point reward alone.
			Host.Wait(15f);
			Assert.Equal(10000 + GlobalVars.MISSIONSET_REWARD_GEMS[0], Saved<int>("generalGems"));
			Assert.Equal((ulong)GlobalVars.MISSIONSET_REWARD_MAGICPOINTS[0], Saved<ulong>("stats1PM2Total"));
			NoErrors();
		}

		[Fact]
		public void ALevelUpFromAMissionSetCarriesTheSurplusOntoTheNewBar()
		{
			Start(true);
			// 900 points are saved before the scene reloads, so the set's reward pushes the total
			// past level 2's limit.
			ES2.Save(900UL, "stats1PM2Total");
			Host.Load("1playerNew");
			Host.Wait(2f);
			LevelManager level = Host.Find("Level").GetComponent<LevelManager>();
			MissionManager missions = Host.Find("Missions").GetComponent<MissionManager>();
			for (int m = 1; m <= 3; m++) missions.completeMission(m, true, false);
			WaitFor(() => Host.Find("popupLevelUp").activeSelf, 30);
			// The bar is checked only after the popup is closed.
			Host.Click("btnLevelUpClose");
			Host.Wait(3f);
			Assert.Equal(2, level.generalLevel);
			// 900 + 300 points: 200 past level 2's border, of the 9000 that level spans
			Assert.Equal((float)Math.Round(200f / 9000f, 3), level.SliderMagicPoints.sliderValue);
			// After the level-up the slider and add-gems buttons must both be enabled.
			Assert.True(level.SliderButton.isEnabled && level.AddGemsButton.isEnabled);
			NoErrors();
		}

		[Fact]
		public void ABoostIsRefundedWhenDeselectedAndNotBoughtWithoutGems()
		{
			Start(true, 3);
			BoostItemHandler boosts = Host.Find("BoostItemManager").GetComponent<BoostItemHandler>();
			Host.Click("GameArea", "nextClicked");
			Host.Wait(1f);
			Host.Click("btnBoost1");
			Host.Click("btnBoost2");
			// Selected boosts add up: 1000 + 1200 = 2200.
			Assert.Equal(2200, boosts.boostPrice);
			Host.Click("btnBoost1"); // deselected: its price comes off
			Assert.Equal(1200, boosts.boostPrice);
			Assert.Equal(0, boosts.isBoostActive(1));
			// Leaves 1000 gems, less than the 1200 still selected, so Play is refused: nothing is
			// charged and popupNoGems shows.
			Host.Find("ShopItemManager").GetComponent<ShopItemManager>().removeGems(9000, false); // 1000 left
			Host.Click("btnPlay");
			Host.Wait(1f);
			Assert.Equal(1000, Saved<int>("generalGems"));
			Assert.True(Host.Find("popupNoGems").activeSelf);
			NoErrors();
		}

		[Fact]
		public void TutorialIsGuidedToTheEndAndSaved()
		{
			Start(false);
			// Maps a tutorial message number to the cell whose marble must be dragged while that
			// message shows.
			var tiles = new System.Collections.Generic.Dictionary<int, (int, int)> { { 1, (4, 3) }, { 4, (6, 2) }, { 6, (3, 5) }, { 10, (5, 4) }, { 12, (3, 1) }, { 15, (6, 4) } };
			// then the first game after it is played to its end, which opens tutorial phase 3 (message 51)
			for (int i = 0; i < 120 && Get<int>(Tut, "lastShownMessage") != 51; i++)
			{
				// Each round does one thing, in this order: tap through a message or its OK
				// button, make the scripted drag for the current message, tap a special marble
				// while tutorialActive is 9, or else any move; three seconds follow each round,
				// for at most 120 rounds.
				int msg = Get<int>(Tut, "lastShownMessage");
				if (Tut.fullAreaCollider.activeInHierarchy || Tut.tutorialButtonOk.activeInHierarchy) Host.Click("fullAreaCollider");
				else if (tiles.TryGetValue(msg, out var c)) MoveAt(c.Item1, c.Item2);
				else if (Tut.tutorialActive != 9 || !TouchSpecial()) AnyMove();
				Host.Wait(3f);
			}
			// After the loop the first tutorial is saved as done, the game is in state 3 and one
			// game has been counted.
			Assert.Equal(1, Saved<int>("tut1"));
			Assert.Equal(3, Area.gameState);
			Assert.Equal(1, Saved<int>("stats1PM2GamesCount"));
			NoErrors();
		}
	}
}
