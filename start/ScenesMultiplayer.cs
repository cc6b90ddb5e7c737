using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using static Start.SceneBuilder;

namespace Start
{
	/// <summary>
	/// The MultiplayerNew scene: GameAreaMultiPlayer + AdScript, the six player boards (each with its
	/// camera, board corner and the tile pool of its layout), the tile prefabs, and the menu,
	/// character, pause and black-fade objects whose buttons and tweens reach the game area.
	/// Each player has its own stretch of world (no two boards overlap; the 2-player seats at one x); its camera, once
	/// GameAreaMultiPlayer.adjustCameras has moved it, shows that stretch in the player's viewport,
	/// so a screen point inside the player's area maps onto that player's marbles only.
	/// </summary>
	public static partial class Scenes
	{
		static readonly string[] MpSeats = { "2_1", "2_2", "4_1", "4_2", "4_3", "4_4" };

		static void Set(object o, string field, object value) { o.GetType().GetField(field).SetValue(o, value); }

		static void Build_MultiplayerNew()
		{
			GameObject areaObj = Obj("GameAreaMultiPlayer");
			GameAreaMultiPlayer area = Add<GameAreaMultiPlayer>(areaObj);
			Add<AdScript>(areaObj);
			GameObject ui = Blank("UI Root");
			area.UIRootObject = ui;

			GameObject menu = area.PanelMenu = Blank("PanelMenu", ui);
			foreach (string o in new[] { "Players2", "Players3", "Players4", "Rounds1", "Rounds3", "Rounds5", "Duration30", "Duration60", "Duration90" })
				Set(area, "button" + o, Add<UIButton>(Button("btn" + o, menu, areaObj, char.ToLower(o[0]) + o.Substring(1) + "Clicked")));
			Button("btnPlay", menu, areaObj, "playClicked");
			Button("btnHome", menu, areaObj, "homeClicked");

			area.blackTransition = Overlay("blackTransition", area.PanelBlackTransition = Blank("PanelBlackTransition", ui), areaObj);
			area.blackWindows = Overlay("blackWindows", area.PanelBlackWindows = Blank("PanelBlackWindows", ui), areaObj);
			area.blackPopup = Overlay("blackPopup", area.PanelBlackPopup = Blank("PanelBlackPopup", ui, false), areaObj);

			area.btnPause = Button("btnPause", ui, areaObj, "pauseClicked");
			area.PanelPause = Blank("PanelPause", ui, false);
			Button("btnResume", area.PanelPause, areaObj, "pauseResumeClicked");
			Button("btnMainmenu", area.PanelPause, areaObj, "pauseMainmenuClicked");
			Button("btnRestart", area.PanelPause, areaObj, "pauseRestartClicked");
			area.popupExit = Blank("popupExit", ui, false);
			Button("button-yes", area.popupExit, areaObj, "exitYesClicked");
			Button("button-no", area.popupExit, areaObj, "exitNoClicked");
			area.PanelWinner = Blank("PanelWinner", ui, false);
			area.labelWinner = Add<UILabel>(Blank("labelWinner", area.PanelWinner));

			// Tile prefabs (out of play) shared by the 2- and 4-player pools.
			GameObject[] tilePrefabs = TileTypes.Select(TilePrefab).ToArray();
			area.tilepool2Players = Pool("TilePool2Players", tilePrefabs);
			area.tilepool4Players = Pool("TilePool4Players", tilePrefabs);

			area.playArea2Players = Obj("PlayArea2Players");
			area.playArea4Players = Obj("PlayArea4Players");
			area.PanelHud2Players = Blank("PanelHud2Players", ui, false);
			area.PanelHud4Players = Blank("PanelHud4Players", ui, false);

			// The viewports and camera moves of adjustCameras, for the screen and the saved zoom.
			float zoom = ES2.Exists("generalMultiplayerZoom") ? ES2.Load<float>("generalMultiplayerZoom") : 1f;
			int mw = Screen.width / 2, mh = Screen.height / 2;
			for (int k = 0; k < MpSeats.Length; k++)
			{
				string p = MpSeats[k], seat = "Player" + p;
				bool two = p[0] == '2';
				int n = p[2] - '0';
				Vector2 view = two ? new Vector2(Screen.width, mh) : new Vector2(mw, mh);
				Vector3 cameraMove = p == "2_2" ? new Vector3(0, mh / zoom, 0) : p == "4_3" ? new Vector3(mw / zoom, mh / zoom, 0)
					: p == "4_4" ? new Vector3(-mw / zoom, mh / zoom, 0) : Vector3.zero;

				GameObject po = Obj(seat, two ? area.playArea2Players : area.playArea4Players);
				// The game keeps the two 2-player seats at one x, apart in y only (it takes only
				// their yDifference); the 4-player seats, which take both, are apart in x.
				po.transform.localPosition = two ? new Vector3(0, 4000 * (k + 1), 0) : new Vector3(4000 * (k + 1), 0, 0);
				MultiplayerPlayer mp = Add<MultiplayerPlayer>(po);
				Set(area, seat, po);
				mp.player = n;
				mp.GameAreaMultiPlayer = areaObj;
				mp.TilePoolObject = two ? area.tilepool2Players : area.tilepool4Players;
				mp.hitLayerMask = (1 << 10) | (1 << 11);

				GameObject cam = Obj(seat + "_Camera", po);
				cam.transform.localPosition = -cameraMove;
				mp.cameraPlayer = Add<Camera>(cam);
				Add<tk2dCamera>(cam);
				Set(area, seat + "_Camera", mp.cameraPlayer);

				// The marbles sit ingameMarblesOffset from the player's place (the drag maths takes
				// it off); the board is centred in the player's view.
				GameObject offset = Obj(seat + "_Board", po);
				offset.transform.localPosition = new Vector3(mp.ingameMarblesOffsetX, mp.ingameMarblesOffsetY, 0);
				mp.ingameMarbles = Obj(seat + "_Marbles", offset);
				mp.ingameMarbles.transform.localPosition = new Vector3(0, 0, GlobalVars.COLLIDERMARBLE_Z);
				mp.leftTopCorner = new Vector3(Mathf.Round(view.x / zoom / 2 - mp.ingameMarblesOffsetX - 3.5f * mp.tileSizeX),
					Mathf.Round(view.y / zoom / 2 - mp.ingameMarblesOffsetY + 3.5f * mp.tileSizeY), 0);

				mp.labelNotification = Blank(seat + "_Notification", po, false);
				mp.labelNotificationText = Add<UILabel>(Blank(seat + "_NotificationText", mp.labelNotification));
				FillBlanks(mp, "draggedTile");

				GameObject hud = two ? area.PanelHud2Players : area.PanelHud4Players;
				Set(area, seat + "_Score_Label", Add<UILabel>(Blank(seat + "_Score", hud)));
				GameObject countdown = Blank(seat + "_labelCountdown", hud, false);
				Set(area, seat + "_labelCountdown", countdown);
				Set(area, seat + "_textCountdown", Add<UILabel>(Blank(seat + "_Countdown", countdown)));
				GameObject wins = Blank(seat + "_GroupWinSprites", hud, false);
				Set(area, seat + "_GroupWinSprites", wins);
				Set(area, seat + "_WinSprites", Enumerable.Range(1, 5).Select(i => Add<UISprite>(Blank(seat + "_Win" + i, wins))).ToArray());

				GameObject panel = Blank("PanelCharacterSelection" + seat, ui, false);
				Set(area, "PanelCharacterSelection" + seat, panel);
				for (int c = 1; c <= 4; c++)
					Set(area, "button" + seat + "_Character_" + c, Add<UIButton>(Button("btn" + seat + "_Character_" + c, panel, areaObj, seat + "_Character_" + c)));
				Button("btn" + seat + "_Ready", panel, areaObj, "player" + p + "_Ready");
			}
			FillBlanks(area, "tileValues");
		}

		static GameObject Pool(string name, GameObject[] prefabs)
		{
			GameObject go = Obj(name);
			TilePool pool = Add<TilePool>(go);
			for (int i = 0; i < TileTypes.Length; i++) Set(pool, "tile" + TileTypes[i], prefabs[i]);
			return go;
		}

		static readonly FieldInfo MpTiles = typeof(MultiplayerPlayer).GetField("tiles", BindingFlags.Instance | BindingFlags.NonPublic);

		/// <summary>Each board in play as rows of marble types (. for an empty cell), with the screen
		/// x of each column and the screen y of each row, for touch and drag.</summary>
		static IEnumerable<string> Boards_MultiplayerNew()
		{
			foreach (MultiplayerPlayer mp in Object.FindObjectsOfType(typeof(MultiplayerPlayer)).Cast<MultiplayerPlayer>())
			{
				var tiles = (GameObject[,])MpTiles.GetValue(mp);
				if (!mp.enabled || !mp.playerStillInTheGame || tiles == null || tiles.Cast<GameObject>().All(t => t == null)) continue;
				Vector3 corner = mp.ingameMarbles.transform.position + mp.leftTopCorner;
				Vector3 ScreenAt(int col, int row) { return mp.cameraPlayer.WorldToScreenPoint(corner + new Vector3(col * mp.tileSizeX, -row * mp.tileSizeY, 0)); }
				var sb = new StringBuilder("board " + mp.name + " (player " + mp.player + ")\n       x:");
				for (int j = 0; j < tiles.GetLength(0); j++) sb.Append(((int)ScreenAt(j, 0).x).ToString().PadLeft(5));
				sb.AppendLine();
				for (int i = 0; i < tiles.GetLength(1); i++)
				{
					sb.Append(("y " + (int)ScreenAt(0, i).y + ":").PadLeft(9));
					for (int j = 0; j < tiles.GetLength(0); j++)
						sb.Append((tiles[j, i] == null ? "." : tiles[j, i].GetComponent<Tile>().tileType.ToString()).PadLeft(5));
					sb.AppendLine();
				}
				yield return sb.ToString();
			}
		}
	}
}
