using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Local multiplayer through the MultiplayerNew scene of the start (768x1024: every
	/// board fits its player's area at zoom 1).</summary>
	public class MultiplayerTests : GameTest
	{
		GameAreaMultiPlayer area;
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic;
		static void Set(object o, string field, object value) { o.GetType().GetField(field, Flags).SetValue(o, value); }

		/// <summary>A board without lines: no two neighbours alike but (1,1) and (1,2), both 4.</summary>
		static int[,] Board()
		{
			var b = new int[8, 8];
			for (int x = 0; x < 8; x++) for (int y = 0; y < 8; y++) b[x, y] = (x + 2 * y) % 7 + 1;
			b[1, 2] = 4;
			return b;
		}

		/// <summary>Two players, one round of 30 seconds, characters picked, both ready; the boards are
		/// in play one second later.</summary>
		void StartMatch(int[,] board)
		{
			Boot(768, 1024, "MultiplayerNew");
			area = UnityEngine.Object.FindObjectOfType<GameAreaMultiPlayer>();
			foreach (string b in new[] { "btnRounds1", "btnDuration30", "btnPlay" }) Host.Click(b);
			area.tileValues = board;
			Host.Wait(2f);
			foreach (string b in new[] { "btnPlayer2_1_Character_1", "btnPlayer2_2_Character_3", "btnPlayer2_1_Ready", "btnPlayer2_2_Ready" }) Host.Click(b);
			Host.Wait(8f);
			Assert.Equal(GameAreaMultiPlayer.STATE_GAMEPLAY, area.gameState);
		}

		[Fact]
		public void TwoPlayersPlayARoundAndTheWinnerIsShown()
		{
			StartMatch(Board());
			Assert.Contains("     x:  244  284  324  364  404  444  484  524", Host.Show());
			// player 1 pushes marble (1,1) up, away from its twin below: a third 4 fills in, the line scores
			Host.Drag(284, 356, 284, 406);
			Host.Wait(2f);
			Assert.True(area.Player1_Score >= GlobalVars.POINTS_MATCH_3);
			Assert.Equal(0, area.Player2_Score);
			Host.Wait(34f);
			Assert.Equal(1, area.Player1_RoundWins);
			Assert.Contains("PanelWinner/labelWinner: Player 1 wins!", Host.Labels());
			Host.Wait(5f);
			Host.Click("btnHome");
			Host.Wait(1f);
			Assert.Equal("MainMenuNew", Host.Scene);
			NoErrors();
		}

		[Fact]
		public void ATiedRoundGoesToExtraTimeAndTheHigherScoreThenWins()
		{
			StartMatch(Board());
			// player 1 has double points from a question mark when the time runs out
			var p1 = GameObject.Find("Player2_1").GetComponent<MultiplayerPlayer>();
			Set(p1, "specialDoublePointsActive", true);
			Set(p1, "specialDoublePointsMultiplier", 2);
			Set(p1, "specialDoublePointsTimeLeft", 60);
			Host.Wait(36f);
			Assert.Equal(0, area.Player1_RoundWins + area.Player2_RoundWins);
			Assert.Equal(GameAreaMultiPlayer.STATE_GAMEPLAY, area.gameState);
			Assert.True(area.playtime <= 10);
			Assert.Equal(1, typeof(MultiplayerPlayer).GetField("specialDoublePointsMultiplier", Flags).GetValue(p1)); // extra time ends the mode
			area.increaseScore(2, 30);
			Host.Wait(15f);
			Assert.Equal(1, area.Player2_RoundWins);
			Assert.Contains("PanelWinner/labelWinner: Player 2 wins!", Host.Labels());
			NoErrors();
		}

		[Fact]
		public void FourInALineScoresAndMakesABombMarble()
		{
			int[,] board = Board();
			for (int x = 2; x < 6; x++) board[x, 5] = 7;
			StartMatch(board);
			Assert.True(area.Player1_Score >= GlobalVars.POINTS_MATCH_4);
			Assert.Contains("   40", Host.Show());
			NoErrors();
		}

		[Fact]
		public void TheTilePoolGrowsPastItsSize()
		{
			Boot(768, 1024, "MultiplayerNew");
			TilePool pool = GameObject.Find("TilePool2Players").GetComponent<TilePool>();
			var tiles = Enumerable.Range(0, pool.objectPoolSize + 2).Select(i => pool.getTile(3)).ToList();
			Assert.Equal(tiles.Count, tiles.Distinct().Count());
			Assert.All(tiles, t => Assert.True(t.activeSelf && t.GetComponent<Tile>().tileType == 3 && t.GetComponent<Tile>().tilePoolScript == pool));
			pool.returnTile(tiles[0], 3);
			pool.returnTile(tiles[0], 3);
			Assert.False(tiles[0].activeSelf);
			Assert.Equal(1, pool.tile3Pool.Count);
			Assert.Same(tiles[0], pool.getTile(3));
		}

		[Fact]
		public void AdsWaitTheTimeBetweenAdsAndNeverShowToPayers()
		{
			Boot(768, 1024, "MultiplayerNew");
			AdScript ad = GameObject.Find("GameAreaMultiPlayer").GetComponent<AdScript>();
			Assert.True(ad.okToShowAd(true));
			Assert.True(ad.showAd());
			Assert.False(ad.okToShowAd(true));
			Assert.True(ad.okToShowAd(false));

			double now = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime()).TotalSeconds;
			ES2.Save(now - GlobalVars.TIME_BETWEEN_ADS - 1, "tas");
			Assert.True(new GameObject("ad").AddComponent<AdScript>().okToShowAd(true));
			ES2.Save(now - GlobalVars.TIME_BETWEEN_ADS + 60, "tas");
			Assert.False(new GameObject("ad").AddComponent<AdScript>().okToShowAd(true));

			ES2.Save(1, "pur");
			Assert.False(ad.okToShowAd(false));
			Assert.False(ad.okToShowMultiplayerAd());
		}
	}
}
