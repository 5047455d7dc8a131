// The host: does Unity's part for Robo-Rail on the engine stand-in. It builds the scene and wires the
// scripts' fields, calls Awake and Start, runs frames of 0.02 s, takes taps and waits from standard input,
// and prints each frame as text in place of the renderer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

public class Host {
	public MainScript main;
	public BoilerScript boilerScript;
	public FramesPerSeconds framesPerSeconds;
	/// <summary>
	/// Scripts that have already had Start; call uses this set so that each script gets Start once,
	/// on the first pass that finds it active and enabled.
	/// </summary>
	private HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

	/// <summary>
	/// All engine state is static, so the constructor first resets the scene, clock, screen,
	/// touches and click. With a screen 320 px high and orthographicSize 3.2, the camera maps 320 /
	/// (2 × 3.2) = 50 px to one world unit, and since the camera object stays at the origin, world
	/// (0,0) lands at screen (240,160).
	/// </summary>
	public Host() {
		GameObject.scene.Clear();
		Time.time = 0;
		Screen.width = 480;
		Screen.height = 320;
		Input.touches = new Touch[0];
		GUI.click = null;
		Camera.main = (Camera)make("camera", null).AddComponent(typeof(Camera));
		Camera.main.orthographicSize = 3.2f;

		main = (MainScript)make("main", null).AddComponent(typeof(MainScript));
		main.backgroundPlane = visible("backgroundPlane", null);
		main.backgroundPlane.transform.localPosition = new Vector3(0, 0, 40);
		main.fieldParent = make("fieldParent", null);

		List<Material> materials = new List<Material>();
		HashSet<string> tileNames = new HashSet<string>();
		// Reads every third entry of tileMappingTable from index 1 on (1, 4, 7, ...) and makes one
		// material per distinct name, in order of first appearance; a name that repeats adds
		// nothing.
		for (int j = 1; j < MainScript.tileMappingTable.Length; j = j + 3) {
			if (tileNames.Add(MainScript.tileMappingTable[j])) {
				materials.Add(material(MainScript.tileMappingTable[j]));
			}
		}
		// main.materials has to be set before the bonus prefabs below index into it.
		main.materials = materials.ToArray();
		// Prefabs stay out of the scene, so they are not updated, printed or hit by
		// Physics.Raycast; only copies made by Object.Instantiate take part, and each copy gets
		// its own clone of the components added here.
		main.masterPlate = prefab("masterPlate", material("plate"));
		main.masterPlate.AddComponent(typeof(BoxCollider));
		main.masterPlate.AddComponent(typeof(PlateScript));
		main.bonusSpeed = prefab("bonusSpeed", main.materials[main.getMaterialIndex("bonus_speed")]);
		main.bonusSpeed.AddComponent(typeof(PlateScript));
		main.bonusTime = prefab("bonusTime", main.materials[main.getMaterialIndex("bonus_time")]);
		main.bonusTime.AddComponent(typeof(PlateScript));
		main.bonusTime.AddComponent(typeof(TimeBonusScript));
		main.kaputtePlatte = prefab("kaputtePlatte", material("kaputtePlatte"));
		main.platePoints = prefab("platePoints", material("platePoints"));

		main.player = visible("player", main.fieldParent);
		main.playerBody = make("playerBody", main.player);
		main.playerWheel = make("playerWheel", main.player);
		main.playerSteam = make("playerSteam", main.player);
		main.playerSpeedBonus = visible("playerSpeedBonus", main.player);
		GameObject thruster = make("thruster", main.player);
		main.playerThrusterScript = (Script_Thruster)thruster.AddComponent(typeof(Script_Thruster));
		main.thrusterSound = (AudioSource)thruster.AddComponent(typeof(AudioSource));
		main.thrusterSound.clip = clip("thruster", 1);
		// The collider sits on its own child, 0.5 lower in z than the player; Physics.Raycast
		// picks the hit with the smallest world z, so this box wins over any overlapping box
		// further along z.
		GameObject playerCollider = make("playerCollider", main.player);
		playerCollider.transform.localPosition = new Vector3(0, 0, -0.5f);
		main.playerCollider = (BoxCollider)playerCollider.AddComponent(typeof(BoxCollider));
		main.playerTalk = make("playerTalk", main.fieldParent);
		main.playerTalkText = text("playerTalkText", main.playerTalk);
		main.dustStorm = make("dustStorm", main.fieldParent);

		main.newHighScore = text("newHighScore", null);
		main.levelNameBack = make("levelNameBack", null);
		main.levelNameBackText = text("levelNameBackText", main.levelNameBack);
		main.levelNameBackTextShadow = text("levelNameBackTextShadow", main.levelNameBack);
		main.achievement = make("achievement", null);
		main.achievementCube = visible("achievementCube", main.achievement);
		main.achievementText1 = text("achievementText1", main.achievement);
		main.achievementText2 = text("achievementText2", main.achievement);
		main.animateFace = visible("animateFace", null);
		main.endFirework = visible("endFirework", null);
		main.mainLight = make("mainLight", null);
		main.mainLight.AddComponent(typeof(Light));

		// Six names feed six materials, but only the first five feed textures, so theme-completed
		// gets a material and no texture.
		string[] medals = new string[] {"medal-rotate", "medal-path", "medal-row", "medal-collect", "medal-speed", "theme-completed"};
		main.achievementMaterial = new Material[6];
		main.achievementTexture = new Texture[5];
		for (int i = 0; i < 6; i++) {
			main.achievementMaterial[i] = material(medals[i]);
			if (i < 5) {
				main.achievementTexture[i] = texture(medals[i]);
			}
		}
		main.unluckyFace = new Texture[6];
		main.luckyFace = new Texture[6];
		for (int i = 0; i < 6; i++) {
			main.unluckyFace[i] = texture("unlucky" + i);
			main.luckyFace[i] = texture("lucky" + i);
		}
		// Nine themes take indices 0 to 8, then select, start, scores, help, options and end take
		// 9 to 14.
		string[] backgrounds = new string[] {"theme1", "theme2", "theme3", "theme4", "theme5", "theme6", "theme7", "theme8", "theme9", "select", "start", "scores", "help", "options", "end"};
		main.levelBackgrounds = new Texture2D[15];
		for (int i = 0; i < 15; i++) {
			main.levelBackgrounds[i] = texture(backgrounds[i]);
		}
		main.buttonWood = texture("buttonWood");
		main.helpEnd = texture("helpEnd");
		main.helpCrispy = texture("helpCrispy");
		main.checkmarkTexture = texture("checkmark");
		main.facebookTexture = texture("facebook");
		main.gamecenterTexture = texture("gamecenter");
		main.buttonTexture = texture("button");
		main.customSkin = new GUISkin();
		main.customSkinRetina = new GUISkin();
		main.style = new GUIStyle();

		// Index 0 is the menu music and 1 to 20 are the tracks; each clip claims 120 s, which is
		// how long AudioSource.isPlaying stays true after Play when not looping.
		main.backgroundMusic = new AudioClip[21];
		main.backgroundMusic[0] = clip("menu", 120);
		for (int i = 1; i <= 20; i++) {
			main.backgroundMusic[i] = clip("track" + i, 120);
		}
		// sounds and lengths are parallel arrays of twelve; a length matters only through
		// AudioSource.isPlaying, so the crash counts as playing for 2.5 s of Time.time.
		string[] sounds = new string[] {"click", "whistle1", "whistle2", "whistle3", "whistle4", "empty", "crash", "bonus", "win1", "win2", "win3", "countdown"};
		float[] lengths = new float[] {0.3f, 1.2f, 1, 1.4f, 0.8f, 2, 2.5f, 0.6f, 3, 3, 3, 0.5f};
		main.soundEffekts = new AudioClip[12];
		for (int i = 0; i < 12; i++) {
			main.soundEffekts[i] = clip(sounds[i], lengths[i]);
		}
		main.backgroundPlayer = (AudioSource)make("backgroundPlayer", null).AddComponent(typeof(AudioSource));
		main.menuSoundPlayer = (AudioSource)make("menuSoundPlayer", null).AddComponent(typeof(AudioSource));
		main.rollingSoundPlayer = (AudioSource)make("rollingSoundPlayer", null).AddComponent(typeof(AudioSource));
		main.rollingSoundPlayer.clip = clip("rolling", 1);

		boilerScript = (BoilerScript)make("boilerScript", null).AddComponent(typeof(BoilerScript));
		boilerScript.boilerparent = make("boilerparent", null);
		boilerScript.boiler = (GUITexture)make("boiler", boilerScript.boilerparent).AddComponent(typeof(GUITexture));
		// boilerLevel starts 0 px high; these pixelInsets are what print shows for the two boiler
		// objects.
		boilerScript.boiler.pixelInset = new Rect(0, 0, 60, 260);
		boilerScript.boilerLevel = (GUITexture)make("boilerLevel", boilerScript.boilerparent).AddComponent(typeof(GUITexture));
		boilerScript.boilerLevel.pixelInset = new Rect(0, 0, 36, 0);
		main.boilerScript = boilerScript;

		// FramesPerSeconds reaches this GUIText through Component.guiText on the same object.
		GameObject fps = make("framesPerSeconds", null);
		fps.AddComponent(typeof(GUIText));
		framesPerSeconds = (FramesPerSeconds)fps.AddComponent(typeof(FramesPerSeconds));
	}

	/// <summary>
	/// Objects join the scene list in creation order, which is the order in which call runs scripts
	/// and print lists objects. A null parent tests false, so the object stays a root.
	/// </summary>
	public virtual GameObject make(string name, GameObject parent) {
		GameObject gameObject = new GameObject(name);
		if (parent) {
			gameObject.transform.parent = parent.transform;
		}
		GameObject.scene.Add(gameObject);
		return gameObject;
	}

	/// <summary>
	/// The material and its texture carry the object's name, so print shows that name as the
	/// texture.
	/// </summary>
	public virtual GameObject visible(string name, GameObject parent) {
		GameObject gameObject = make(name, parent);
		((Renderer)gameObject.AddComponent(typeof(Renderer))).material = material(name);
		return gameObject;
	}

	/// <summary>
	/// Such an object also has a renderer, but print gives it a text line because the TextMesh
	/// check comes first.
	/// </summary>
	public virtual GameObject text(string name, GameObject parent) {
		GameObject gameObject = visible(name, parent);
		gameObject.AddComponent(typeof(TextMesh));
		return gameObject;
	}

	// a template outside the scene
	public virtual GameObject prefab(string name, Material material) {
		GameObject gameObject = new GameObject(name);
		((Renderer)gameObject.AddComponent(typeof(Renderer))).material = material;
		return gameObject;
	}

	public virtual Texture2D texture(string name) {
		Texture2D texture = new Texture2D();
		texture.name = name;
		return texture;
	}

	/// <summary>
	/// Every material gets a texture of the same name, and print shows mainTexture's name, so a
	/// swapped material shows up as a new name.
	/// </summary>
	public virtual Material material(string name) {
		Material material = new Material();
		material.name = name;
		material.mainTexture = texture(name);
		return material;
	}

	public virtual AudioClip clip(string name, float length) {
		AudioClip clip = new AudioClip();
		clip.name = name;
		clip.length = length;
		return clip;
	}

	// calls the method on every enabled script of an active object in the scene
	public virtual void call(string method) {
		// Both lists are copied so that scripts can create or destroy objects during the pass: an
		// object destroyed mid-pass tests false and is skipped, and an object created mid-pass is
		// first reached by the next call.
		foreach (GameObject gameObject in new List<GameObject>(GameObject.scene)) {
			foreach (Component component in new List<Component>(gameObject.components)) {
				MonoBehaviour script = component as MonoBehaviour;
				// Inactive objects and disabled scripts are skipped without being marked as
				// started, so they get Start on the first pass after they become active and
				// enabled; components that are not scripts fall out through the null check.
				if (!gameObject || !gameObject.active || ReferenceEquals(script, null) || !script.enabled) {
					continue;
				}
				// Any pass but Awake first starts a script not yet started, so call("Start")
				// starts only new scripts and never repeats Start, and a script created during
				// play gets Start just before the first method the host calls on it. Awake reaches
				// only the scripts that exist when start runs.
				if (method != "Awake" && started.Add(script)) {
					invoke(script, "Start");
				}
				if (method != "Start") {
					invoke(script, method);
				}
			}
		}
	}

	/// <summary>
	/// Looks up an instance method of that name with no parameters, public or not; a script without
	/// one is passed over. DoNotWrapExceptions lets an exception from the script surface as itself
	/// rather than inside a TargetInvocationException.
	/// </summary>
	public virtual void invoke(MonoBehaviour script, string method) {
		MethodInfo info = script.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
		if (info != null) {
			info.Invoke(script, BindingFlags.DoNotWrapExceptions, null, null, null);
		}
	}

	/// <summary>
	/// Awake for every script first, then Start, with no time passing.
	/// </summary>
	public virtual void start() {
		call("Awake");
		call("Start");
	}

	public virtual void frame() {
		// Time advances before the scripts run, so the first frame sees Time.time 0.02.
		Time.time = Time.time + Time.deltaTime;
		call("FixedUpdate");
		call("Update");
		// Emptied just before OnGUI, so print shows only the last OnGUI pass.
		GUI.drawn.Clear();
		call("OnGUI");
		// Emptied after all passes, so a tap lasts exactly one frame.
		Input.touches = new Touch[0];
		GUI.click = null;
	}

	// a touch at the screen point x,y (origin top left), also this frame's click
	public virtual void tap(float x, float y) {
		// Touch positions count y from the bottom while GUI rects count from the top: tap 100 50
		// gives the touch (100, 270) and the click (100, 50).
		Touch touch = new Touch();
		touch.phase = TouchPhase.Began;
		touch.position = new Vector2(x, Screen.height - y);
		Input.touches = new Touch[] {touch};
		GUI.click = new Vector2(x, y);
		frame();
	}

	public virtual void wait(float seconds) {
		// Runs the rounded number of 0.02 s frames: wait 1 runs 50 frames, while wait 0.01 gives
		// 0.5, which Math.Round rounds to the even 0, so no frame runs.
		for (int i = 0; i < Math.Round(seconds / Time.deltaTime); i++) {
			frame();
		}
	}

	public virtual string print() {
		List<string> lines = new List<string>();
		// Two decimals with a point, whatever the machine's culture.
		lines.Add("--- " + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + " s");
		foreach (string element in GUI.drawn) {
			lines.Add("gui " + element);
		}
		// Only the object's own active flag is checked; SetActiveRecursively is what carries it to
		// the children.
		foreach (GameObject gameObject in GameObject.scene) {
			if (!gameObject.active) {
				continue;
			}
			Vector3 point = Camera.main.WorldToScreenPoint(gameObject.transform.position);
			// WorldToScreenPoint counts y from the bottom, so it is flipped to the top-left origin
			// of taps: world (1, 0.5) gives screen (290, 185) and prints as 290,135.
			string at = " at " + Math.Round(point.x) + "," + Math.Round(Screen.height - point.y);
			TextMesh textMesh = (TextMesh)gameObject.GetComponent(typeof(TextMesh));
			GUIText guiText = (GUIText)gameObject.GetComponent(typeof(GUIText));
			GUITexture guiTexture = (GUITexture)gameObject.GetComponent(typeof(GUITexture));
			if (textMesh) {
				// Appending an empty string turns a null text into an empty one, and escaped line
				// breaks keep each object on one line.
				lines.Add("text " + gameObject.name + " \"" + (textMesh.text + "").Replace("\n", "\\n") + "\"" + at);
			} else if (gameObject.renderer) {
				Texture shown = gameObject.renderer.material.mainTexture;
				// z is the rotation about z in whole degrees; a material without a texture shows
				// -.
				lines.Add("object " + gameObject.name + " " + (shown ? shown.name : "-") + " z " + Math.Round(gameObject.transform.localRotation.eulerAngles.z) + at);
			}
			if (guiText) {
				lines.Add("guitext " + gameObject.name + " \"" + guiText.text + "\"");
			}
			if (guiTexture) {
				lines.Add("guitexture " + gameObject.name + " " + guiTexture.pixelInset);
			}
		}
		return string.Join("\n", lines);
	}

	public static void Main() {
		Host host = new Host();
		host.start();
		Console.WriteLine(host.print());
		string line;
		while ((line = Console.ReadLine()) != null) {
			// Any run of spaces separates words; a malformed number makes float.Parse throw a
			// FormatException, which ends the program.
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 3 && words[0] == "tap") {
				host.tap(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
			} else if (words.Length == 2 && words[0] == "wait") {
				host.wait(float.Parse(words[1], CultureInfo.InvariantCulture));
			} else {
				// Any other line prints the usage and skips the frame print.
				Console.WriteLine("commands: tap X Y, wait S");
				continue;
			}
			Console.WriteLine(host.print());
		}
	}
}
