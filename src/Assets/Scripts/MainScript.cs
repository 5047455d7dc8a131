/*
 * Runs a tile-turning rail game from one MonoBehaviour. It loads a level text asset into a grid of
 * plate objects, lets the player tap plates to rotate them, and drives a player object along the
 * connected track until it reaches an end plate, leaves the track, runs back onto the start plate
 * or runs out of time. The integer applicationState drives everything: switchAppState prepares
 * each state once, FixedUpdate advances timed states and scoring, Update animates the player and
 * handles touches, and OnGUI draws the buttons for the current state. Movement is a loop in which
 * nextPlate inspects the plate ahead, continueMove stores source, control point and destination,
 * and Update interpolates until the move ends and nextPlate runs again. Progress, best scores,
 * achievements and settings persist in PlayerPrefs under keys such as "Score"+level,
 * "ThemeScore"+theme and "achievement"+n.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class MainScript : MonoBehaviour {
	/// <summary>
	/// Flat lookup table read in steps of three: the numeric tile id used in level files, the
	/// material name, and the plate's z rotation in degrees. readLevel scans it linearly, parsing
	/// each id, and stops at the first match, so only the first entry for a given id is ever used.
	/// The names start, surprise, bonus_speed, bonus_time and any name ending in "_fix" get their
	/// own handling in the overlay section of a level file.
	/// </summary>
	[System.NonSerialized]
	public static string[] tileMappingTable = new string[] {
		// Rail
		// -0=868=rail_+90
		// -1=901=rail_fix+90
		// -2=932=rail_red+90
		// -3=933=rail_blue+90
		// -4=934=rail_green+90
		
		// -5=867=rail_+0
		// -6=902=rail_fix+0
		// -7=935=rail_red+0
		// -8=936=rail_blue+0
		// -9=937=rail_green+0

		"868", "rail", "90", "901", "rail_fix", "90", "932", "rail_red", "90", "933", "rail_blue", "90", "934", "rail_green", "90",
		"867", "rail", "0", "902", "rail_fix", "0", "935", "rail_red", "0", "936", "rail_blue", "0", "937", "rail_green", "0", 
	
		// Kurve
		// -0=869=curve_+180
		// -1=881=curve_fix+180
		// -2=920=curve_red+180
		// -3=921=curve_blue+180
		// -4=922=curve_green+180
		
		// -5=870=curve_+270
		// -6=883=curve_fix+270
		// -7=923=curve_red+270
		// -8=924=curve_blue+270
		// -9=925=curve_green+270
		
		// -10=871=curve_+90
		// -11=882=curve_fix+90
		// -12=926=curve_red+90
		// -13=927=curve_blue+90
		// -14=928=curve_green+90
		
		// -15=872=curve_+0
		// -16=884=curve_fix+0
		// -17=929=curve_red+0
		// -18=930=curve_blue+0
		// -19=931=curve_green+0

		"869", "curve", "180", "881", "curve_fix", "180", "920", "curve_red", "180", "921", "curve_blue", "180", "922", "curve_green", "180",
		"870", "curve", "270", "883", "curve_fix", "270", "923", "curve_red", "270", "924", "curve_blue", "270", "925", "curve_green", "270",
		"871", "curve", "90", "882", "curve_fix", "90", "926", "curve_red", "90", "927", "curve_blue", "90", "928", "curve_green", "90",
		"872", "curve", "0", "884", "curve_fix", "0", "929", "curve_red", "0", "930", "curve_blue", "0", "931", "curve_green", "0",		
		
		// Kurve2
		// -0=885=curve_2_+0
		// -1=887=curve_2_fix+0
		// -2=914=curve_2_red+0
		// -3=915=curve_2_blue+0
		// -4=916=curve_2_green+0
		
		// -5=893=curve_2_+90
		// -6=886=curve_2_fix+90
		// -7=917=curve_2_red+90
		// -8=918=curve_2_blue+90
		// -9=919=curve_2_green+90
		
		"885", "curve_2", "0", "887", "curve_2_fix", "0", "914", "curve_2_red", "0", "915", "curve_2_blue", "0", "916", "curve_2_green", "0",
		"893", "curve_2", "90", "886", "curve_2_fix", "90", "917", "curve_2_red", "90", "918", "curve_2_blue", "90", "919", "curve_2_green", "90",

		// UTurn
		// -0=905=uturn_+180
		// -1=906=uturn_fix+180
		// -2=938=uturn_red+180
		// -3=939=uturn_blue+180
		// -4=940=uturn_green+180
		
		// -5=907=uturn_+90
		// -6=908=uturn_fix+90
		// -7=941=uturn_red+90
		// -8=942=uturn_blue+90
		// -9=943=uturn_green+90
		
		// -10=909=uturn_+0
		// -11=910=uturn_fix+0
		// -12=944=uturn_red+0
		// -13=945=uturn_blue+0
		// -14=946=uturn_green+0
		
		// -15=911=uturn_+270
		// -16=912=uturn_fix+270
		// -17=947=uturn_red+270
		// -18=948=uturn_blue+270
		// -19=949=uturn_green+270

		"905", "uturn", "180", "906", "uturn_fix", "180", "938", "uturn_red", "180", "939", "uturn_blue", "180", "940", "uturn_green", "180",
		"907", "uturn", "90", "908", "uturn_fix", "90", "941", "uturn_red", "90", "942", "uturn_blue", "90", "943", "uturn_green", "90",
		"909", "uturn", "0", "910", "uturn_fix", "0", "944", "uturn_red", "0", "945", "uturn_blue", "0", "946", "uturn_green", "0",
		"911", "uturn", "270", "912", "uturn_fix", "270", "947", "uturn_red", "270", "948", "uturn_blue", "270", "949", "uturn_green", "270",
		
		// Start,Ende
		// -0=877=start_+180
		// -1=873=start_+90
		// -2=875=start_+0
		// -3=876=start_+270

		// -4=878=end_+180
		// -5=879=end_+90
		// -6=880=end_+0
		// -7=874=end_+270

		// -8=895=end_fix_+180
		// -9=896=end_fix_+90
		// -10=897=end_fix_+0
		// -11=898=end_fix_+270

		"877", "start", "180", "873", "start", "90", "875", "start", "0", "876", "start", "270",
		"878", "end", "180", "879", "end", "90", "880", "end", "0", "874", "end", "270",
		"895", "end_fix", "180", "896", "end_fix", "90", "897", "end_fix", "0", "898", "end_fix", "270",
		
		"900", "bonus_speed", "0",
		"899", "bonus_time", "0",
		"903", "surprise", "0"
	};

	// Der Startzustand
	private int xSize = 7;
	/// <summary>
	/// Grid size in plates, overwritten by readLevel from the level file. Every field and overlay
	/// index is x + y*xSize, so the arrays must be released with the old sizes before the new ones
	/// are read; readLevel calls deleteField first for that reason.
	/// </summary>
	private int ySize = 5;
	[SerializeField]	
	public GameObject backgroundPlane; 
	[SerializeField]	
	public GameObject fieldParent; 
	[SerializeField]	
	public GameObject masterPlate; 
	[SerializeField]
	public GameObject bonusSpeed;
	[SerializeField]
	public GameObject bonusTime;
	/// <summary>
	/// Looked up by Material.name through getMaterialIndex, which maps a name it cannot find to
	/// element 0.
	/// </summary>
	[SerializeField]
	public Material[] materials;
	[SerializeField]
	public GameObject player;
	[SerializeField]
	public GameObject playerBody;	
	[SerializeField]
	public GameObject playerWheel;
	[SerializeField]
	public GameObject playerSteam;
	[SerializeField]
	public GameObject playerSpeedBonus;
	[SerializeField]
	public GameObject playerTalk;
	[SerializeField]
	public GameObject playerTalkText;
	[SerializeField]
	public GameObject newHighScore;
	[SerializeField]
	public Script_Thruster playerThrusterScript;
	[SerializeField]
	public GameObject dustStorm;
	/// <summary>
	/// Prefab that rotatePlate instantiates under fieldParent at a plate's start position, with its
	/// rotation zeroed, when a plate that meets its plateType or hidden test is tapped.
	/// </summary>
	[SerializeField]
	public GameObject kaputtePlatte;
	/// <summary>
	/// Enabled by useBonus only while a collected speed bonus is waiting, so a tap raycast can hit
	/// the player. activateSpeedBonus and the start of state 13 disable it again.
	/// </summary>
	[SerializeField]
	public BoxCollider playerCollider;
	[SerializeField]
	public GameObject endFirework;
	[SerializeField]
	public GameObject platePoints;
	[SerializeField]
	public GameObject mainLight;
	
	[SerializeField]
	public GameObject achievement;
	[SerializeField]
	public GameObject achievementCube;
	[SerializeField]
	public GameObject achievementText1;
	[SerializeField]
	public GameObject achievementText2;
	/// <summary>
	/// Indexed by achievementWon-1 for achievements 1 to 5; state 19 also reads element 5 for the
	/// theme-completed card, so the array needs at least six entries.
	/// </summary>
	[SerializeField]
	public Material[] achievementMaterial;
	/// <summary>
	/// Icons for achievements 1 to 5 at indices 0 to 4, drawn on the scores screen next to the
	/// theme in which each was won.
	/// </summary>
	[SerializeField]
	public Texture[] achievementTexture;
	
	[SerializeField]
	public Texture buttonWood;
	
	[SerializeField] 
	public GameObject levelNameBack;
	[SerializeField] 
	public GameObject levelNameBackText;
	[SerializeField] 
	public GameObject levelNameBackTextShadow;
	
	[SerializeField]
	public Texture helpEnd;
	[SerializeField]
	public Texture helpCrispy;
	
	[SerializeField]
	public GameObject animateFace;
	
	/// <summary>
	/// Frame sequences for the face shown on the failure screen (unluckyFace) and on the success
	/// screens (luckyFace); FixedUpdate steps through them.
	/// </summary>
	[SerializeField] 
	public Texture[] unluckyFace;
	[SerializeField] 
	public Texture[] luckyFace;
	
	/// <summary>
	/// 0 while the face animation is still advancing and 1 once it has reached its last frame,
	/// after which the frame stays fixed. switchAppState resets it to 0 in states 7 and 14.
	/// </summary>
	private int animateFaceStatus = 0;
	private int animateFaceIndex;
	private float animateFaceTime;
	private bool animateFaceLucky = true;
	
	/// <summary>
	/// Base plate layer with one slot per cell. A null slot means there is no plate, and nextPlate
	/// treats that as the end of the track.
	/// </summary>
	private GameObject[] field;
	/// <summary>
	/// Parallel layer at the same indices for bonus objects placed by the overlay section of a
	/// level file; useBonus destroys an entry and nulls its slot once it is collected.
	/// </summary>
	private GameObject[] overlay;
	
	/// <summary>
	/// Set of distinct plate start positions rotated in the current run, keyed by Vector3 and
	/// cleared in state 8. Achievement 1 needs 15 or more.
	/// </summary>
	private Hashtable achievementRotate;
	/// <summary>
	/// Level at which each of the five achievements was won, 0 if not yet won; getAchievementLevels
	/// fills it from PlayerPrefs for the scores screen.
	/// </summary>
	private int [] achievementLevel;
	/// <summary>
	/// Count of level completions in a row: state 14 increments it and state 7 resets it.
	/// Achievement 3 needs 5.
	/// </summary>
	private int achievement5Row = 0;
	/// <summary>
	/// Per-run counters set to 0 in state 8: bonuses collected (useBonus), speed bonuses spent
	/// (activateSpeedBonus) and plate moves made (continueMove).
	/// </summary>
	private int achievementBonusCount = 0;
	private int achievementSpeedCount = 0;
	private int achievementPlateCount = 0;
	/// <summary>
	/// Plate count that a level declares through a marker tile id from 952 to 986 (the id minus
	/// 950, so 960 gives 10). It feeds the level's time limit and achievement 2. A level without
	/// such a marker keeps the value left from the previous level or this default.
	/// </summary>
	private int tilesNeeded = 35;
	/// <summary>
	/// Set by marker tile 951 in the level file and reset to false at the start of each readLevel.
	/// Achievement 2 is only possible when it is set.
	/// </summary>
	private bool isMultiPathLevel = false;
	
	[SerializeField]
	public AudioClip[] backgroundMusic;
	[SerializeField]
	public AudioSource backgroundPlayer;
	[SerializeField]
	public AudioSource menuSoundPlayer;
	[SerializeField]
	public AudioSource rollingSoundPlayer;
	[SerializeField]
	public AudioSource thrusterSound;
	[SerializeField]
	public AudioClip[] soundEffekts;
	[SerializeField]
	public Texture2D buttonTexture;
	
	/// <summary>
	/// Volumes in percent from 0 to 100. Awake replaces these initial values with the PlayerPrefs
	/// values, which default to 80.
	/// </summary>
	private float soundVolume = 70.0f;
	private float musicVolume = 10.0f;
	
	/// <summary>
	/// Index into backgroundMusic to switch to once the current track has faded out; -1 means no
	/// change is pending.
	/// </summary>
	private int nextMusicTrack = -1;
	private int currentMusicTrack = -1;
	
	/// <summary>
	/// Music fade phase handled in FixedUpdate: 0 idle, 1 fading the current track out, and any
	/// other value fading the new track in.
	/// </summary>
	private int fadeInStatus = 0;
	
	/// <summary>
	/// Clip index into soundEffekts for the next idle sound; nextPlate chooses it at random when
	/// the player is stopped.
	/// </summary>
	private int playSoundEffect = 0;
	/// <summary>
	/// Small sequencer run by FixedUpdate: 0 ready, 1 play the clip, 2 wait for it to finish, 3
	/// wait a 1.5 s gap, then back to 0. switchAppState sets 4 on the failure and finish states;
	/// FixedUpdate never advances 4, so idle sounds stay silent until state 13 sets it back to 0.
	/// </summary>
	private int playSoundEffectState = 0;
	private float soundEffectGap;
	
	/// <summary>
	/// Boiler capacity in hundredths of a second. Awake replaces the initial value with
	/// calculateTime(35), which is 3500 at one second per plate.
	/// </summary>
	private int maxTimePerLevel=9000;
	/// <summary>
	/// Time granted for the current level in the same units, computed by readLevel from
	/// tilesNeeded; state 9 fills the boiler up to this value.
	/// </summary>
	private int timePerLevel = 9000;
	/// <summary>
	/// Seconds that plates take to appear or vanish, passed to PlateScript. It is also the wait
	/// before state 8 moves on to state 10.
	/// </summary>
	private float levelSetupTime = 1.5f;
	
	public BoilerScript boilerScript;
	
	private Vector3 playerSource, playerDestination;
	private string playerHeading="E", playerNewHeading="E"; // N = +Y, S = -Y, W = -X, E = +X
	private int totalScore = 0;
	private int levelScore = 0;
	private int themeScore = 0;
	private int achievementWon = -1;
	/// <summary>
	/// Points per crossed plate and per unit of leftover boiler time. State 14 predicts the final
	/// level score as plates*100 + timeLeft*5, and FixedUpdate later counts it out at the same
	/// rates.
	/// </summary>
	private int scorePerPlate = 100;
	private int scorePointsForWater = 5;
	private Quaternion playerSourceRotation, playerDestinationRotation;
	/// <summary>
	/// Middle point of the current move. When floored, it also gives the grid cell the player is
	/// on: continueMove, nextPlate and useBonus all take the current cell from it. For a curve it
	/// is the Bezier control point, and for a u-turn it is the turning point.
	/// </summary>
	private Vector3 playerControlPoint;
	private int playerMoveType = 0; //  0 = straight, 1 = bezier, 2 = two steps
	/// <summary>
	/// Seconds elapsed in the current move; it advances twice per frame while the speed bonus runs,
	/// and states 14, 15 and 6 reuse it as a timer.
	/// </summary>
	private float playerMoveTime;
	/// <summary>
	/// True when the plate of the current move carries an overlay. continueMove sets it and
	/// useBonus clears it after collecting.
	/// </summary>
	private bool playerOverlay;
	/// <summary>
	/// Duration of the current move. continueMove resets it to the maximum and halves it for
	/// half-plate steps such as leaving the start plate or entering an end plate.
	/// </summary>
	private float playerMoveTimePerPlate = 1.0f;
	private float maxPlayerMoveTimePerPlate = 1.0f;
	
	/// <summary>
	/// speedBonus means the double-speed effect is running; speedBonusAvailable means a collected
	/// bonus is waiting for a tap.
	/// </summary>
	private bool speedBonus;
	private bool speedBonusAvailable;
	private float speedBonusStartTime;
	/// <summary>
	/// Duration of the double-speed effect in seconds, measured from speedBonusStartTime in Update.
	/// </summary>
	private float speedBonusLastTime = 1.0f * 4;
	
	private bool playerMoving;
	
	/// <summary>
	/// Grid position and rotation of the start plate, recorded by readLevel. States 10 and 13 place
	/// the player there.
	/// </summary>
	private Vector3 startPlatePosition;
	private Quaternion startPlateRotation;
	
	/// <summary>
	/// Wheel pose captured in Awake, so states 10 and 13 can restore it after the fall animation in
	/// state 11 has moved and spun the wheel.
	/// </summary>
	private Vector3 initialPlayerWheelPosition;
	private Quaternion initialPlayerWheelRotation;
	
	private string facebookUserName = string.Empty;
	private bool facebookInitialized;
	
	[SerializeField]
	public Texture checkmarkTexture;
	[SerializeField]
	public Texture facebookTexture;
	[SerializeField]
	public Texture gamecenterTexture;
	
	/// <summary>
	/// True only between a successful Game Center sign-in and a sign-out or failure. It gates the
	/// achievement and score reports and the leaderboard button.
	/// </summary>
	private bool gameCenterActive;
	private bool gameCenterAvailable;

    public Hashtable stringTable, stringTableEnglish;
	
	/// <summary>
	/// Current screen or phase. Change it only through switchAppState, so that the setup for the
	/// new state and lastApplicationSwitchTime are applied together; the timed transitions in
	/// FixedUpdate measure from that time.
	/// </summary>
	private int applicationState = 0;
	private float lastApplicationSwitchTime;
	
	/// <summary>
	/// Level number counted across all themes, starting at 1. Level L belongs to theme
	/// (L-1)/levelPerTheme + 1 and is part L-(theme-1)*levelPerTheme, so level 13 is theme 3, part
	/// 1.
	/// </summary>
	private int currentLevel = 1;
	/// <summary>
	/// Set by nextPlate when the chosen move enters an end plate (zielErreicht) or re-enters the
	/// start plate (backToStart). Update acts on them only after that move has finished, by
	/// switching to state 14 or 11.
	/// </summary>
	private bool zielErreicht;
	private bool backToStart;
	private int currentTheme = 1;
	
	/// <summary>
	/// Set in state 14 when this run's predicted score beats the stored best for the level; state
	/// 15 then goes to the new-highscore state 17.
	/// </summary>
	private bool highScore;
	private float plateCountTime;
	private int levelPerTheme = 6;
	private int maxTheme = 9;
	private int tutorialLevels = 9;
	/// <summary>
	/// Cells crossed in order during the run, recorded by continueMove for the first 100 moves
	/// only; state 15 replays them to animate the plate count.
	/// </summary>
	private int[] xFieldCrossed;
	private int[] yFieldCrossed;
	private int platesCounted=0;
	
	private bool postedOnFacebook;
	
	private bool gameCenterListenerInitialized;
	
	/// <summary>
	/// Position and flag of the last touch start, captured in Update. The flag is consumed by
	/// FixedUpdate in state 10 or by the raycast in Update in states 9 and 13.
	/// </summary>
	private Vector2 touchPos;
	private bool touchDone;	
	
	/// <summary>
	/// Direction and bounce count of the pulsing new-highscore text in state 17.
	/// </summary>
	private bool highscoreGrowing = true;
	private int highscoreBounces = 0;
	
	public GUISkin customSkin;
	public GUISkin customSkinRetina;
	
	[SerializeField]	
	public Texture2D[] levelBackgrounds;
	
	public GUIStyle style;
	
	/// <summary>
	/// Builds a four-line summary of part, theme and total scores and hands it to both the iOS and
	/// the Android Facebook bindings. When an achievement was won in this run, the message gets an
	/// extra unlock line plus that achievement's image link and description. The part number is the
	/// level within its theme: level 8 in theme 2 gives part 8-6 = 2.
	/// </summary>
	public virtual void postOnFacebookNow () {
			string post = "Robo-Rail scores:" + "\n";
			post = post + translate("#level" + currentTheme) + " " + translate("#part") + " " + (currentLevel-(currentTheme-1)*levelPerTheme) + ": " + levelScore.ToString() + "\n";
			post = post + translate("#level" + currentTheme) + ": " + themeScore.ToString() + "\n";
			post = post + translate("#total") + ": " + totalScore.ToString();
		
		
			if (achievementWon == 1) {
				FacebookBinding.postMessageWithLinkAndLinkToImage(post + "\n" + translate("#unlockedachievment") + " " + translate("#achievement1"), 
				translate("#gameurl"), 
				 "Robo-Rail", 
				"http://www.roborails.example/images/medal-rotate.png", 
				translate("#achievement1description"));
				
				FacebookAndroid.showPostMessageDialogWithOptions (
					   translate("#gameurl"),
					   post + "\n" + translate("#unlockedachievment") + " " + translate("#achievement1"),
					   "http://www.roborails.example/images/medal-rotate.png",
					   translate("#achievement1description"));
					   
			} else if (achievementWon == 2) {
				FacebookBinding.postMessageWithLinkAndLinkToImage(post + "\n" + translate("#unlockedachievment") + " " + translate("#achievement2"), 
				translate("#gameurl"), 
				 "Robo-Rail", 
				"http://www.roborails.example/images/medal-path.png", 
				translate("#achievement2description"));
				
				FacebookAndroid.showPostMessageDialogWithOptions (
					   translate("#gameurl"),
					   post + "\n" + translate("#unlockedachievment") + " " + translate("#achievement2"),
					   "http://www.roborails.example/images/medal-path.png",
					   translate("#achievement2description"));
					   
			} else if (achievementWon == 3) {
				FacebookBinding.postMessageWithLinkAndLinkToImage(post + "\n" + translate("#unlockedachievment") + " " + translate("#achievement3"), 
				translate("#gameurl"), 
				 "Robo-Rail", 
				"http://www.roborails.example/images/medal-row.png", 
				translate("#achievement3description"));
				
				FacebookAndroid.showPostMessageDialogWithOptions (
					   translate("#gameurl"),
					   post + "\n" + translate("#unlockedachievment") + " " + translate("#achievement3"),
					   "http://www.roborails.example/images/medal-row.png",
					   translate("#achievement3description"));
					   
			} else if (achievementWon == 4) {
				FacebookBinding.postMessageWithLinkAndLinkToImage(post + "\n" + translate("#unlockedachievment") + " " + translate("#achievement4"), 
				translate("#gameurl"), 
				 "Robo-Rail", 
				"http://www.roborails.example/images/medal-collect.png", 
				translate("#achievement4description"));
				
				FacebookAndroid.showPostMessageDialogWithOptions (
					   translate("#gameurl"),
					   post + "\n" + translate("#unlockedachievment") + " " + translate("#achievement4"),
					   "http://www.roborails.example/images/medal-collect.png",
					   translate("#achievement4description"));
					   
			} else if (achievementWon == 5) {
				FacebookBinding.postMessageWithLinkAndLinkToImage(post + "\n" + translate("#unlockedachievment") + " " + translate("#achievement5"), 
				translate("#gameurl"), 
				 "Robo-Rail", 
				"http://www.roborails.example/images/medal-speed.png", 
				translate("#achievement5description"));
				
				FacebookAndroid.showPostMessageDialogWithOptions (
					   translate("#gameurl"),
					   post + "\n" + translate("#unlockedachievment") + " " + translate("#achievement5"),
					   "http://www.roborails.example/images/medal-speed.png",
					   translate("#achievement5description"));
			} else {
				// No achievement in this run, so only the plain score summary is posted.
				FacebookBinding.postMessage(post);
				FacebookAndroid.showPostMessageDialogWithOptions (
					   translate("#gameurl"),
					   "Robo-Rail",
					   translate("#gameurl"),
					   post);
			}
			// Makes OnGUI show the shared label instead of the share button; the next
			// switchAppState sets it back to false.
			postedOnFacebook = true;				
	}

	/// <summary>
	/// Callback that stores the user name and posts at once.
	/// </summary>
	public virtual void facebookReceivedUsername (string username) {
		facebookUserName = username;
		postOnFacebookNow();
	}

	public virtual void facebookUsernameRequestFailed (string error) {
		Debug.Log("Facebook username facebookUsernameRequestFailed:" + error);
	}

	/// <summary>
	/// Requests the signed-in user name; the answer arrives later through facebookReceivedUsername
	/// or facebookUsernameRequestFailed.
	/// </summary>
	public virtual void facebookLogin () {
		FacebookBinding.getLoggedinUsersName();
	}

	public virtual void authDidSucceedEvent () {
		Debug.Log("authDidSucceedEvent");
		postOnFacebookNow();	}

	/// <summary>
	/// Entry point for the share buttons. The first call initialises the Android binding, sets
	/// facebookUserName to a non-empty value and posts at once. Later calls post only while a user
	/// name is set.
	/// </summary>
	public virtual void postOnFacebook () {
		if (facebookInitialized) {
			if (facebookUserName.Length > 0) {
				postOnFacebookNow();
			}
		} else {
			if (!facebookInitialized) {
				facebookInitialized = true;
				FacebookAndroid.init("YOUR_FACEBOOK_APP_ID");
				facebookUserName = "Facebook";
				
				postOnFacebookNow();
			}
		}
	}
		
	
	/// <summary>
	/// Subscribes the handlers to the GameCenterManager events. Both Awake and the options toggle
	/// call this, and the flag keeps the handlers from being added twice, which would make each
	/// event call them twice.
	/// </summary>
	public virtual void setupGamecenterListener() {
		if (gameCenterListenerInitialized) {
			return;
		}
		gameCenterListenerInitialized = true;
		
		GameCenterManager.playerAuthenticated += playerAuthenticated;
		GameCenterManager.playerFailedToAuthenticate += playerFailedToAuthenticate;
		GameCenterManager.playerLoggedOut += playerLoggedOut;
		
		GameCenterManager.reportScoreFailed += reportScoreFailed;
		GameCenterManager.reportScoreFinished += reportScoreFinished;
		
		GameCenterManager.reportAchievementFailed += reportAchievementFailed;
		GameCenterManager.reportAchievementFinished += reportAchievementFinished;
	}

	/// <summary>
	/// Sign-in succeeded, so score and achievement reports and the leaderboard button become
	/// active.
	/// </summary>
	public virtual void playerAuthenticated() {
		Debug.Log ("playerAuthenticated");
		gameCenterActive = true;
	}

	public virtual void playerFailedToAuthenticate( string error ) {
		Debug.Log ("playerFailedToAuthenticate: " + error);
		gameCenterActive = false;
	}
	public virtual void playerLoggedOut() {
		Debug.Log ("playerLoggedOut");
		gameCenterActive = false;
	}

	/// <summary>
	/// Subscribed in setupGamecenterListener; the results of score and achievement reports are not
	/// acted on.
	/// </summary>
	public virtual void reportScoreFinished( string category ) {
	}
	
	public virtual void reportScoreFailed( string error ) {
	}
	
	
	public virtual void reportAchievementFinished( string identifier ) {
	}

	public virtual void reportAchievementFailed( string error ) {
	}

	/// <summary>
	/// Rebuilds totalScore and themeScore from the stored best of every level except currentLevel
	/// and sets levelScore to 0. Leaving the current level out lets the counting in states 14 and
	/// 15 add this run's points on top, so the screen shows this run and not the stored best for
	/// this level. Levels are numbered from 1 to maxTheme*levelPerTheme, which is 54 with the
	/// defaults.
	/// </summary>
	public virtual void resetScoresToLevel () {
		int theLevel = 1;
		totalScore = 0;
		levelScore = 0;
		themeScore = 0;

		for( int theme = 1; theme <= maxTheme; theme++) {
			for( int index = 1; index <= levelPerTheme; index++) {
				int value = PlayerPrefs.GetInt("Score" + theLevel, 0);
				if (theLevel != currentLevel) {
					totalScore = totalScore + value;
					if (currentTheme == theme) {
						themeScore = themeScore + value;
					}
				}
				theLevel++;
			}
		}
	}

	/// <summary>
	/// Sums the stored best scores of one theme's levels; theme 2 reads Score7 to Score12, and a
	/// missing key counts as 0.
	/// </summary>
	public virtual int getThemeScore (int theme) {
		int result=0;
		for( int level = 1; level <= levelPerTheme; level++) {
			result = result + PlayerPrefs.GetInt("Score" + ((theme-1)*levelPerTheme+level), 0);
		}
		
		return result;
	}
	
	/// <summary>
	/// Copies the level at which each of achievements 1 to 5 was won into achievementLevel, with 0
	/// meaning not won. The scores screen in OnGUI calls this on every GUI pass.
	/// </summary>
	public virtual void getAchievementLevels () {
		for( int index = 1; index <= 5; index++) {
			achievementLevel[index-1] = PlayerPrefs.GetInt("achievement" + index, 0);
		}
	}

	/// <summary>
	/// Converts a plate count into boiler units (hundredths of a second): plates × seconds per
	/// plate × 100, rounded. With 1.0 s per plate, 35 plates give 3500, which state 13 drains at
	/// 100 units per second, so 35 seconds.
	/// </summary>
	public virtual int calculateTime (int numberOfFields) {
		float floatResult;
		floatResult = maxPlayerMoveTimePerPlate * numberOfFields;
	
		return Mathf.RoundToInt(floatResult*100);
	}

	// ============================
	
	public virtual void switchAppState(int newState) {
		// Enters newState. It first resets the shared visuals (light, background scale, popups,
		// player effects, share flag) and stamps lastApplicationSwitchTime, then runs the setup
		// block for that state. The blocks are separate if statements on one value, so exactly one
		// matches or none; the timed states in FixedUpdate count from the time stamped here.
		TextMesh tmText = null;
		TextMesh tmText2 = null;
		Color theColor = new Color(0.8156863f,0.7058824f,0.2745098f,1);
		
		Light mainLightl = (Light)mainLight.GetComponent(typeof(Light));
		mainLightl.intensity=0.5f;

		applicationState = newState;
		lastApplicationSwitchTime = Time.time;

		// normal
		Vector3 backgroundScale = backgroundPlane.transform.localScale;
		// Only these exact resolutions set the horizontal background scale; any other screen keeps
		// the scale left by Awake or an earlier call.
		if (Screen.width==1024 && Screen.height==768) {
			backgroundScale.x = 0.8f;
		} else if (Screen.width==800) {
			backgroundScale.x = 1;
		} else if (Screen.width==854) {
			backgroundScale.x = 1.06f;
		} else if (Screen.width==1024) {
			backgroundScale.x = 1.05f;
		}
		backgroundPlane.transform.localScale = backgroundScale;
			
			
			
		newHighScore.active = false;
		postedOnFacebook = false;

		
		playerSteam.SetActiveRecursively(false);
		rollingSoundPlayer.Stop();
		if (player.active) {
			playerThrusterScript.StartCoroutine_Auto(playerThrusterScript.stopThruster());
		
		}
		playerSpeedBonus.SetActiveRecursively(false);	
		playerTalk.SetActiveRecursively(false);

		dustStorm.SetActiveRecursively(false);
		achievement.SetActiveRecursively(false);
		
		endFirework.SetActiveRecursively(false);
		
		levelNameBack.SetActiveRecursively(false);
		achievementText2.transform.localPosition = new Vector3(0,-1.6f,0);
		theColor = new Color(0.8156863f,0.7058824f,0.2745098f,1);
		achievementText2.renderer.material.SetColor("_Color", theColor);
		
		animateFace.SetActiveRecursively(false);
		
		// Startscreen
		if (newState == 0) {
			// Main menu: fades back to music track 0 unless it is already playing, and destroys
			// the level grid so no plates are left behind the menu.
			boilerScript.hide();
			if (currentMusicTrack != 0) {
				nextMusicTrack = 0;
				fadeInStatus = 1;
			}
			player.SetActiveRecursively(false);
			// levelBackgrounds holds the nine theme pictures at 0 to 8 (indexed currentTheme-1),
			// followed by screen backgrounds at 9 to 14, so it needs at least 15 entries.
			backgroundPlane.renderer.material.mainTexture=levelBackgrounds[10];

			deleteField();
		}

		// Scores screen; OnGUI draws the per-theme table.
		if (newState == 20) {
			mainLightl.intensity=0.2f;
			boilerScript.hide();
			player.SetActiveRecursively(false);

			backgroundPlane.renderer.material.mainTexture=levelBackgrounds[11]; // scores
		}

		if (newState == 1) {
			boilerScript.hide();
			player.SetActiveRecursively(false);

			backgroundPlane.renderer.material.mainTexture=levelBackgrounds[9]; // select
		}
		
		// Endscreen
		if (newState == 6) {
			// Final screen after the last theme. The firework starts at a random x from 0 to 6,
			// and Update moves it every 2 s until FixedUpdate hides it after 10 s.
			boilerScript.hide();
			player.SetActiveRecursively(false);

			backgroundPlane.renderer.material.mainTexture=levelBackgrounds[14]; // End
			endFirework.transform.localPosition = new Vector3(Random.value*6, 0, 0);
			endFirework.SetActiveRecursively(true);
		}

		// in-Game New Level
		if (newState == 2) {
			// Part selection for currentTheme; the theme name is shown in the banner above the
			// buttons.
			levelNameBack.transform.localPosition = new Vector3(0,2.2f,29);
			tmText = (TextMesh)levelNameBackText.GetComponent(typeof(TextMesh));
			tmText.text = translate("#level" + currentTheme);
			
			tmText = (TextMesh)levelNameBackTextShadow.GetComponent(typeof(TextMesh));
			tmText.text = translate("#level" + currentTheme);

			levelNameBack.SetActiveRecursively(true);
			boilerScript.hide();
			player.SetActiveRecursively(false);

			backgroundPlane.renderer.material.mainTexture=levelBackgrounds[currentTheme-1]; // Level 
		}

		if (newState == 3) {
			boilerScript.hide();
			player.SetActiveRecursively(false);

			backgroundPlane.renderer.material.mainTexture=levelBackgrounds[13]; // Options
		}

		if (newState == 4) {
			mainLightl.intensity=0.2f;
			boilerScript.hide();
			player.SetActiveRecursively(false);

			backgroundPlane.renderer.material.mainTexture=levelBackgrounds[12]; // help
		}

		// Boiler time ran out. The failure clip plays, and FixedUpdate dissolves the level after 2
		// s and switches to state 7.
		if (newState == 12) {
			playSoundEffectState = 4;
			menuSoundPlayer.clip = soundEffekts[5];
			menuSoundPlayer.Play();
			mainLightl.intensity=0.2f;
			levelNameBack.SetActiveRecursively(true);
		}

		// The player left the track. Plates dissolve at once while Update animates the fall; after
		// 2 s the game switches to state 7.
		if (newState == 11) {
			playSoundEffectState = 4;
			menuSoundPlayer.clip = soundEffekts[6];
			menuSoundPlayer.Play();
			mainLightl.intensity=0.2f;
			levelNameBack.SetActiveRecursively(true);
			
			disolveLevel();
		}
		
		// Starts the run. The player goes back onto the start plate and gets a half-plate move out
		// of it; continueMove also records the start cell, so it counts as the first plate
		// crossed. The collider is disabled because no speed bonus is held yet.
		if (newState == 13) {
			playSoundEffectState = 0;
			levelNameBack.SetActiveRecursively(true);
			player.transform.localPosition = startPlatePosition;
			player.transform.localRotation = startPlateRotation;

			// Converts the start plate's rotation to quarter turns and picks the exit direction:
			// 0° south, 90° east, 180° north, 270° west. For example, a rotation of 270 gives 3,
			// so the first move goes west.
			int eulerZ = Mathf.RoundToInt(startPlateRotation.eulerAngles.z/90);
			if (eulerZ==0) {
				continueMove(0,-0.5f,0,0,0, 0,"S");
			} else if (eulerZ==1) {
				continueMove(0.5f,0,0,0,0, 0,"E");
			} else if (eulerZ==2) {
				continueMove(0,0.5f,0,0,0, 0,"N");
			} else if (eulerZ==3) {
				continueMove(-0.5f,0,0,0,0, 0,"W");
			}
			
			playerWheel.transform.localPosition = initialPlayerWheelPosition;
			playerWheel.transform.localRotation = initialPlayerWheelRotation;
			player.SetActiveRecursively(true);
			playerSpeedBonus.SetActiveRecursively(false);
			playerTalk.SetActiveRecursively(false);

			playerThrusterScript.StartCoroutine_Auto(playerThrusterScript.stopThruster());
			playerCollider.active = false;
		}

		// Failure screen. The unlucky face starts from its first frame, and the completion streak
		// for achievement 3 is reset.
		if (newState == 7) {
			animateFaceStatus = 0;
			animateFaceTime = 0;
			animateFaceIndex = 0;
			animateFaceLucky = false;
			animateFace.renderer.material.mainTexture = unluckyFace[animateFaceIndex];
			animateFace.transform.localPosition = new Vector3(0,1.4f,28);
			animateFace.SetActiveRecursively(true);
			mainLightl.intensity=0.2f;
			achievement5Row=0;
			
			player.SetActiveRecursively(false);
			levelNameBack.transform.localPosition = new Vector3(0,2.2f,29);
			backgroundPlane.renderer.material.mainTexture=levelBackgrounds[currentTheme-1]; // Level 
		}

		// In-Game Endscreen
		if (newState == 14) {
			// Reached the end plate. The level's stored best is replaced when this run's predicted
			// total beats it: 12 plates and 1000 units of time left give 12*100 + 1000*5 = 6200.
			// On the last level of a theme, the theme's best sum is stored as well. Both writes
			// come before resetScoresToLevel rebuilds the totals shown on screen.
			playSoundEffectState = 4;
			menuSoundPlayer.clip = soundEffekts[(int)(8+Random.value*3)];
			menuSoundPlayer.Play();
			mainLightl.intensity=0.2f;
			int usedPoints = PlayerPrefs.GetInt("Score" + currentLevel, 0);
			int remainingPoints = (int)(achievementPlateCount* scorePerPlate + boilerScript.timeLeft*scorePointsForWater);
			highScore = false;
			if (remainingPoints > usedPoints) {
				highScore = true;
				PlayerPrefs.SetInt("Score" + currentLevel, remainingPoints);
			}

			if (currentLevel % levelPerTheme == 0) {
				int oldThemeScore = PlayerPrefs.GetInt("ThemeScore" + currentTheme, 0);
				int newThemeScore = getThemeScore(currentTheme);
				if (newThemeScore > oldThemeScore) {
					PlayerPrefs.SetInt("ThemeScore" + currentTheme, newThemeScore);
				}
			}
			
			// Runs after the stored score is updated, so the current level is left out of the
			// totals and the counting that follows adds this run's points.
			resetScoresToLevel();

			playerSourceRotation = player.transform.localRotation;			
			playerSource = player.transform.localPosition;

			
			// The player tilts 30° forward and sinks from its last destination; Update
			// interpolates to this pose over one second in states 14 and 15.
			playerDestinationRotation = Quaternion.Euler(30, 0, 0);
			playerDestination += new Vector3(0, -0.4f, -0.24f);
			playerMoveTime = 0;
			
			animateFaceStatus = 0;
			animateFaceTime = 0;
			animateFaceIndex = 0;
			animateFaceLucky = true;
			animateFace.renderer.material.mainTexture = luckyFace[animateFaceIndex];
			animateFace.transform.localPosition = new Vector3(0,0,28);
			animateFace.SetActiveRecursively(true);

			// The first time its condition holds, each achievement check below stores the current
			// level under its key. If several hold in one run, all are stored, but achievementWon
			// keeps the last, highest-numbered one, and that is the only one shown, posted and
			// reported.
			achievementWon=-1;
			achievement5Row++;

			// Needs 15 distinct rotated plate positions in this run.
			if (achievementRotate.Count >= 15 && PlayerPrefs.GetInt("achievement1", 0) == 0) {
				achievementWon = 1;
				PlayerPrefs.SetInt("achievement1", currentLevel);
			}
			// Needs the end to be reached in no more plate moves than the level's declared
			// tilesNeeded, on a level marked as multi-path.
			if (achievementPlateCount <= tilesNeeded && isMultiPathLevel && PlayerPrefs.GetInt("achievement2", 0) == 0) {
				achievementWon = 2;
				PlayerPrefs.SetInt("achievement2", currentLevel);
			}
			if (achievement5Row >= 5 && PlayerPrefs.GetInt("achievement3", 0) == 0) {
				achievementWon = 3;
				PlayerPrefs.SetInt("achievement3", currentLevel);
			}
			if (achievementBonusCount >= 4 && PlayerPrefs.GetInt("achievement4", 0) == 0) {
				achievementWon = 4;
				PlayerPrefs.SetInt("achievement4", currentLevel);
			}
			if (achievementSpeedCount >= 3 && PlayerPrefs.GetInt("achievement5", 0) == 0) {
				achievementWon = 5;
				PlayerPrefs.SetInt("achievement5", currentLevel);
			}
			
			levelNameBack.transform.localPosition = new Vector3(0,2.2f,29);
			tmText = (TextMesh)levelNameBackText.GetComponent(typeof(TextMesh));
			tmText.text = translate("#scorewater");
			
			tmText = (TextMesh)levelNameBackTextShadow.GetComponent(typeof(TextMesh));
			tmText.text = translate("#scorewater");
						
			levelNameBack.SetActiveRecursively(true);

		}
		
		
		if (newState == 15) {
			animateFace.SetActiveRecursively(true);
			mainLightl.intensity=0.2f;

			tmText = (TextMesh)levelNameBackText.GetComponent(typeof(TextMesh));
			tmText.text = translate("#scoretiles");
			
			tmText = (TextMesh)levelNameBackTextShadow.GetComponent(typeof(TextMesh));
			tmText.text = translate("#scoretiles");
						
			levelNameBack.SetActiveRecursively(true);
			boilerScript.hide();

			plateCountTime = 0;
			platesCounted = 0;
		}
		
		if (newState == 17) {
			animateFace.SetActiveRecursively(true);
			mainLightl.intensity=0.2f;

			tmText = (TextMesh)levelNameBackText.GetComponent(typeof(TextMesh));
			tmText.text = translate("#scorehigh");
			
			tmText = (TextMesh)levelNameBackTextShadow.GetComponent(typeof(TextMesh));
			tmText.text = translate("#scorehigh");
						
			levelNameBack.SetActiveRecursively(true);
			
			tmText = (TextMesh)newHighScore.GetComponent(typeof(TextMesh));
			tmText.text = translate("#newhighscore");
			theColor = new Color(0.8156863f,0.7058824f,0.2745098f,1);
			newHighScore.renderer.material.SetColor("_Color", theColor);
			newHighScore.transform.localScale = new Vector3(0.1f,0.1f,0.1f);
			newHighScore.transform.localPosition = new Vector3(0,-2,29);
			newHighScore.active = true;
			
			highscoreGrowing = true;
			highscoreBounces = 0;
		}

		
		
		
		if (newState == 16) {
			mainLightl.intensity=0.2f;

			// Shows the won achievement's card and reports it to Game Center as 100 percent
			// complete when signed in.
			achievementCube.renderer.material = achievementMaterial[(achievementWon-1)];
			achievementCube.transform.localScale = new Vector3(3,3,0.001f);
			achievementCube.transform.localPosition = new Vector3(0,0.5f,0);
			
			tmText = (TextMesh)achievementText1.GetComponent(typeof(TextMesh));
			tmText.text = translate("#achievementwon");

			tmText2 = (TextMesh)achievementText2.GetComponent(typeof(TextMesh));
			tmText2.text = translate("#achievement" + achievementWon);
			
			achievement.SetActiveRecursively(true);
			disolveLevel();
			player.SetActiveRecursively(false);
			
			if (gameCenterActive) {
				GameCenterBinding.reportAchievement("ach0"+achievementWon, 100.0f);
			}
		}
		
		if (newState == 18) {
			animateFace.SetActiveRecursively(true);
			mainLightl.intensity=0.2f;
			
			tmText = (TextMesh)levelNameBackText.GetComponent(typeof(TextMesh));
			tmText.text = translate("#score");
			
			tmText = (TextMesh)levelNameBackTextShadow.GetComponent(typeof(TextMesh));
			tmText.text = translate("#score");
						
			levelNameBack.SetActiveRecursively(true);
		}
		
		if (newState == 19) {
			mainLightl.intensity=0.2f;

			// Theme-completed card: element 5 of achievementMaterial plus the stored best theme
			// sum in red; the sum is also submitted to that theme's leaderboard.
			achievementCube.renderer.material = achievementMaterial[(5)];
			achievementCube.transform.localScale = new Vector3(5,5,0.001f);
			achievementCube.transform.localPosition = new Vector3(0,0,0);
			
			tmText = (TextMesh)achievementText1.GetComponent(typeof(TextMesh));
			tmText.text = translate("#completed") + " " + translate("#level" + currentTheme);

			tmText2 = (TextMesh)achievementText2.GetComponent(typeof(TextMesh));
			tmText2.text = PlayerPrefs.GetInt("ThemeScore" + currentTheme, 0).ToString();
			achievementText2.transform.localPosition = new Vector3(0,-0.85f,0);
			theColor = new Color(0.8156863f,0.03921569f,0.03921569f,1);
			achievementText2.renderer.material.SetColor("_Color", theColor);
			
			achievement.SetActiveRecursively(true);
			disolveLevel();
			player.SetActiveRecursively(false);
			
			if (gameCenterActive) {
				GameCenterBinding.reportScore (PlayerPrefs.GetInt("ThemeScore" + currentTheme, 0), "roborailboard0"+currentTheme);
			}
		}

		if (newState == 5) {
			animateFace.SetActiveRecursively(true);
			mainLightl.intensity=0.2f;
			// A small copy of the achievement card stays in the corner of the score screen when
			// one was won in this run.
			if (achievementWon > 0) {
				achievementCube.renderer.material = achievementMaterial[(achievementWon-1)];
				achievementCube.transform.localScale = new Vector3(1,1,0.001f);
				achievementCube.transform.localPosition = new Vector3(3.5f,1.9f,0);
				achievementCube.active = true;
			}
			disolveLevel();
			player.SetActiveRecursively(false);
			playerSteam.SetActiveRecursively(false);
			backgroundPlane.renderer.material.mainTexture=levelBackgrounds[currentTheme-1]; // Level 
			
			tmText = (TextMesh)levelNameBackText.GetComponent(typeof(TextMesh));
			tmText.text = translate("#score");
			
			tmText = (TextMesh)levelNameBackTextShadow.GetComponent(typeof(TextMesh));
			tmText.text = translate("#score");
						
			levelNameBack.SetActiveRecursively(true);
		}

		// setupLevel
		if (newState == 8) {
			// Builds a level. Progress is saved so resume returns here, a random music track is
			// queued, and the player pose and bonus flags are reset. fieldParent is placed for the
			// resolution, the grid is loaded through readLevel, and the boiler is shown. The
			// per-run achievement counters are cleared here, so they cover exactly one attempt.
			levelNameBack.transform.localPosition = new Vector3(0,2.2f,29);
			tmText = (TextMesh)levelNameBackText.GetComponent(typeof(TextMesh));
			tmText.text = translate("#level" + currentTheme) + " " + translate("#part") + " " + (currentLevel-(currentTheme-1)*levelPerTheme);
		
			tmText = (TextMesh)levelNameBackTextShadow.GetComponent(typeof(TextMesh));
			tmText.text = translate("#level" + currentTheme) + " " + translate("#part") + " " + (currentLevel-(currentTheme-1)*levelPerTheme);
			
			levelNameBack.SetActiveRecursively(true);

			PlayerPrefs.SetInt("currentLevel", currentLevel);
			PlayerPrefs.SetInt("currentTheme", currentTheme);

			player.SetActiveRecursively(false);
			
			// choose a song with index 1 .. 20
			nextMusicTrack = (int) (Random.value*20.0f +1);
			fadeInStatus = 1;
			
			backgroundPlane.renderer.material.mainTexture=levelBackgrounds[currentTheme-1]; // Level 
	
			this.playerControlPoint=new Vector3(0,0,0);

			this.playerSourceRotation=Quaternion.Euler(0,0,0);
			this.playerSource=new Vector3(0,0,0);
			this.playerDestinationRotation=Quaternion.Euler(0,0,0);
			this.playerDestination=new Vector3(0,0,0);
			
			this.player.transform.localRotation = playerSourceRotation;
			this.player.transform.localPosition = playerSource; 
			
			this.playerMoveType = 0;

			this.speedBonus = false;
			this.speedBonusAvailable = false;
			
			// Defaults are set before the resolution checks, so screens not listed get scale 1 and
			// the standard offset.
			fieldParent.transform.localScale = new Vector3(1,1,1);
			
			fieldParent.transform.localPosition = new Vector3(-3.3f,-2.15f,30);
			
			if (Screen.width==1024 && Screen.height==768) {
				fieldParent.transform.localScale = new Vector3(0.9f,0.9f,0.9f);

				fieldParent.transform.localPosition = new Vector3(-3.0f,-2.15f,30);
			} else if (Screen.width==854) {
				fieldParent.transform.localScale = new Vector3(1,1,1);

				fieldParent.transform.localPosition = new Vector3(-3.3f,-2f,30);
			}
	
			zielErreicht = false;
			backToStart = false;
			
			readLevel();
			
			// The boiler is shown at full capacity but empty; state 9 fills it up to this level's
			// timePerLevel.
			boilerScript.show(maxTimePerLevel);
			boilerScript.updateTimeLeft(0);

			// Requires achievementRotate to exist, which is why Awake allocates it before its
			// first switchAppState call.
			achievementRotate.Clear();
			achievementBonusCount = 0;
			achievementSpeedCount = 0;
			achievementPlateCount = 0;
		}
		
		// Level is setup, now ask for start
		if (newState == 10) {
			// Waits for a tap. The player sits on the start plate, yawed to 20°, with a
			// tap-to-start bubble. Levels up to tutorialLevels (9) also show their hint text,
			// reusing the newHighScore text mesh in white.
			levelNameBack.SetActiveRecursively(true);
			player.transform.localPosition = startPlatePosition;
			player.transform.localRotation = startPlateRotation;

			Quaternion startRotation = player.transform.localRotation;
			Vector3 startAngles = startRotation.eulerAngles;
			startAngles.y = 20;
			startRotation.eulerAngles = startAngles;
			player.transform.localRotation = startRotation;

			player.SetActiveRecursively(true);
			
			playerWheel.transform.localPosition = initialPlayerWheelPosition;
			playerWheel.transform.localRotation = initialPlayerWheelRotation;			
			
			playerTalk.transform.localPosition = player.transform.localPosition;
			
			tmText = (TextMesh)playerTalkText.GetComponent(typeof(TextMesh));
			tmText.text = translate("#taptostart");
			
			playerTalk.SetActiveRecursively(true);

			playerSpeedBonus.SetActiveRecursively(false);
			
			playerThrusterScript.StartCoroutine_Auto(playerThrusterScript.stopThruster());
			
			// Tutorial text keys are "#tutorial" plus the level number, so only the first nine
			// levels need one.
			if (currentLevel <= tutorialLevels) {
				tmText = (TextMesh)newHighScore.GetComponent(typeof(TextMesh));
				tmText.text = translate("#tutorial" + currentLevel);
				theColor = new Color(1,1,1,1);
				newHighScore.renderer.material.SetColor("_Color", theColor);
				newHighScore.transform.localScale = new Vector3(0.095f,0.095f,0.095f);
				newHighScore.transform.localPosition = new Vector3(0,-2,29);
				newHighScore.active = true;
			}
			

			
		}

		
		// Countdown before the run; FixedUpdate shows 3, 2, 1, fills the boiler and then switches
		// to state 13.
		if (newState == 9) {
			menuSoundPlayer.clip = soundEffekts[11];
			menuSoundPlayer.Play();
			levelNameBack.SetActiveRecursively(true);
			player.SetActiveRecursively(true);
			playerTalk.SetActiveRecursively(true);
			
			playerSpeedBonus.SetActiveRecursively(false);
			playerThrusterScript.StartCoroutine_Auto(playerThrusterScript.stopThruster());
		}
	}

	// ============================

	public virtual void readThisLanguage(string language, bool english) {
        // Reads a Resources text asset whose lines alternate key and value into the English table
        // or the local table. Any exception is logged and ends reading, for example a missing
        // asset (textFile is null) or a duplicate key that Hashtable.Add rejects; entries added
        // before it remain.
        try {
            TextAsset textFile = (TextAsset)Resources.Load(language, typeof(TextAsset));
            System.IO.StringReader reader = new System.IO.StringReader(textFile.text);

            string field = reader.ReadLine();
            string s = reader.ReadLine();
            while (field != null) {
            	if (english) { 
					stringTableEnglish.Add(field,s);
				} else {
					stringTable.Add(field,s);
				}
				field = reader.ReadLine();

				// A value line is read only after a key line. A trailing key with no value is
				// stored with a null value, which translate treats like a missing entry.
				if (field!=null) {
					s = reader.ReadLine();
				}
            }
            reader.Close();
        }
        catch (System.Exception) {
            Debug.Log("The language could not be read:" + language);
        }
	}
	// ============================

	public virtual void readLanguageFile() {
        // Both tables are rebuilt. English is loaded first as the fallback, then the file named
        // after Application.systemLanguage, so a German system loads the asset "German"; on an
        // English system both tables hold the same file.
        stringTable = new Hashtable();
        stringTableEnglish = new Hashtable();
		
		readThisLanguage("English", true);
		
		readThisLanguage(Application.systemLanguage.ToString(), false);
	}
	
	/// <summary>
	/// Looks the key up in the system-language table, then in the English table, and finally falls
	/// back to the key minus its first character, so a missing "#retry" shows as "retry". Every
	/// "&lt;CR&gt;" marker in the result becomes a line break.
	/// </summary>
	public virtual string translate(string word) {
		string result = (string)stringTable[word];
		if (result==null) {
			result = (string)stringTableEnglish[word];
		}
		
		if (result==null) {
			result = word.Substring(1);
		}
		result = result.Replace("<CR>", "\n");	
		return result;
	}
	// ============================

	public virtual int getMaterialIndex(string name) {
		    // Linear search by Material.name; returns 0 when nothing matches, so an unknown name
		    // gets the first material.
		    for (int i=0; i<materials.Length; i=i+1) {
		        if (materials[i].name==name) {
		            return i;
		        }
		    }

            return 0;
	}
	// ============================
	
	public virtual void deleteField() {
		// Destroys every plate and overlay using the current xSize and ySize, then nulls both
		// arrays, so a second call does nothing. The tests rely on Unity treating a missing or
		// destroyed object as false.
		if (this.field != null) {
			for (int x=0; x<xSize; x=x+1) {
				for (int y=0; y<ySize; y=y+1) {
					if (this.field[x+y*this.xSize]) {
						UnityEngine.Object.Destroy(this.field[x+y*this.xSize]); 
					}
					if (this.overlay[x+y*this.xSize]) {
						UnityEngine.Object.Destroy(this.overlay[x+y*this.xSize]); 
					}
				}
			}
			
			this.field = null;
			this.overlay= null;
		}
	}
	
	// ============================
	
	public virtual void readLevel() {
		// Clears the old grid first, because the arrays are indexed with the sizes that are about
		// to be replaced.
		deleteField();
		
		// Stays 0 until the end of the method sets it from tilesNeeded.
		this.timePerLevel = 0;
		try {
			// The level number is padded to three digits, so level 7 loads the asset
			// "RoboRails007Map".
			TextAsset textFile = (TextAsset)Resources.Load("RoboRails"+currentLevel.ToString("000")+"Map", typeof(TextAsset));
			System.IO.StringReader reader = new System.IO.StringReader(textFile.text);

			string line = reader.ReadLine();
			// Only the first line is used, split on '!'. Fields 2 and 3 hold the width and height.
			// Entries start at index 6 and take four fields each, with x, y and tile id in the
			// last three.
			string[] fields = line.Split("!"[0]);

			bool overlayDone = false;
			PlateScript plateScript = null;

			reader.Close();

			this.xSize = System.Int32.Parse(fields[2]);
			this.ySize = System.Int32.Parse(fields[3]);
			
			this.field = new GameObject[this.xSize*this.ySize];
			this.overlay = new GameObject[this.xSize*this.ySize];

			isMultiPathLevel = false;

			// The bound fields.Length-1 stops the loop before the last field.
			for (int i=6; i<fields.Length-1; i=i+4) {
				// An entry whose x field is "O" switches the remaining entries to the overlay
				// section and creates nothing itself.
				if (fields[i+1] == "O") {
					overlayDone = true;
				} else {
				int x = System.Int32.Parse(fields[i+1]);
				int y = System.Int32.Parse(fields[i+2]);
				int tileType = System.Int32.Parse(fields[i+3]);
				
				// Flips rows so that file row 0 is the top of the grid: with ySize 5, file row 0
				// becomes grid row 4.
				y = ySize-1-y;

				// Marker ids 951 to 986 describe the level and create no plate.
				if (tileType >= 951 && tileType <= 986) {
					if (tileType==951) {
						isMultiPathLevel = true;
					} else {
						tilesNeeded = tileType - 950;
					}
				} else {
					// Finds the tile id in the triplet table; an id not in the table creates
					// nothing.
					for (int j=0; j<tileMappingTable.Length; j=j+3) {
						if (System.Int32.Parse(tileMappingTable[j])==tileType) {
							
							// Overlay section: only bonuses, surprise, start and the "_fix" names
							// are handled, and other names are skipped.
							if (overlayDone) {
								if (tileMappingTable[j+1]=="bonus_speed") {
									overlay[x+y*this.xSize] = (GameObject) Object.Instantiate(bonusSpeed);
									plateScript = (PlateScript)overlay[x+y*this.xSize].GetComponent(typeof(PlateScript));
									overlay[x+y*this.xSize].transform.parent = this.fieldParent.transform;
									plateScript.overlayType = 1;
									plateScript.setStart(x,y,0, System.Int32.Parse(tileMappingTable[j+2]), levelSetupTime, tileMappingTable[j+1]);
								} else if (tileMappingTable[j+1]=="bonus_time") {
									overlay[x+y*this.xSize] = (GameObject) Object.Instantiate(bonusTime);
									plateScript = (PlateScript)overlay[x+y*this.xSize].GetComponent(typeof(PlateScript));
									overlay[x+y*this.xSize].transform.parent = this.fieldParent.transform;
									plateScript.overlayType = 2;
									plateScript.setStart(x,y,0, System.Int32.Parse(tileMappingTable[j+2]), levelSetupTime, tileMappingTable[j+1]);
								} else if (tileMappingTable[j+1]=="surprise") {
									// Surprise needs a base plate already in that cell. Its real
									// material is handed to the plate script and replaced by the
									// surprise material.
									plateScript = (PlateScript)field[x+y*this.xSize].GetComponent(typeof(PlateScript));								
									plateScript.setHidden(field[x+y*this.xSize].renderer.material);
									field[x+y*this.xSize].renderer.material = materials[getMaterialIndex(tileMappingTable[j+1])];
								} else if (tileMappingTable[j+1]=="start") {
									// A start tile in the overlay section replaces whatever base
									// plate the cell had and becomes the player's start plate.
									if (field[x+y*this.xSize]) {
										UnityEngine.Object.Destroy(field[x+y*this.xSize]);
									}
									
									this.field[x+y*this.xSize] = (GameObject) Object.Instantiate(this.masterPlate);
									plateScript = (PlateScript)field[x+y*this.xSize].GetComponent(typeof(PlateScript));									
									field[x+y*this.xSize].renderer.material = materials[getMaterialIndex(tileMappingTable[j+1])];
									field[x+y*this.xSize].transform.parent = this.fieldParent.transform;
									plateScript.setStart(x,y,0, System.Int32.Parse(tileMappingTable[j+2]), levelSetupTime, tileMappingTable[j+1]);
																// if startplate is set, player will start that when he enters game
									this.startPlatePosition = new Vector3(x,y,0);
									this.startPlateRotation = Quaternion.Euler(0,0,System.Int32.Parse(tileMappingTable[j+2]));
									plateScript.playerPlate = true;
									
								} else if (tileMappingTable[j+1].EndsWith("_fix")) {
									if (this.field[x+y*this.xSize]==null) {
										this.field[x+y*this.xSize] = (GameObject) Object.Instantiate(this.masterPlate);
										this.field[x+y*this.xSize].transform.parent = this.fieldParent.transform;
										plateScript = (PlateScript)field[x+y*this.xSize].GetComponent(typeof(PlateScript));									
										field[x+y*this.xSize].renderer.material = materials[getMaterialIndex(tileMappingTable[j+1])];
										plateScript.setStart(x,y,0, System.Int32.Parse(tileMappingTable[j+2]), levelSetupTime, tileMappingTable[j+1]);
									} else {
										plateScript = (PlateScript)field[x+y*this.xSize].GetComponent(typeof(PlateScript));
										plateScript.setFix(field[x+y*this.xSize].renderer.material, System.Int32.Parse(tileMappingTable[j+2]));
										field[x+y*this.xSize].renderer.material = materials[getMaterialIndex(tileMappingTable[j+1])];
									}
								}
							} else {
								// Base section: every matched tile becomes a new plate from
								// masterPlate with its material and rotation, and a start tile
								// also records the start position.
								this.field[x+y*this.xSize] = (GameObject) Object.Instantiate(this.masterPlate);
								plateScript = (PlateScript)field[x+y*this.xSize].GetComponent(typeof(PlateScript));
								field[x+y*this.xSize].renderer.material = materials[getMaterialIndex(tileMappingTable[j+1])];
								field[x+y*this.xSize].transform.parent = this.fieldParent.transform;
								plateScript.setStart(x,y,0, System.Int32.Parse(tileMappingTable[j+2]), levelSetupTime, tileMappingTable[j+1]);
								if (tileMappingTable[j+1]=="start") {
									this.startPlatePosition = new Vector3(x,y,0);
									this.startPlateRotation = Quaternion.Euler(0,0,System.Int32.Parse(tileMappingTable[j+2]));
									plateScript.playerPlate = true;
								} 
							}
		
							
							break;
						}
					}
				}
				}
			}
		} catch (System.Exception e) {
			// Any parse or lookup error ends reading at that entry and is logged. Plates built so
			// far stay, and the time limit below is still computed.
			Debug.Log("The level could not be read:" + currentLevel.ToString("000") + ":" + e);
		}
		
		// For example, tilesNeeded 20 gives 2000 units, which is 20 seconds.
		this.timePerLevel = calculateTime(tilesNeeded);
	}
	// ============================

	public virtual void activateSpeedBonus () {
		// Spends a collected speed bonus. For speedBonusLastTime (4 s), Update advances move time
		// twice per frame, so each move takes half as long. The thruster starts here, and Update
		// stops it when the time is over; three uses earn achievement 5.
		playerCollider.active = false;
		this.speedBonus = true;
		this.speedBonusStartTime = Time.time;

		playerSpeedBonus.SetActiveRecursively(false);
		speedBonusAvailable = false;

		playerThrusterScript.startThruster();
		achievementSpeedCount++;
	}
	// ============================

	public virtual void useBonus () {
		// Collects the overlay in the cell under playerControlPoint; Update calls this halfway
		// through the move across that plate.
		int fieldX = (int)Mathf.Floor(this.playerControlPoint.x);
		int fieldY = (int)Mathf.Floor(this.playerControlPoint.y);

		PlateScript plateScript = (PlateScript)overlay[fieldX+fieldY*xSize].GetComponent(typeof(PlateScript));
		// Type 1 does not act at once: it makes the bonus available and enables the player
		// collider, so a later tap spends it.
		if (plateScript.overlayType == 1) {
			speedBonusAvailable = true;
			playerSpeedBonus.SetActiveRecursively(true);			
			playerCollider.active = true;		
		}

		// Type 2 spawns a bonusTime copy at the same spot to play its effect and extends the
		// boiler.
		if (plateScript.overlayType == 2) {
			GameObject bonusHit = (GameObject) Object.Instantiate(bonusTime);
			bonusHit.transform.parent = this.fieldParent.transform;
			bonusHit.transform.localPosition = overlay[fieldX+fieldY*xSize].transform.localPosition;
			bonusHit.transform.localRotation = overlay[fieldX+fieldY*xSize].transform.localRotation;
			
			TimeBonusScript timeBonusScript = (TimeBonusScript)bonusHit.GetComponent(typeof(TimeBonusScript));
			timeBonusScript.activate();
			
			// Adds maxPlayerMoveTimePerPlate*500 units, which is 500 units or 5 seconds at one
			// second per plate.
			boilerScript.updateTimeLeft(boilerScript.timeLeft + maxPlayerMoveTimePerPlate*500);
		}

		
		
		// Both types are destroyed, and the slot is cleared so the plate cannot trigger again;
		// every collection counts toward achievement 4.
		UnityEngine.Object.Destroy(overlay[fieldX+fieldY*xSize]);
		overlay[fieldX+fieldY*xSize] = null;
		playerOverlay=false;
		achievementBonusCount++;
		
		menuSoundPlayer.clip = soundEffekts[7];
		menuSoundPlayer.Play();
	}
	// ============================

	public virtual void continueMove (float x, float y, float cpx, float cpy, float r, int newMoveType, string newHeading) {
		// Starts one move and updates the bookkeeping. (x,y) is the offset to the destination,
		// (cpx,cpy) the offset to the control point at the centre of the plate being crossed, r
		// the change of z rotation in degrees, newMoveType the interpolation that Update uses, and
		// newHeading the direction after the move. The plate under the old control point loses
		// playerPlate, and the plate under the new one gains it.
		int fieldX = (int)Mathf.Floor(this.playerControlPoint.x);
		int fieldY = (int)Mathf.Floor(this.playerControlPoint.y);

		PlateScript plateScript = null;
		
		// The old control point can point at an empty cell, so this clear is guarded.
		if (field[fieldX+fieldY*xSize]) {
			plateScript = (PlateScript)field[fieldX+fieldY*xSize].GetComponent(typeof(PlateScript));
			plateScript.playerPlate=false;
		}
		
		// Offsets are applied to the player's actual position; z is left as it was.
		this.playerSource = this.player.transform.localPosition;
		this.playerDestination.x=playerSource.x+x;
		this.playerDestination.y=playerSource.y+y;
		this.playerControlPoint.x=playerSource.x+cpx;
		this.playerControlPoint.y=playerSource.y+cpy;

		this.playerSourceRotation= player.transform.localRotation;			
		// Only the z angle changes by r; a curve adds ±90 and a u-turn adds 180.
		this.playerDestinationRotation= Quaternion.Euler(playerSourceRotation.eulerAngles.x, playerSourceRotation.eulerAngles.y, playerSourceRotation.eulerAngles.z+r);
		this.playerMoveType = newMoveType;
		this.playerMoveTime = 0;
		this.playerMoveTimePerPlate = maxPlayerMoveTimePerPlate;
		this.playerNewHeading = newHeading;

		// A half step along one axis (out of the start plate, or into an end or start plate) takes
		// half of the per-plate time.
		if ((x==0.5f && y==0) || (x==0 && y==0.5f) || (x==-0.5f && y==0) || (x==0 && y==-0.5f)) {
			this.playerMoveTimePerPlate = maxPlayerMoveTimePerPlate/2;
		}

		this.playerMoving = true;


		fieldX = (int)Mathf.Floor(this.playerControlPoint.x);
		fieldY = (int)Mathf.Floor(this.playerControlPoint.y);
		// The new cell must hold a plate: nextPlate only calls this after checking the plate
		// ahead, and state 13 calls it for the start plate.
		plateScript = (PlateScript)field[fieldX+fieldY*xSize].GetComponent(typeof(PlateScript));
		plateScript.playerPlate=true;
		playerOverlay = (overlay[fieldX+fieldY*xSize]!=null);
		
		// Only the first 100 cells are recorded for the replay in state 15, while the count keeps
		// rising and still scores every move.
		if (achievementPlateCount<100) {
			xFieldCrossed[achievementPlateCount] = fieldX;
			yFieldCrossed[achievementPlateCount] = fieldY;
		}
		achievementPlateCount++;

	}	
	// ============================
	
	// here we check the current heading and the plate, if we can move on
	
	public virtual void nextPlate () {
		// Chooses the next move from playerHeading and the texture name and z rotation of the
		// plate ahead. Leaving the grid or hitting an empty cell ends the run in state 11. A plate
		// whose PlateScript reports moving makes this return, so it is tried again next frame. A
		// plate whose rotation does not fit matches no case, so the player waits and Update calls
		// this every frame until the plate is turned to fit or the time runs out.
		int nextX = 0;
		int nextY = 0;
		int r = 0;

		PlateScript plateScript = null;

		// The floored control point is the centre of the plate just crossed, so the plate ahead is
		// one cell further in the heading.
		int fieldX = (int)Mathf.Floor(playerControlPoint.x);
		int fieldY = (int)Mathf.Floor(playerControlPoint.y);
		
		
		string currentHeading = playerHeading;

		if (currentHeading=="E") {
			nextX = fieldX+1;
			nextY = fieldY;
			
			// Off the grid or an empty cell: the run fails in state 11.
			if (nextX<0 || nextX>=xSize || nextY<0 || nextY>=ySize || field[nextX+nextY*xSize]==null) {
				switchAppState(11);
				return;
			}
			plateScript = (PlateScript)field[nextX+nextY*xSize].GetComponent(typeof(PlateScript));			

			if (plateScript && plateScript.moving) {
				return;
			}
			

			// The angle is truncated to an integer and compared with exact 0, 90, 180 and 270.
			r = (int)field[nextX+nextY*xSize].transform.localRotation.eulerAngles.z;
			// The plate kind comes from the material's main texture name, so texture names must
			// match the table names such as "rail_red".
			string nPlateType = field[nextX+nextY*xSize].renderer.material.mainTexture.name;

			
			// Heading east into a start plate at 0° is a normal pass; at 270° the player re-enters
			// the start and the run fails once the move ends.
			if (nPlateType=="start") {
				if (r==0) {
					continueMove(0.5f, 0, 0.5f, 0,0, 0, "E");
				}
				if (r==270) {
					continueMove(0.5f, 0, 0.5f, 0,0, 0, "E");
					this.backToStart = true;
				}
			} else if (nPlateType=="end" || nPlateType=="end_blue" || nPlateType=="end_fix" || nPlateType=="end_green" || nPlateType=="end_red") {
				if (r==270) {
					continueMove(0.5f, 0, 0.5f, 0,0, 0, "E");
					this.zielErreicht = true;
				}
			} else if (nPlateType=="rail" || nPlateType=="rail_blue" || nPlateType=="rail_fix" || nPlateType=="rail_green" || nPlateType=="rail_red") {
				// A straight rail across the direction of travel is crossed edge to edge. From
				// (2.5,1) with the control point at (2,1), the destination is (3.5,1) and the new
				// control point is (3,1).
				if (r==180 || r==0) {
					continueMove(1, 0, 0.5f, 0,0, 0, "E");
				}
			} else if (nPlateType=="curve" || nPlateType=="curve_blue" || nPlateType=="curve_fix" || nPlateType=="curve_green" || nPlateType=="curve_red") {
				// Curves move half a plate on each axis through the plate centre as a Bezier
				// control point and turn the player by ±90°. From (2.5,1), a 270° curve ends at
				// (3,1.5), heading north.
				if (r==270) {
					continueMove(0.5f, 0.5f, 0.5f, 0, 90, 1, "N");
				}
				if (r==0) {
					continueMove(0.5f, -0.5f, 0.5f, 0,-90, 1, "S");
				}
			} else if (nPlateType=="curve_2" || nPlateType=="curve_2_blue" || nPlateType=="curve_2_fix" || nPlateType=="curve_2_green" || nPlateType=="curve_2_red") {
				if (r==270) {
					continueMove(0.5f, 0.5f, 0.5f, 0,90, 1, "N");
				}
				if (r==90) {
					continueMove(0.5f, 0.5f, 0.5f, 0,90, 1, "N");
				}
				if (r==180) {
					continueMove(0.5f, -0.5f, 0.5f, 0,-90, 1, "S");
				}
				if (r==0) {
					continueMove(0.5f, -0.5f, 0.5f, 0,-90, 1, "S");
				}
			} else if (nPlateType=="uturn" || nPlateType=="uturn_blue" || nPlateType=="uturn_fix" || nPlateType=="uturn_green" || nPlateType=="uturn_red") {
				// A u-turn keeps the destination equal to the source, uses the plate centre as its
				// turning point (move type 2) and reverses the heading.
				if (r==270) {
					continueMove(0, 0, 0.5f, 0, 180, 2, "W");
				}
			}
			
			
		} else if (currentHeading=="W") {
			nextX = fieldX-1;
			nextY = fieldY;
			
			if (nextX<0 || nextX>=xSize || nextY<0 || nextY>=ySize || field[nextX+nextY*xSize]==null) {
				switchAppState(11);
				return ;
			}
			plateScript = (PlateScript)field[nextX+nextY*xSize].GetComponent(typeof(PlateScript));			
			if (plateScript && plateScript.moving) {
				return;
			}
			

			r = (int)field[nextX+nextY*xSize].transform.localRotation.eulerAngles.z;
			string nPlateType = field[nextX+nextY*xSize].renderer.material.mainTexture.name;
			
			if (nPlateType=="start") {
				if (r==180) {
					continueMove(-0.5f, 0, -0.5f, 0,0, 0,"W");
				}
				if (r==90) {
					continueMove(-0.5f, 0, -0.5f, 0,0, 0, "W");
					backToStart = true;
				}
			} else if (nPlateType=="end" || nPlateType=="end_blue" || nPlateType=="end_fix" || nPlateType=="end_green" || nPlateType=="end_red") {
				if (r==90) {
					continueMove(-0.5f, 0, -0.5f, 0,0, 0, "W");
					this.zielErreicht = true;
				}
			} else if (nPlateType=="rail" || nPlateType=="rail_blue" || nPlateType=="rail_fix" || nPlateType=="rail_green" || nPlateType=="rail_red") {
				if (r==180 || r==0) {
					continueMove(-1, 0, -0.5f, 0,0, 0, "W");
				}
			} else if (nPlateType=="curve" || nPlateType=="curve_blue" || nPlateType=="curve_fix" || nPlateType=="curve_green" || nPlateType=="curve_red") {
				if (r==180) {
					continueMove(-0.5f, 0.5f, -0.5f, 0,-90, 1, "N");
				}
				if (r==90) {
					continueMove(-0.5f, -0.5f, -0.5f, 0,90, 1, "S");
				}
			} else if (nPlateType=="curve_2" || nPlateType=="curve_2_blue" || nPlateType=="curve_2_fix" || nPlateType=="curve_2_green" || nPlateType=="curve_2_red") {
				if (r==180) {
					continueMove(-0.5f, 0.5f, -0.5f, 0,-90, 1, "N");
				}
				if (r==0) {
					continueMove(-0.5f, 0.5f, -0.5f, 0,-90, 1, "N");
				} 
				if (r==270) {
					continueMove(-0.5f, -0.5f, -0.5f, 0,90, 1, "S");
				}
				if (r==90) {
					continueMove(-0.5f, -0.5f, -0.5f, 0,90, 1, "S");
				}
			} else if (nPlateType=="uturn" || nPlateType=="uturn_blue" || nPlateType=="uturn_fix" || nPlateType=="uturn_green" || nPlateType=="uturn_red") {
				if (r==90) {
					continueMove(0, 0, -0.5f, 0, 180, 2, "E");
				}
			}			
			
		} else if (currentHeading=="S") {
			nextX = fieldX;
			nextY = fieldY-1;
			
			if (nextX<0 || nextX>=xSize || nextY<0 || nextY>=ySize || field[nextX+nextY*xSize]==null) {
				switchAppState(11);
				return;
			}
			plateScript = (PlateScript)field[nextX+nextY*xSize].GetComponent(typeof(PlateScript));			
			if (plateScript && plateScript.moving) {
				return;
			}
			

			r = (int)field[nextX+nextY*xSize].transform.localRotation.eulerAngles.z;
			string nPlateType = field[nextX+nextY*xSize].renderer.material.mainTexture.name;

			if (nPlateType=="start") {
				if (r==90) {
					continueMove(0, -0.5f, 0, -0.5f,0, 0, "S");
				}
				if (r==180) {
					continueMove(0, -0.5f, 0, -0.5f,0, 0, "S");
					backToStart = true;
				}
			} else if (nPlateType=="end" || nPlateType=="end_blue" || nPlateType=="end_fix" || nPlateType=="end_green" || nPlateType=="end_red") {
				if (r==180) {
					continueMove(0, -0.5f, 0, -0.5f,0, 0, "S");
					this.zielErreicht = true;
				}
			} else if (nPlateType=="rail" || nPlateType=="rail_blue" || nPlateType=="rail_fix" || nPlateType=="rail_green" || nPlateType=="rail_red") {
				if (r==90 || r==270) {
					continueMove(0, -1, 0, -0.5f,0, 0, "S");
				}
			} else if (nPlateType=="curve" || nPlateType=="curve_blue" || nPlateType=="curve_fix" || nPlateType=="curve_green" || nPlateType=="curve_red") {
				if (r==270) {
					continueMove(-0.5f, -0.5f, 0, -0.5f, -90, 1, "W");
				}
				if (r==180) {
					continueMove(0.5f, -0.5f, 0, -0.5f,90, 1, "E");
				}
			} else if (nPlateType=="curve_2" || nPlateType=="curve_2_blue" || nPlateType=="curve_2_fix" || nPlateType=="curve_2_green" || nPlateType=="curve_2_red") {
				if (r==270) {
					continueMove(-0.5f, -0.5f, 0, -0.5f, -90, 1, "W");
				}
				if (r==90) {
					continueMove(-0.5f, -0.5f, 0, -0.5f, -90, 1, "W");
				}
				if (r==180) {
					continueMove(0.5f, -0.5f, 0, -0.5f,90, 1, "E");
				}
				if (r==0) {
					continueMove(0.5f, -0.5f, 0, -0.5f,90, 1, "E");
				}
			} else if (nPlateType=="uturn" || nPlateType=="uturn_blue" || nPlateType=="uturn_fix" || nPlateType=="uturn_green" || nPlateType=="uturn_red") {
				if (r==180) {
					continueMove(0, 0, 0, -0.5f, 180, 2, "N");
				}
			}			
			
		} else if (currentHeading=="N") {
			nextX = fieldX;
			nextY = fieldY+1;
			
			if (nextX<0 || nextX>=xSize || nextY<0 || nextY>=ySize || field[nextX+nextY*xSize]==null) {
				switchAppState(11);
				return;
			}
			plateScript = (PlateScript)field[nextX+nextY*xSize].GetComponent(typeof(PlateScript));			
			if (plateScript && plateScript.moving) {
				return;
			}
			

			r = (int)field[nextX+nextY*xSize].transform.localRotation.eulerAngles.z;
			string nPlateType = field[nextX+nextY*xSize].renderer.material.mainTexture.name;

			if (nPlateType=="start") {
				if (r==270) {
					continueMove(0, 0.5f, 0, 0.5f, 0, 0, "N");
					
				}
				if (r==0) {
					continueMove(0, 0.5f, 0, 0.5f, 0, 0, "N");
					backToStart = true;
				}

			} else if (nPlateType=="end" || nPlateType=="end_blue" || nPlateType=="end_fix" || nPlateType=="end_green" || nPlateType=="end_red") {
				if (r==0) {
					continueMove(0, 0.5f, 0, 0.5f, 0, 0, "N");
					this.zielErreicht = true;
				}
			} else if (nPlateType=="rail" || nPlateType=="rail_blue" || nPlateType=="rail_fix" || nPlateType=="rail_green" || nPlateType=="rail_red") {
				if (r==90 || r==270) {
					continueMove(0, 1, 0, 0.5f, 0, 0, "N");
				}
			} else if (nPlateType=="curve" || nPlateType=="curve_blue" || nPlateType=="curve_fix" || nPlateType=="curve_green" || nPlateType=="curve_red") {
				if (r==0) {
					continueMove(-0.5f, 0.5f, 0, 0.5f, 90, 1, "W");
				}
				if (r==90) { 
					continueMove(0.5f, 0.5f, 0, 0.5f, -90, 1, "E");
				}
			} else if (nPlateType=="curve_2" || nPlateType=="curve_2_blue" || nPlateType=="curve_2_fix" || nPlateType=="curve_2_green" || nPlateType=="curve_2_red") {
				if (r==0) {
					continueMove(-0.5f, 0.5f, 0, 0.5f, 90, 1, "W");
				}
				if (r==180) {
					continueMove(-0.5f, 0.5f, 0, 0.5f, 90, 1, "W");
				}
				if (r==90) {
					continueMove(0.5f, 0.5f, 0, 0.5f, -90, 1, "E");
				}
				if (r==270) {
					continueMove(0.5f, 0.5f, 0, 0.5f, -90, 1, "E");
				}
			} else if (nPlateType=="uturn" || nPlateType=="uturn_blue" || nPlateType=="uturn_fix" || nPlateType=="uturn_green" || nPlateType=="uturn_red") {
				if (r==0) {
					continueMove(0, 0, 0, 0.5f, 180, 2, "S");
				}
			}			
		}
			
		// When no move was possible, an idle clip index from Random.value*4+1 is picked, but only
		// while the sound sequencer is ready.
		if (!playerMoving && playSoundEffectState==0) {
			playSoundEffect = (int)(Random.value*4+1);
			playSoundEffectState = 1;
		}
	}
	
	// ============================

	// Called by Unity when this object is instantiated
	public virtual void Awake() {
		// Sets text colours and loads the volumes, the language tables and the run-tracking
		// collections, starts Game Center sign-in if enabled, and then chooses the first state.
		// readLanguageFile and the allocations must come before switchAppState, since state 8 uses
		// translate and clears achievementRotate.
		Color theColor = new Color(0.8156863f,0.7058824f,0.2745098f,1);
		Color theShadowColor = new Color(0.6705882f,0.1607843f,0.06666667f,1);

		newHighScore.renderer.material.SetColor("_Color", theColor);
		playerTalkText.renderer.material.SetColor("_Color", theColor);
		achievementText1.renderer.material.SetColor("_Color", theColor);
		achievementText2.renderer.material.SetColor("_Color", theColor);
		levelNameBackText.renderer.material.SetColor("_Color", theColor);
		levelNameBackTextShadow.renderer.material.SetColor("_Color", theShadowColor);
		
		// Both volumes default to 80 percent. The rolling sound plays at half the effects volume,
		// and any volume below 1 disables its player entirely.
		soundVolume = PlayerPrefs.GetFloat("soundVolume", 80.0f);
		musicVolume = PlayerPrefs.GetFloat("musicVolume", 80.0f);
		menuSoundPlayer.volume = soundVolume/100.0f;
		thrusterSound.volume = soundVolume/100.0f;
		rollingSoundPlayer.volume = soundVolume/200.0f;
		backgroundPlayer.volume = musicVolume/100.0f;
		if (soundVolume < 1.0f) {
			this.menuSoundPlayer.enabled=false;
		}
		if (musicVolume < 1.0f) {
			this.backgroundPlayer.enabled=false;
		}

		// The menu track 0 plays at once without a fade; state changes switch tracks through
		// fadeInStatus.
		this.currentMusicTrack = 0;
		this.nextMusicTrack = -1;
		
		this.backgroundPlayer.clip = backgroundMusic[this.currentMusicTrack];
		if (this.backgroundPlayer.enabled) {
			this.backgroundPlayer.Play();
		}
		
		// 35 plates at one second each give a boiler capacity of 3500 units.
		maxTimePerLevel = calculateTime(35);

		readLanguageFile();

		this.initialPlayerWheelPosition= playerWheel.transform.localPosition;
		this.initialPlayerWheelRotation= playerWheel.transform.localRotation;

		achievementRotate = new Hashtable();
		achievementLevel = new int[5];
		xFieldCrossed = new int[100];
		yFieldCrossed = new int[100];
		
		
		gameCenterActive = false;
		gameCenterAvailable = GameCenterBinding.isGameCenterAvailable();

		// The "gamecenter" preference defaults to 1, so sign-in is attempted unless the player has
		// turned it off in the options.
		if( gameCenterAvailable && PlayerPrefs.GetInt("gamecenter", 1) == 1 ) {
			setupGamecenterListener();
			GameCenterBinding.authenticateLocalPlayer();
		}
		
		// A stored level of 0 means there is no saved progress, so the game starts level 1
		// straight away; otherwise it opens the main menu.
		currentLevel = PlayerPrefs.GetInt("currentLevel", 0);
		currentTheme = PlayerPrefs.GetInt("currentTheme", 0);
		if (currentLevel==0) {
			currentLevel=1;
			currentTheme=1;
			switchAppState(8);
		} else {
			switchAppState(0);
		}

		// 0.9 is the horizontal scale for resolutions not listed below.
		Vector3 backgroundScale = backgroundPlane.transform.localScale;
		backgroundScale.x = 0.9f;

		// normal
		if (Screen.width==1024 && Screen.height==768) {
			backgroundScale.x = 0.8f;
		} else if (Screen.width==800) {
			backgroundScale.x = 1;
		} else if (Screen.width==854) {
			backgroundScale.x = 1.06f;
		} else if (Screen.width==1024) {
			backgroundScale.x = 1.05f;
		}		
		backgroundPlane.transform.localScale = backgroundScale;

		menuSoundPlayer.pitch = 1.4f;
	}
	// ============================

	// called about 50x per second
	public virtual void FixedUpdate () {
		// Idle sound sequencer: play, wait for the clip to end, wait 1.5 s, then allow the next
		// idle sound.
		if (playSoundEffectState==1) {
			menuSoundPlayer.clip = soundEffekts[playSoundEffect];
			menuSoundPlayer.Play();
			playSoundEffectState=2;
		} else if (playSoundEffectState==2) {
			if (!menuSoundPlayer.isPlaying) {
				playSoundEffectState=3;
				soundEffectGap=0;
			}
		} else if (playSoundEffectState==3) {
			soundEffectGap=soundEffectGap+Time.deltaTime;
			if (soundEffectGap>1.5f) {
				playSoundEffectState=0;
			}
		}
		
		// Fades in steps of 0.01 per fixed step and only while music is enabled. At the default
		// 0.02 s step, a volume of 0.8 takes 80 steps, about 1.6 s, each way.
		if (this.fadeInStatus!=0  && this.backgroundPlayer.enabled) {
			
			if (this.fadeInStatus==1) {
				this.backgroundPlayer.volume-=0.01f;
				if (this.backgroundPlayer.volume<=0) {
					this.backgroundPlayer.volume=0;
					this.fadeInStatus=2;
					this.backgroundPlayer.Stop();
					
					// The track is swapped at silence; the fade-in then stops at the configured
					// music volume.
					this.currentMusicTrack = this.nextMusicTrack;
					this.nextMusicTrack = -1;
					this.backgroundPlayer.clip = backgroundMusic[this.currentMusicTrack];
					
					this.backgroundPlayer.Play();
				}
			} else {
				this.backgroundPlayer.volume+=0.01f;
				if (this.backgroundPlayer.volume>=musicVolume/100) {
					this.backgroundPlayer.volume=musicVolume/100;
					this.fadeInStatus=0;
				}
			}
		}
		
		// Advances the face one frame every 0.15 s and stops once the index reaches the last frame
		// of unluckyFace.
		if (animateFace.active) {
			animateFaceTime+=Time.deltaTime;
			if (animateFaceTime > 0.15f) {
				animateFaceTime=0;
				if (animateFaceStatus==0) {
					animateFaceIndex = animateFaceIndex+1;
				
					if (animateFaceIndex >= unluckyFace.Length-1) {
						animateFaceStatus = 1;
					} 
					if (animateFaceLucky) {
						animateFace.renderer.material.mainTexture = luckyFace[animateFaceIndex];
					} else {
						animateFace.renderer.material.mainTexture = unluckyFace[animateFaceIndex];
					}
				}
			}
		}

		// Out of time: after 2 s the plates dissolve and the failure screen appears.
		if (applicationState==12) {
			if (Time.time - this.lastApplicationSwitchTime > 2) {
				this.disolveLevel();
				switchAppState(7);
			}
		} else if (applicationState==14) {
			// Converts leftover time into points: 4 units for 20 points per fixed step, then
			// single units for the last few. For 1000 units that is 249 steps of 4 and 4 steps of
			// 1, giving 5000 points in about 5 s at 50 steps per second.
			if (this.boilerScript.timeLeft>4) {
				this.levelScore = this.levelScore + 4*scorePointsForWater;
				this.totalScore = this.totalScore + 4*scorePointsForWater;
				this.themeScore = this.themeScore + 4*scorePointsForWater;
				this.boilerScript.timeLeft = this.boilerScript.timeLeft - 4;
				this.boilerScript.updateTimeLeft(this.boilerScript.timeLeft);
				this.lastApplicationSwitchTime=Time.time;
			} else if (this.boilerScript.timeLeft>0) {
				this.levelScore = this.levelScore + scorePointsForWater;
				this.totalScore = this.totalScore + scorePointsForWater;
				this.themeScore = this.themeScore + scorePointsForWater;
				this.boilerScript.timeLeft = this.boilerScript.timeLeft - 1;
				this.boilerScript.updateTimeLeft(this.boilerScript.timeLeft);	
				this.lastApplicationSwitchTime=Time.time;
			}
			
			// Moves on once the boiler is empty, which is at once if it already was.
			if (this.boilerScript.timeLeft <= 0) {
				this.switchAppState(15);
			}
		}
		// Counts one plate every 0.2 s and adds 100 points each time; for recorded cells that
		// still hold a plate, it also animates the plate and spawns a points marker. 12 plate
		// moves take about 2.4 s and add 1200 points.
		if (applicationState==15) {
			plateCountTime=plateCountTime+Time.deltaTime;
			if (plateCountTime>0.2f) {
				PlateScript plateScript = null;
				plateCountTime = 0;
				if (platesCounted<100 && field[xFieldCrossed[platesCounted]+yFieldCrossed[platesCounted]*xSize]!=null) {
					plateScript = (PlateScript)field[xFieldCrossed[platesCounted]+yFieldCrossed[platesCounted]*xSize].GetComponent(typeof(PlateScript));			
					if (plateScript) {
						plateScript.animateScore();
					}
					
					GameObject platePoint = (GameObject) Object.Instantiate(platePoints);
					platePoint.transform.parent = this.fieldParent.transform;
					platePoint.transform.localPosition = new Vector3(xFieldCrossed[platesCounted],yFieldCrossed[platesCounted],0);
					Color theColor = new Color(0.2f,0.42352942f,0.6862745f,1);
					platePoint.renderer.material.SetColor("_Color", theColor);
					platePoint.SetActiveRecursively(true);
					
				}
				platesCounted=platesCounted+1;
				this.levelScore = this.levelScore + scorePerPlate;
				this.totalScore = this.totalScore + scorePerPlate;
				this.themeScore = this.themeScore + scorePerPlate;

				
				// After the last plate, the order is the new-highscore state, then the achievement
				// card, then the plain score state.
				if (platesCounted>=achievementPlateCount) {
					if (highScore) {
						this.switchAppState(17);
					} else if (achievementWon>0) {
						this.switchAppState(16);
					} else {
						this.switchAppState(18);
					}
				}
			}							
		}
		// Pulses the highscore text between scale 0.1 and 0.42, changing by deltaTime/2 per fixed
		// step (0.01 at 0.02 s), so each half of the pulse takes about 32 steps.
		if (applicationState==17) {
			if (highscoreGrowing) {
				if (newHighScore.transform.localScale.x<0.42f) {
					newHighScore.transform.localScale = newHighScore.transform.localScale + new Vector3(Time.deltaTime/2, Time.deltaTime/2, Time.deltaTime/2);
				} else {
					highscoreGrowing = false;
					highscoreBounces=highscoreBounces+1;
				}
			} else {
				if (newHighScore.transform.localScale.x>0.1f) {
					newHighScore.transform.localScale = newHighScore.transform.localScale - new Vector3(Time.deltaTime/2, Time.deltaTime/2, Time.deltaTime/2);
				} else {
					highscoreGrowing = true;
				}
			}
			
			// After 2 s, continue to the achievement card if one was won, otherwise to the score
			// state.
			if (Time.time - this.lastApplicationSwitchTime > 2) {
				if (achievementWon>0) {
					this.switchAppState(16);
				} else {
					this.switchAppState(18);
				}
			}
		}
		// The achievement card stays for 8 s.
		if (applicationState==16) {
			if (Time.time - this.lastApplicationSwitchTime > 8) {
				this.switchAppState(18);
			}
		}
		if (applicationState==18) {
			if (Time.time - this.lastApplicationSwitchTime > 1) {
				// The last part of a theme (a level divisible by levelPerTheme) shows the
				// theme-completed card before the score screen.
				if (currentLevel%levelPerTheme==0) {
					this.switchAppState(19);
				} else {
					this.switchAppState(5);
				}
			}
		}
		// After the card of the final theme, the game ends on state 6; otherwise the score screen
		// follows.
		if (applicationState==19) {
			if (Time.time - this.lastApplicationSwitchTime > 5) {
				if (currentTheme==maxTheme) {
					this.switchAppState(6);
				} else {
					this.switchAppState(5);
				}
			}
		}
		// Waits until the plates have finished appearing before asking for the start tap.
		if (applicationState==8) {
			if (Time.time - this.lastApplicationSwitchTime > this.levelSetupTime) {
				this.switchAppState(10);
			}
		}
		if (applicationState==9) {
			TextMesh tmText = (TextMesh)playerTalkText.GetComponent(typeof(TextMesh));
			// Fills the boiler by 10 units per fixed step, capped at timePerLevel, and sets it to
			// full when the countdown ends.
			boilerScript.timeLeft=boilerScript.timeLeft+10;
			if (boilerScript.timeLeft>this.timePerLevel) {
				boilerScript.timeLeft = this.timePerLevel;
			}
			boilerScript.updateTimeLeft(boilerScript.timeLeft);
			
			
			// 3, 2 and 1 each show for half a second; the switch to state 13 happens in the half
			// second after that.
			if (Time.time - this.lastApplicationSwitchTime < 0.5f) {
				tmText.text = "3";
			} else if (Time.time - this.lastApplicationSwitchTime < 1.0f) {
				tmText.text = "2";
			} else if (Time.time - this.lastApplicationSwitchTime < 1.5f) {
				tmText.text = "1";
			} else if (Time.time - this.lastApplicationSwitchTime < 2.0f) {
				boilerScript.updateTimeLeft(this.timePerLevel);
				this.switchAppState(13);
			}

			// The level banner slides up at one unit per second until it reaches y 2.9.
			if (levelNameBack.transform.localPosition.y<2.9f) {
				levelNameBack.transform.localPosition = levelNameBack.transform.localPosition + new Vector3(0, Time.deltaTime, 0);			
			}
		}
		if (applicationState==13) {
			// In FixedUpdate, Time.deltaTime is the fixed step, so 0.02 s removes 2 units per
			// step, or 100 units per second.
			boilerScript.updateTimeLeft(boilerScript.timeLeft-Mathf.RoundToInt(Time.deltaTime*100));
			if (boilerScript.timeLeft <= 0) {
				boilerScript.updateTimeLeft(0);
				switchAppState(12);
				return;
			}
		}
		// The firework is hidden 10 s after the final screen appears.
		if (applicationState==6) {
			if (Time.time - this.lastApplicationSwitchTime > 10.0f) {
				if (endFirework.active) {
					endFirework.SetActiveRecursively(false);
				}
			}
		}

		
		// The start tap recorded in Update begins the countdown.
		if (applicationState==10) {
			if (touchDone) {
				this.touchDone = false;
				this.switchAppState(9);
			}
		}
	}

	// ============================
	
	public virtual void wackelX() {
		// Adds a random pitch wobble of up to ±1.5° and limits it to about ±10°. eulerAngles.x
		// reports -10° as 350, so values between 300 and 350 are raised to 350, and values between
		// 10 and 100 are lowered to 10.
		float z=player.transform.localRotation.eulerAngles.x + (Random.value-0.5f)*3;
		
		Quaternion rotation = this.player.transform.localRotation;
		Vector3 angles = rotation.eulerAngles;
		angles.x=z;
		rotation.eulerAngles = angles;
		this.player.transform.localRotation = rotation;

		if (this.player.transform.localRotation.eulerAngles.x>300) {
			if (this.player.transform.localRotation.eulerAngles.x<350) {
				rotation = this.player.transform.localRotation;
				angles = rotation.eulerAngles;
				angles.x=350;
				rotation.eulerAngles = angles;
				this.player.transform.localRotation = rotation;
			}
		}

		if (this.player.transform.localRotation.eulerAngles.x<100) {
			if (this.player.transform.localRotation.eulerAngles.x>10) {
				rotation = this.player.transform.localRotation;
				angles = rotation.eulerAngles;
				angles.x=10;
				rotation.eulerAngles = angles;
				this.player.transform.localRotation = rotation;
			}
		}
	}
	
	// Called once per frame by Unity
	public virtual void Update () {
		// Fall animation: the player slides away from the camera and to the left while the wheel
		// drops and tumbles; after 2 s the failure screen follows. Returning here skips input and
		// movement.
		if (applicationState==11) {
			this.player.transform.position = this.player.transform.position - new Vector3(0, 0, Time.deltaTime*5);
			this.player.transform.position = this.player.transform.position - new Vector3(Time.deltaTime*1, 0, 0);
			this.playerWheel.transform.localPosition = this.playerWheel.transform.localPosition - new Vector3(0, Time.deltaTime*5, 0);
			this.playerWheel.transform.Rotate(Random.value*10, Random.value*10, Random.value*10);
			
			if (Time.time - this.lastApplicationSwitchTime > 2) {
				switchAppState(7);
			}
			return;
		}		
		
		// continue steaming
		if (applicationState==9) {
			// The wheel spins in place, and the yaw wobbles randomly but is held between 10° and
			// 30° around the 20° set in state 10.
			this.playerWheel.transform.Rotate(Vector3.left * Time.deltaTime * 400);			
			Quaternion rotation = this.player.transform.localRotation;
			Vector3 angles = rotation.eulerAngles;
			angles.y = this.player.transform.localRotation.eulerAngles.y + (Random.value-0.5f)*3;
			rotation.eulerAngles = angles;
			this.player.transform.localRotation = rotation;

			if (this.player.transform.localRotation.eulerAngles.y<10) {
				rotation = this.player.transform.localRotation;
				angles = rotation.eulerAngles;
				angles.y=10;
				rotation.eulerAngles = angles;
				this.player.transform.localRotation = rotation;
			}

			if (this.player.transform.localRotation.eulerAngles.y>30) {
				rotation = this.player.transform.localRotation;
				angles = rotation.eulerAngles;
				angles.y=30;
				rotation.eulerAngles = angles;
				this.player.transform.localRotation = rotation;
			}			
		
			wackelX();
		}
		
		// Arrive? then rotate
		if (applicationState==14 || applicationState==15) {
			// Interpolates to the tilted pose prepared in state 14, reaching it after one second.
			playerMoveTime+=Time.deltaTime;
			float f  = playerMoveTime/1;
			if (f>1) {
				f=1;
			}
			player.transform.localRotation = Quaternion.Lerp(playerSourceRotation, playerDestinationRotation, f);
			player.transform.localPosition = Vector3.Lerp(playerSource, playerDestination, f);			
			this.playerWheel.transform.Rotate(Vector3.left * Time.deltaTime * 100);
		}
		
		if (applicationState==6 && endFirework.active) {
			// playerMoveTime is reused as a timer that moves the firework to a new random x every
			// 2 s.
			playerMoveTime+=Time.deltaTime;
			if (playerMoveTime>2) {
				playerMoveTime=0;
				endFirework.transform.localPosition = new Vector3(Random.value*6, 0, 0);
			}
		}
		
		// Touches are only read while waiting to start, during the countdown and while playing.
		if (applicationState!=13 && applicationState!=9 && applicationState!=10) {
			return;
		}

		// Only a single touch in its began phase is taken; multi-touch and drags are ignored.
		if (Input.touchCount == 1) {
			Touch touch = Input.GetTouch(0);
			if (touch.phase == TouchPhase.Began){ 
				this.touchPos = touch.position;
				this.touchDone = true;
			}
		}

		if (applicationState!=13 && applicationState!=9) {
			return;
		}

		// Plates can be turned during the countdown and while playing; the tap is a ray from the
		// camera through the touch point.
		if (touchDone) {
			this.touchDone = false;
		    Ray ray = Camera.main.ScreenPointToRay(new Vector3(touchPos.x, touchPos.y, 0));

		    RaycastHit hit =  new RaycastHit();
		    if (Physics.Raycast(ray, out hit, Mathf.Infinity)){
		    	GameObject touchedPlate = hit.collider.gameObject;
		    	if (touchedPlate) {
		    		this.rotatePlate(touchedPlate);
		    	}
		    }
		}

		if (applicationState!=13) {
			return;
		}

		
		// Ends the double speed after speedBonusLastTime seconds and stops the thruster.
		if (speedBonus) {
			if (Time.time - this.speedBonusStartTime > speedBonusLastTime) {
				speedBonus=false;
				playerThrusterScript.StartCoroutine_Auto(playerThrusterScript.stopThruster());
			}
		}

		

		
		if (this.playerMoving) {
			playerMoveTime+=Time.deltaTime;

			// The second increment doubles the speed of every move while the bonus runs.
			if (speedBonus) {
				playerMoveTime+=Time.deltaTime;
			}
			
			this.playerWheel.transform.Rotate(Vector3.left * Time.deltaTime * 400);
			
			// Fraction of the move done, clamped to 1 so the last frame lands on the destination.
			float f  = playerMoveTime/this.playerMoveTimePerPlate;
			if (f>1) {
				f=1;
			}
			// Type 0 moves in a straight line with no rotation.
			if (playerMoveType==0) {
				this.player.transform.localPosition = Vector3.Lerp(playerSource, playerDestination, f);
				dustStorm.SetActiveRecursively(false);

			} else if (playerMoveType==1) {
				// Q[t] = (1 - t)2P0 + 2(1 - t)tP1 + t2P2
				// B(t) = (1-t)^3 * P0 + 3* (1-t)^2 * t * P1 + 3* (1-t) * t^2 * P2 + t^3 * P3
				
				float newPositionX = (1f-f)*(1f-f) * playerSource.x + 2f * f * (1f-f) * playerControlPoint.x + f * f * playerDestination.x;
				// Quadratic Bezier; the cubic form in the comment above is not used. At f = 0.5
				// the weights are 0.25, 0.5 and 0.25, so a curve from (2.5,1) through (3,1) to
				// (3,1.5) is at (2.875,1.125) halfway through.
				float newPositionY = (1f-f)*(1f-f) * playerSource.y + 2f * f * (1f-f) * playerControlPoint.y + f * f * playerDestination.y;
				
				this.player.transform.localPosition = new Vector3(newPositionX, newPositionY, playerDestination.z);
				
				// The heading turns evenly with the same fraction, so a curve's ±90° is half done
				// at the curve's midpoint.
				player.transform.localRotation = Quaternion.Lerp(playerSourceRotation, playerDestinationRotation, f);
				
				dustStorm.SetActiveRecursively(true);
				dustStorm.transform.localPosition = this.player.transform.localPosition;
				dustStorm.transform.localRotation = this.player.transform.localRotation;
			} else if (playerMoveType==2) {
				// A u-turn runs in thirds: drive to the turning point, rotate in place by 180°,
				// then drive back to the destination.
				if (this.playerMoveTime<=this.playerMoveTimePerPlate/3) {
					f  = playerMoveTime/(this.playerMoveTimePerPlate/3);
					this.player.transform.localPosition = Vector3.Lerp(playerSource, playerControlPoint, f);
					dustStorm.SetActiveRecursively(false);

				} else if (this.playerMoveTime>=this.playerMoveTimePerPlate/3 && this.playerMoveTime<=2*this.playerMoveTimePerPlate/3) {
					f = (playerMoveTime-this.playerMoveTimePerPlate/3)/(this.playerMoveTimePerPlate/3);
					player.transform.localRotation = Quaternion.Lerp(playerSourceRotation, playerDestinationRotation, f);
					
					dustStorm.SetActiveRecursively(true);
					dustStorm.transform.localPosition = this.player.transform.localPosition;
					dustStorm.transform.localRotation = this.player.transform.localRotation;
				} else {
					f  = (playerMoveTime-2*this.playerMoveTimePerPlate/3)/(this.playerMoveTimePerPlate/3);
					this.player.transform.localPosition = Vector3.Lerp(playerControlPoint, playerDestination, f);
					dustStorm.SetActiveRecursively(false);

				}
			}
			
			
			wackelX();
			
			// Bonuses are collected halfway across their plate.
			if (playerOverlay && playerMoveTime>=this.playerMoveTimePerPlate/2) {
				useBonus();
			}
			
			
			// At the end of a move, the exact destination and rotation are set so the next move
			// starts from clean values; the new heading takes effect only now.
			if (playerMoveTime>=this.playerMoveTimePerPlate) {
				this.playerMoving=false;
				this.playerMoveTime=0;
				this.player.transform.localPosition = this.playerDestination;
				this.player.transform.localRotation = playerDestinationRotation;
				this.playerHeading = playerNewHeading;
				
				// Reaching the end plate wins and leaving through the start plate fails, but only
				// once the move into that plate is complete.
				if (zielErreicht) {
					this.switchAppState(14);
					return;
				} 
				
				if (backToStart) {
					this.switchAppState(11);
					return;
				}
			}
		}
		
		// Called in the same frame the move ended, so the next move can start without a one-frame
		// pause.
		if (!this.playerMoving) {
			nextPlate();
		}
		
		// The rolling sound loops while a move is running and stops while the player waits.
		if (this.playerMoving) {
			if (!rollingSoundPlayer.isPlaying) {
				rollingSoundPlayer.Play();
			}
		} else {
			if (rollingSoundPlayer.isPlaying) {
				rollingSoundPlayer.Stop();
			}
		}
	}

	// ============================
		
	public virtual void disolveLevel() {
		// Makes every plate and overlay vanish over levelSetupTime through setLost. The objects
		// and array slots remain until deleteField runs, directly or through readLevel.
		PlateScript plateScript = null;
		
		if (field!=null) {
			for (int x=0; x<xSize; x=x+1) {
				for (int y=0; y<ySize; y=y+1) {
					if (field[x+y*xSize]) {
						plateScript = (PlateScript)field[x+y*xSize].GetComponent(typeof(PlateScript));			
						plateScript.setLost(levelSetupTime);
					}
					if (overlay[x+y*xSize]) {
						plateScript = (PlateScript)overlay[x+y*xSize].GetComponent(typeof(PlateScript));			
						plateScript.setLost(levelSetupTime);
					}
				}
			}
		}
	}
	// ============================
	
	public virtual void rotatePlate(GameObject touchedPlate) {
		// Reacts to a tapped object. It spends a waiting speed bonus when the player's own plate
		// or a non-plate object is hit; otherwise it rotates the plate and, for grouped types,
		// every other plate of the same type.
		PlateScript plateScript = (PlateScript)touchedPlate.GetComponent(typeof(PlateScript));			
		if (plateScript) {
			
			int ptype = plateScript.plateType;
			// With a bonus waiting, a tap on the player's plate spends the bonus instead of
			// turning the plate.
			if (speedBonusAvailable && plateScript.playerPlate) {
				activateSpeedBonus();
			} else {
				
				// Plates of type 1 and hidden plates show the kaputtePlatte effect when tapped,
				// except while the player is on them.
				if (plateScript.plateType==1 || plateScript.hidden) { // X/Y
					if (!plateScript.playerPlate) {
						GameObject platteKaputt = (GameObject) Object.Instantiate(kaputtePlatte);
						platteKaputt.transform.parent = this.fieldParent.transform;
						Vector3 v = new Vector3(0,0,0);
						Quaternion q = platteKaputt.transform.localRotation;
						q.eulerAngles = v;
						platteKaputt.transform.localRotation = q;
						platteKaputt.transform.localPosition = plateScript.startPos;
						platteKaputt.active = true;
					}
				}

				// A hidden plate is turned, and the return value of rotateRight is ignored.
				if (plateScript.hidden) {
					plateScript.rotateRight();
				} else if (plateScript.rotateRight()) {
					
					// When rotateRight returns true the plate is destroyed and its cell emptied,
					// which nextPlate then treats as the end of the track. The cell index comes
					// from the plate's startPos.
					UnityEngine.Object.Destroy(field[(int)(plateScript.startPos.x+plateScript.startPos.y*xSize)]);
					field[(int)(plateScript.startPos.x+plateScript.startPos.y*xSize)] = null;
				} else {
					// Each position counts once toward achievement 1, however often it is turned.
					if (!achievementRotate.ContainsKey(plateScript.startPos)) {
						achievementRotate.Add(plateScript.startPos, "1");
					}
					// Types above 1 rotate together: every other plate or overlay with the same
					// plateType turns once as well.
					if (ptype>1) {
						// Selektiere Thema nach Typ
						for (int x=0; x<xSize; x=x+1) {
							for (int y=0; y<ySize; y=y+1) {
								if (field[x+y*xSize] && touchedPlate != field[x+y*xSize]) {
									plateScript = (PlateScript)field[x+y*xSize].GetComponent(typeof(PlateScript));			
									if (plateScript && plateScript.plateType==ptype) {
										plateScript.rotateRight();
									}
								}
								if (overlay[x+y*xSize] && touchedPlate != overlay[x+y*xSize]) {
									plateScript = (PlateScript)overlay[x+y*xSize].GetComponent(typeof(PlateScript));			
									if (plateScript && plateScript.plateType==ptype) {
										plateScript.rotateRight();
									}
								}
							}
						}						
					}
				}
			}
		} else {
			// A hit on an object without a PlateScript also spends a waiting speed bonus;
			// playerCollider is enabled only while one is waiting.
			if (this.speedBonusAvailable) {
				activateSpeedBonus();
			}
		}
	}
	
	// ============================

	// The user interface
	public virtual void OnGUI () {
		float guiButtonWidth;
		float guiButtonHeight;
		float guiAllHeight = 0;
		float guiAllWidth = 0;
		float guiX = 0;
		float guiY = 0;
		int i; 

		// Layout is designed for 480×320 and scaled by the smaller axis ratio. On 1024×768 the
		// ratios are 2.13 and 2.4, so 2.13 is used, and since it is at least 2 the retina skin is
		// chosen.
		float scaleH = Screen.width/480f;
		float scaleV = Screen.height/320f;
		
		
		if (scaleV<scaleH) {
			scaleH = scaleV;
		}
		
		float minSpace = 10*scaleH;

		GUI.skin = customSkin;
		if (scaleH>=2) {
			GUI.skin = customSkinRetina;
		}
		
		
		// Only these states draw controls; every other state shows no GUI.
		switch (applicationState) {
			// Main menu with five stacked buttons centred on screen.
			case 0:
				guiButtonWidth = 220*scaleH;
				guiButtonHeight = 50*scaleH;
				guiAllHeight = 5*guiButtonHeight + 6*minSpace;
				guiAllWidth = guiButtonWidth + 2*minSpace;
				guiX = (Screen.width-guiAllWidth)/2;
				guiY = (Screen.height-guiAllHeight)/2;

				if (GUI.Button (new Rect (guiX+minSpace, guiY+minSpace, guiButtonWidth, guiButtonHeight), translate("#resumegame"))) {
					menuSoundPlayer.clip = soundEffekts[0];
					menuSoundPlayer.Play();
					// Resume continues the saved level, defaulting to level 1 of theme 1.
					this.currentLevel = PlayerPrefs.GetInt("currentLevel", 1);
					this.currentTheme = PlayerPrefs.GetInt("currentTheme", 1);
					switchAppState(8);				
				}
				if (GUI.Button (new Rect (guiX+minSpace, guiY+2*minSpace+guiButtonHeight, guiButtonWidth, guiButtonHeight), translate("#selectlevel"))) {
					menuSoundPlayer.clip = soundEffekts[0];
					menuSoundPlayer.Play();
					switchAppState(1);				
				}
				if (GUI.Button (new Rect (guiX+minSpace, guiY+3*minSpace+2*guiButtonHeight, guiButtonWidth, guiButtonHeight), translate("#scores"))) {
					menuSoundPlayer.clip = soundEffekts[0];
					menuSoundPlayer.Play();
					switchAppState(20);				
				}
				if (GUI.Button (new Rect (guiX+minSpace, guiY+4*minSpace+3*guiButtonHeight, guiButtonWidth, guiButtonHeight), translate("#options"))) {
					menuSoundPlayer.clip = soundEffekts[0];
					menuSoundPlayer.Play();
					switchAppState(3);				
				}
				if (GUI.Button (new Rect (guiX+minSpace, guiY+5*minSpace+4*guiButtonHeight, guiButtonWidth, guiButtonHeight), translate("#help"))) {
					menuSoundPlayer.clip = soundEffekts[0];
					menuSoundPlayer.Play();
					switchAppState(4);				
				}
				break;
			// Theme grid of 3×3 buttons for themes 1 to 9. The theme pictures and names are drawn
			// after the buttons so they cover the buttons' number labels while the buttons still
			// take the taps.
			case 1:
				int level = 1;
				float picMargin = 8.0f;
				guiButtonWidth = 90*scaleH;
				guiButtonHeight = 60*scaleH;
				guiAllHeight = 4*guiButtonHeight + 4*minSpace + 2*minSpace;
				guiAllWidth = 3 *guiButtonWidth + 4*minSpace;
				guiX = (Screen.width-guiAllWidth)/2;
				guiY = (Screen.height-guiAllHeight)/2;
				
				for (i=0; i<3; i=i+1) {
					if (GUI.Button (new Rect (guiX+minSpace+i*(guiButtonWidth+minSpace), guiY+minSpace, guiButtonWidth, guiButtonHeight), ""+level)) {
						menuSoundPlayer.clip = soundEffekts[0];
						menuSoundPlayer.Play();
						currentTheme = i+1;
						switchAppState(2);				
					}
					level=level+1;
				}
				for (i=0; i<3; i=i+1) {
					if (GUI.Button (new Rect (guiX+minSpace+i*(guiButtonWidth+minSpace), guiY+2*minSpace+guiButtonHeight, guiButtonWidth, guiButtonHeight), ""+level)) {
						menuSoundPlayer.clip = soundEffekts[0];
						menuSoundPlayer.Play();
						currentTheme = i+4;
						switchAppState(2);				
					}
					level=level+1;
				}
				for (i=0; i<3; i=i+1) {
					if (GUI.Button (new Rect (guiX+minSpace+i*(guiButtonWidth+minSpace), guiY+3*minSpace+2*guiButtonHeight, guiButtonWidth, guiButtonHeight), ""+level)) {
						menuSoundPlayer.clip = soundEffekts[0];
						menuSoundPlayer.Play();
						currentTheme = i+7;
						switchAppState(2);				
					}
					level=level+1;
				}
				
				for (i=0; i<3; i=i+1) {
					GUI.DrawTexture (new Rect (guiX+minSpace+i*(guiButtonWidth+minSpace)+picMargin, guiY+1*minSpace+picMargin, guiButtonWidth-2*picMargin, guiButtonHeight-2*picMargin), levelBackgrounds[i], ScaleMode.StretchToFill, false, 0);
					GUI.Label(new Rect (guiX+minSpace+i*(guiButtonWidth+minSpace)+picMargin, guiY+1*minSpace+picMargin, guiButtonWidth-2*picMargin, guiButtonHeight-2*picMargin), translate("#level"+(i+1)), style);
				}
				for (i=0; i<3; i=i+1) {
					GUI.DrawTexture (new Rect (guiX+minSpace+i*(guiButtonWidth+minSpace)+picMargin, guiY+2*minSpace+guiButtonHeight+picMargin, guiButtonWidth-2*picMargin, guiButtonHeight-2*picMargin), levelBackgrounds[i+3], ScaleMode.StretchToFill, false, 0);
					GUI.Label(new Rect (guiX+minSpace+i*(guiButtonWidth+minSpace)+picMargin, guiY+2*minSpace+guiButtonHeight+picMargin, guiButtonWidth-2*picMargin, guiButtonHeight-2*picMargin), translate("#level"+(i+4)), style);
				}
				for (i=0; i<3; i=i+1) {
						GUI.DrawTexture (new Rect (guiX+minSpace+i*(guiButtonWidth+minSpace)+picMargin, guiY+3*minSpace+2*guiButtonHeight+picMargin, guiButtonWidth-2*picMargin, guiButtonHeight-2*picMargin), levelBackgrounds[i+6], ScaleMode.StretchToFill, false, 0);
						GUI.Label(new Rect (guiX+minSpace+i*(guiButtonWidth+minSpace)+picMargin, guiY+3*minSpace+2*guiButtonHeight+picMargin, guiButtonWidth-2*picMargin, guiButtonHeight-2*picMargin), translate("#level"+(i+7)), style);
				}
				if (GUI.Button (new Rect (guiX+minSpace, guiY+4*minSpace+3*guiButtonHeight, 3 *guiButtonWidth+2*minSpace, guiButtonHeight), translate("#backtomain"))) {
					menuSoundPlayer.clip = soundEffekts[0];
					menuSoundPlayer.Play();					
					switchAppState(0);				
				}
				break;
			// Part buttons in two columns: 1, 3, 5 on the left and 2, 4, 6 on the right. Each maps
			// to (theme-1)*levelPerTheme + part, so theme 3, part 4 is level 16.
			case 2:
				guiButtonWidth = 100*scaleH;
				guiButtonHeight = 50*scaleH;
				guiAllHeight = 4*guiButtonHeight + 4*minSpace + 2*minSpace;
				guiAllWidth = 2 * guiButtonWidth + 3*minSpace;
				guiX = (Screen.width-guiAllWidth)/2;
				guiY = (Screen.height-guiAllHeight)/2 +3*minSpace;
				
				if (GUI.Button (new Rect (guiX+minSpace, guiY+minSpace, guiButtonWidth, guiButtonHeight), "1")) {
					menuSoundPlayer.clip = soundEffekts[0];
					menuSoundPlayer.Play();
					currentLevel = (currentTheme-1)*levelPerTheme + 1;
					switchAppState(8);				
				}
				if (GUI.Button (new Rect (guiX+minSpace, guiY+2*minSpace+guiButtonHeight, guiButtonWidth, guiButtonHeight), "3")) {
					menuSoundPlayer.clip = soundEffekts[0];
					menuSoundPlayer.Play();
					currentLevel = (currentTheme-1)*levelPerTheme + 3;
					switchAppState(8);				
				}
				if (GUI.Button (new Rect (guiX+minSpace, guiY+3*minSpace+2*guiButtonHeight, guiButtonWidth, guiButtonHeight), "5")) {
					menuSoundPlayer.clip = soundEffekts[0];
					menuSoundPlayer.Play();
					currentLevel = (currentTheme-1)*levelPerTheme + 5;
					switchAppState(8);				
				}

				if (GUI.Button (new Rect (guiX+minSpace*2+guiButtonWidth, guiY+minSpace, guiButtonWidth, guiButtonHeight), "2")) {
					menuSoundPlayer.clip = soundEffekts[0];
					menuSoundPlayer.Play();
					currentLevel = (currentTheme-1)*levelPerTheme + 2;
					switchAppState(8);				
				}
				if (GUI.Button (new Rect (guiX+minSpace*2+guiButtonWidth, guiY+2*minSpace+guiButtonHeight, guiButtonWidth, guiButtonHeight), "4")) {
					menuSoundPlayer.clip = soundEffekts[0];
					menuSoundPlayer.Play();
					currentLevel = (currentTheme-1)*levelPerTheme + 4;
					switchAppState(8);				
				}
				if (GUI.Button (new Rect (guiX+minSpace*2+guiButtonWidth, guiY+3*minSpace+2*guiButtonHeight, guiButtonWidth, guiButtonHeight), "6")) {
					menuSoundPlayer.clip = soundEffekts[0];
					menuSoundPlayer.Play();
					currentLevel = (currentTheme-1)*levelPerTheme + 6;
					switchAppState(8);				
				}

				if (GUI.Button (new Rect (guiX+minSpace, guiY+4*minSpace+3*guiButtonHeight, 2* guiButtonWidth+minSpace, guiButtonHeight), translate("#back"))) {
					menuSoundPlayer.clip = soundEffekts[0];
					menuSoundPlayer.Play();
					switchAppState(1);				
				}
				
				
				// A checkmark marks each part that has a stored score other than 0.
				int levelOffset = (currentTheme-1)*levelPerTheme; 
				if (PlayerPrefs.GetInt("Score"+(levelOffset+1), 0)!=0) {
					GUI.DrawTexture (new Rect (guiX+minSpace + 60*scaleH, guiY+minSpace+guiButtonHeight/2-10*scaleH, 20*scaleH, 20*scaleH), 
                    					checkmarkTexture, ScaleMode.ScaleToFit, true, 0);
				}
				if (PlayerPrefs.GetInt("Score"+(levelOffset+3), 0)!=0) {
					GUI.DrawTexture (new Rect (guiX+minSpace + 60*scaleH, guiY+2*minSpace+guiButtonHeight+guiButtonHeight/2-10*scaleH, 20*scaleH, 20*scaleH), 
                    					checkmarkTexture, ScaleMode.ScaleToFit, true, 0);
				}
				if (PlayerPrefs.GetInt("Score"+(levelOffset+5), 0)!=0) {
					GUI.DrawTexture (new Rect (guiX+minSpace + 60*scaleH, guiY+3*minSpace+2*guiButtonHeight+guiButtonHeight/2-10*scaleH, 20*scaleH, 20*scaleH), 
                    					checkmarkTexture, ScaleMode.ScaleToFit, true, 0);
				}
				if (PlayerPrefs.GetInt("Score"+(levelOffset+2), 0)!=0) {
					GUI.DrawTexture (new Rect (guiX+minSpace*2+guiButtonWidth + 60*scaleH, guiY+minSpace+guiButtonHeight/2-10*scaleH, 20*scaleH, 20*scaleH), 
                    					checkmarkTexture, ScaleMode.ScaleToFit, true, 0);
				}
				if (PlayerPrefs.GetInt("Score"+(levelOffset+4), 0)!=0) {
					GUI.DrawTexture (new Rect (guiX+minSpace*2+guiButtonWidth + 60*scaleH, guiY+2*minSpace+guiButtonHeight+guiButtonHeight/2-10*scaleH, 20*scaleH, 20*scaleH), 
                    					checkmarkTexture, ScaleMode.ScaleToFit, true, 0);
				}
				if (PlayerPrefs.GetInt("Score"+(levelOffset+6), 0)!=0) {
					GUI.DrawTexture (new Rect (guiX+minSpace*2+guiButtonWidth + 60*scaleH, guiY+3*minSpace+2*guiButtonHeight+guiButtonHeight/2-10*scaleH, 20*scaleH, 20*scaleH), 
                    					checkmarkTexture, ScaleMode.ScaleToFit, true, 0);
				}
				
				break;
			// Failure screen: retry rebuilds the same level through state 8.
			case 7:
				guiButtonWidth = 220*scaleH;
				guiButtonHeight = 50*scaleH;
				guiAllHeight = 2*guiButtonHeight + 3*minSpace;
				guiAllWidth = guiButtonWidth + 2*minSpace;
				guiX = (Screen.width-guiAllWidth)/2;
				guiY = (Screen.height-guiAllHeight)/2+guiButtonHeight;
				
				if (GUI.Button (new Rect (guiX+minSpace, guiY+minSpace, guiButtonWidth, guiButtonHeight), translate("#retry"))) {
					menuSoundPlayer.clip = soundEffekts[0];
					menuSoundPlayer.Play();
					switchAppState(8);				
				}
				if (GUI.Button (new Rect (guiX+minSpace, guiY+2*minSpace+guiButtonHeight, guiButtonWidth, guiButtonHeight), translate("#backtomain"))) {
					menuSoundPlayer.clip = soundEffekts[0];
					menuSoundPlayer.Play();
					switchAppState(0);
				}
				break;
			// Options. Each slider is compared with its value before the GUI call, so settings are
			// saved and applied only when the slider actually moved.
			case 3:
				float musicVolom = this.musicVolume;
				float soundVolom = this.soundVolume;

				guiButtonWidth = 200*scaleH;
				guiButtonHeight = 50*scaleH;
				guiAllHeight = 4*guiButtonHeight + 4*minSpace;
				guiAllWidth = guiButtonWidth + 2*minSpace;
				guiX = (Screen.width-guiAllWidth)/2;
				guiY = (Screen.height-guiAllHeight)/2;
				
				GUI.DrawTexture (new Rect(guiX,guiY, minSpace*2+guiButtonWidth  , minSpace*2+guiButtonHeight), 
                					buttonTexture, ScaleMode.StretchToFill, false, 1);
				GUI.Label(new Rect (guiX+minSpace+guiButtonWidth/3, guiY+minSpace, guiButtonWidth/2, guiButtonHeight), translate("#soundfx"));				
                	soundVolume = GUI.HorizontalSlider (new Rect (guiX+3*minSpace, guiY+2*minSpace+guiButtonHeight/2, guiButtonWidth-4*minSpace, guiButtonHeight), soundVolom, 0.0f, 100.0f); 
				GUI.DrawTexture (new Rect(guiX,guiY+minSpace*3+guiButtonHeight, minSpace*2+guiButtonWidth  , minSpace*2+guiButtonHeight), 
                					buttonTexture, ScaleMode.StretchToFill, false, 0);
				GUI.Label(new Rect (guiX+minSpace+guiButtonWidth/3, guiY+4*minSpace+guiButtonHeight, guiButtonWidth/2, guiButtonHeight), translate("#music"));
				musicVolume = GUI.HorizontalSlider (new Rect (guiX+3*minSpace, guiY+5*minSpace+guiButtonHeight+guiButtonHeight/2, guiButtonWidth-4*minSpace, guiButtonHeight), musicVolom, 0.0f, 100.0f); 

				if (soundVolume != soundVolom) {
					PlayerPrefs.SetFloat("soundVolume", soundVolume);
					menuSoundPlayer.volume = soundVolume/100.0f;
					thrusterSound.volume = soundVolume/100.0f;
					rollingSoundPlayer.volume = soundVolume/200.0f;
					
					if (soundVolume < 1.0f) {
						this.menuSoundPlayer.enabled=false;
					} else {
						this.menuSoundPlayer.enabled=true;
					}
					
				}
				if (musicVolume != musicVolom) {
					PlayerPrefs.SetFloat("musicVolume", musicVolume);
					backgroundPlayer.volume = musicVolume/100.0f;
					if (musicVolume < 1.0f) {
						this.backgroundPlayer.enabled=false;
					} else {
						// When music comes back on from disabled, a fade to menu track 0 is
						// queued.
						if (!this.backgroundPlayer.enabled) {
							this.nextMusicTrack = 0;
							this.fadeInStatus = 1;
						}
						this.backgroundPlayer.enabled=true;
					}
				}
				
				if (gameCenterAvailable) {
					if (GUI.Button (new Rect (guiX, guiY+6*minSpace+3*guiButtonHeight, minSpace*2+guiButtonWidth, guiButtonHeight-minSpace), translate("#backtomain"))) {
						menuSoundPlayer.clip = soundEffekts[0];
						menuSoundPlayer.Play();					
						switchAppState(0);				
					}

					// Toggles the stored Game Center preference. Turning it off only marks the
					// service inactive; turning it on registers the listeners once and starts
					// sign-in again.
					if (GUI.Button (new Rect (guiX, guiY+6*minSpace+2*guiButtonHeight, minSpace*2+guiButtonWidth, guiButtonHeight-minSpace), "Game Center")) {
						if( PlayerPrefs.GetInt("gamecenter", 1) == 1 ) {
							PlayerPrefs.SetInt("gamecenter", 0);
							gameCenterActive = false;
						} else {
							PlayerPrefs.SetInt("gamecenter", 1);
							setupGamecenterListener();
							GameCenterBinding.authenticateLocalPlayer();
						}
						menuSoundPlayer.clip = soundEffekts[0];
						menuSoundPlayer.Play();					
					}
					
					
					GUI.DrawTexture (new Rect (guiX+25*scaleH, guiY+7*minSpace+2*guiButtonHeight, guiButtonHeight-3*minSpace, guiButtonHeight-3*minSpace), 
                    					gamecenterTexture, ScaleMode.ScaleToFit, true, 0);
					if( PlayerPrefs.GetInt("gamecenter", 1) == 1 ) {
						GUI.DrawTexture (new Rect (guiX+2*minSpace+guiButtonWidth-45*scaleH, guiY+5*minSpace+2*guiButtonHeight+guiButtonHeight/2-6*scaleH, 20*scaleH, 20*scaleH), 
                    					checkmarkTexture, ScaleMode.ScaleToFit, true, 0);
					}
				
				} else {
					if (GUI.Button (new Rect (guiX, guiY+6*minSpace+2*guiButtonHeight, minSpace*2+guiButtonWidth, guiButtonHeight-minSpace), translate("#backtomain"))) {
						menuSoundPlayer.clip = soundEffekts[0];
						menuSoundPlayer.Play();					
						switchAppState(0);				
					}
				}
				break;
			// Help screen: the help text fills the screen, with two help pictures down the left
			// side.
			case 4:
				guiButtonWidth = 220*scaleH;
				guiButtonHeight = 50*scaleH;
				guiAllHeight = 1*guiButtonHeight + 2*minSpace;
				guiAllWidth = guiButtonWidth + 2*minSpace;
				guiX = (Screen.width-guiAllWidth)/2;
				guiY = (Screen.height-guiAllHeight)/2;

				GUI.Label(new Rect (5*minSpace, minSpace, Screen.width-6*minSpace, Screen.height-minSpace-guiButtonHeight), translate("#helptext"));
				GUI.DrawTexture (new Rect (5*scaleH, 50*scaleH, 32*scaleH, 32*scaleH), 
                    					helpEnd, ScaleMode.ScaleToFit, true, 0);
				GUI.DrawTexture (new Rect (5*scaleH, Screen.height-minSpace-guiButtonHeight-50*scaleH, 32*scaleH, 32*scaleH), 
                    					helpCrispy, ScaleMode.ScaleToFit, true, 0);
				
				if (GUI.Button (new Rect (guiX+minSpace, Screen.height-minSpace-guiButtonHeight, guiButtonWidth, guiButtonHeight), translate("#backtomain"))) {
					menuSoundPlayer.clip = soundEffekts[0];
					menuSoundPlayer.Play();					
					switchAppState(0);
				}
				break;
			// Final screen: the win text shows while the firework runs, alongside share and back
			// buttons.
			case 6:
				guiButtonWidth = 220*scaleH;
				guiButtonHeight = 50*scaleH;
				guiAllHeight = 2*guiButtonHeight + 3*minSpace;
				guiAllWidth = 2*guiButtonWidth + 3*minSpace;
				guiX = (Screen.width-guiAllWidth)/2;
				guiY = (Screen.height-guiAllHeight);

				if (endFirework.active) {
					GUI.Label(new Rect (0,0,Screen.width,Screen.height), translate("#gamewon"));
				}

				if (!postedOnFacebook) {
					if (GUI.Button (new Rect (guiX+minSpace, guiY+2*minSpace+guiButtonHeight, guiButtonWidth, guiButtonHeight), translate("#sharefacebook"))) {
						menuSoundPlayer.clip = soundEffekts[0];
						menuSoundPlayer.Play();		
						postOnFacebook();			
					}
				} else {
					GUI.DrawTexture (new Rect(guiX+minSpace, guiY+2*minSpace+guiButtonHeight, guiButtonWidth, guiButtonHeight), 
                					buttonWood, ScaleMode.ScaleToFit, true, 0);
					GUI.Label(new Rect (guiX+7*minSpace, guiY+3*minSpace+guiButtonHeight, guiButtonWidth, guiButtonHeight), translate("#scoreshared"));
				}
				
				if (GUI.Button (new Rect (guiX+2*minSpace+guiButtonWidth, guiY+2*minSpace+guiButtonHeight, guiButtonWidth, guiButtonHeight), translate("#backtomain"))) {
					// Leaving the final screen resets saved progress to level 1, so resume starts
					// the game over.
					PlayerPrefs.SetInt("currentLevel", 1);
					PlayerPrefs.SetInt("currentTheme", 1);
					menuSoundPlayer.clip = soundEffekts[0];
					menuSoundPlayer.Play();		
					switchAppState(0);
				}

				
				GUI.DrawTexture (new Rect (guiX+4*minSpace, guiY+2*minSpace+guiButtonHeight+guiButtonHeight/2-12*scaleH, 24*scaleH, 24*scaleH), 
                    					facebookTexture, ScaleMode.ScaleToFit, true, 0);
				
				
				break;
			// Score readout for the end-of-level states; only state 5 adds the navigation buttons
			// below it.
			case 14:
			case 15:
			case 17:
			case 18:
			case 5:
				guiButtonWidth = 300*scaleH;
				guiButtonHeight = 50*scaleH;
				guiAllHeight = 3 * guiButtonHeight;
				guiAllWidth = 2* guiButtonWidth;
				guiX = (Screen.width-guiAllWidth)/2 + guiButtonWidth/3;
				guiY = 1.3f*guiButtonHeight;

                GUI.Label (new Rect (guiX, guiY, guiButtonWidth, guiButtonHeight), translate("#level" + currentTheme) + " " + translate("#part") + " " + (currentLevel-(currentTheme-1)*levelPerTheme));
                GUI.Label (new Rect (guiX+guiButtonWidth, guiY, guiButtonWidth, guiButtonHeight), ""+levelScore);
                
                GUI.Label (new Rect (guiX, guiY+guiButtonHeight, guiButtonWidth, guiButtonHeight), translate("#level" + currentTheme));
                GUI.Label (new Rect (guiX+guiButtonWidth, guiY+guiButtonHeight, guiButtonWidth, guiButtonHeight), ""+themeScore);
                
                GUI.Label (new Rect (guiX, guiY+2*guiButtonHeight, guiButtonWidth, guiButtonHeight), translate("#total"));
                GUI.Label (new Rect (guiX+guiButtonWidth, guiY+2*guiButtonHeight, guiButtonWidth, guiButtonHeight), ""+totalScore);

				if (gameCenterActive) {
					GUI.DrawTexture (new Rect (Screen.width-32*scaleH, 0, 32*scaleH, 32*scaleH), 
                    					gamecenterTexture, ScaleMode.ScaleToFit, true, 0);
				}

				

				if (applicationState==5) {
					guiButtonWidth = 220*scaleH;
					guiButtonHeight = 50*scaleH;
					guiAllHeight = 2*guiButtonHeight + 3*minSpace;
					guiAllWidth = 2*guiButtonWidth + 3*minSpace;
					guiX = (Screen.width-guiAllWidth)/2;
					guiY = (Screen.height-guiAllHeight);

					if (GUI.Button (new Rect (guiX+2*minSpace+guiButtonWidth, guiY+minSpace, guiButtonWidth, guiButtonHeight), translate("#next"))) {
						menuSoundPlayer.clip = soundEffekts[0];
						menuSoundPlayer.Play();
						// Moves to the next level and recomputes the theme, so level 12 becomes 13
						// in theme 3.
						currentLevel++;
						currentTheme = (currentLevel-1)/levelPerTheme + 1;
						switchAppState(8);				
					}
					if (GUI.Button (new Rect (guiX+minSpace, guiY+minSpace, guiButtonWidth, guiButtonHeight), translate("#retry"))) {
						menuSoundPlayer.clip = soundEffekts[0];
						menuSoundPlayer.Play();
						switchAppState(8);				
					}

					if (!postedOnFacebook) {
						if (GUI.Button (new Rect (guiX+minSpace, guiY+2*minSpace+guiButtonHeight, guiButtonWidth, guiButtonHeight), translate("#sharefacebook"))) {
							menuSoundPlayer.clip = soundEffekts[0];
							menuSoundPlayer.Play();		
							postOnFacebook();			
						}
					} else {
						GUI.DrawTexture (new Rect(guiX+minSpace, guiY+2*minSpace+guiButtonHeight, guiButtonWidth, guiButtonHeight), 
                					buttonWood, ScaleMode.ScaleToFit, true, 0);
						GUI.Label(new Rect (guiX+7*minSpace, guiY+3*minSpace+guiButtonHeight, guiButtonWidth, guiButtonHeight), translate("#scoreshared"));
					}
					
					// Going back to the main menu also advances and saves progress, so resume
					// starts at the next level.
					if (GUI.Button (new Rect (guiX+2*minSpace+guiButtonWidth, guiY+2*minSpace+guiButtonHeight, guiButtonWidth, guiButtonHeight), translate("#backtomain"))) {
						currentLevel++;
						currentTheme = (currentLevel-1)/levelPerTheme + 1;
						PlayerPrefs.SetInt("currentLevel", currentLevel);
						PlayerPrefs.SetInt("currentTheme", currentTheme);
						menuSoundPlayer.clip = soundEffekts[0];
						menuSoundPlayer.Play();		
						switchAppState(0);				
					}
					
					GUI.DrawTexture (new Rect (guiX+4*minSpace, guiY+2*minSpace+guiButtonHeight+guiButtonHeight/2-12*scaleH, 24*scaleH, 24*scaleH), 
                    					facebookTexture, ScaleMode.ScaleToFit, true, 0);
				}

				break;
			// Scores screen: one row per theme with its summed best score and icons for the
			// achievements won in that theme.
			case 20:
				guiButtonWidth = 220*scaleH;
				guiButtonHeight = 28*scaleH;
				guiAllHeight = guiButtonHeight*10;
				guiAllWidth = guiButtonWidth*2 + 0*minSpace;
				guiX = (Screen.width-guiAllWidth)/2 + 4*minSpace;
				guiY = (Screen.height-guiAllHeight)/2 - 0.5f*minSpace;
				getAchievementLevels();
				
				for (int theme=1; theme <= maxTheme; theme++) {
                	GUI.Label (new Rect (guiX, guiY+(theme-1)*guiButtonHeight, guiButtonWidth, guiButtonHeight), translate("#level" + theme));
                	GUI.Label (new Rect (guiX+guiButtonWidth, guiY+(theme-1)*guiButtonHeight, 2*guiButtonWidth, guiButtonHeight), ""+getThemeScore(theme));
					float achievementIconSize = 32*scaleH;
					int achievementIcons = 0;
					for( i=0; i<5; i++) {
						// An achievement belongs to the theme whose level range holds its stored
						// level; theme 2 covers levels 7 to 12, and 0 (not won) matches none.
						if (achievementLevel[i] >= (theme-1)*levelPerTheme+1 && achievementLevel[i] < theme*levelPerTheme+1) {
							GUI.DrawTexture (new Rect (guiX+guiButtonWidth + guiButtonWidth/3 + achievementIconSize*achievementIcons, guiY+(theme-1)*guiButtonHeight, achievementIconSize, achievementIconSize), 
                    					achievementTexture[i], ScaleMode.ScaleToFit, true, 0);
                    		achievementIcons++;
						}
					}
				}
				guiButtonWidth = 200*scaleH;
				guiButtonHeight = 40*scaleH;
				guiAllHeight = guiButtonHeight + 1.5f*minSpace;
				guiAllWidth = guiButtonWidth;
				guiX = (Screen.width-guiAllWidth)/2 - guiButtonWidth;
				guiY = (Screen.height-guiAllHeight);

				// With Game Center active, a leaderboard button is added and both buttons are
				// re-centred as a pair.
				if (gameCenterActive) {
					guiAllWidth = 2*guiButtonWidth+3*minSpace;
					guiX = (Screen.width-guiAllWidth)/2 + 1*minSpace;
					guiY = (Screen.height-guiAllHeight);
					if (GUI.Button (new Rect (guiX, guiY, guiButtonWidth, guiButtonHeight), translate("#scores"))) {
						menuSoundPlayer.clip = soundEffekts[0];
						menuSoundPlayer.Play();		
						GameCenterBinding.showLeaderboardWithTimeScope(GameCenterLeaderboardTimeScope.AllTime);
					}
					GUI.DrawTexture (new Rect (guiX+25*scaleH, guiY+1*minSpace, guiButtonHeight-2*minSpace, guiButtonHeight-2*minSpace), 
                    					gamecenterTexture, ScaleMode.ScaleToFit, true, 0);
				}
				if (GUI.Button (new Rect (guiX+guiButtonWidth+minSpace/2, guiY, guiButtonWidth, guiButtonHeight), translate("#backtomain"))) {
					menuSoundPlayer.clip = soundEffekts[0];
					menuSoundPlayer.Play();		
					switchAppState(0);
				}

				break;
		}
	}
}
