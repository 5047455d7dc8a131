using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the game through the host's scene and frames, as a player would
public class Game {
	public Host host;
	public MainScript main;
	public StringWriter log = new StringWriter();

	/// <summary>
	/// Tests share PlayerPrefs, the console and the scene, so they run one at a time.
	/// </summary>
	public Game() {
		// Whatever is logged goes into log, where tests look for it, so the console is taken over
		// before the host starts.
		Console.SetOut(log);
		host = new Host();
		main = host.main;
		host.start();
		// One frame, so the first screen's buttons are drawn before a test looks for them.
		host.frame();
	}

	public static Game fresh() {
		// Clears the saved level, theme and scores of earlier tests.
		PlayerPrefs.DeleteAll();
		return new Game();
	}

	// a later start, at the main menu
	public static Game menu(int level, int theme) {
		PlayerPrefs.DeleteAll();
		PlayerPrefs.SetInt("currentLevel", level);
		PlayerPrefs.SetInt("currentTheme", theme);
		return new Game();
	}

	// the main menu's Resume at a saved level, then the level's setup time
	public static Game level(int level, int theme) {
		Game game = menu(level, theme);
		game.tapButton("Resume game");
		game.host.wait(1.6f);
		return game;
	}

	// a map of "name rotation x y" tiles, its overlay after "|", played as level 99
	public static Game map(string tiles) {
		List<string> fields = new List<string> {"Test", "1", "7", "5", "64", "64"};
		string[] layers = tiles.Split('|');
		for (int i = 0; i < layers.Length; i++) {
			if (i > 0) {
				// Marks where the overlay starts.
				fields.AddRange(new string[] {"t", "O", "0", "0"});
			}
			foreach (string tile in layers[i].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)) {
				string[] words = tile.Split(' ');
				// Each tile is "t", x, flipped y and the tile code, so y counts up from the
				// bottom. For example, "rail 0 1 0" becomes t, 1, 4 and the code for rail at 0.
				fields.AddRange(new string[] {"t", words[2], (4 - int.Parse(words[3])).ToString(), code(words[0], words[1])});
			}
		}
		// Level 99 is read from this file, whose name has three digits.
		File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "RoboRails099Map.txt"), string.Join("!", fields));
		return level(99, 1);
	}

	public static string code(string name, string rotation) {
		// The table holds triples of code, name and rotation. When nothing matches, the name is
		// returned unchanged, so a raw code such as 951 passes through.
		for (int j = 0; j < MainScript.tileMappingTable.Length; j = j + 3) {
			if (MainScript.tileMappingTable[j + 1] == name && MainScript.tileMappingTable[j + 2] == rotation) {
				return MainScript.tileMappingTable[j];
			}
		}
		return name;
	}

	public virtual string button(string text) {
		foreach (string element in GUI.drawn) {
			if (element.StartsWith("button \"" + text + "\"")) {
				return element;
			}
		}
		return null;
	}

	public virtual bool shows(string text) {
		return GUI.drawn.Exists(element => element.Contains("\"" + text + "\""));
	}

	// taps the drawn element that far along its width, halfway down; then the next screen is drawn
	public virtual void tapAt(string element, float along) {
		// Drawn elements end in "x,y wxh". For "button \"Next\" 10,20 100x40" and along 0.5, the
		// tap lands at (60, 40).
		string[] rect = element.Substring(element.LastIndexOf(' ', element.LastIndexOf(' ') - 1) + 1).Split(' ', ',', 'x');
		host.tap(float.Parse(rect[0]) + float.Parse(rect[2]) * along, float.Parse(rect[1]) + float.Parse(rect[3]) / 2);
		host.frame();
	}

	public virtual void tapButton(string text) {
		tapAt(button(text), 0.5f);
	}

	// the taps that win a level, then the score screen
	public virtual void win(int[] cells) {
		go();
		for (int i = 0; i < cells.Length; i = i + 2) {
			tapCell(cells[i], cells[i + 1]);
		}
		waitFor(() => button("Next") != null || button("Share") != null);
	}

	// tap anywhere but on a plate
	public virtual void go() {
		host.tap(460, 20);
	}

	public virtual void tapCell(int x, int y) {
		// Cell (2, 2) is at (175, 168). Rows rise as y grows.
		host.tap(75 + 50 * x, 268 - 50 * y);
	}

	public virtual void tapTrain() {
		Vector3 point = Camera.main.WorldToScreenPoint(main.player.transform.position);
		// Screen points count y from the bottom, taps count it from the top.
		host.tap(point.x, Screen.height - point.y);
	}

	public virtual PlateScript plate(int x, int y) {
		foreach (GameObject gameObject in GameObject.scene) {
			PlateScript plate = (PlateScript)gameObject.GetComponent(typeof(PlateScript));
			// Overlays and plates without a BoxCollider are skipped, so a broken plate gives null.
			if (plate && plate.overlayType == 0 && gameObject.GetComponent(typeof(BoxCollider)) && plate.startPos.x == x && plate.startPos.y == y) {
				return plate;
			}
		}
		return null;
	}

	public virtual string texture(PlateScript plate) {
		return plate.renderer.material.mainTexture.name;
	}

	public virtual string text(GameObject textObject) {
		return ((TextMesh)textObject.GetComponent(typeof(TextMesh))).text;
	}

	public virtual void waitFor(Func<bool> condition) {
		// At most 3000 frames, so a condition that never holds fails the test instead of hanging.
		for (int i = 0; i < 3000 && !condition(); i++) {
			host.frame();
		}
		Assert.True(condition());
	}
}
