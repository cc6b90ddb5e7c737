/*
 * Runs one player's 8 by 8 marble board in a split-screen multiplayer match. It builds the grid
 * from a preset held by the game area, reads touches inside the player's own screen rectangle, and
 * slides a row or column when a tile is dragged, so that two equal neighbours plus the dragged
 * tile make a match of three. While the board is still, Update asks hasMatches to mark and score
 * matches and then deleteAndCreateBlocks to remove marked tiles, shift the rest and spawn
 * replacements; if canMakeMoves finds no pair, it calls ReShuffle instead. The parallel arrays
 * tiles, tileValues, deleteTiles, fxTiles and gridPositions are indexed [column, row] and shared
 * by every method. initGameStart must run before startTheGame, which starts a one-second Countdown
 * that drives hints and the timed bomb, star, line and double-points modes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class MultiplayerPlayer : MonoBehaviour
{		
		//managers
		public GameObject GameAreaMultiPlayer;
		/// <summary>
		/// Cached in Start from the GameAreaMultiPlayer object. It supplies the player count, the
		/// shared game state, the music volumes, the board preset and increaseScore, which receives
		/// this player's points.
		/// </summary>
		private GameAreaMultiPlayer _scriptGameAreaMultiPlayer;
		
		//**** MP Specific vars
		public int player = 1;							//current player
		public GameObject thisPlayerArea;				//the game object of the players own area
		public Camera cameraPlayer;						//the camera of the current player
		/// <summary>
		/// Together with yDifference and ingameMarblesOffsetX/Y, this is subtracted from the
		/// camera's world point of the finger, so drag positions end up in the local space of
		/// ingameMarbles, where gridPositions live.
		/// </summary>
		public int xDifference;							//differnence between the original screenposition on the x axis and the players own screenposition
		public int yDifference;							//same as above but on the y axis
		/// <summary>
		/// Screen-space rectangle set in initGameStart. Only touches whose position falls inside it
		/// are handled, so several players can touch one device at the same time without taking
		/// each other's input.
		/// </summary>
		public Rect playerHitArea;						//the viewable area of the camera the player is playing on		
		/// <summary>
		/// Last handled touch. resetDrag and the drag code read it in later frames, so it keeps the
		/// finger's final position after the touch has ended.
		/// </summary>
		private Touch finger;							//Touch structure to track the current finger position
		/// <summary>
		/// Set false when gameEndChecks starts, and true once that coroutine finds no more matches
		/// or when removePlayerFromGame takes the player out.
		/// </summary>
		public bool allDone = true;						//allDone is triggered if no matches are found anymore on the board
		public bool playerStillInTheGame = true;		//Indicates if the player is playing or didn't finish the game
		
		//These values determine which special and bonus tiles are dropped on the screen
		private float[] tileStandardProbabilities = new float[]{0.98f, 0.01f, 0.01f};	//standard probability of certain events
		/// <summary>
		/// Counts question mark and bonus special tiles on the board. GetRandomTile raises it and
		/// removeTileNEW lowers it, and new spawns stop at maxBonusTiles. Together with
		/// currentSpecialTiles it decides whether the sparkling sound loop plays.
		/// </summary>
		public int currentBonusTiles = 0;										//Amount of current bonustiles
		/// <summary>
		/// Counts the 40, 50 and 60 tiles made from matches of four, five, and six or more.
		/// combineMatchTiles raises it and removeTileNEW lowers it.
		/// </summary>
		public int currentSpecialTiles = 0;										//Amount of current special tiles
		/// <summary>
		/// Question mark outcomes: index 0 awards points, index 1 starts double points.
		/// </summary>
		private float[] specialProbabilities = new float[]{0.9f, 0.1f};				//probability of certain events when opening a question tile
		/// <summary>
		/// Indexes 0, 1 and 2 multiply the question mark points by 1, 2 and 3.
		/// </summary>
		private float[] pointsProbabilities = new float[]{0.5f, 0.4f, 0.1f};		//probability of certain events when opening a question tile
		private int maxBonusTiles = 5;												//Max bonus tiles on the board
		
		//Gridsize/positions
		private int tilesX = 8;	        //current amount of tiles on the x axis
		private int tilesY = 8;  			//current amount of tiles on the y axis
		/// <summary>
		/// Every cell position is derived from this corner: column times tileSizeX is added to x
		/// and row times tileSizeY is subtracted from y. Row 0 is therefore the top row, and the
		/// row index grows downward.
		/// </summary>
		public Vector3 leftTopCorner = new Vector3 (0, 0, 0);	//leftTopCorner position of the tile grid
		/// <summary>
		/// Computed in Start. With the corner at the origin and 8 tiles of 40 on each axis, it
		/// becomes (320, -320, 0).
		/// </summary>
		public Vector3 rightBottomCorner = new Vector3 (0, 0, 0);			//rightBottomCorner position of the tile grid
		public float tileSizeX = 40;		//tilesize on x axis
		public float tileSizeY = 40;  		//tilesize on y axis
		
		//Ingame marbles offset, used when dragging tiles so the in-game marbles object is moved instead of the tiles
		public int ingameMarblesOffsetX = 32;
		public int ingameMarblesOffsetY = 64;
		
		//Point Multipliers
		public int scoreMultiplier = 1;								//the basic scoreMultiplier
		/// <summary>
		/// Set to 2 while double points from a question mark is running, and 1 otherwise. Every
		/// point formula multiplies by it and by scoreMultiplier, so the two stack.
		/// </summary>
		private int specialDoublePointsMultiplier = 1;			//the specialDoublePointsMultiplier is used when the special double points mode is active
		
		//Time values
		public int waitUntilSuggestTile = 5;						//amount of idle seconds until a hint is shown	
		/// <summary>
		/// Seconds left before suggestMove runs. Countdown lowers it once per second only while
		/// idle, and sets it back to full on any non-idle second.
		/// </summary>
		private int timeUntilSuggest = 0;							//amount of seconds until a hint is shown;
		private int specialDoublePointsDuration = GlobalVars.TIME_SPECIAL_DOUBLEPOINTS;
		private int specialBombModeDuration = GlobalVars.TIME_SPECIAL_BOMB_MODE;
		private int specialStarModeDuration = GlobalVars.TIME_SPECIAL_STAR_MODE;
		private int specialLineModeDuration = GlobalVars.TIME_SPECIAL_LINE_MODE;
		
		//Special bonus mode bool/timer
		private bool specialDoublePointsActive = false;		//bool indication if double points is active
		private int specialDoublePointsTimeLeft = 0;		//seconds until double points is deactivated
			
		private bool specialBombModeActive = false;			//bool indication if the bomb mode is active
		private int specialBombModeTimeLeft = 0;			//seconds until the bomb mode is deactivated
		
		private bool specialStarModeActive = false;			//bool indication if the star mode is active
		private int specialStarModeTimeLeft = 0;			//seconds until the star mode is deactivated
		
		private bool specialLineModeActive = false;			//bool indication if the line mode is active
		private int specialLineModeTimeLeft = 0;			//seconds until the line mode is deactivated;
		
		//Animation Times
		public float timeAnimBoardDrop = 0.4f;
		/// <summary>
		/// Duration of the tween that snaps a partly dragged line back to its cells in resetDrag.
		/// </summary>
		private float timeAnimResetDrag = 0.15f;
		public float timeGemFly = 0.75f;
		public float timeAnimScoreText = 0.75f;
		/// <summary>
		/// Duration of falls, match-combining slides and new tile drops. combineMatchTiles waits
		/// exactly this long before it swaps the slid tiles for the special tile.
		/// </summary>
		private float timeAnimTileDrop = 0.3f;
		public float timeAnimScale = 0.5f;
		public float timeAnimAlpha = 0.25f;
		
		//Tile threshold, the amount pixels you need to drag a tile before it accepts a drag action and animates
		private float dragThreshold;
		/// <summary>
		/// Slightly larger than dragThreshold; moving past it commits the drag through fullDrag.
		/// With two players it is 40 + 5 = 45.
		/// </summary>
		private float dragBorderValue;
		private float dragThresholdiPhone = 20f;
		private float dragThresholdiPad = 40f;

		//Resistance when "overdraggin" a row
		public float dragResistance;
	
		//The reference to the object where all tihngame marbles are placed in
		public GameObject ingameMarbles;
		
		//Tilepool
		public GameObject TilePoolObject;
		private TilePool tilePoolScript;	
		
		//Board logic
		private GameObject[,] tiles;				//Grid of tiles
		/// <summary>
		/// Type of each cell. Coloured values are below 20 and bonus or special values start at 20.
		/// A cell holds -1 for a short time while it is emptied during a shift or a board clear.
		/// </summary>
		private int[,] tileValues;					//corresponding tilevalues;
		/// <summary>
		/// A nonzero value marks a cell for removal by deleteAndCreateBlocks. Match code stores the
		/// tile's own value here and special clicks store 1. Because tile values are positive, the
		/// mark also stops hasMatches and suggestMove from starting on a cell that is already
		/// taken.
		/// </summary>
		private int[,] deleteTiles;					//1 = delete, 0 = not in pool
		/// <summary>
		/// Set for tiles cleared by a match or an effect. removeTileNEW then plays the cell's
		/// particles once and clears the flag.
		/// </summary>
		private bool[,] fxTiles;					//true = show fx when removed
		/// <summary>
		/// Rest position for each cell, filled by initTiles and ReShuffle. During gameplay, Update
		/// puts every tile that is not animating back to its cell each frame.
		/// </summary>
		private Vector3[,] gridPositions;			//current positions of the tiles	
		
		//Indicators that the board is idle and tiles are animating
		public bool idle = true;
		/// <summary>
		/// Recomputed in each gameplay Update. It is true when any tile reports isAnimating, and
		/// while it is true no match check runs.
		/// </summary>
		private bool tilesAreAnimating = false;
		
		//Scoretext
		public int amountScoretextObjects = 0;
		public int amountScoretextBonusObjects = 0;
		/// <summary>
		/// Pool of score text objects, sized by amountScoretextObjects. A slot is reused only after
		/// its rise tween has finished.
		/// </summary>
		private GameObject[] scoretextObjects;				//Pool of score text objects
		/// <summary>
		/// True marks a free slot in the matching pool. GetAvailableScoreText takes slots and the
		/// tween completion callbacks free them.
		/// </summary>
		private bool[] scoretextIndexes;					//Indexes of scoretext that is available from the pool
		private GameObject[] scoretextBonusObjects;			//Pool of bonus score text objects
		private bool[] scoretextBonusIndexes;				//Indexes of bonus scoretext that is available from the pool
		
		//UIAtlas1 is used for the UI elements like buttons, gems, medals, etc
		public UIAtlas RefUIAtlas1;
		private UIAtlas uiAtlas1;

		//Signika is used for the label-fonts
		public UIAtlas RefFontAtlas1;
		private UIAtlas fontAtlas1;
		
		public UIFont RefHoboSize2;
		
		public UIFont RefSignikaSize1;
		public UIFont RefSignikaSize2;
		
		//The parent that holds the score text objects
		public GameObject groupGameplayScoretext;
		
		//Gameplay UI objects			
		public GameObject txtScore;		//The Scoretext object
		public GameObject txtScoreBonus;	//The Bonusscore text object
		public GameObject[] ingameSpecialModeIcons;	//Icons for ingame mode (double points, bomb, etc)
		/// <summary>
		/// Table that getIngameSpecialModeIndex searches to find which icon slot shows a given
		/// mode.
		/// </summary>
		private int[] ingameSpecialModeIconIndexes = new int[4];
		
		
		//Dragging tiles
		public GameObject draggedTile;			//current draggedTile game object
		public Tile draggedTileScript;			//current draggedTile Tile script
		public bool dragging = false;			//dragging true, if a tile is being dragged
		/// <summary>
		/// Local position of the dragged tile when the touch began. The drag thresholds, borders
		/// and clamps are all measured from it.
		/// </summary>
		public Vector3 dragStartPos;			//startposition of a draggedtile
		public bool tilesReady = false;			//tilesReady true, if all tles are positioned correctly
		/// <summary>
		/// Set once the finger passes dragThreshold in one direction, so the first direction chosen
		/// stays for the rest of the drag.
		/// </summary>
		private bool dragLocked = false;
		private bool draggingTop = false;		//prohibits dragging one tile up, then down, then up, then down. You can not switch a drag, which has begun once
		private bool draggingRight = false;		//the same
		private bool draggingDown = false;		//the same
		private bool draggingLeft = false;		//the same
		/// <summary>
		/// Set for each touched tile. A flag is true only when the tile is away from both ends of
		/// that axis, because a full drag needs a neighbour on the far side and a cell to move
		/// into.
		/// </summary>
		public bool canDragTop = false;			//you can always drag horizontal, but you cant's drag top on the bottom row
		public bool canDragRight = false;		//check drags off screen
		public bool canDragDown = false;		//check drags off screen
		public bool canDragLeft = false;		//check drags off screen
		
		//Ingame notifications
		public GameObject UIRootObject;			//UIRoot of this player, used for correct placement of notifications
		public GameObject labelNotification;	//Notification list
		public UILabel labelNotificationText;	//Notification List, text label	
		/// <summary>
		/// Set when a still board has no match but has a pair, so Update skips rescanning.
		/// deleteAndCreateBlocks and ReShuffle clear it.
		/// </summary>
		private bool tilesAlreadyChecked = false;	//no duplicated checks on hasMatches and canMakeMoves
		
		//Tileprobabilities
		private float[] tileProbabilities;
		
		//Layer numbers:
		//2:  Raycast for GUI Buttons (only when clicked once)
		//10: Tiles
		//11: Specials
		//12: Bottom screen layer (for capturing touches, so only one player can interact with his/her tiles);
		
		public bool notificationActive = false;		//indicator if a message is already being shown
		
		//Layer for raycasting on tiles
		public LayerMask hitLayerMask;
		
		//Offset value if dragging on ipad
		private int deviceOffset = 0;
		
		//Tile particles after a tile is deleted
		public GameObject effectTileParticle;
		public GameObject effectTileParticleGroup;
		/// <summary>
		/// One particle object per cell, created in Start at the cell's grid position and replayed
		/// by showTileParticles.
		/// </summary>
		private GameObject[,] tileParticles;
		
		//CFX gameObject parent
		public GameObject groupFX;
		
		//CFX gameObjects for each tileType
		public GameObject fxSpecialShapeGreen;
		public GameObject fxSpecialShapeBlue;
		public GameObject fxSpecialShapeRed;
		public GameObject fxSpecialShapeYellow;
		public GameObject fxSpecialShapeGrey;
		public GameObject fxSpecialShapePurple;
		public GameObject fxSpecialShapeOrange;
		public GameObject fxSpecialShapeTurquise;
		public GameObject fxSpecialShapePink;
		public GameObject fxMakeSpecialTile;
		public GameObject fxBomb;
		
		//Indicators for CFX
		private bool specialFxDone = true;
		/// <summary>
		/// False while combineMatchTiles merges a match of four or more into one special tile,
		/// which holds back deletions and board checks.
		/// </summary>
		private bool specialTilesDone = true;
		
		//tempvars
		private int lastFallDirection = 3;
		/// <summary>
		/// Scratch reference reused by Update's tile loop each frame.
		/// </summary>
		Tile tmpTileScript = null;
		GameObject clickedObject = null;
		/// <summary>
		/// Finger position in ingameMarbles local space, recomputed on every drag frame.
		/// </summary>
		Vector3 dragPos = new Vector3(0,0,0);
		/// <summary>
		/// Cell that is blinking as a hint, or -1 when none is. StopTileSuggestion uses it to stop
		/// the animation.
		/// </summary>
		int suggestedTileX = -1;
		int suggestedTileY = -1;
		
		//Full sized collider of a tile
		private Vector3 originalColliderSize = new Vector3(1, 1, 1);
		//5x5 tile extra values
		private int thirdTileX = -1;
		private int thirdTileY = -1;
		
		//AWAKE AND START METHODS, used for setting up the player and its board

		public void Awake()
		{
				// Awake runs before Start, so the score text pools and atlas replacements exist
				// before any method that uses them.
				thisPlayerArea = transform.gameObject;
				//Set changeable spriteAtlas directory, so you can change between HD and SD artassets
				string UIFILE = "HD";		//UIFILE must be the same as the subdirectory in \assets\resources\UI\			
				// ES2 reads a saved asset-set prefix, and HD is used when nothing is saved. The
				// prefix names both the subfolder and the file suffix, so a saved SD loads
				// UI/SD/UIAtlas-SD.
				if(ES2.Exists("generalUIPrefix")){UIFILE = ES2.Load<string>("generalUIPrefix");}
				else{UIFILE = "HD";}
				
				//Set the initial amount of seconds until a tile suggestion skyrockets
				timeUntilSuggest = waitUntilSuggestTile;
				
				//Set the replacement file (UIFILE = SD or HD) in the references UIAtlas files
				uiAtlas1 = (UIAtlas)RefUIAtlas1.GetComponent<UIAtlas>();
				fontAtlas1 = (UIAtlas)RefFontAtlas1.GetComponent<UIAtlas>();
				
				//Initialize the score text objects
				scoretextIndexes = new bool[amountScoretextObjects];
				scoretextObjects = new GameObject[amountScoretextObjects];
				// Each pool object is created once under groupGameplayScoretext and then hidden.
				// createScoreText reuses these objects instead of creating one per score.
				for(int i = 0; i < amountScoretextObjects; i++)
				{
						scoretextIndexes[i] = true;
						scoretextObjects[i] = NGUITools.AddChild(groupGameplayScoretext, txtScore);
						scoretextObjects[i].transform.localScale = new Vector3(1.2f, 1.2f, 1f);
						NGUITools.SetActive(scoretextObjects[i], false);
				}
				
				//Initialize the bonus text objects
				scoretextBonusIndexes = new bool[amountScoretextBonusObjects];
				scoretextBonusObjects = new GameObject[amountScoretextBonusObjects];
				for(int i = 0; i < amountScoretextBonusObjects; i++)
				{
						scoretextBonusIndexes[i] = true;
						scoretextBonusObjects[i] = NGUITools.AddChild(groupGameplayScoretext, txtScoreBonus);
						scoretextBonusObjects[i].transform.localScale = new Vector3(0.8f, 0.8f, 1f);
						NGUITools.SetActive(scoretextBonusObjects[i], false);
				}
				
				//Set the correct UIAtlas files
				GameObject atlas1OBJ = (GameObject)Resources.Load("UI/" + UIFILE + "/UIAtlas-" + UIFILE, typeof(GameObject)) as GameObject;
				// Setting replacement points every widget that references RefUIAtlas1 at the
				// loaded atlas. The HD or SD art then applies without editing the widgets; the
				// font atlas and fonts below follow the same pattern.
				uiAtlas1.replacement = atlas1OBJ.GetComponent<UIAtlas>();

				GameObject fontAtlas1OBJ = (GameObject)Resources.Load("UI/" + UIFILE + "/FontAtlas1-" + UIFILE, typeof(GameObject)) as GameObject;
				fontAtlas1.replacement = fontAtlas1OBJ.GetComponent<UIAtlas>();
				
				GameObject hoboSize2OBJ = (GameObject)Resources.Load("UI/" + UIFILE + "/HoboSize2-" + UIFILE, typeof(GameObject)) as GameObject;
				RefHoboSize2.replacement = hoboSize2OBJ.GetComponent<UIFont>();

				GameObject signikaSize1OBJ = (GameObject)Resources.Load("UI/" + UIFILE + "/SignikaSize1-" + UIFILE, typeof(GameObject)) as GameObject;
				RefSignikaSize1.replacement = signikaSize1OBJ.GetComponent<UIFont>();
				
				GameObject signikaSize2OBJ = (GameObject)Resources.Load("UI/" + UIFILE + "/SignikaSize2-" + UIFILE, typeof(GameObject)) as GameObject;
				RefSignikaSize2.replacement = signikaSize2OBJ.GetComponent<UIFont>();
		}
		
		/// <summary>
		/// Start runs after every Awake, so GameAreaMultiPlayer is already initialised when its
		/// component is cached here.
		/// </summary>
		void Start ()
		{	
				_scriptGameAreaMultiPlayer = GameAreaMultiPlayer.GetComponent<GameAreaMultiPlayer>();
				
				//Initialize tilepool
				tilePoolScript = TilePoolObject.GetComponent<TilePool>();
				
				//Based on the leftTopcorner positions, calculate the bottom right corner according to the current matrix
				rightBottomCorner = new Vector3(leftTopCorner.x + (tilesX * tileSizeX), leftTopCorner.y - (tilesY * tileSizeY), leftTopCorner.z);
				
				//Set current tileProbabilities (independant/same)
				tileProbabilities = tileStandardProbabilities;
				
				// Particles use the same formula as grid cells, so tileParticles[i, j] sits over
				// cell (i, j). For column 2, row 3 with 40-unit tiles at the origin, that position
				// is (80, -120).
				tileParticles = new GameObject[tilesX, tilesY];
				for(int j = 0; j < tilesY; j++){
						for(int i = 0; i < tilesX; i++){
							tileParticles[i, j] = createTileParticle(new Vector3(leftTopCorner.x + (i * tileSizeX), leftTopCorner.y - (j * tileSizeY), leftTopCorner.z));
						}
				}
		}
		
		
		//==================================================================================================================
		//==================================================================================================================
		//GAME SETUP, GAME COUNTDOWN AND TIMER METHODS
		//==================================================================================================================
		//==================================================================================================================
		
		
		private void resetVariables(){
			//Set a few variables and indicators back to default
		
			scoreMultiplier 					= 1;
			specialDoublePointsMultiplier       = 1;
			currentBonusTiles 					= 0;	
			currentSpecialTiles					= 0;             
			tilesAreAnimating 					= false;
			allDone 							=  true;                
			playerStillInTheGame 				=  true;
			// The hint timer starts full, so the first hint appears after waitUntilSuggestTile
			// idle seconds of play.
			timeUntilSuggest 					= waitUntilSuggestTile;
			tilesAlreadyChecked 				= false;
			lastFallDirection = 3;
		
			specialDoublePointsDuration         = GlobalVars.TIME_SPECIAL_DOUBLEPOINTS;
			specialBombModeDuration             = GlobalVars.TIME_SPECIAL_BOMB_MODE;
			specialStarModeDuration             = GlobalVars.TIME_SPECIAL_STAR_MODE;
			specialLineModeDuration             = GlobalVars.TIME_SPECIAL_LINE_MODE;
			specialDoublePointsActive 			= false;	
			specialDoublePointsTimeLeft			= 0;
				
			specialBombModeActive 				= false;		
			specialBombModeTimeLeft				= 0;
		
			specialStarModeActive 				= false;		
			specialStarModeTimeLeft				= 0;
		
			specialLineModeActive = false; 		
			specialLineModeTimeLeft				= 0;  
					
			dragging = false;
			idle = true;
			dragLocked = false;						
			draggedTile = null; 
			draggedTileScript = null; 
			draggingDown = false; 
			draggingLeft = false; 
			draggingRight = false; 
			draggingTop = false; 
			dragStartPos = new Vector3(0f, 0f, 0f);                  
			// tilesReady stays false until startTheGame, so no touch or board check happens while
			// the board is being set up.
			tilesReady                          = false;
			canDragTop 							= false;
			canDragRight 						= false; 
			canDragDown 						= false; 
			canDragLeft 						= false;
			thirdTileX 							= -1;
			thirdTileY 							= -1;
			specialFxDone 						= true;
			specialTilesDone 					= true;
			notificationActive 					= false;
		}
		
		/// <summary>
		/// Prepares a round: it clears state, sets the drag thresholds and the touch rectangle for
		/// this player's seat, and then builds the board. Unity touch positions start at the
		/// bottom-left, so with two players player 1 takes the bottom half and player 2 the top
		/// half. On a 1024 by 768 screen, player 2's rectangle spans y 384 to 768. Player counts
		/// below two leave the thresholds and rectangle at their previous values.
		/// </summary>
		public void initGameStart(){
				
				//Reset all timers and variables
				resetVariables();
			
				//Set the correct parameters for dragging the tiles, appropriate to the player count and camera sizes
				if(_scriptGameAreaMultiPlayer.players == 2) 
				{
						// Two players use the larger threshold of 40, with the full-drag border at
						// 45.
						deviceOffset = 32;
						dragThreshold = dragThresholdiPad;
						dragBorderValue = dragThreshold + 5;
						switch(player)
						{
						case 1:
							playerHitArea = new Rect(0, 0, Screen.width, Screen.height / 2);
							break;

					case 2:
						playerHitArea = new Rect(0, Screen.height / 2, Screen.width, Screen.height / 2);
							break;	
						}
				}
				else if(_scriptGameAreaMultiPlayer.players >= 3)	//Same as above, but then for 3 or 4 players
				{
						deviceOffset = 32;
						// Three or four players use quarter screens with the smaller threshold of
						// 20, and the border at 28.
						dragThreshold = dragThresholdiPhone;
						dragBorderValue = dragThreshold + 8;
						switch(player)
						{
						case 1:
								// Quarters go around from the bottom-left: player 1 bottom-left, 2
								// bottom-right, 3 top-right, 4 top-left.
								playerHitArea = new Rect(0, 0, Screen.width/2, Screen.height / 2);
								break;
						case 2:
								playerHitArea = new Rect(Screen.width/2, 0, Screen.width / 2, Screen.height/2);
								break;
						case 3:
								playerHitArea = new Rect(Screen.width / 2, Screen.height / 2, Screen.width / 2, Screen.height / 2);
								break;
						case 4:
								playerHitArea = new Rect(0, Screen.height/2, Screen.width / 2, Screen.height/2);
								break;
						}
				}
				//Initialize the current tiles
				initTiles();
		}
		
		//Start the game, indicator is set used in the Update() function
		public void startTheGame()
		{
				// Opens input and board checks in Update, switches the shared state to gameplay,
				// and calls Countdown every second starting one second from now.
				tilesReady = true;
				_scriptGameAreaMultiPlayer.gameState = global::GameAreaMultiPlayer.STATE_GAMEPLAY;
				InvokeRepeating("Countdown", 1,1);
				if(currentBonusTiles > 0 || currentSpecialTiles > 0)
				{
						AudioController.Play("sparkling");
				}
		}
		
		
		//Used as indicator when an allDone has triggered the Extra Time Poper
		public void continueGameOnExtraTime()
		{
				//Stop all the special modes of the bonus tiles
				timeUntilSuggest = waitUntilSuggestTile;
				
				// Modes end here without the icon, audio and volume steps that Countdown runs when
				// a timer runs out.
				specialDoublePointsActive 		= false;	
				specialDoublePointsMultiplier 	= 1;
				specialDoublePointsTimeLeft		= 0;
					
				specialBombModeActive 			= false;		
				specialBombModeTimeLeft			= 0;
			
				specialStarModeActive 			= false;		
				specialStarModeTimeLeft			= 0;
			
				specialLineModeActive 			= false; 		
				specialLineModeTimeLeft			= 0; 
				
				//Restart the countdown and play the sparkle when bonus tiles are present
				InvokeRepeating("Countdown", 1,1);
				if(currentBonusTiles > 0 || currentSpecialTiles > 0)
				{
						AudioController.Play("sparkling");
				}
		}
		
		//Timer running every second
		private void Countdown()
		{
				//Countdown until hint is shown
				if(idle)
				{
						// Only idle seconds count toward a hint; any second with a drag or
						// animation refills the timer.
						timeUntilSuggest--;
				}
				else
				{
						timeUntilSuggest = waitUntilSuggestTile;
				}
				
				//Special mode timers, false and set back to default when countdown ticks 0
				if(specialDoublePointsActive)
				{
						// Each mode timer drops by one per call. At zero the mode flag clears;
						// bomb, star and line also stop the special-active loop and, if the
						// singleplayer track plays, set the music back to full volume.
						specialDoublePointsTimeLeft--;
						if(specialDoublePointsTimeLeft <= 0)
						{
								specialDoublePointsActive 		= false;
								specialDoublePointsMultiplier 	= 1;
								deactivateSpecialMode(GlobalVars.SPECIAL_ICON_DOUBLEPOINTS);
						}
				}
				
				if(specialBombModeActive)
				{
						specialBombModeTimeLeft--;
						if(specialBombModeTimeLeft <= 0)
						{
								if(AudioController.IsPlaying("special-active"))
								{
										AudioController.Stop("special-active");
								}
								if(AudioController.IsPlaying("singleplayer"))
								{
										AudioController.SetCategoryVolume("Music", _scriptGameAreaMultiPlayer.soundVolumeMusic_Full);
								}
								deactivateSpecialMode(GlobalVars.SPECIAL_ICON_BOMB);
								specialBombModeActive = false;	
						}
				}
				
				if(specialStarModeActive)
				{
						specialStarModeTimeLeft--;
						if(specialStarModeTimeLeft <= 0)
						{
								if(AudioController.IsPlaying("special-active"))
								{
										AudioController.Stop("special-active");
								}
								if(AudioController.IsPlaying("singleplayer"))
								{
										AudioController.SetCategoryVolume("Music", _scriptGameAreaMultiPlayer.soundVolumeMusic_Full);
								}
								deactivateSpecialMode(GlobalVars.SPECIAL_ICON_STAR);
								specialStarModeActive = false;
						}
				}
				
				if(specialLineModeActive)
				{
						specialLineModeTimeLeft--;
						if(specialLineModeTimeLeft <= 0)
						{
								if(AudioController.IsPlaying("special-active"))
								{
										AudioController.Stop("special-active");
								}
								if(AudioController.IsPlaying("singleplayer"))
								{										
										AudioController.SetCategoryVolume("Music", _scriptGameAreaMultiPlayer.soundVolumeMusic_Full);
								}
								deactivateSpecialMode(GlobalVars.SPECIAL_ICON_LINE);
								specialLineModeActive = false;
						}
				}
				
				//Suggest a tile move
				if(timeUntilSuggest <= 0)
				{
						// suggestMove refills timeUntilSuggest, so a hint repeats every
						// waitUntilSuggestTile idle seconds.
						suggestMove();				
				}
		}
		

		//AllDone indicator triggered in the Update() when the board is full. 
		//Functions called here will finish the game, whatever happens first
		private IEnumerator gameEndChecks ()
		{
				// Clearing allDone keeps the loop below running until the board has no match left.
				allDone = false;	
			
				// Timers, hint and drag are stopped first so the board can settle without new
				// input.
				CancelInvoke("Countdown");
				StopTileSuggestion();
				resetDrag();
				// The one-second wait lets tweens that are already running move on before the
				// first check.
				yield return new WaitForSeconds(1.0f);
				
				// Each frame the loop waits until no tile is animating and no effect or combine is
				// pending, then resolves one round of matches. When hasMatches finds none, allDone
				// becomes true and the coroutine ends. The break inside only leaves the inner
				// column loop.
				while(!allDone)
				{
						bool tilesAnimating = false;
						for(int i = 0; i < tilesY; i++)
						{
								for(int j = 0; j < tilesX; j++)
								{
										Tile tileS = tiles[j, i].GetComponent<Tile>();
										if(tileS.isAnimating)
										{
												tilesAnimating = true;
												break;
										}	
								}
						}
						
						// hasMatches runs only on a still board. The deletions it starts begin new
						// animations, so the following frames wait again.
						if(idle && tilesReady && specialFxDone && specialTilesDone && !tilesAnimating)
						{
								if(hasMatches())
								{
										if(specialTilesDone && specialFxDone)
										{
												deleteAndCreateBlocks();
										}
								}
								else
								{
										allDone = true;
								}
						}
						yield return null;
				}	
		}
		
		//Update Function keeps the tiles on their grid positions while they are not animating
		//Also  catches all the drag and click/touch logic
		void Update ()
		{
			// Nothing below runs for a player who has left, or when the game is outside the
			// gameplay state.
			if(playerStillInTheGame && _scriptGameAreaMultiPlayer.gameState == global::GameAreaMultiPlayer.STATE_GAMEPLAY)
				{
						tilesAreAnimating = false;
						tmpTileScript = null;
						// Snapping runs before the drag code further down, so the dragged line is
						// first put back on its cells and then moved to the finger in the same
						// frame. Tiles that are tweening keep their tween position.
						for(int i = 0; i < tilesY; i++)
						{
								for(int j = 0; j < tilesX; j++)
								{
										tmpTileScript = tiles[j, i].GetComponent<Tile>();
										if(tmpTileScript.isAnimating)
										{
												tilesAreAnimating = true;
										}
										else
										{
												tmpTileScript.transform.localPosition = gridPositions[j, i];
										}
								}
						}
						//Check the board for matches, or reshuffle when no moves are possible anymore
						if(idle && tilesReady && specialFxDone && specialTilesDone && !tilesAreAnimating && !tilesAlreadyChecked)
						{
								if(currentBonusTiles > 0 || currentSpecialTiles > 0)
								{
										// The sparkling loop restarts on a still board whenever
										// bonus or special tiles are present.
										if(!AudioController.IsPlaying("sparkling")) {	AudioController.Play("sparkling"); }
								}
								if(hasMatches())
								{
										if(specialTilesDone && specialFxDone)
										{
												deleteAndCreateBlocks();
										}
								}
								else if(!canMakeMoves())
								{
										// tilesReady is cleared before the reshuffle so no touch
										// is accepted until reshuffleTilesAnimated sets it again.
										tilesReady = false;
										ReShuffle();
								}
								else
								{
										tilesAlreadyChecked  = true;	
								}
						}
						
						if(Input.touchCount > 0)
						{
								// Only the first touch inside this player's rectangle is handled
								// each frame; the break after it skips any further touches.
								for(int i = 0; i < Input.touchCount; i++)
								{
									if(playerHitArea.Contains (Input.GetTouch(i).position))
									{	
												finger = Input.GetTouch(i);
											// A new touch is accepted only when the board is
											// still. A touch that begins during animation is
											// ignored, apart from its release.
											if(finger.phase == TouchPhase.Began)
											{
												if(idle && tilesReady && specialFxDone && specialTilesDone)
												{																						
													clickedObject = null;
													// The raycast uses this player's camera and
													// hitLayerMask, so only objects in this player's own
													// view can be hit.
													clickedObject = GetTouchedGameObject(finger);		//Players own camera object touched
													if(clickedObject != null)
													{																
														// Layer 10 is a normal tile. Each canDrag flag
														// requires the tile to be away from both ends of its
														// axis, so on the 8 by 8 grid only columns 1 to 6
														// slide sideways and only rows 1 to 6 slide
														// vertically.
														if(clickedObject.layer == 10)			//Player touched a tile object
														{							
																draggedTileScript = clickedObject.GetComponent<Tile>();
																if(!draggedTileScript.isAnimating && !draggedTileScript.isDeleted)
																{
																	dragging = true;
																	draggedTile = clickedObject;
																	// dragStartPos is in ingameMarbles local space, the
																	// same space as dragPos below.
																	dragStartPos = draggedTile.transform.localPosition;
															
																	canDragTop 		= draggedTileScript.posY >0  && draggedTileScript.posY < (tilesY - 1)  ? true : false;
																	canDragDown 	= draggedTileScript.posY < (tilesY - 1)  && draggedTileScript.posY >0  ? true : false;
																	canDragRight 	= draggedTileScript.posX < (tilesX - 1) && draggedTileScript.posX > 0  ? true : false;
																	canDragLeft 	= draggedTileScript.posX > 0  && draggedTileScript.posX < (tilesX - 1)   ? true : false;							
																}
																else
																{
																	draggedTileScript = null;
																	draggedTile = null; 
																	clickedObject = null;
																	dragging = false;
																}
														}
														else if(clickedObject.layer == 11)		//Player touched a special tile
														{
															// Layer 11 tiles are specials, and the tile type
															// picks the action: 20 is the question mark, 30
															// clears one colour, 40 is bomb mode, 50 star mode
															// and 60 line mode.
															int type = clickedObject.GetComponent<Tile>().tileType;
															if(type == 20)
															{
																	specialQuestion(clickedObject);
															}
															else if(type == 30)
															{
																	// The animator's current frame is passed so
																	// specialSameColored can work out which colour to
																	// clear.
																	specialSameColored(clickedObject, clickedObject.GetComponent<tk2dSpriteAnimator>().CurrentFrame);
															}
															else if(type == 40)
															{
																	specialBombMode(clickedObject);
															}
															else if(type == 50)
															{
																	specialStarMode(clickedObject);
															}
															else if(type == 60)
															{
																	specialLineMode(clickedObject);
															}
															
															// Using any special clears a hint that is showing.
															StopTileSuggestion();
														}
														else if(clickedObject.layer == 12)
														{
																//Cancel touch to not block other players
																draggedTileScript = null;
																draggedTile = null; 
																clickedObject = null;
																dragging = false;
														}
													}
												}
											}														
											else if(finger.phase == TouchPhase.Canceled || finger.phase == TouchPhase.Ended)	//Finger released so cancel the drag
											{																																	
													// Releasing the finger ends a drag that never
													// reached the full-drag border, and the line tweens
													// back.
													resetDrag();
											}
										break;
									}
								}
						}
						
						//Drag a localized tile, prohibit a drag change when you have started to drag.
						//Also check to prohibit drag out of bounds
						if(draggedTile != null && dragging)
						{
								// idle stays false for the whole drag, which pauses the hint timer
								// and holds back board checks.
								idle = false;						
								dragPos = new Vector3(0,0,0);
								dragPos = cameraPlayer.ScreenToWorldPoint (finger.position);
								// Converts the finger into ingameMarbles local space: the world
								// point minus this area's screen offset minus the marbles offset,
								// keeping the tile's own z.
								dragPos = new Vector3(dragPos.x - xDifference - ingameMarblesOffsetX, dragPos.y - yDifference - ingameMarblesOffsetY, draggedTile.transform.localPosition.z);
								
								if(!dragLocked)
								{
										// The first axis to pass dragThreshold wins and locks. The
										// else chain tests right before left, top and down. With a
										// threshold of 40 and a start x of 80, moving right past x
										// 120 locks a right drag.
										if(canDragRight && dragPos.x > (dragStartPos.x + dragThreshold))
										{
												draggingRight 	= true;
												dragLocked 		= true;
										}
										else if(canDragLeft && dragPos.x < (dragStartPos.x - dragThreshold))
										{
												draggingLeft 	= true;
												dragLocked 		= true;
										}
										else if(canDragTop && dragPos.y > (dragStartPos.y + dragThreshold))
										{
												draggingTop 	= true;
												dragLocked 		= true;
										}
										else if(canDragDown && dragPos.y < (dragStartPos.y - dragThreshold))
										{
												draggingDown 	= true;
												dragLocked 		= true;
										}
								}
								
								if(!draggingDown && !draggingLeft && !draggingRight && !draggingTop)
								{
										dragLocked = false;
								}
								
								// Right drag: the position is clamped so it cannot go back past
								// the start. At start + dragBorderValue the move commits through
								// fullDrag; before that, every tile from the dragged one to the
								// right edge follows the finger, one tile width apart.
								if(canDragRight && draggingRight)
								{
										if(dragPos.x < dragStartPos.x)
										{
												dragPos.x = dragStartPos.x;
										}
										else if(dragPos.x >= (dragStartPos.x + dragBorderValue))
										{
												dragPos.x = dragStartPos.x + tileSizeX;
												fullDrag();
										}
										else
										{
												int posCount = 0;
												for(int i = draggedTileScript.posX; i < tilesX; i++)
												{
													tiles[i, draggedTileScript.posY].transform.localPosition = new Vector3(dragPos.x + (posCount * tileSizeX), gridPositions[i, draggedTileScript.posY].y, gridPositions[i, draggedTileScript.posY].z);
													posCount++;
												}
										}
									
								}
								else if(canDragLeft && draggingLeft)
								{
										// Left, top and down mirror the right case, each moving
										// the tiles from the dragged one to the edge on that side.
										if(dragPos.x > dragStartPos.x)
										{
												dragPos.x = dragStartPos.x;
										}
										else if(dragPos.x <= (dragStartPos.x - dragBorderValue))
										{
												dragPos.x = dragStartPos.x - tileSizeX;
												fullDrag();
										}
										else
										{
												int posCount = 0;
												for(int i = draggedTileScript.posX; i >= 0; i--)
												{
													tiles[i, draggedTileScript.posY].transform.localPosition = new Vector3(dragPos.x - (posCount * tileSizeX), gridPositions[i, draggedTileScript.posY].y, gridPositions[i, draggedTileScript.posY].z);
													posCount++;
												}
										}
								}
								else if(canDragTop && draggingTop)
								{
										// Grid y falls as the row index rises, so a top drag
										// raises y and moves rows posY down to 0 together.
										if(dragPos.y < dragStartPos.y)
										{
												dragPos.y = dragStartPos.y;
										}
										else if(dragPos.y >= (dragStartPos.y + dragBorderValue))
										{
												dragPos.y = dragStartPos.y + tileSizeY;
												fullDrag();
										}
										else
										{	
												int posCount = 0;
												for (int i = draggedTileScript.posY; i >= 0; i--)
												{
													tiles[draggedTileScript.posX, i].transform.localPosition = new Vector3(gridPositions[draggedTileScript.posX, i].x, dragPos.y + (posCount * tileSizeY), gridPositions[draggedTileScript.posX, i].z);
													posCount++;
												}
										}
								}
								else if(canDragDown && draggingDown)
								{
										if(dragPos.y > dragStartPos.y)
										{
												dragPos.y = dragStartPos.y;
										}
										else if(dragPos.y <= (dragStartPos.y - dragBorderValue))
										{
												dragPos.y = dragStartPos.y - tileSizeY;
												fullDrag();
										}
										else
										{	
												int posCount = 0;
												for (int i = draggedTileScript.posY; i < tilesY; i++)
												{					
													tiles[draggedTileScript.posX, i].transform.localPosition = new Vector3(gridPositions[draggedTileScript.posX, i].x, dragPos.y - (posCount * tileSizeY), gridPositions[draggedTileScript.posX, i].z);
													posCount++;
												}
										}
								}
						}
						
				}
		}

		//==================================================================================================================
		//==================================================================================================================
		//SPECIAL TILE CLICK FUNCTIONS
		//==================================================================================================================
		//==================================================================================================================
		
		private void removeSpecialTile(){
			// Counters can drop to zero or below. The sparkling loop stops once neither kind of
			// tile remains.
			currentSpecialTiles--;
			if(currentSpecialTiles <= 0 && currentBonusTiles <= 0)
			{
				if(AudioController.IsPlaying("sparkling"))
				{
					AudioController.Stop("sparkling");
				}
			}
		}
		
		private void removeBonusTile(){
			currentBonusTiles--;
			if(currentSpecialTiles <= 0 && currentBonusTiles <= 0)
			{
				if(AudioController.IsPlaying("sparkling"))
				{
					AudioController.Stop("sparkling");
				}
			}
		}
		
		/// <summary>
		/// Ends any running bomb, star or line mode so a new one replaces it. Double points is not
		/// touched here and can run alongside these modes.
		/// </summary>
		private void stopActiveSpecialMode(){
			//Stop current special modes if needed
			if(specialBombModeActive) 
			{
				deactivateSpecialMode(GlobalVars.SPECIAL_ICON_BOMB);
				specialBombModeActive = false; 
				specialBombModeTimeLeft = 0;				
			}
			if(specialStarModeActive)
			{
				deactivateSpecialMode(GlobalVars.SPECIAL_ICON_STAR);
				specialStarModeActive = false; 
				specialStarModeTimeLeft = 0;
			}
			if(specialLineModeActive)
			{
				deactivateSpecialMode(GlobalVars.SPECIAL_ICON_LINE);
				specialLineModeActive = false; 
				specialLineModeTimeLeft = 0;
			}
		}
		
				
		//Special tiles: bomb mode, will trigger an explosion on the tile you have selected first AND after each move!!!
		private void specialBombMode(GameObject specialTile)
		{
			// The three mode handlers share one pattern. Each ends the other timed mode and marks
			// the clicked tile with 1 in deleteTiles. It lowers the music if the singleplayer
			// track plays and starts the mode timer. It shows the notice and icon, then calls
			// deleteAndCreateBlocks so the tile's cell refills. While a mode is active, fullDrag
			// and createThirdTile turn the created third tile into the mode's animated type.
			stopActiveSpecialMode();	
			
			//Play sound, delete tile and remove tile from bonus count.
			AudioController.Play("special");
			
			Tile specialTileScript = specialTile.GetComponent<Tile>();
			deleteTiles[specialTileScript.posX, specialTileScript.posY] = 1;
			specialTileScript.deleteTile();
			
			if(AudioController.IsPlaying("singleplayer"))
			{	
				AudioController.SetCategoryVolume("Music", _scriptGameAreaMultiPlayer.soundVolumeMusic_Half);
			}
			AudioController.Play("special-active");
			specialBombModeActive = true;
			// Countdown ends the mode when this value reaches zero.
			specialBombModeTimeLeft = specialBombModeDuration;
			
			StartCoroutine(showNotification(Localization.Localize("Bomb mode!")));
			activateSpecialMode(GlobalVars.SPECIAL_ICON_BOMB);
			deleteAndCreateBlocks();
			
		}
		
		//Special tile: star mode, will trigger "a star" on the tile you have selected first AND after each move!!!
		private void specialStarMode(GameObject specialTile)
		{
			// Same steps as specialBombMode, with the star timer and the star icon.
			stopActiveSpecialMode();
			
			//Play sound, delete tile and remove tile from bonus count.
			AudioController.Play("special");
			
			Tile specialTileScript = specialTile.GetComponent<Tile>();
			deleteTiles[specialTileScript.posX, specialTileScript.posY] = 1;	
			specialTileScript.deleteTile();
			
			if(AudioController.IsPlaying("singleplayer"))
			{
				AudioController.SetCategoryVolume("Music", _scriptGameAreaMultiPlayer.soundVolumeMusic_Half);
			}
			AudioController.Play("special-active");
			specialStarModeActive = true;
			specialStarModeTimeLeft = specialStarModeDuration;
			
			StartCoroutine(showNotification(Localization.Localize("Star mode!")));
			activateSpecialMode(GlobalVars.SPECIAL_ICON_STAR);
			deleteAndCreateBlocks();				
		}
		
		//Special tile: line mode, will trigger a whole line of tiles on the tile you have selected first AND after each move!!!
		private void specialLineMode(GameObject specialTile)
		{
			// Same steps as specialBombMode, with the line timer and the line icon.
			stopActiveSpecialMode();
			
			//Play sound, delete tile and remove tile from bonus count.
			AudioController.Play("special");
			
			Tile specialTileScript = specialTile.GetComponent<Tile>();
			deleteTiles[specialTileScript.posX, specialTileScript.posY] = 1;
			specialTileScript.deleteTile();
			
			if(AudioController.IsPlaying("singleplayer"))
			{
				AudioController.SetCategoryVolume("Music", _scriptGameAreaMultiPlayer.soundVolumeMusic_Half);
			}
			AudioController.Play("special-active");
			specialLineModeActive = true;
			specialLineModeTimeLeft = specialLineModeDuration;
			
			StartCoroutine(showNotification(Localization.Localize("Line mode!")));
			activateSpecialMode(GlobalVars.SPECIAL_ICON_LINE);
			deleteAndCreateBlocks();					
		}
		
		//Special tile: question mark, will trigger a random event
		private void specialQuestion(GameObject specialTile)
		{ 
			//Play sound, delete tile and remove tile from bonus count.
			AudioController.Play("special");
			
			Tile specialTileScript = specialTile.GetComponent<Tile>();
			deleteTiles[specialTileScript.posX, specialTileScript.posY] = 1;
			specialTileScript.deleteTile();
			
			// RandomNumber over {0.9, 0.1} gives points about nine times in ten and double points
			// otherwise.
			int chance = RandomNumber(specialProbabilities);
			if(chance == 0)
			{
					int amountOfPoints = 1;
					int pointChance = RandomNumber(pointsProbabilities);
					switch(pointChance)
					{
					case 0: amountOfPoints = 1; break;
					case 1: amountOfPoints = 2; break;
					case 2: amountOfPoints = 3; break;
					}
					// Points are POINTS_QUESTION_MARK times the drawn factor times both
					// multipliers. A factor of 2 during double points, with scoreMultiplier 1,
					// gives four times POINTS_QUESTION_MARK.
					float points = GlobalVars.POINTS_QUESTION_MARK * amountOfPoints * scoreMultiplier * specialDoublePointsMultiplier;
					createScoreText(specialTileScript.posX, specialTileScript.posY, "+"+points, 0);
					_scriptGameAreaMultiPlayer.increaseScore(player, points);
					StartCoroutine(showNotification("+" + points + " " + Localization.Localize("points") + "!"));
					AudioController.Play("special-good");
			}
			else if(chance == 1)
			{
					specialDoublePointsActive = true;
					specialDoublePointsMultiplier = 2;
					// Drawing double points again while it runs resets its timer to the full
					// duration.
					specialDoublePointsTimeLeft = specialDoublePointsDuration;
					activateSpecialMode(GlobalVars.SPECIAL_ICON_DOUBLEPOINTS);
					StartCoroutine(showNotification(Localization.Localize("Double points!")));
					AudioController.Play("special-good");
			}
			
			deleteAndCreateBlocks();			
		}
		
		//Special tile: xx marbles will vanish refrencing the color chosen
		private void specialSameColored(GameObject specialTile, int frame)
		{
			//Play sound, delete tile and remove tile from bonus count.
			AudioController.Play("special");
			
			Tile specialTileScript = specialTile.GetComponent<Tile>();
			deleteTiles[specialTileScript.posX, specialTileScript.posY] = 1;
			specialTileScript.deleteTile();
			
			// Tile values are the animator frame plus one, so frame 2 clears every tile of value
			// 3.
			int tileValue = frame + 1;
			int removeAmount = 0;
			
			for(int i = 0; i < tilesY; i++)
			{
				for(int j = 0; j < tilesX; j++)
				{
					// Every cell with that value is marked and adds POINTS_ONE_TILE times both
					// multipliers to its own score text.
					if(tileValues[j, i] == tileValue)
					{
						 deleteTiles[j, i] = 1;
						 tiles[j, i].GetComponent<Tile>().deleteTile();
						 removeAmount++;
						 createScoreText(j, i, "+" + (GlobalVars.POINTS_ONE_TILE * scoreMultiplier * specialDoublePointsMultiplier), tileValue);
					}
				}
			}
			
			// The whole batch is scored at once with removeAmount tiles. For example, 9 tiles at
			// multiplier 1 give 9 times POINTS_ONE_TILE.
			_scriptGameAreaMultiPlayer.increaseScore(player, removeAmount * GlobalVars.POINTS_ONE_TILE * scoreMultiplier * specialDoublePointsMultiplier);
			deleteAndCreateBlocks();	
		}
		
				
		
		//==================================================================================================================
		//==================================================================================================================
		//INIT TILE METHODS
		//==================================================================================================================
		//==================================================================================================================
		
		
		//Reset the mandatory arrays for all the tile data
		private void resetTileArrays()
		{
				// All five arrays are replaced together so their sizes match tilesX and tilesY.
				tiles = new GameObject[tilesX, tilesY];
				tileValues = new int[tilesX, tilesY];
				deleteTiles = new int[tilesX, tilesY];
				fxTiles = new bool[tilesX, tilesY];
				gridPositions = new Vector3[tilesX, tilesY];
		}
		
		//Initialize background tiles and then the tiles itself
		private void initTiles()
		{
				resetTileArrays();
				
				int[,] boardPreset = new int[tilesX, tilesY];
				// The values are copied from the game area's tileValues array. The array created
				// on the line above is replaced by that reference, and the preset is only read.
				boardPreset = _scriptGameAreaMultiPlayer.tileValues;
				int tileType = 0;
					
				for(int i = 0; i < tilesY; i++)
				{
						for(int j = 0; j < tilesX; j++)
						{								
								tileValues[j, i] = boardPreset[j, i];
								tileType = tileValues[j, i];
								Vector3 position = new Vector3(leftTopCorner.x + (j * tileSizeX), leftTopCorner.y - (i * tileSizeY), leftTopCorner.z);
								// Tiles are created at rest, not animating, so Update holds them
								// at their grid positions.
								createTile(j, i, position, tileType, false, position, lastFallDirection);
								gridPositions[j, i] = position;
								deleteTiles[j, i] = 0;
								fxTiles[j, i] = false;
						}
				}	
				
				// Read once the board exists; deleteVisibleTiles restores every tile collider to
				// this size.
				originalColliderSize = tiles[0, 0].GetComponent<BoxCollider>().size;
		}
		
		//Called when the reshuffled board has dropped into place
		private void reshuffleTilesAnimated()
		{			
			// Completion callback of the board drop tween started in ReShuffle. The new board
			// accepts touches again only from here.
			tilesReady = true;
			AudioController.Play("tile-drop");
			
			if(currentBonusTiles > 0 || currentSpecialTiles > 0)
			{
				AudioController.Play("sparkling");
				AudioController.Play("special-appear");
			}
		}
		
		//Special mode, remove the current player from the game. Invoked when local player leaves a game.
		public void removePlayerFromGame()
		{
				// Guarded so a second call does not clear an already emptied board. allDone is set
				// so this player counts as finished.
				if(playerStillInTheGame)
				{
						playerStillInTheGame = false;
						allDone = true;
						deleteVisibleTiles();
				}
		}
		
		//Remove all the game objects from the current ingameMarbles object and return them to the pool
		public void deleteVisibleTiles()
		{	
			for(int i = 0; i < tilesY; i++)
			{
				for(int j = 0; j < tilesX; j++)
				{	
					// Scale and collider are reset before the tile goes back to the pool, undoing
					// any shrink or size change an effect may have left.
					tiles[j, i].transform.localScale = new Vector3(1f, 1f, 1f);
					tiles[j, i].GetComponent<tk2dSprite>().scale = new Vector3(1f, 1f, 1f);
					tiles[j, i].GetComponent<BoxCollider>().size = originalColliderSize;
					// Instant removal skips the particles but still lowers the bonus and special
					// counts for tiles with values from 20 to 60.
					removeTileNEW(tiles[j, i], j, i, tileValues[j, i], true);
					tiles[j, i] = null;
					tileValues[j, i] = -1;
					deleteTiles[j, i] = 0;
					fxTiles[j, i] = false;
				}
			}
		
			//Return any remaining children of the ingameMarbles object to the pool
			List<Transform> ingameMarblesObjects = new List<Transform>( ingameMarbles.transform.childCount );	   
			// Children are copied to a list first, so the removal loop does not walk the live
			// child collection while tiles are taken off it.
			foreach( Transform child in ingameMarbles.transform ) 
			{ 
				ingameMarblesObjects.Add( child ); 
			}
			foreach( Transform child in ingameMarblesObjects )
			{ 
				child.gameObject.GetComponent<Tile>().removeTile(true);
			}			
		}
		
		//==================================================================================================================
		//==================================================================================================================
		//DRAGGING TILE METHODS
		//==================================================================================================================
		//==================================================================================================================
		
		//Trigger the reset drag animation to its original position
		public void resetDrag()
		{
				// Does nothing unless a drag is live. Otherwise each tile of the dragged line is
				// placed at the finger's last position and tweened back to its cell with an
				// overshooting ease.
				if((draggedTile != null) && dragging == true)
				{
						draggedTile = null;
					
						//Reset each tile to its current gridposition using an optimized easing equasion
						Vector3 tempDrag = new Vector3(0, 0, 0);
		                tempDrag = cameraPlayer.ScreenToWorldPoint(finger.position);
						tempDrag = new Vector3(tempDrag.x - xDifference - ingameMarblesOffsetX, tempDrag.y - yDifference - ingameMarblesOffsetY, tempDrag.z);
						int posCount = 0;
						Tile t = null;
						if(draggingRight)
						{
								for(int i = draggedTileScript.posX; i < tilesX; i++)
								{
										t = tiles[i, draggedTileScript.posY].GetComponent<Tile>();
										// animateTile and isResetting keep Update from snapping
										// the tile while the tween runs; the tween's completion
										// calls doneAnimating on the tile itself.
										t.animateTile();
										t.isResetting = true;
										t.fallDirection = GlobalVars.RIGHT;
										t.fallTarget = gridPositions[i, draggedTileScript.posY];
										tiles[i, draggedTileScript.posY].transform.localPosition = new Vector3(tempDrag.x + (posCount * tileSizeX), gridPositions[i, draggedTileScript.posY].y, gridPositions[i, draggedTileScript.posY].z);
										posCount++;
										LeanTween.moveLocal(tiles[i, draggedTileScript.posY], gridPositions[i, draggedTileScript.posY], timeAnimResetDrag, new object[] { "useEstimatedTime", false, "ease", LeanTweenType.easeInOutBack, "onComplete", "doneAnimating", "onCompleteTarget", tiles[i, draggedTileScript.posY] });
								}
						}
						else if(draggingLeft)
						{
								for(int i = draggedTileScript.posX; i >= 0; i--)
								{
										t = tiles[i, draggedTileScript.posY].GetComponent<Tile>();
										t.animateTile();
										t.isResetting = true;
										t.fallDirection = GlobalVars.LEFT;
										t.fallTarget = gridPositions[i, draggedTileScript.posY];
										tiles[i, draggedTileScript.posY].transform.localPosition = new Vector3(tempDrag.x - (posCount * tileSizeX), gridPositions[i, draggedTileScript.posY].y, gridPositions[i, draggedTileScript.posY].z);
										posCount++;
										LeanTween.moveLocal(tiles[i, draggedTileScript.posY], gridPositions[i, draggedTileScript.posY], timeAnimResetDrag, new object[] { "useEstimatedTime", false, "ease", LeanTweenType.easeInOutBack, "onComplete", "doneAnimating", "onCompleteTarget", tiles[i, draggedTileScript.posY] });
								}
						}
						else if(draggingTop)
						{
								for(int i = draggedTileScript.posY; i >= 0; i--)
								{
										t = tiles[draggedTileScript.posX, i].GetComponent<Tile>();
										t.animateTile();
										t.isResetting = true;
										t.fallDirection = GlobalVars.UP;
										t.fallTarget = gridPositions[draggedTileScript.posX, i];
										tiles[draggedTileScript.posX, i].transform.localPosition = new Vector3(gridPositions[draggedTileScript.posX, i].x, tempDrag.y + (posCount * tileSizeY), gridPositions[draggedTileScript.posX, i].z);
										posCount++;
										LeanTween.moveLocal(tiles[draggedTileScript.posX, i], gridPositions[draggedTileScript.posX, i], timeAnimResetDrag, new object[] { "useEstimatedTime", false, "ease", LeanTweenType.easeInOutBack, "onComplete", "doneAnimating", "onCompleteTarget", tiles[draggedTileScript.posX, i] });
								}
						}
						else if(draggingDown)
						{
								for(int i = draggedTileScript.posY; i < tilesY; i++)
								{
										t = tiles[draggedTileScript.posX, i].GetComponent<Tile>();
										t.animateTile();
										t.isResetting = true;
										t.fallDirection = GlobalVars.DOWN;
										t.fallTarget = gridPositions[draggedTileScript.posX, i];
										tiles[draggedTileScript.posX, i].transform.localPosition = new Vector3(gridPositions[draggedTileScript.posX, i].x, tempDrag.y - (posCount * tileSizeY), gridPositions[draggedTileScript.posX, i].z);
										posCount++;
										LeanTween.moveLocal(tiles[draggedTileScript.posX, i], gridPositions[draggedTileScript.posX, i], timeAnimResetDrag, new object[] { "useEstimatedTime", false, "ease", LeanTweenType.easeInOutBack, "onComplete", "doneAnimating", "onCompleteTarget", tiles[draggedTileScript.posX, i] });
								}
						}
						
						
						// All drag state is cleared after the tweens start, so a new touch can
						// begin once the board counts as still again.
						dragging = false;
						idle = true;
						dragLocked = false;
						draggedTileScript = null;
						draggingDown = false;
						draggingLeft = false;
						draggingRight = false;
						draggingTop = false;
				}
		}
		
		/// <summary>
		/// Commits a drag that passed the border. The move is allowed only when the tile on the
		/// side the drag comes from has the dragged tile's type. After the shift, that tile, a new
		/// third tile in the vacated cell and the dragged tile line up as three. Otherwise the line
		/// snaps back through resetDrag.
		/// </summary>
		private void fullDrag()
		{			
				//Switch two tiles completly, when dragged 100% correctly
				StopTileSuggestion();
				bool makeMove = false;
				idle = false;
				if(draggingTop)
				{		
						// Dragging up moves the tile to posY - 1, so the partner checked is below
						// it at posY + 1. Down, right and left mirror this.
						GameObject objectToCheck = tiles[draggedTileScript.posX, draggedTileScript.posY + 1];
						Tile tileToCheck = objectToCheck.GetComponent<Tile>();
						if(tileToCheck.tileType == draggedTileScript.tileType)
						{
							makeMove = true;
						}
				}
				else if(draggingDown)
				{
						GameObject objectToCheck = tiles[draggedTileScript.posX, draggedTileScript.posY - 1];
						Tile tileToCheck = objectToCheck.GetComponent<Tile>();
						if(tileToCheck.tileType == draggedTileScript.tileType)
						{
							makeMove = true;
						}
				}
				else if(draggingRight)
				{
						GameObject objectToCheck = tiles[draggedTileScript.posX - 1, draggedTileScript.posY];
						Tile tileToCheck = objectToCheck.GetComponent<Tile>();
						if(tileToCheck.tileType == draggedTileScript.tileType)
						{
							makeMove = true;
						}
				}
				else if(draggingLeft)
				{
						GameObject objectToCheck = tiles[draggedTileScript.posX + 1, draggedTileScript.posY];
						Tile tileToCheck = objectToCheck.GetComponent<Tile>();
						if(tileToCheck.tileType == draggedTileScript.tileType)
						{
							makeMove = true;
						}
				}
				
				//Shift the whole row or column one position in the drag direction
				if(makeMove)
				{
						// Clearing dragging stops Update's drag branch from moving the line while
						// the shift completes.
						dragging = false;
						dragLocked = false;
					
						if(draggingRight)
						{
								// Right shift, walked from the far edge so each cell is read
								// before it is overwritten. The edge tile leaves the board at
								// once, middle tiles move one column right, and the dragged tile
								// moves too, leaving its old cell for createThirdTile. For a tile
								// at column 3 of 8, column 7 is removed, columns 6 to 4 shift
								// right, and the tile lands at 4.
								for(int i = (tilesX - 1); i >= draggedTileScript.posX; i--)
								{
										if(i == (tilesX - 1))
										{
												removeTileNEW(tiles[i,draggedTileScript.posY], i, draggedTileScript.posY, tileValues[i, draggedTileScript.posY], true);
												tiles[i, draggedTileScript.posY] = null;
												tileValues[i, draggedTileScript.posY] = -1;
										}
										else if(i == draggedTileScript.posX)
										{	
												// posX is raised before the grid lookup, so the tile
												// is placed at its new cell.
												draggedTileScript.posX++;
												draggedTile.transform.localPosition = gridPositions[draggedTileScript.posX, draggedTileScript.posY];
												tiles[i + 1,draggedTileScript.posY] = draggedTile;
												tileValues[i + 1,draggedTileScript.posY] = draggedTileScript.tileType;
												tiles[i, draggedTileScript.posY] =  null;
												tileValues[i, draggedTileScript.posY] = -1;
												
												// In bomb, star or line mode the third tile becomes
												// the mode's animated type, which thirdTileMoved
												// turns into an effect.
												int tileType = draggedTileScript.tileType;
												if(specialBombModeActive)			{ tileType =  GlobalVars.TILE_TYPE_BOMB_ANIM; }
												else if(specialStarModeActive)		{ tileType =  GlobalVars.TILE_TYPE_STAR_ANIM; }
												else if(specialLineModeActive)		{ tileType =  GlobalVars.TILE_TYPE_LINE_ANIM; }
												// horizontal is true for row drags; thirdTileMoved
												// uses it to orient star and line effects.
												createThirdTile(tileType, i, draggedTileScript.posY, true);
										}
										else
										{
												GameObject temp = tiles[i,draggedTileScript.posY];
												Tile tT = tiles[i,draggedTileScript.posY].GetComponent<Tile>();
												tT.posX++;
												temp.transform.localPosition = gridPositions[tT.posX, tT.posY];
												tiles[i + 1,draggedTileScript.posY] = temp;
												tileValues[i + 1,draggedTileScript.posY] = tT.tileType;
										}
								}
						}
						else if(draggingLeft)
						{
								// Left shift walks from column 0 upward for the same
								// read-before-overwrite reason; the tile in column 0 is removed.
								for(int i = 0; i <= draggedTileScript.posX; i++)
								{
										if(i == 0)
										{
												removeTileNEW(tiles[i,draggedTileScript.posY], i, draggedTileScript.posY, tileValues[i, draggedTileScript.posY], true);
												tiles[i, draggedTileScript.posY] = null;
												tileValues[i, draggedTileScript.posY] = -1;
										}
										else if(i == draggedTileScript.posX)
										{	
												draggedTileScript.posX--;
												draggedTile.transform.localPosition = gridPositions[draggedTileScript.posX, draggedTileScript.posY];
												tiles[i - 1,draggedTileScript.posY] = draggedTile;
												tileValues[i - 1,draggedTileScript.posY] = draggedTileScript.tileType;
												tiles[i, draggedTileScript.posY] =  null;
												tileValues[i, draggedTileScript.posY] = -1;
												
												int tileType = draggedTileScript.tileType;
												if(specialBombModeActive)			{ tileType =  GlobalVars.TILE_TYPE_BOMB_ANIM; }
												else if(specialStarModeActive)		{ tileType =  GlobalVars.TILE_TYPE_STAR_ANIM; }
												else if(specialLineModeActive)		{ tileType =  GlobalVars.TILE_TYPE_LINE_ANIM; }
												createThirdTile(tileType, i, draggedTileScript.posY, true);
										}
										else
										{
												GameObject temp = tiles[i,draggedTileScript.posY];
												Tile tT = tiles[i,draggedTileScript.posY].GetComponent<Tile>();
												tT.posX--;
												temp.transform.localPosition = gridPositions[tT.posX, tT.posY];
												tiles[i - 1,draggedTileScript.posY] = temp;
												tileValues[i - 1,draggedTileScript.posY] = tT.tileType;
										}
								}
						}
						else if(draggingTop)
						{
								// Up shift walks from row 0. The row 0 tile leaves the board and
								// the others move up one row.
								for(int i = 0; i <= draggedTileScript.posY; i++)
								{
										if(i == 0)
										{
												removeTileNEW(tiles[draggedTileScript.posX, i], draggedTileScript.posX, i, tileValues[draggedTileScript.posX, i], true);
												tiles[draggedTileScript.posX, i] = null;
												tileValues[draggedTileScript.posX, i] = -1;
										}
										else if(i == draggedTileScript.posY)
										{	
												draggedTileScript.posY--;
												draggedTile.transform.localPosition = gridPositions[draggedTileScript.posX, draggedTileScript.posY];
												tiles[draggedTileScript.posX, i - 1] = draggedTile;
												tileValues[draggedTileScript.posX, i - 1] = draggedTileScript.tileType;
												tiles[draggedTileScript.posX, i] =  null;
												tileValues[draggedTileScript.posX, i] = -1;
												
												int tileType = draggedTileScript.tileType;
												if(specialBombModeActive)			{ tileType =  GlobalVars.TILE_TYPE_BOMB_ANIM; }
												else if(specialStarModeActive)		{ tileType =  GlobalVars.TILE_TYPE_STAR_ANIM; }
												else if(specialLineModeActive)		{ tileType =  GlobalVars.TILE_TYPE_LINE_ANIM; }
												createThirdTile(tileType, draggedTileScript.posX, i, false);
										}
										else
										{
												GameObject temp = tiles[draggedTileScript.posX, i];
												Tile tT = tiles[draggedTileScript.posX, i].GetComponent<Tile>();
												tT.posY--;
												temp.transform.localPosition = gridPositions[tT.posX, tT.posY];
												tiles[draggedTileScript.posX, i - 1] = temp;
												tileValues[draggedTileScript.posX, i - 1] = tT.tileType;
										}
								}
						}
						else if(draggingDown)
						{
								// Down shift walks from the bottom row, whose tile is removed.
								for(int i = (tilesY - 1); i >= draggedTileScript.posY; i--)
								{
										if(i == (tilesY - 1))
										{
												removeTileNEW(tiles[draggedTileScript.posX, i], draggedTileScript.posX, i, tileValues[draggedTileScript.posX, i], true);
												tiles[draggedTileScript.posX, i] = null;
												tileValues[draggedTileScript.posX, i] = -1;
										}
										else if(i == draggedTileScript.posY)
										{	
												draggedTileScript.posY++;
												draggedTile.transform.localPosition = gridPositions[draggedTileScript.posX, draggedTileScript.posY];
												tiles[draggedTileScript.posX, i + 1] = draggedTile;
												tileValues[draggedTileScript.posX, i + 1] = draggedTileScript.tileType;
												tiles[draggedTileScript.posX, i] =  null;
												tileValues[draggedTileScript.posX, i] = -1;
												
												int tileType = draggedTileScript.tileType;
												if(specialBombModeActive)			{ tileType =  GlobalVars.TILE_TYPE_BOMB_ANIM; }
												else if(specialStarModeActive)		{ tileType =  GlobalVars.TILE_TYPE_STAR_ANIM; }
												else if(specialLineModeActive)		{ tileType =  GlobalVars.TILE_TYPE_LINE_ANIM; }
												createThirdTile(tileType, draggedTileScript.posX, i, false);
										}
										else
										{
												GameObject temp = tiles[draggedTileScript.posX, i];
												Tile tT = tiles[draggedTileScript.posX, i].GetComponent<Tile>();
												tT.posY++;
												temp.transform.localPosition = gridPositions[tT.posX, tT.posY];
												tiles[draggedTileScript.posX, i + 1] = temp;
												tileValues[draggedTileScript.posX, i + 1] = tT.tileType;
										}
								}
						}
				}
				else
				{
						resetDrag();
				}
		}
		
		
		
		//==================================================================================================================
		//==================================================================================================================
		//REMOVING A TILE INCLUDING THE CORRECT BONUS AND SPECIAL COUNTS AND FEEDBACK
		//==================================================================================================================
		//==================================================================================================================
		private void removeTileNEW(GameObject tile, int posX, int posY, int tileValue, bool removeInstantly)
		{
				// Returns the tile to the pool through its own script, then lowers the bonus count
				// for values 20 and 30 or the special count for 40, 50 and 60. Coloured values
				// change no counter.
				tile.GetComponent<Tile>().removeTile(removeInstantly);
				
				switch(tileValue)
				{
					case 20: removeBonusTile(); 		break;		//In case of question mark (bonus)
					case 30: removeBonusTile(); 		break;		//In case of wild marbles (bonus)
					case 40: removeSpecialTile(); 	break;		//In case of explosion (special)
					case 50: removeSpecialTile(); 	break;		//In case of star (special)
					case 60: removeSpecialTile();		break;		//In case of lines (special)
				}
				
				// Particles play only for animated removals of flagged cells, and the flag is then
				// cleared so the cell plays them once.
				if(!removeInstantly && fxTiles[posX, posY])
				{
						fxTiles[posX, posY] = false;
						showTileParticles(posX, posY);
				}
		}
		
		
		//==================================================================================================================
		//==================================================================================================================
		//BONUS TILES
		//==================================================================================================================
		//==================================================================================================================
		
		//thirdTileUpdate() is invoked everytime the alpha of the 5th tile changes
		private void thirdTileUpdate(float alpha)
		{
				// Called by the LeanTween value tween on each step with an alpha from 0 to 1,
				// fading the third tile in.
				if(thirdTileX > -1 && thirdTileY > -1)
				{
						tiles[thirdTileX, thirdTileY].GetComponent<tk2dSprite>().color = new Color(1f, 1f, 1f, alpha);
				}
		}
		
		//Create a bonus tile
		private void createThirdTile(int tileType, int posX, int posY, bool horizontal)
		{					
				// idle stays false until thirdTileMoved finishes, so no board check or new touch
				// interferes with the animation.
				idle = false;
				
				//Create a "fake" new tile on the position where you have dragged a tile over
				if(draggingTop) { lastFallDirection = GlobalVars.UP; }
				else if(draggingRight) { lastFallDirection = GlobalVars.RIGHT; }
				else if(draggingDown) { lastFallDirection = GlobalVars.DOWN; }
				else if(draggingLeft) { lastFallDirection = GlobalVars.LEFT; }
				
				// The drag direction becomes the refill direction that deleteAndCreateBlocks uses
				// while idle. The tile is placed 2 units lower in z than its cell so it draws
				// apart from the others.
				Vector3 position = new Vector3(gridPositions[posX, posY].x, gridPositions[posX, posY].y, gridPositions[posX, posY].z - 2);
				int realTileType = tileType;
				if(specialBombModeActive)			{ realTileType = GlobalVars.TILE_TYPE_BOMB_ANIM; }
				else if(specialStarModeActive)		{ realTileType = GlobalVars.TILE_TYPE_STAR_ANIM; }
				else if(specialLineModeActive)		{ realTileType = GlobalVars.TILE_TYPE_LINE_ANIM; }
				// createTile registers the tile in tiles and tileValues right away, so the board
				// already counts the third tile.
				GameObject tempTile = createTile(posX, posY, position, realTileType, false, position, GlobalVars.LEFT);
			
				//Add some extra effects and reset alphas
				tempTile.transform.Rotate(new Vector3(0, 0, Random.Range(-75,76)));
				tempTile.transform.localScale = new Vector3(3, 3, 3);
				tempTile.GetComponent<tk2dSprite>().color = GlobalVars.COLOR_TRANSPARENT_FULL;
				thirdTileX = posX;
				thirdTileY = posY;
			
				//LeanTweens for scaling and moving the new tile onComplete deleteAndCreate is triggered
				int direction = (horizontal == true) ? 1 : 0;
				LeanTween.rotateLocal(tempTile, new Vector3(0, 0, 0), timeAnimScale, new object[] { "useEstimatedTime", false, "ease", LeanTweenType.linear });
				// Only the scale tween reports completion. It passes the column, the row, 1 for
				// horizontal or 0 for vertical, and the tile type to thirdTileMoved.
				LeanTween.scale(tempTile, new Vector3(1, 1, 1), timeAnimScale, new object[] { "useEstimatedTime", false, "ease", LeanTweenType.easeInOutExpo, "onComplete", "thirdTileMoved", "onCompleteTarget", gameObject, "onCompleteParam", new int[]{posX, posY, direction, realTileType} });
				LeanTween.value(gameObject, "thirdTileUpdate", 0f, 1f, timeAnimAlpha, new object[] { "useEstimatedTime", false });
		}
		
		private void thirdTileMoved(int[] pos)
		{
				// Bomb: clears the 3 by 3 block around the cell, cut off at the edges. At column
				// 0, row 3 the block covers columns 0 to 1 and rows 2 to 4, which is six tiles,
				// scored as six times POINTS_ONE_TILE_SPECIAL_BOMB times the multipliers.
				if(pos[3] == GlobalVars.TILE_TYPE_BOMB_ANIM)
				{
						int startX = pos[0] > 0 ? pos[0] - 1: 0;
						int endX = pos[0] < tilesX - 1 ? pos[0] + 1: tilesX - 1;
						int startY = pos[1] > 0 ? pos[1]  - 1: 0;
						int endY = pos[1] < tilesY - 1 ? pos[1] + 1: tilesY - 1;
						
						int tilecounter = 0;
						for(int i = startY; i <= endY; i++)
						{
								for(int j = startX; j <= endX; j++)
								{
										deleteTiles[j, i] = tileValues[j, i];
										tiles[j, i].GetComponent<Tile>().deleteTile();
										fxTiles[j, i] = true;
										tilecounter++;
								}
						}
						// The bomb effect holds specialFxDone false for 0.25 s; after that
						// deleteAndCreateBlocks removes the marked tiles.
						createBombFX(pos[0], pos[1]);
						AudioController.Play("bomb");
						float points = GlobalVars.POINTS_ONE_TILE_SPECIAL_BOMB * tilecounter * scoreMultiplier * specialDoublePointsMultiplier;
						_scriptGameAreaMultiPlayer.increaseScore(player, points);
						createScoreText(pos[0], pos[1], "+" + points, 0);
				}
				else if(pos[3] == GlobalVars.TILE_TYPE_STAR_ANIM)
				{
						// Star: clears the cell, its two neighbours along the drag axis, and all
						// four diagonals out to the edges.
						int startX = pos[0];
						int startY = pos[1];
						
						deleteTiles[startX, startY] = tileValues[startX, startY];
						tiles[startX, startY].GetComponent<Tile>().deleteTile();
						fxTiles[startX, startY] = true;
						
						if(pos[2] == 1)
						{
								if(startX > 0)
								{
										deleteTiles[startX - 1, startY] = tileValues[startX - 1, startY];
										tiles[startX - 1, startY].GetComponent<Tile>().deleteTile();
										fxTiles[startX - 1, startY] = true;
								}
								if(startX < tilesX - 1)
								{
										deleteTiles[startX + 1, startY] = tileValues[startX + 1, startY];
										tiles[startX + 1, startY].GetComponent<Tile>().deleteTile();
										fxTiles[startX + 1, startY] = true;
								}
						}
						else
						{
								if(startY > 0)
								{
										deleteTiles[startX, startY - 1] = tileValues[startX, startY - 1];
										tiles[startX, startY - 1].GetComponent<Tile>().deleteTile();
										fxTiles[startX, startY - 1] = true;
								}
								if(startY < tilesY - 1)
								{
										deleteTiles[startX, startY + 1] = tileValues[startX, startY + 1];
										tiles[startX, startY + 1].GetComponent<Tile>().deleteTile();
										fxTiles[startX, startY + 1] = true;
								}
						}
					
						// The count starts at 3 for the centre and its two side cells, then adds
						// one per diagonal cell. At column 2, row 2 of 8 by 8, the diagonals add 2
						// up-left, 2 up-right, 5 down-right and 2 down-left, for a total of 14.
						int tilecounter = 3;
						bool tilesAreDone = false;
						int tempX = startX;
						int tempY = startY;
						while(!tilesAreDone)
						{
								tempX--;
								tempY--;
								if(tempX >= 0 && tempY >= 0)	
								{
										deleteTiles[tempX, tempY] = tileValues[tempX, tempY];
										tiles[tempX, tempY].GetComponent<Tile>().deleteTile();
										fxTiles[tempX, tempY] = true;
										tilecounter++;
								}
								else 
								{
										tilesAreDone = true;
								}
						}
						
						tilesAreDone = false;
						tempX = startX;
						tempY = startY;
						while(!tilesAreDone)
						{
								tempX++;
								tempY--;
								if(tempX < tilesX && tempY >= 0)	
								{								
										deleteTiles[tempX, tempY] = tileValues[tempX, tempY];
										tiles[tempX, tempY].GetComponent<Tile>().deleteTile();
										fxTiles[tempX, tempY] = true;
										tilecounter++;
								}
								else 
								{
										tilesAreDone = true;
								}
						}
						
						tilesAreDone = false;
						tempX = startX;
						tempY = startY;
						while(!tilesAreDone)
						{
								tempX++;
								tempY++;
								if(tempX < tilesX && tempY < tilesY)	
								{								
										deleteTiles[tempX, tempY] = tileValues[tempX, tempY];
										tiles[tempX, tempY].GetComponent<Tile>().deleteTile();
										fxTiles[tempX, tempY] = true;
										tilecounter++;
								}
								else 
								{
										tilesAreDone = true;
								}
						}
						
						tilesAreDone = false;
						tempX = startX;
						tempY = startY;
						while(!tilesAreDone)
						{
								tempX--;
								tempY++;
								if(tempX >= 0 && tempY < tilesY)
								{								
										deleteTiles[tempX, tempY] = tileValues[tempX, tempY];
										tiles[tempX, tempY].GetComponent<Tile>().deleteTile();
										fxTiles[tempX, tempY] = true;
										tilecounter++;
								}
								else 
								{
										tilesAreDone = true;
								}
						}
						
						createCrossFX(startX, startY);
						float points = GlobalVars.POINTS_ONE_TILE_SPECIAL_STAR * tilecounter * scoreMultiplier * specialDoublePointsMultiplier;
						_scriptGameAreaMultiPlayer.increaseScore(player, points);
						createScoreText(pos[0], pos[1], "+" + points, 0);
				}
				else if(pos[3] == GlobalVars.TILE_TYPE_LINE_ANIM)
				{
						// Line: a row drag clears the three full columns centred on the cell, and
						// a column drag the three full rows, with one line effect per column or
						// row.
						if(pos[2] == 1)
						{
								for(int j = pos[0] - 1; j < pos[0] + 2; j++)
								{
										for(int i = 0; i < tilesY; i++)
										{
												deleteTiles[j, i] = tileValues[j, i];
												tiles[j, i].GetComponent<Tile>().deleteTile();
												fxTiles[j, i] = true;
										}
								}
								
								createSpecialFX(pos[0] - 1, pos[1], GlobalVars.TILE_TYPE_LINE_ANIM, true, true, false, false);
								createSpecialFX(pos[0], pos[1], GlobalVars.TILE_TYPE_LINE_ANIM, true, true, false, false);
								createSpecialFX(pos[0] + 1, pos[1], GlobalVars.TILE_TYPE_LINE_ANIM, true, true, false, false);
						}
						else
						{
								for(int i = pos[1] - 1; i < pos[1] + 2; i++)
								{
										for(int j = 0; j < tilesX; j++)
										{
												deleteTiles[j, i] = tileValues[j, i];
												tiles[j, i].GetComponent<Tile>().deleteTile();
												fxTiles[j, i] = true;
										}
								}
								
								createSpecialFX(pos[0], pos[1] - 1, GlobalVars.TILE_TYPE_LINE_ANIM, false, false, true, true);
								createSpecialFX(pos[0], pos[1], GlobalVars.TILE_TYPE_LINE_ANIM, false, false, true, true);
								createSpecialFX(pos[0], pos[1] + 1, GlobalVars.TILE_TYPE_LINE_ANIM, false, false, true, true);
						}
					
						// The score uses a fixed count of 24 tiles, which is three full lines of 8
						// on the 8 by 8 grid.
						float points = GlobalVars.POINTS_ONE_TILE_SPECIAL_LINE * 24 * scoreMultiplier * specialDoublePointsMultiplier;
						_scriptGameAreaMultiPlayer.increaseScore(player, points);
						createScoreText(pos[0], pos[1], "+" + points, 0);
				}
				else if(specialTilesDone && hasMatches())
				{
						deleteAndCreateBlocks();
				}
				
				// deleteAndCreateBlocks, called just above, still sees the drag flags and refills
				// from the drag direction; the flags are cleared only after it.
				draggedTile = null;
				draggedTileScript = null;
				draggingDown = false;
				draggingLeft = false;
				draggingRight = false;
				draggingTop = false;
				thirdTileX = -1;
				thirdTileY = -1;	
				idle = true;
		}
		
		private void createMatch4Tile(int TileX, int TileY, bool horizontal)
		{
				// Holds deleteAndCreateBlocks back until combineMatchTiles has swapped the four
				// tiles for one special tile.
				specialTilesDone = false;
					
				//Place cube 1, 2  and 3 on top of cube 0
				if(horizontal)
				{
						// lastFallDirection becomes LEFT here, or UP for columns.
						// combineMatchTiles passes it to the new tile, and idle refills follow it.
						lastFallDirection = GlobalVars.LEFT;
						// Tiles 1 to 3 of the run slide onto tile 0, the leftmost or topmost cell.
						// Their pos values are set to that cell while they slide.
						for(int i = 1; i < 4; i++)
						{
							GameObject tile = tiles[TileX + i,TileY];
							Tile tileScript = tile.GetComponent<Tile>();
							tileScript.posX = TileX;
							tileScript.animateTile();	
							tileScript.fallDirection = GlobalVars.LEFT;
							tileScript.fallTarget = gridPositions[TileX, TileY];
							LeanTween.moveLocal(tile, gridPositions[TileX, TileY], timeAnimTileDrop, new object[] { "useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine });
						}
				}
				else
				{
						lastFallDirection = GlobalVars.UP;
						for(int i = 1; i < 4; i++)
						{
							GameObject tile = tiles[TileX,TileY + i];
							Tile tileScript = tile.GetComponent<Tile>();
							tileScript.posY = TileY;
							tileScript.animateTile();
							tileScript.fallDirection = GlobalVars.UP;
							tileScript.fallTarget = gridPositions[TileX, TileY];
							LeanTween.moveLocal(tile, gridPositions[TileX, TileY], timeAnimTileDrop, new object[] { "useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine });
						}
				}
				
				// 40 is the tile made from a match of four; createMatch5Tile makes 50 and
				// createMatch6Tile makes 60.
				StartCoroutine(combineMatchTiles(TileX, TileY, horizontal, 40));
		}
		
		private IEnumerator combineMatchTiles(int TileX, int TileY, bool horizontal, int tileType)
		{
				yield return new WaitForSeconds(timeAnimTileDrop);	
				
				AudioController.Play("makeMatchTile");
				// The anchor's delete mark is cleared because its tile is replaced here. The slid
				// tiles stay marked at their old cells and disappear in the next delete pass.
				deleteTiles[TileX, TileY] = 0;
				removeTileNEW(tiles[TileX,TileY], TileX, TileY, tileValues[TileX, TileY], true);
				tiles[TileX, TileY] = null;
				
				// The new special tile is created at rest; during gameplay createTile enables its
				// effect and plays the appear sound.
				createTile(TileX, TileY, gridPositions[TileX, TileY], tileType, false, gridPositions[TileX, TileY], lastFallDirection);
				currentSpecialTiles++;
				
				// specialTilesDone is set back before deleteAndCreateBlocks, which would otherwise
				// return without doing anything.
				specialTilesDone = true;
				deleteAndCreateBlocks();
		}
		
		private void createMatch5Tile(int TileX, int TileY, bool horizontal)
		{
				specialTilesDone = false;
				
				// The target is the run's middle cell, two steps from the start: column TileX + 2
				// for a row, or row TileY + 2 for a column. The other four tiles slide to it, with
				// their pos values shifted by their distance and direction.
				int tempPlus = TileX;
				int tempSecondPlus = TileY;
				
				if(horizontal)
				{
						tempPlus = TileX + 2;
				}
				else
				{
						tempSecondPlus = TileY + 2;
				}
					
				//Place cube 1, 3, 4  and 5 on top of cube 2, skip the middle on for obvious reasons
				if(horizontal)
				{
						for(int i = 0; i < 5; i++)
						{
						   	if(i != 2)
							{
								GameObject tile = tiles[TileX + i,tempSecondPlus];		
								Tile tileScript = tile.GetComponent<Tile>();
								switch(i)
								{
									case 0: tileScript.posX += 2; tileScript.fallDirection = GlobalVars.RIGHT; break;
									case 1: tileScript.posX++; tileScript.fallDirection = GlobalVars.RIGHT; break;
									case 3: tileScript.posX--; tileScript.fallDirection = GlobalVars.LEFT; break;
									case 4: tileScript.posX -= 2; tileScript.fallDirection = GlobalVars.LEFT; break;
								}
								
								tileScript.animateTile();
								tileScript.fallTarget = gridPositions[tempPlus, tempSecondPlus];
								LeanTween.moveLocal(tile, gridPositions[tempPlus, tempSecondPlus], timeAnimTileDrop, new object[] { "useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine });
							}
						  }
				}
				else
				{
						for(int i = 0; i < 5; i++)
						{
							if(i != 2)
							{
								GameObject tile = tiles[tempPlus,TileY + i];		
								Tile tileScript = tile.GetComponent<Tile>();
								switch(i)
								{
									case 0: tileScript.posY += 2; tileScript.fallDirection = GlobalVars.DOWN; break;
									case 1: tileScript.posY++; tileScript.fallDirection = GlobalVars.DOWN; break;
									case 3: tileScript.posY--; tileScript.fallDirection = GlobalVars.UP; break;
									case 4: tileScript.posY -= 2; tileScript.fallDirection = GlobalVars.UP; break;
								}
								
								tileScript.animateTile();
								tileScript.fallTarget = gridPositions[tempPlus, tempSecondPlus];
								LeanTween.moveLocal(tile, gridPositions[tempPlus, tempSecondPlus], timeAnimTileDrop, new object[] { "useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine });
							}
						}
				}
				
				StartCoroutine(combineMatchTiles(tempPlus, tempSecondPlus, horizontal, 50));
		}
		
		private void createMatch6Tile(int TileX, int TileY, bool horizontal, int matchLength)
		{
				specialTilesDone = false;
				
				// The target is the run's fourth cell, TileX + 3 or TileY + 3. Every other tile in
				// a run of 6 to 8 slides there: tiles before it move right or down, tiles after it
				// move left or up.
				int tempPlus = TileX;
				int tempSecondPlus = TileY;
				
				if(horizontal)
				{
						tempPlus = TileX + 3;
				}
				else
				{
						tempSecondPlus = TileY + 3;
				}
					
				//Place all other cubes on top of cube 3
				if(horizontal)
				{
						for(int i = 0; i < matchLength; i++)
						{
							if(i != 3)
							{
								GameObject tile = tiles[TileX + i,TileY];		
								Tile tileScript = tile.GetComponent<Tile>();
								switch(i)
								{
									case 0: tileScript.posX += 3; tileScript.fallDirection = GlobalVars.RIGHT; break;
									case 1: tileScript.posX += 2; tileScript.fallDirection = GlobalVars.RIGHT; break;
									case 2: tileScript.posX++; tileScript.fallDirection = GlobalVars.RIGHT; break;
									case 4: tileScript.posX--; tileScript.fallDirection = GlobalVars.LEFT; break;
									case 5: tileScript.posX -= 2; tileScript.fallDirection = GlobalVars.LEFT; break;
									case 6: tileScript.posX -= 3; tileScript.fallDirection = GlobalVars.LEFT; break;
									case 7: tileScript.posX -= 4; tileScript.fallDirection = GlobalVars.LEFT; break;
								}
								
								tileScript.animateTile();
								tileScript.fallTarget = gridPositions[tempPlus, TileY];
								LeanTween.moveLocal(tile, gridPositions[tempPlus, TileY], timeAnimTileDrop, new object[] { "useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine });
							}
						  }
				}
				else
				{
						for(int i = 0; i < matchLength; i++)
						{
							if(i != 3)
							{
								GameObject tile = tiles[tempPlus,TileY + i];		
								Tile tileScript = tile.GetComponent<Tile>();
								switch(i)
								{
									case 0: tileScript.posY += 3; tileScript.fallDirection = GlobalVars.DOWN; break;
									case 1: tileScript.posY += 2; tileScript.fallDirection = GlobalVars.DOWN; break;
									case 2: tileScript.posY++; tileScript.fallDirection = GlobalVars.DOWN; break;
									case 4: tileScript.posY--; tileScript.fallDirection = GlobalVars.UP; break;
									case 5: tileScript.posY -= 2; tileScript.fallDirection = GlobalVars.UP; break;
									case 6: tileScript.posY -= 3; tileScript.fallDirection = GlobalVars.UP; break;
									case 7: tileScript.posY -= 4; tileScript.fallDirection = GlobalVars.UP; break;
								}
								
								tileScript.animateTile();
								tileScript.fallTarget = gridPositions[tempPlus, tempSecondPlus];
								LeanTween.moveLocal(tile, gridPositions[tempPlus, tempSecondPlus], timeAnimTileDrop, new object[] { "useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine });
							}
						}
				}
				
				StartCoroutine(combineMatchTiles(tempPlus, tempSecondPlus, horizontal, 60));
		}
		
		//==================================================================================================================
		//==================================================================================================================
		//NEW TILE CREATOR AND DELETION CHECKS
		//==================================================================================================================
		//==================================================================================================================
		
		//Start function when 1 or more tiles have been removed
		public void deleteAndCreateBlocks()
		{
				// Removes every marked cell, shifts the remaining tiles into the gaps and spawns
				// new tiles from the far side, working per column or per row. It does nothing
				// while an effect or combine is pending; those callers run it again when they
				// finish. The direction is the active drag direction, or lastFallDirection while
				// idle.
				int tilesDown = 0;
				if(specialFxDone && specialTilesDone)
				{
					// Clearing tilesAlreadyChecked makes Update scan the refilled board again.
					tilesAlreadyChecked = false;
						//Check all the tiles from (0, 0) to (tilesY, tilesX) if they HAVE to be deleted, and place new ones
						if((idle && lastFallDirection == GlobalVars.DOWN) || draggingDown)
						{
							for(int j = 0; j < tilesX; j++)
							{
									tilesDown = 0;
									// Down: each column is scanned from bottom to top. tilesDown
									// counts the marked cells passed so far, and each unmarked
									// tile above them moves down that many rows.
									for(int i = tilesY - 1; i >= 0; i--)
									{							
											if(deleteTiles[j, i] > 0)		//If tiles has to be deleted
											{
													tilesDown++;
												
													// Passing false lets the cell's particles play if
													// the cell was flagged.
													removeTileNEW(tiles[j, i], j, i, tileValues[j, i], false);
													tiles[j, i] = null;
													tileValues[j, i] = -1;
													deleteTiles[j, i] = 0;	
											}
											else if(deleteTiles[j, i] == 0 && tilesDown > 0)		//Fall the found tile x amount of times down
											{
	
													GameObject tempTile = tiles[j, i];
	
													Tile ownTileScript = tempTile.GetComponent<Tile>();

													ownTileScript.posY += tilesDown;
													
													ownTileScript.animateTile();
													ownTileScript.fallDirection = GlobalVars.DOWN;
													ownTileScript.fallTarget = gridPositions[j, i + tilesDown];
													LeanTween.moveLocal(tempTile, gridPositions[j, i + tilesDown], timeAnimTileDrop, new object[] { "useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine });
													// The moved tile is written to its new cell. Its old
													// cell is overwritten afterwards by another moved
													// tile or a new one.
													tiles[j, i + tilesDown] = tempTile;
													tileValues[j, i + tilesDown] = ownTileScript.tileType;
											}											
									}
									
									//Create the tiles you need on the top, when falling down, for each tile you have fallen down;
									//New tiles come from above
									if(tilesDown > 0)
									{
											// New tiles spawn stacked above row 0 and fall into
											// the top rows. With two removed tiles, i = 1 spawns
											// one tile height above row 0 and falls to row 1, and
											// i = 2 spawns two heights above and falls to row 0.
											for(int i = 1; i <= tilesDown; i++)
											{
													Vector3 position = new Vector3(gridPositions[j, 0].x, gridPositions[j, 0].y + (i * tileSizeY), gridPositions[j, 0].z);
													createTile(j, tilesDown - i, position, GetRandomTile(), true, gridPositions[j, tilesDown - i], GlobalVars.DOWN);
											}
									}
							}
						}
						else if((idle && lastFallDirection == GlobalVars.UP) || draggingTop)
						{
							for(int j = 0; j < tilesX; j++)
							{
									tilesDown = 0;
									// Up: columns are scanned from top to bottom and the remaining
									// tiles move up; new tiles enter from below the bottom row.
									for(int i = 0; i < tilesY; i++)
									{
											if(deleteTiles[j, i] > 0)		//Tiles has to be deleted
											{
													tilesDown++;					
													
													removeTileNEW(tiles[j, i], j, i, tileValues[j, i], false);
													tiles[j, i] = null;
													tileValues[j, i] = -1;
													deleteTiles[j, i] = 0;	
											}
											else if(deleteTiles[j, i] == 0 && tilesDown > 0)		//Fall the found tile x amount of times down
											{
													GameObject tempTile = tiles[j, i];
	
													Tile ownTileScript = tempTile.GetComponent<Tile>();

													ownTileScript.posY -= tilesDown;
													
													ownTileScript.animateTile();
													ownTileScript.fallDirection = GlobalVars.UP;
													ownTileScript.fallTarget = gridPositions[j, i - tilesDown];
													LeanTween.moveLocal(tempTile, gridPositions[j, i - tilesDown], timeAnimTileDrop, new object[] { "useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine });
													tiles[j, (i - tilesDown)] = tempTile;
													tileValues[j, (i - tilesDown)] = ownTileScript.tileType;
											}											
									}
									
									//New tiles come from below
									if(tilesDown > 0)
									{
											for(int i = 1; i <= tilesDown; i++)
											{
													Vector3 position = new Vector3(gridPositions[j, (tilesY - 1)].x, gridPositions[j, (tilesY - 1)].y - (i * tileSizeY), gridPositions[j, (tilesY - 1)].z);
													createTile(j, (tilesY -1) - (tilesDown - i), position, GetRandomTile(), true, gridPositions[j, (tilesY - 1) - (tilesDown - i)], GlobalVars.UP);
											}
									}
							}
						}
						else if((idle && lastFallDirection == GlobalVars.RIGHT) || draggingRight)
						{
							for(int i = 0; i < tilesY; i++)
							{
									tilesDown = 0;
									// Right: rows are scanned from the right edge and the
									// remaining tiles move right; new tiles enter from left of
									// column 0.
									for(int j = tilesX - 1; j >= 0; j--)
									{
											if(deleteTiles[j, i] > 0)		//Tiles has to be deleted
											{
													tilesDown++;					
		
													removeTileNEW(tiles[j, i], j, i, tileValues[j, i], false);
													tiles[j, i] = null;
													tileValues[j, i] = -1;
													deleteTiles[j, i] = 0;	
											}
											else if(deleteTiles[j, i] == 0 && tilesDown > 0)		//Fall the found tile x amount of times down
											{
													GameObject tempTile = tiles[j, i];
	
													Tile ownTileScript = tempTile.GetComponent<Tile>();

													ownTileScript.posX += tilesDown;
													
													ownTileScript.animateTile();
													ownTileScript.fallDirection = GlobalVars.RIGHT;
													ownTileScript.fallTarget = gridPositions[j + tilesDown, i];
													LeanTween.moveLocal(tempTile, gridPositions[j + tilesDown, i], timeAnimTileDrop, new object[] { "useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine });
													tiles[j + tilesDown, i] = tempTile;
													tileValues[j + tilesDown, i] = ownTileScript.tileType;
											}											
									}
									
									//New tiles come from the left
									if(tilesDown > 0)
									{
											for(int j = 1; j <= tilesDown; j++)
											{
													Vector3 position = new Vector3(gridPositions[0, i].x - (j * tileSizeX), gridPositions[(0), i].y, gridPositions[0, i].z);
													createTile(tilesDown - j, i, position, GetRandomTile(), true, gridPositions[tilesDown - j, i], GlobalVars.RIGHT);
											}
									}
							}
						}
						else if((idle && lastFallDirection == GlobalVars.LEFT) || draggingLeft)
						{
							for(int i = 0; i < tilesY; i++)
							{
									tilesDown = 0;
									// Left: rows are scanned from column 0 and the remaining tiles
									// move left; new tiles enter from right of the last column.
									for(int j = 0; j < tilesX; j++)
									{
											if(deleteTiles[j, i] > 0)		//Tiles has to be deleted
											{
													tilesDown++;					
		
													removeTileNEW(tiles[j, i], j, i, tileValues[j, i], false);
													tiles[j, i] = null;
													tileValues[j, i] = -1;
													deleteTiles[j, i] = 0;	
											}
											else if(deleteTiles[j, i] == 0 && tilesDown > 0)		//Fall the found tile x amount of times down
											{
													GameObject tempTile = tiles[j, i];
	
													Tile ownTileScript = tempTile.GetComponent<Tile>();

													ownTileScript.posX -= tilesDown;
													
													ownTileScript.animateTile();
													ownTileScript.fallDirection = GlobalVars.LEFT;
													ownTileScript.fallTarget = gridPositions[j - tilesDown, i];
													LeanTween.moveLocal(tempTile, gridPositions[j - tilesDown, i], timeAnimTileDrop, new object[] { "useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine });
													tiles[j - tilesDown, i] = tempTile;
													tileValues[j - tilesDown, i] = ownTileScript.tileType;
											}											
									}
									
									//New tiles come from the right
									if(tilesDown > 0)
									{
											for(int j = 1; j <= tilesDown; j++)
											{
													Vector3 position = new Vector3(gridPositions[tilesX - 1, i].x + (j * tileSizeX), gridPositions[(0), i].y, gridPositions[0, i].z);
													createTile((tilesX - 1) - (tilesDown - j), i, position, GetRandomTile(), true, gridPositions[tilesX - 1 - (tilesDown - j), i], GlobalVars.LEFT);
											}
									}
							}
						}				
				}
		}

		//==================================================================================================================
		//==================================================================================================================
		//CREATING A TILE
		//==================================================================================================================
		//==================================================================================================================
		
		//This function pulls a new tile from the tilepool, adds it to the ingameMarbles object, 
		//determines its animation states and fall directions and the tile itself get its correct tilevalues
		private GameObject createTile (int posX, int posY, Vector3 position, int tileType, bool isAnimating, Vector3 fallTarget, int fallDirection)
		{
			GameObject newTile = null;
			
			// Takes a pooled object for the type and registers it in tiles and tileValues at once,
			// so callers do not set those arrays themselves.
			newTile = tilePoolScript.getTile(tileType); 
			Tile tileScript = newTile.GetComponent<Tile>();
			tiles[posX, posY] = newTile;
			tileValues[posX, posY] = tileType;
				
			newTile.transform.parent = ingameMarbles.transform;
			newTile.transform.localPosition = position;
			newTile.transform.localScale = new Vector3(1, 1, 1);
			
			newTile.GetComponent<BoxCollider>().enabled = true;
			tileScript.isDeleted = false;
			tileScript.player = player;
			tileScript.posX = posX;
			tileScript.posY = posY;
			// The tile's bounds run from one tile outside the grid's top-left corner to the grid's
			// bottom-right corner.
			tileScript.leftTopCorner = new Vector3((leftTopCorner.x - tileSizeX), (leftTopCorner.y + tileSizeY), leftTopCorner.z);
			tileScript.rightBottomCorner = rightBottomCorner;
			
			//Play sound depending on the special selected
			if(_scriptGameAreaMultiPlayer.gameState == global::GameAreaMultiPlayer.STATE_GAMEPLAY 
			|| _scriptGameAreaMultiPlayer.gameState == global::GameAreaMultiPlayer.STATE_ENDLESS) 
			{ 
				switch(tileType)
				{
					case GlobalVars.TILE_TYPE_SPECIAL_QUESTION_MARK: tileScript.enableFX(); AudioController.Play("special-appear"); break;
					case GlobalVars.TILE_TYPE_BONUS_SPECIAL_TILE: 	 tileScript.enableFX(); AudioController.Play("special-appear"); break;
					case 40: 			 tileScript.enableFX(); AudioController.Play("special-appear"); break;
					case 50: 			 tileScript.enableFX(); AudioController.Play("special-appear"); break;
					case 60: 			 tileScript.enableFX(); AudioController.Play("special-appear"); break;
				}
			}
			
			//Set animating variables instide the tile script
			tileScript.isAnimating = isAnimating;
			
			// An animated tile falls from position to fallTarget and calls doneAnimating on itself
			// when done; until then Update leaves it alone. A resting tile gets a zero target and
			// direction 0.
			if(isAnimating)
			{
					tileScript.animateTile();
					tileScript.fallTarget = fallTarget; 
					tileScript.fallDirection = fallDirection;				
					LeanTween.moveLocal(newTile, fallTarget, timeAnimTileDrop, new object[] { "useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine, "onComplete", "doneAnimating", "onCompleteTarget", newTile });
			}
			else
			{
					tileScript.fallTarget = new Vector3(0f, 0f, 0f);
					tileScript.fallDirection = 0;
			}
			
			return newTile;
		}

		//ReShuffle the board until a player has moves to make
		private void ReShuffle()
		{		
				// Clears every tile, builds a new random board without ready-made threes, and
				// drops it in from above.
				tilesAlreadyChecked = false;	
					
				StartCoroutine(showNotification(Localization.Localize("No more moves!")));
				
				// Clearing first lowers the bonus counts, so GetRandomTile counts the new board's
				// bonus tiles from there.
				deleteVisibleTiles();	
				
				// The whole marble group is raised 320 units here, then tweened back to y 0 at the
				// end of this method.
				ingameMarbles.transform.localPosition = new Vector3(0f, 320f, GlobalVars.COLLIDERMARBLE_Z);

				//Again, make a full new setup of tiles, based on the actual gridsize
				for(int i = 0; i < tilesY; i++)
				{
					for(int j = 0; j < tilesX; j++)
					{
							int tileType = GetRandomTile();
							// Cells whose row and column are both below 2 skip the check, since
							// they lack two cells to the left and two above. Other coloured tiles
							// are drawn again until they do not make three with the two cells to
							// the left or the two above. Bonus and special types are kept as
							// drawn.
							if(i > 1 || j > 1)
							{
									if(tileType < 20)
									{
											bool checkTile = false;										
											while(!checkTile)
											{
													if((j >= 2 && tileValues[j-2, i] == tileType  && tileValues[j-1,i] == tileType) 
													|| (i >= 2 && tileValues[j, i-2] == tileType && tileValues[j,i-1] == tileType))
													{	
															tileType = GetRandomTile();	
															checkTile = false;
													}
													else
													{
															checkTile = true;
													}
										   }
									}
							}
						Vector3 position = new Vector3(leftTopCorner.x + (j * tileSizeX), leftTopCorner.y - (i * tileSizeY), leftTopCorner.z);
						createTile(j, i, position, tileType, false, position, lastFallDirection);
						gridPositions[j, i] = position;
						deleteTiles[j, i] = 0;	
						fxTiles[j, i] = false;
					}
				}
				
				//Trigger FX for the special tiles
				for(int i = 0; i < tilesY; i++)
				{
						// Every bonus or special tile on the new board gets its effect and the
						// appear sound.
						for(int j = 0; j < tilesX; j++)
						{
								Tile tileSc = tiles[j, i].GetComponent<Tile>();
								switch(tileSc.tileType)
								{
										case GlobalVars.TILE_TYPE_SPECIAL_QUESTION_MARK: tileSc.enableFX(); AudioController.Play("special-appear"); break;
										case GlobalVars.TILE_TYPE_BONUS_SPECIAL_TILE: 	 tileSc.enableFX(); AudioController.Play("special-appear"); break;
										case 40: 			 tileSc.enableFX(); AudioController.Play("special-appear"); break;
										case 50: 			 tileSc.enableFX(); AudioController.Play("special-appear"); break;
										case 60: 			 tileSc.enableFX(); AudioController.Play("special-appear"); break;
								}
						}
				}
				
				//Tiles are placed and visible, but when being clicked on they do NOT response. The ready flag is triggered
				//as soon as the drop animation is completed
				LeanTween.moveLocal(ingameMarbles, new Vector3(0f, 0f, ingameMarbles.transform.localPosition.z), timeAnimBoardDrop, new object[] { "useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine, "onComplete", "reshuffleTilesAnimated", "onCompleteTarget", gameObject });
		}
		
		//==================================================================================================================
		//==================================================================================================================
		//CHECKING MATCHES AND CREATING SCORE TEXT WHEN THEY ARE FOUND, CHECKING FOR POSSIBLE MOVES
		//==================================================================================================================
		//==================================================================================================================
		
		public bool hasMatches()
		{
				// Scans rows first, then columns, for runs of three or more equal coloured values.
				// Each run found is marked in deleteTiles with its tiles' values, scored, and
				// given effects or a combine into a special tile. The marks keep later scans from
				// starting a run on a taken cell. Returns whether any run was found; the tiles are
				// removed later by deleteAndCreateBlocks.
				bool hasFoundMatch = false;
				int matchCount = 1, specialCount = 0;
				int maxX = -1, maxY = -1;
				bool foundMatch = false;
				bool found = false;
				float points = 0f;
				string scoreText = string.Empty;
				int specialType = -1;
				
				//x overlapping check
		        for(int j = 0; j < tilesY; j++){
		                for(int i = 0; i < tilesX; i++){
							specialType = tileValues[i, j];
							// Values of 20 and up are bonus or special tiles and do not start a
							// run.
							if(specialType < 20){							
								//Check horizontal
								if(deleteTiles[i,j] == 0 && i < (tilesX-2) && 
										AllEqual(tileValues[i,j],tileValues[i+1,j],tileValues[i+2,j]))
								{																
									//You found a match so mark it true!
									hasFoundMatch = true;
									matchCount = 3;
								
									//Check for other tiles to see how big the explosion will become						
									if (i+3 <= (tilesX - 1))
									{
										// The run extends right while the values match; a row of 8
										// equal tiles starting at column 0 gives matchCount 8.
										for (int k = i + 3; k < tilesX; k++)
										{
											if(tileValues[k, j] == specialType)
											{
												matchCount++;
											}
											else
											{
												break;
											}
										}
									}
									
									foundMatch = false;
									int correctTileX = 0;
									// maxX is the run's last column.
									maxX = i + matchCount - 1;
									for(int m = 0; m < matchCount; m++)
									{
										correctTileX = i + m;
										// Horizontal tiles are marked with their own values and
										// start their delete animation; the removal itself happens
										// later.
										deleteTiles[correctTileX,j] = tileValues[correctTileX,j];
										tiles[correctTileX, j].GetComponent<Tile>().deleteTile();		
										
										specialCount = 0;
										found = false;			
										// For each column of the horizontal run, the column is
										// scanned from top to bottom for the vertical run through
										// row j. Before row j, a different value resets the count.
										// From row j on, the run ends at the first different value
										// or at the bottom edge. A vertical run of three or more
										// makes an X, T or L shape.
										for(int k = 0; k < tilesY; k++)
										{
											if(k == j) found = true;
											
											if(tileValues[correctTileX, k] == specialType)
											{
												specialCount++;
												maxY = k;
											}
											else if(tileValues[correctTileX, k] != specialType && !found)
											{
												specialCount = 0;
												maxY = -1;
											}
										
											if(found)
											{
												if(tileValues[correctTileX, k] != specialType || k == (tilesY - 1))
												{
													//matchCount is lenght of horizontal match
													//specialcount is the amount of tiles in the vertical match
													if(specialCount >= 3)
													{
														foundMatch = true;
														
														// Shapes are told apart by where the crossing sits.
														// correctTileX can be inside or at an end of the
														// horizontal run, and row j can be inside the
														// vertical run, at its top (maxY - specialCount + 1)
														// or at its bottom (maxY).
														if(correctTileX > i && correctTileX < maxX
														&& maxY > j
														&& (maxY - specialCount + 1) < j)
														{
															// X shape: the effect clears the whole row and
															// column. matchCount + specialCount - 1 counts the
															// tiles in the cross, since the crossing tile is in
															// both runs, and any tiles beyond 5 earn the
															// extra-tile bonus. The last term pays for the rest
															// of the row and column: with runs of 3 and 3 on 8
															// by 8, that is 16 - 6 = 10 more tiles.
															points = (GlobalVars.POINTS_BONUS_X_SHAPE + (5 * GlobalVars.POINTS_ONE_TILE_BONUS_SHAPE) + ((matchCount + specialCount - 1 - 5) * GlobalVars.POINTS_EXTRA_TILE_BONUS_SHAPE) + ((tilesX + tilesY - matchCount - specialCount)*GlobalVars.POINTS_ONE_TILE)) * scoreMultiplier * specialDoublePointsMultiplier;
															_scriptGameAreaMultiPlayer.increaseScore(player, points);
															createSpecialFX(correctTileX, j, tileValues[correctTileX, j], true, true, true, true);
															scoreText = "X-BONUS\n+" + points;
															createSpecialScoreText(correctTileX, j, scoreText, GlobalVars.BONUSSHAPE_X);
														}
														else if(correctTileX > i && correctTileX < maxX
														&& maxY > j
														&& (maxY - specialCount + 1) == j)
														{
															// T shapes clear in three directions and L shapes in
															// two. Each adds POINTS_ONE_TILE for further cells,
															// worked out from the run lengths, j and the board
															// size, next to the same base and extra-tile terms.
															points = (GlobalVars.POINTS_BONUS_T_SHAPE + (5 * GlobalVars.POINTS_ONE_TILE_BONUS_SHAPE) + ((matchCount + specialCount - 1 - 5) * GlobalVars.POINTS_EXTRA_TILE_BONUS_SHAPE) + ((tilesX - matchCount)*GlobalVars.POINTS_ONE_TILE) + ((tilesY - j - specialCount)*GlobalVars.POINTS_ONE_TILE)) * scoreMultiplier * specialDoublePointsMultiplier;
															_scriptGameAreaMultiPlayer.increaseScore(player, points);
															createSpecialFX(correctTileX, j, tileValues[correctTileX, j], false, true, true, true);
															scoreText = "T-BONUS\n+" + points;
															createSpecialScoreText(correctTileX, j, scoreText, GlobalVars.BONUSSHAPE_T);
														}
														else if(correctTileX > i && correctTileX < maxX
														&& maxY == j)
														{
															points = (GlobalVars.POINTS_BONUS_T_SHAPE + (5 * GlobalVars.POINTS_ONE_TILE_BONUS_SHAPE) + ((matchCount + specialCount - 1 - 5) * GlobalVars.POINTS_EXTRA_TILE_BONUS_SHAPE) + ((tilesX - matchCount)*GlobalVars.POINTS_ONE_TILE) + ((tilesY - specialCount - (tilesY - 1 - j))*GlobalVars.POINTS_ONE_TILE)) * scoreMultiplier * specialDoublePointsMultiplier;
															_scriptGameAreaMultiPlayer.increaseScore(player, points);
															createSpecialFX(correctTileX, j, tileValues[correctTileX, j], true, false, true, true);
															scoreText = "T-BONUS\n+" + points;
															createSpecialScoreText(correctTileX, j, scoreText, GlobalVars.BONUSSHAPE_T);
														}
														else if(correctTileX == i 
														&& maxY > j
														&& (maxY - specialCount + 1) < j)
														{
															points = (GlobalVars.POINTS_BONUS_T_SHAPE + (5 * GlobalVars.POINTS_ONE_TILE_BONUS_SHAPE) + ((matchCount + specialCount - 1 - 5) * GlobalVars.POINTS_EXTRA_TILE_BONUS_SHAPE) + ((tilesX - matchCount - correctTileX)*GlobalVars.POINTS_ONE_TILE) + ((tilesY - specialCount)*GlobalVars.POINTS_ONE_TILE)) * scoreMultiplier * specialDoublePointsMultiplier;
															_scriptGameAreaMultiPlayer.increaseScore(player, points);
															createSpecialFX(correctTileX, j, tileValues[correctTileX, j], true, true, false, true);
															scoreText = "T-BONUS\n+" + points;
															createSpecialScoreText(correctTileX, j, scoreText, GlobalVars.BONUSSHAPE_T);
														}
														else if(correctTileX == maxX 
														&& maxY > j
														&& (maxY - specialCount + 1) < j)
														{
															points = (GlobalVars.POINTS_BONUS_T_SHAPE + (5 * GlobalVars.POINTS_ONE_TILE_BONUS_SHAPE) + ((matchCount + specialCount - 1 - 5) * GlobalVars.POINTS_EXTRA_TILE_BONUS_SHAPE) + ((maxX - matchCount + 1)*GlobalVars.POINTS_ONE_TILE) + ((tilesY - specialCount)*GlobalVars.POINTS_ONE_TILE)) * scoreMultiplier * specialDoublePointsMultiplier;
															_scriptGameAreaMultiPlayer.increaseScore(player, points);
															createSpecialFX(maxX, j, tileValues[maxX, j], true, true, true, false);
															scoreText = "T-BONUS\n+" + points;
															createSpecialScoreText(maxX, j, scoreText, GlobalVars.BONUSSHAPE_T);
														}
														else if(correctTileX == i 
														&& maxY == j)
														{
															points = (GlobalVars.POINTS_BONUS_L_SHAPE + (5 * GlobalVars.POINTS_ONE_TILE_BONUS_SHAPE) + ((matchCount + specialCount - 1 - 5) * GlobalVars.POINTS_EXTRA_TILE_BONUS_SHAPE) + ((tilesX - matchCount - correctTileX)*GlobalVars.POINTS_ONE_TILE) + ((tilesY - specialCount - (tilesY - 1 - j))*GlobalVars.POINTS_ONE_TILE)) * scoreMultiplier * specialDoublePointsMultiplier;
															_scriptGameAreaMultiPlayer.increaseScore(player, points);
															createSpecialFX(correctTileX, j, tileValues[correctTileX, j], true, false, false, true);
															scoreText = "L-BONUS\n+" + points;
															createSpecialScoreText(correctTileX, j, scoreText, GlobalVars.BONUSSHAPE_L);
														}
														else if(correctTileX == i 
														&& maxY > j
														&& (maxY - specialCount + 1) == j)
														{
															points = (GlobalVars.POINTS_BONUS_L_SHAPE + (5 * GlobalVars.POINTS_ONE_TILE_BONUS_SHAPE) + ((matchCount + specialCount - 1 - 5) * GlobalVars.POINTS_EXTRA_TILE_BONUS_SHAPE) + ((tilesX - matchCount - correctTileX)*GlobalVars.POINTS_ONE_TILE) + ((tilesY - specialCount - j)*GlobalVars.POINTS_ONE_TILE)) * scoreMultiplier * specialDoublePointsMultiplier;
															_scriptGameAreaMultiPlayer.increaseScore(player, points);
															createSpecialFX(correctTileX, j, tileValues[correctTileX, j], false, true, false, true);
															scoreText = "L-BONUS\n+" + points;
															createSpecialScoreText(correctTileX, j, scoreText, GlobalVars.BONUSSHAPE_L);
														}						
														else if(correctTileX == maxX 
														&& maxY == j)
														{
															points = (GlobalVars.POINTS_BONUS_L_SHAPE + (5 * GlobalVars.POINTS_ONE_TILE_BONUS_SHAPE) + ((matchCount + specialCount - 1 - 5) * GlobalVars.POINTS_EXTRA_TILE_BONUS_SHAPE) + ((maxX - matchCount + 1)*GlobalVars.POINTS_ONE_TILE) + ((tilesY - specialCount - (tilesY - 1 - j))*GlobalVars.POINTS_ONE_TILE)) * scoreMultiplier * specialDoublePointsMultiplier;
															_scriptGameAreaMultiPlayer.increaseScore(player, points);
															createSpecialFX(maxX, j, tileValues[maxX, j], true, false, true, false);	
															scoreText = "L-BONUS\n+" + points;
															createSpecialScoreText(maxX, j, scoreText, GlobalVars.BONUSSHAPE_L);
														}
														else if(correctTileX == maxX 
														&& maxY > j
														&& (maxY - specialCount + 1) == j)
														{
															points = (GlobalVars.POINTS_BONUS_L_SHAPE + (5 * GlobalVars.POINTS_ONE_TILE_BONUS_SHAPE) + ((matchCount + specialCount - 1 - 5) * GlobalVars.POINTS_EXTRA_TILE_BONUS_SHAPE) + ((maxX - matchCount + 1)*GlobalVars.POINTS_ONE_TILE) + ((maxY - specialCount + 1)*GlobalVars.POINTS_ONE_TILE)) * scoreMultiplier * specialDoublePointsMultiplier;
															_scriptGameAreaMultiPlayer.increaseScore(player, points);
															createSpecialFX(maxX, j, tileValues[maxX, j], false, true, true, false);
															scoreText = "L-BONUS\n+" + points;
															createSpecialScoreText(maxX, j, scoreText, GlobalVars.BONUSSHAPE_L);
														}														
														// The vertical run's tiles are marked too, counting
														// specialCount cells upward from maxY.
														for(int n = maxY; n > (maxY - specialCount); n--)
														{
															deleteTiles[correctTileX, n] = tileValues[correctTileX, n];
															tiles[correctTileX, n].GetComponent<Tile>().deleteTile();
														}		
														
													}
													// Reset before leaving the column scan so the next
													// column of the horizontal run starts clean.
													maxY = -1;
													specialCount = 0;
													break;
												}
											}
										}
									}
							
							
											
							// Runs without a crossing are paid by length. Four, five, and six or
							// more also start a combine into a 40, 50 or 60 tile; a run of three
							// plays the match3 sound.
							if(!foundMatch)
							{
										if(matchCount >= 6)
										{
												createMatch6Tile(i, j, true, matchCount);
												float Points = 0;
												
												switch(matchCount)
												{
													case 6: Points = GlobalVars.POINTS_MATCH_6 * scoreMultiplier * specialDoublePointsMultiplier; break;
													case 7: Points = GlobalVars.POINTS_MATCH_7 * scoreMultiplier * specialDoublePointsMultiplier; break;
													case 8: Points = GlobalVars.POINTS_MATCH_8 * scoreMultiplier * specialDoublePointsMultiplier; break;
												}
												
												_scriptGameAreaMultiPlayer.increaseScore(player, Points);
												createScoreText(i + 3, j, "+"+Points, specialType); 
												fxTiles[i, j] = true;
												fxTiles[i + 1, j] = true;
												fxTiles[i + 2, j] = true;
												fxTiles[i + 3, j] = true;
												fxTiles[i + 4, j] = true;
												fxTiles[i + 5, j] = true;
										}
										else if(matchCount == 5)
										{
												createMatch5Tile(i, j, true);		
												float Points = GlobalVars.POINTS_MATCH_5 * scoreMultiplier * specialDoublePointsMultiplier;
												_scriptGameAreaMultiPlayer.increaseScore(player, Points);
												createScoreText(i + 2, j, "+"+Points, specialType); 	
												fxTiles[i, j] = true;
												fxTiles[i + 1, j] = true;
												fxTiles[i + 2, j] = true;
												fxTiles[i + 3, j] = true;
												fxTiles[i + 4, j] = true;
										}
										else if(matchCount == 4)
										{									
												createMatch4Tile(i, j, true);
												float Points = GlobalVars.POINTS_MATCH_4 * scoreMultiplier * specialDoublePointsMultiplier;
												_scriptGameAreaMultiPlayer.increaseScore(player, Points);
												createScoreText(i + 1, j, "+"+Points, specialType); 
												fxTiles[i, j] = true;
												fxTiles[i + 1, j] = true;
												fxTiles[i + 2, j] = true;
												fxTiles[i + 3, j] = true;
												
										}
										else
										{
												//Play the sound effect
												AudioController.Play("match3");	
												float Points = GlobalVars.POINTS_MATCH_3 * scoreMultiplier * specialDoublePointsMultiplier;
												_scriptGameAreaMultiPlayer.increaseScore(player, Points);
												createScoreText(i + 1, j, "+"+Points, specialType); 
												fxTiles[i, j] = true;
												fxTiles[i + 1, j] = true;
												fxTiles[i + 2, j] = true;
										}
									}					
						}
						//---- END INDENT FOR TILETYPE < 20 IE SPECIALS
					}
		        }
		        }
				
				//y overlapping check
		        for(int j = 0; j < tilesY; j++){
		                for(int i = 0; i < tilesX; i++){
							specialType = tileValues[i, j];
							// The column pass mirrors the row pass without shape checks. A cell
							// already marked by a row shape does not start a vertical run.
							if(specialType < 20){	
								//Check vertical
								if(deleteTiles[i,j] == 0 && j < (tilesY - 2) &&
									AllEqual(tileValues[i,j],tileValues[i,j+1],tileValues[i,j+2]))
								{
									hasFoundMatch = true;
									matchCount = 3;
								
									//Check for other tiles to see how big the explosion will become						
									if (j + 3 <= (tilesY - 1))
									{
									  for (int k = j + 3; k < tilesY; k++)
									  {
											if(tileValues[i, k] == specialType)
											{
												matchCount++;
											}
											else
											{
												break;
											}
									   }
									}
								
									// In this pass the fx flags are set for the whole run before
									// its length is examined.
									for(int m = 0; m < matchCount; m++)
									{
										deleteTiles[i,j+m] = tileValues[i,j+m];	
										tiles[i, j+m].GetComponent<Tile>().deleteTile();
										fxTiles[i, j + m] = true;										
									}
							
									if(matchCount >= 6)
									{
											createMatch6Tile(i, j, false, matchCount);

											float Points = 0;
											
											switch(matchCount)
											{
												case 6: Points = GlobalVars.POINTS_MATCH_6 * scoreMultiplier * specialDoublePointsMultiplier; break;
												case 7: Points = GlobalVars.POINTS_MATCH_7 * scoreMultiplier * specialDoublePointsMultiplier; break;
												case 8: Points = GlobalVars.POINTS_MATCH_8 * scoreMultiplier * specialDoublePointsMultiplier; break;
											}
											
											_scriptGameAreaMultiPlayer.increaseScore(player, Points);
											createScoreText(i, j + 3, "+"+Points, specialType); 
									}
									else if(matchCount == 5)
									{								
											createMatch5Tile(i, j, false);		
											float Points = GlobalVars.POINTS_MATCH_5 * scoreMultiplier * specialDoublePointsMultiplier;
											_scriptGameAreaMultiPlayer.increaseScore(player, Points);
											createScoreText(i, j + 2, "+"+Points, specialType); 		
									}
									else if(matchCount == 4)
									{				
											createMatch4Tile(i, j, false);
											float Points = GlobalVars.POINTS_MATCH_4 * scoreMultiplier * specialDoublePointsMultiplier;
											_scriptGameAreaMultiPlayer.increaseScore(player, Points);
											createScoreText(i, j + 1, "+"+Points, specialType); 
									}
									else
									{
											//Play the sound effect
											AudioController.Play("match3");	
											float Points = GlobalVars.POINTS_MATCH_3 * scoreMultiplier * specialDoublePointsMultiplier;
											_scriptGameAreaMultiPlayer.increaseScore(player, Points);
											createScoreText(i, j + 1, "+"+Points, specialType); 
									}
								}
							}
						}
		        }				
				
				return hasFoundMatch;
		}
		
		//Create a score text
		private void createScoreText(int posX, int posY, string scoreText, int tileValue) 
		{	
				// Score text sits over the cell, shifted right by deviceOffset, and rises half a
				// tile before animScoreTextDone returns it to the pool. If the pool is empty, no
				// text appears, but the caller has already added the score.
				Vector3 position = new Vector3(deviceOffset + gridPositions[posX, posY].x, gridPositions[posX, posY].y, gridPositions[posX, posY].z);
				int freeTxt = GetAvailableScoreText(false);
				if(freeTxt > -1)
				{
					UILabel lScore = (UILabel)scoretextObjects[freeTxt].transform.Find("Label").GetComponent<UILabel>();
					lScore.text = scoreText;
					// A tileValue of 0 keeps the full colour and 1 to 7 use the matching tile
					// colour; any other value leaves the label's colour unchanged.
					switch(tileValue)
					{
					case 0: lScore.color = GlobalVars.COLOR_FULL; break;
					case 1: lScore.color = GlobalVars.COLOR_TILE_1; break;
					case 2: lScore.color = GlobalVars.COLOR_TILE_2; break;
					case 3: lScore.color = GlobalVars.COLOR_TILE_3; break;
					case 4: lScore.color = GlobalVars.COLOR_TILE_4; break;
					case 5: lScore.color = GlobalVars.COLOR_TILE_5; break;
					case 6: lScore.color = GlobalVars.COLOR_TILE_6; break;
					case 7: lScore.color = GlobalVars.COLOR_TILE_7; break;
					}
					
					scoretextObjects[freeTxt].transform.localPosition = position;
					NGUITools.SetActive(scoretextObjects[freeTxt], true);
					LeanTween.moveLocal(scoretextObjects[freeTxt], new Vector3(position.x, position.y + tileSizeY * 0.5f, position.z), timeAnimScoreText, new object[] { "useEstimatedTime", false, "ease", LeanTweenType.easeInBack, "onComplete", "animScoreTextDone", "onCompleteTarget", gameObject, "onCompleteParam", freeTxt });
				}
		}
		
		/// <summary>
		/// Bonus texts use the separate bonus pool and rise a full tile height.
		/// </summary>
		private void createSpecialScoreText(int posX, int posY, string scoreText, int shape)
		{	
				Vector3 position = new Vector3(deviceOffset + gridPositions[posX, posY].x, gridPositions[posX, posY].y, gridPositions[posX, posY].z);
				int freeTxt = GetAvailableScoreText(true);
				if(freeTxt > -1)
				{
					UILabel lScore = (UILabel)scoretextBonusObjects[freeTxt].transform.Find("Label").GetComponent<UILabel>();
					lScore.text = scoreText;
					scoretextBonusObjects[freeTxt].transform.localPosition = position;
					NGUITools.SetActive(scoretextBonusObjects[freeTxt], true);
					LeanTween.moveLocal(scoretextBonusObjects[freeTxt], new Vector3(position.x, position.y + 1f * tileSizeY, position.z), timeAnimScoreText, new object[] { "useEstimatedTime", false, "ease", LeanTweenType.easeInBack, "onComplete", "animScoreTextBonusDone", "onCompleteTarget", gameObject, "onCompleteParam", freeTxt });
				}
		}
		
		//When two tiles are connected, the user can make moves, otherwise the user has no moves, just used once after each shuffle
		public bool canMakeMoves()
		{
			// Returns true as soon as two neighbours in a row or in a column share a value,
			// because under the drag rule such a pair plus a dragged tile makes three. val is
			// reset to -1 at each new row or column so no pair is counted across the wrap.
			int val = -1;
			for(int j = 0; j < tilesY; j++)
			{
				for(int i = 0; i < tilesX; i++)
				{
					int tileType = tileValues[i, j];
					if(val != -1 && val == tileType)
					{
						return true;
					}
				
					val = tileType;
				}
				val = -1;
			}
			
			val = -1;
		    for(int i = 0; i < tilesX; i++){	
		        for(int j = 0; j < tilesY; j++){
					int tileType = tileValues[i, j];
					if(val != -1 && val == tileType)
					{
							return true;
					}
					val = tileType;
				} 
				val = -1;
		    }
			return false;
		}

		//==================================================================================================================
		//==================================================================================================================
		//BONUS LOGIC
		//==================================================================================================================
		//==================================================================================================================
		
		//Get a bonus tile?
		private int GetRandomTile()
		{
				// With bonus marbles on and the game in gameplay, intro or endless state,
				// RandomNumber over tileProbabilities picks a coloured tile, a question mark or a
				// bonus special tile. Coloured tiles range from 1 to TILE_COLOR_AMOUNT, because
				// the integer Random.Range excludes its upper bound.
				int thisTileType = 0;
				
				//Bonus marbles only active in gameplay or when blocks are shuffled
				if(_scriptGameAreaMultiPlayer.bonusMarblesActive)
				{
						if(_scriptGameAreaMultiPlayer.gameState == global::GameAreaMultiPlayer.STATE_GAMEPLAY
						|| _scriptGameAreaMultiPlayer.gameState == global::GameAreaMultiPlayer.STATE_INTRO
						|| _scriptGameAreaMultiPlayer.gameState == global::GameAreaMultiPlayer.STATE_ENDLESS)
						{
								switch(RandomNumber(tileProbabilities))
								{
									case 0: thisTileType = Random.Range(1, GlobalVars.TILE_COLOR_AMOUNT + 1); break;
									case 1: thisTileType = GlobalVars.TILE_TYPE_SPECIAL_QUESTION_MARK; break;
									case 2: thisTileType = GlobalVars.TILE_TYPE_BONUS_SPECIAL_TILE; break;
								}
								
								//Overspawn on a question mark or wild speelje is disabled		
								if(thisTileType == GlobalVars.TILE_TYPE_SPECIAL_QUESTION_MARK || thisTileType == GlobalVars.TILE_TYPE_BONUS_SPECIAL_TILE)
								{
										// Once maxBonusTiles (5) bonus tiles are counted, a drawn
										// bonus becomes a coloured tile. Otherwise the count rises
										// now, when the type is drawn.
										if(currentBonusTiles >= maxBonusTiles)
										{
												thisTileType = Random.Range(1, GlobalVars.TILE_COLOR_AMOUNT + 1);
										}
										else
										{
												currentBonusTiles++;
										}
								}
						}
						else if(_scriptGameAreaMultiPlayer.gameState == 3)
						{
								thisTileType = Random.Range(1, GlobalVars.TILE_COLOR_AMOUNT + 1);
						}
				}
				else
				{
					thisTileType = Random.Range(1, GlobalVars.TILE_COLOR_AMOUNT + 1);
				}
				
				return thisTileType;
		}
		
		//==================================================================================================================
		//==================================================================================================================
		//CLIKC EVENTS FOR ONE TILE, CACHT ON OTHER PLAYERS ALSO
		//==================================================================================================================
		//==================================================================================================================
		
		//Collider click on desktop
		public GameObject GetClickedGameObject()
		{
		    RaycastHit hit;
            // Casts a ray from this player's camera through the mouse position against
            // hitLayerMask only, and returns the hit object or null.
            Ray thisRay = cameraPlayer.ScreenPointToRay(Input.mousePosition);
	        if (Physics.Raycast(thisRay, out hit, Mathf.Infinity, hitLayerMask)) {
	            return hit.transform.gameObject;
	        }
	        return null;
		}
		
		//Collider click on device
		public GameObject GetTouchedGameObject(Touch finger)
		{
		    RaycastHit hit;
            // Same as GetClickedGameObject, but the ray goes through the touch position, so each
            // player's own camera decides what was hit.
            Ray thisRay = cameraPlayer.ScreenPointToRay(finger.position);
	        if (Physics.Raycast(thisRay, out hit, Mathf.Infinity, hitLayerMask)) {
	            return hit.transform.gameObject;
	        }
	        return null;
		}		
		
		//==================================================================================================================
		//==================================================================================================================
		//SOME ICON HANDLING ON SPECIAL MODES
		//==================================================================================================================
		//==================================================================================================================
		
		private void activateSpecialMode(int mode)
		{
				//Get correct icon based on activated mode, NOT DEACTIVATED YET
				int iconIndex = getIngameSpecialModeIndex(mode);
				// An icon slot already linked to the mode is shown again; otherwise an available
				// icon is requested and given the sprite that matches the mode.
				if(iconIndex == -1)
				{
						//icon has not yet been activated, select the icon already  showed once and make it visible now permanently
						GameObject icon = getAvailableIngameSpecialmodeIcon(mode);
						if(icon != null)
						{
								switch(mode)
								{
										case GlobalVars.SPECIAL_ICON_BOMB: 			icon.GetComponent<UISprite>().spriteName = "ingame-icon-40"; break;
										case GlobalVars.SPECIAL_ICON_STAR: 			icon.GetComponent<UISprite>().spriteName = "ingame-icon-50"; break;
										case GlobalVars.SPECIAL_ICON_LINE: 			icon.GetComponent<UISprite>().spriteName = "ingame-icon-60"; break;
										case GlobalVars.SPECIAL_ICON_DOUBLEPOINTS: 	icon.GetComponent<UISprite>().spriteName = "ingame-icon-double"; break;
								}
								icon.SetActive(true);
						}
				}
				else
				{
						//icon HAS already been activated, turn it back on permanentaly
						GameObject icon = ingameSpecialModeIcons[iconIndex];
						icon.SetActive(true);
				}
		}
		
		private void deactivateSpecialMode(int mode)
		{
		}
		
		//Return the icon based on the current mode.
		private int getIngameSpecialModeIndex(int mode)
		{
				// Linear search over the slot table; -1 means no slot is linked to the mode.
				for(int i = 0; i < ingameSpecialModeIconIndexes.Length; i++)
				{
						if(ingameSpecialModeIconIndexes[i] == mode)
						{
								return i;
						}
				}
				return -1;
		}
		
		//No icon is available for a mode
		private GameObject getAvailableIngameSpecialmodeIcon(int mode)
		{
				return null;
		}
		
		//==================================================================================================================
		//==================================================================================================================
		//GETTING SCORE TEXTS FROM THE POOL
		//==================================================================================================================
		//==================================================================================================================
		
		//Both functions return an avaible score text object based on whether its from the bonus pool or not
		private int GetAvailableScoreText(bool bonus)
		{
			// Returns the first free slot and marks it taken in the same step, so two texts
			// started in one frame get different slots. Returns -1 when every slot is busy.
			if(bonus)
			{
				 for(int i = 0; i < amountScoretextBonusObjects; i++)
				 {
						if(scoretextBonusIndexes[i])
						{
								scoretextBonusIndexes[i] = false;
								return i;
						}
				}
			}
			else
			{
				for(int i = 0; i < amountScoretextObjects; i++)
				{
					 	if(scoretextIndexes[i])
					 	{
					 			scoretextIndexes[i] = false;
					 			return i;
					 	}
				}
			}
			return -1;
		}
		
		//Update in animated state is always executed
		private void animScoreTextDone(int index)
		{
				// Tween completion callback: clears the text and colour, hides the object and
				// frees its slot for reuse.
				UILabel lScore = (UILabel)scoretextObjects[index].transform.Find("Label").GetComponent<UILabel>();
				lScore.text = string.Empty;
				lScore.color = GlobalVars.COLOR_FULL;
				NGUITools.SetActive(scoretextObjects[index], false);
				scoretextIndexes[index] = true;
		}
		
		private void animScoreTextBonusDone(int index)
		{
				// Same as animScoreTextDone for the bonus pool; bonus labels keep their colour.
				UILabel lScore = (UILabel)scoretextBonusObjects[index].transform.Find("Label").GetComponent<UILabel>();
				lScore.text = string.Empty;
				NGUITools.SetActive(scoretextBonusObjects[index], false);
				scoretextBonusIndexes[index] = true;
		}
		
		private void animGemTextDone(GameObject gem)
		{
				gem.transform.parent = null;
				gem.SetActive(false);
		}
		
		//==================================================================================================================
		//==================================================================================================================
		//CREATING SOME tk2d PARTICLE EFFECTS
		//==================================================================================================================
		//==================================================================================================================

		private GameObject createTileParticle(Vector3 position)
		{
			// Creates one particle object under effectTileParticleGroup at a local position; Start
			// calls it once per cell.
			GameObject particle = Instantiate(effectTileParticle) as GameObject;
			particle.transform.parent = effectTileParticleGroup.transform;
			particle.transform.localPosition = position;
			return particle;
		}
		
		private void createBombFX(int posX, int posY)
		{
				// Clearing specialFxDone makes deleteAndCreateBlocks wait; waitForSpecialFX sets
				// it back after 0.25 s and runs the deletion.
				specialFxDone = false;
				GameObject particles = CFX_SpawnSystem.GetNextObject(fxBomb, false);
				particles.transform.parent = thisPlayerArea.transform;
				// Effects are parented to the player area, so the ingameMarbles offset is added to
				// the grid position. They sit 3 units below COLLIDERMARBLE_Z in z.
				particles.transform.localPosition = new Vector3(gridPositions[posX, posY].x + ingameMarblesOffsetX, gridPositions[posX, posY].y + ingameMarblesOffsetY, GlobalVars.COLLIDERMARBLE_Z - 3f);
				particles.SetActive(true);
				
				StartCoroutine(waitForSpecialFX(0.25f));
		}
		
		private void createCrossFX(int posX, int posY)
		{
				specialFxDone = false;
				// Four copies of the turquoise shape are aimed at 45, 135, 225 and 315 degrees,
				// the four diagonals the star clears.
				GameObject particle01 = CFX_SpawnSystem.GetNextObject(fxSpecialShapeTurquise, false);
				GameObject particle02 = CFX_SpawnSystem.GetNextObject(fxSpecialShapeTurquise, false);
				GameObject particle03 = CFX_SpawnSystem.GetNextObject(fxSpecialShapeTurquise, false);
				GameObject particle04 = CFX_SpawnSystem.GetNextObject(fxSpecialShapeTurquise, false);
				
				particle01.transform.parent = thisPlayerArea.transform;
				particle01.transform.localPosition = new Vector3(gridPositions[posX, posY].x + ingameMarblesOffsetX, gridPositions[posX, posY].y + ingameMarblesOffsetY, GlobalVars.COLLIDERMARBLE_Z - 3f);
				Quaternion quat1 = Quaternion.identity;
				quat1.eulerAngles = new Vector3(45,90,0);
				particle01.transform.localRotation = quat1;
		
				particle02.transform.parent = thisPlayerArea.transform;
				particle02.transform.localPosition = new Vector3(gridPositions[posX, posY].x + ingameMarblesOffsetX, gridPositions[posX, posY].y + ingameMarblesOffsetY, GlobalVars.COLLIDERMARBLE_Z - 3f);
				Quaternion quat2 = Quaternion.identity;
				quat2.eulerAngles = new Vector3(135,90,0);
				particle02.transform.rotation = quat2;
				
				particle03.transform.parent = thisPlayerArea.transform;
				particle03.transform.localPosition = new Vector3(gridPositions[posX, posY].x + ingameMarblesOffsetX, gridPositions[posX, posY].y + ingameMarblesOffsetY, GlobalVars.COLLIDERMARBLE_Z - 3f);
				Quaternion quat3 = Quaternion.identity;
				quat3.eulerAngles = new Vector3(225,90,0);
				particle03.transform.rotation = quat3;
				
				particle04.transform.parent = thisPlayerArea.transform;
				particle04.transform.localPosition = new Vector3(gridPositions[posX, posY].x + ingameMarblesOffsetX, gridPositions[posX, posY].y + ingameMarblesOffsetY, GlobalVars.COLLIDERMARBLE_Z - 3f);
				Quaternion quat4 = Quaternion.identity;
				quat4.eulerAngles = new Vector3(315,90,0);
				particle04.transform.rotation = quat4;
				
				particle01.SetActive(true);
				particle02.SetActive(true);
				particle03.SetActive(true);
				particle04.SetActive(true);
					
				AudioController.Play("bonusWoosh");
				StartCoroutine(waitForSpecialFX(0.25f));
		}
		
		//Tact exactly the time the animation needs for playing a proper match up directive (up, down, left, right)
		private IEnumerator waitForSpecialFX(float _time)
		{
				// Effects can overlap; each one sets the flag and calls deleteAndCreateBlocks when
				// its own wait ends.
				yield return new WaitForSeconds(_time);
				specialFxDone = true;
				deleteAndCreateBlocks();
		}
		
		//Activate a special FX
		private void createSpecialFX(int posX, int posY, int tileValue, bool up = false, bool down = false, bool left = false, bool right = false)
		{
				// Plays a line effect from a cell and marks every cell from it to the board edge
				// in each chosen direction. Up and down follow the column, left and right the row.
				specialFxDone = false;
				
				GameObject specialShape = null;	

				// Tile values 1 to 7 and 61 each select an effect colour.
				switch(tileValue)
				{
				case 1: specialShape = fxSpecialShapeYellow; break;
				case 2: specialShape = fxSpecialShapeRed; break;
				case 3: specialShape = fxSpecialShapeGrey; break;
				case 4: specialShape = fxSpecialShapeOrange; break;
				case 5: specialShape = fxSpecialShapeBlue; break;
				case 6: specialShape = fxSpecialShapePurple; break;
				case 7: specialShape = fxSpecialShapeGreen; break;
				case 61: specialShape = fxSpecialShapePink; break;
				}
				
				
				//up
				if(up)
				{
						GameObject particle01 = CFX_SpawnSystem.GetNextObject(specialShape, true);
						particle01.transform.parent = thisPlayerArea.transform;
						particle01.transform.localPosition = new Vector3(gridPositions[posX, posY].x + ingameMarblesOffsetX, gridPositions[posX, posY].y + ingameMarblesOffsetY, GlobalVars.COLLIDERMARBLE_Z - 3f);
						Quaternion quat1 = Quaternion.identity;
						quat1.eulerAngles = new Vector3(90, 90, 0);	
						particle01.transform.localRotation = quat1;
						
						// Up runs from posY to row 0, since row 0 is the top row.
						for(int i = posY; i >= 0; i--)
						{
							deleteTiles[posX, i] = tileValues[posX, i];
							tiles[posX, i].GetComponent<Tile>().deleteTile();
						}
				}
				//down
				if(down)
				{
						GameObject particle02 = CFX_SpawnSystem.GetNextObject(specialShape, true);
						particle02.transform.parent = thisPlayerArea.transform;
						particle02.transform.localPosition = new Vector3(gridPositions[posX, posY].x + ingameMarblesOffsetX, gridPositions[posX, posY].y + ingameMarblesOffsetY, GlobalVars.COLLIDERMARBLE_Z - 3f);
						Quaternion quat2 = Quaternion.identity;
						quat2.eulerAngles = new Vector3(270, 90, 0);
						particle02.transform.localRotation = quat2;
						
						for(int i = posY; i < tilesY; i++)
						{
							deleteTiles[posX, i] = tileValues[posX, i];
							tiles[posX, i].GetComponent<Tile>().deleteTile();
						}
				}
				//left
				if(left)
				{
						GameObject particle03 = CFX_SpawnSystem.GetNextObject(specialShape, true);
						particle03.transform.parent = thisPlayerArea.transform;
						particle03.transform.localPosition = new Vector3(gridPositions[posX, posY].x + ingameMarblesOffsetX, gridPositions[posX, posY].y + ingameMarblesOffsetY, GlobalVars.COLLIDERMARBLE_Z - 3f);
						Quaternion quat3 = Quaternion.identity;
						quat3.eulerAngles = new Vector3(0, 90, 0);
						particle03.transform.localRotation = quat3;
						
						for(int i = posX; i >= 0; i--)
						{
							deleteTiles[i, posY] = tileValues[i, posY];
							tiles[i, posY].GetComponent<Tile>().deleteTile();
						}
				}
				//right
				if(right)
				{
						GameObject particle04 = CFX_SpawnSystem.GetNextObject(specialShape, true);
						particle04.transform.parent = thisPlayerArea.transform;
						particle04.transform.localPosition = new Vector3(gridPositions[posX, posY].x + ingameMarblesOffsetX, gridPositions[posX, posY].y + ingameMarblesOffsetY, GlobalVars.COLLIDERMARBLE_Z - 3f);
						Quaternion quat4 = Quaternion.identity;
						quat4.eulerAngles = new Vector3(180, 90, 0);
						particle04.transform.localRotation = quat4;
						
						for(int i = posX; i < tilesX; i++)
						{
							deleteTiles[i, posY] = tileValues[i, posY];
							tiles[i, posY].GetComponent<Tile>().deleteTile();
						}
				}
					
				AudioController.Play("bonusWoosh");
				StartCoroutine(waitForSpecialFX(0.25f));
		}

		//When a tile is removed, we use a simple tk2d particle to simulate the "explosion"
		private void showTileParticles(int posX, int posY)
		{
				// Replays the cell's prebuilt particle system instead of creating a new one.
				tileParticles[posX, posY].GetComponent<ParticleSystem>().Play();
		}
		
		//==================================================================================================================
		//==================================================================================================================
		//IN-GAME NOTIFICATIONS
		//==================================================================================================================
		//==================================================================================================================
		
		
		//Show an in-game notification with a text
		public IEnumerator showNotification(string message)
		{
			// Only one notification plays at a time; a call made while one is showing does not
			// change the label.
			if(!notificationActive) 
			{
				notificationActive = true;

				labelNotificationText.text = message;

				AudioController.Play("swoosh");
				// The clip is chosen by seat: a separate clip for player 2 of two, one clip per
				// player for three or four players, and a default clip otherwise.
				if(_scriptGameAreaMultiPlayer.players == 2 && player == 2) 
				{ 
					ActiveAnimation.Play(labelNotification.animation, "animMultiplayerNotificationUpside", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward); 
				}
				else if (_scriptGameAreaMultiPlayer.players >= 3)
				{
					switch(player)
					{
						case 1: ActiveAnimation.Play(labelNotification.animation, "animMultiplayerNotificationP4_1", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward); break;
						case 2: ActiveAnimation.Play(labelNotification.animation, "animMultiplayerNotificationP4_2", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward); break;
						case 3: ActiveAnimation.Play(labelNotification.animation, "animMultiplayerNotificationP4_3", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward); break;
						case 4: ActiveAnimation.Play(labelNotification.animation, "animMultiplayerNotificationP4_4", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward); break;
					}
				}
				else
				{
					ActiveAnimation.Play(labelNotification.animation, "animMultiplayerNotification", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
				}
				
				// Waits for the clip's length before another notification may start.
				yield return new WaitForSeconds(labelNotification.animation.clip.length);
				notificationActive = false;
			}
			yield return new WaitForSeconds(0.01F);
			notificationActive = false;
		}
		
		//==================================================================================================================
		//==================================================================================================================
		//ARRAY LOGIC HANDLING
		//==================================================================================================================
		//==================================================================================================================
		
		//Match3 checker to see if all tiles in a row are actually the same type
		public bool AllEqual<T>(params T[] values)
		{
    		// An empty or missing list counts as all equal. Each value is compared with the first
    		// through Equals; hasMatches passes three ints.
    		if(values == null || values.Length == 0)
        		return true;

    		return values.All((v) => v.Equals(values[0]));
		}
		
		//Triggers how tile chance will happen, standard, specials or bonus tiles
		int RandomNumber(float[] probabilityValues) {

 		   // Weighted pick: Random.value times the sum of the weights is walked through the
 		   // weights, subtracting each one until the remainder falls inside one. With {0.98, 0.01,
 		   // 0.01} and a draw of 0.985, index 0 is passed over (0.985 is not below 0.98), 0.005
 		   // remains, and index 1 is returned.
 		   float totalValue = 0f;
 		   for (int i = 0; i < probabilityValues.Length; i++) {
 		       totalValue += probabilityValues[i];
 		   }
 		   float percent = (Random.value * totalValue);
 		   for (int i = 0; i < probabilityValues.Length; i++) {
 		       if (percent < probabilityValues[i]) {
 		           return i;
 		       } else {
 		           percent -= probabilityValues[i];
 		       }
 		   }
 		   // The last index covers a draw equal to the full sum, since Random.value can return 1.
 		   return probabilityValues.Length - 1;
		}
		
		//Suggest a new mode (blink two same tiles a bit)
		private void suggestMove()
		{
				// Finds the first pair of equal neighbours, rows first and then columns, and
				// blinks one tile of it. Tiles in column 0 or row 0 cannot be dragged, so when the
				// pair starts there the hint moves to the pair's second tile.
				suggestedTileX = -1;
				suggestedTileY = -1;
				bool foundSuggestion = false;
				for(int j = 0; j < tilesY; j++){
						for(int i = 0; i < tilesX; i++){
							//Check horizontal first, thats always more common
								if(deleteTiles[i, j] == 0 && i < (tilesX - 1) && tileValues[i, j] == tileValues[i+1, j])
								{	
										suggestedTileX = i;
										suggestedTileY = j;
										if(i == 0)
										{
												suggestedTileX++;
										}
										foundSuggestion = true;
										break;
								}
								if(foundSuggestion) break;
						}
						if(foundSuggestion) break;
				}
						
				//y overlapping check
				if(!foundSuggestion)
				{
		        for(int i = 0; i < tilesX; i++)
				{
		           for(int j = 0; j < tilesY; j++)
				   {
								if(deleteTiles[i, j] == 0 && j < (tilesY - 1) && tileValues[i, j] == tileValues[i, j + 1])
								{
										suggestedTileX = i;
									suggestedTileY = j;
									if(j == 0)
									{
											suggestedTileY++;
									}
										foundSuggestion = true;
										break;
								}
								if(foundSuggestion) break;
						}
						if(foundSuggestion) break;
				}
				}

				//Do tile suggestion blink animation   
                tiles[suggestedTileX, suggestedTileY].animation.clip.wrapMode = WrapMode.Once;
                // The clip plays once per hint; Countdown calls this method again after another
                // idle period.
                tiles[suggestedTileX, suggestedTileY].animation.Play("TileHighlight");
				timeUntilSuggest = waitUntilSuggestTile;
		}
		
		//Used when hint is active, but the player suddenly touches a tile
		public void StopTileSuggestion()
		{
				// Stops the blink and resets the scale the highlight may have changed, then
				// refills the idle timer whether or not a hint was showing.
				if(suggestedTileX > -1 && suggestedTileY > -1)
				{
						tiles[suggestedTileX, suggestedTileY].animation.Stop();
						tiles[suggestedTileX, suggestedTileY].transform.localScale = new Vector3(1f,1f,1f);
				
						suggestedTileX = -1;
						suggestedTileY = -1;
				}
				timeUntilSuggest = waitUntilSuggestTile;
		}
}
