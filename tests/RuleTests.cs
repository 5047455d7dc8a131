/*
 * Checks the rules under the game's jobs, mostly on small maps built with Game.map and played as
 * level 99. It covers which way the train leaves each plate kind at each rotation and heading, how
 * a level file's base layer and overlay are read, and how taps turn, break and reveal plates. It
 * also covers what the bonuses and the five achievements need, and how translate falls back
 * between languages.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

// The rules that the jobs rest on
public class RuleTests {
	// counterclockwise, 90 degrees apart: a plate turned by r joins the sides it joins at 0, each moved r on;
	// a train heading S has the z angle 0, heading E 90
	public static string[] sides = {"S", "E", "N", "W"};

	/// <summary>
	/// Moves a side round the list by whole quarter turns: turn("W", 90) is index 3 + 1 = 4, which
	/// wraps to 0, "S"; turn(side, 180) gives the opposite side. rotation must be a non-negative
	/// multiple of 90.
	/// </summary>
	public static string turn(string side, int rotation) {
		return sides[(Array.IndexOf(sides, side) + rotation / 90) % 4];
	}

	[Fact]
	public void nextPlateFollowsTheTrackOfEachPlateKindForEachHeading() {
		// Each kind lists the pairs of sides its track joins at rotation 0; a single side is a
		// dead end, where the uturn sends the train back and the end plate finishes the level.
		string[][] kinds = {new string[] {"rail", "WE"}, new string[] {"curve", "WS"}, new string[] {"curve_2", "WS", "EN"}, new string[] {"uturn", "S"}, new string[] {"end", "S"}};
		// The cell step for heading S, E, N and W in turn, so the plate under test sits next to
		// the start plate at (3, 2) on the side the train faces.
		int[][] steps = {new int[] {0, -1}, new int[] {1, 0}, new int[] {0, 1}, new int[] {-1, 0}};
		for (int h = 0; h < 4; h++) {
			string heading = sides[h];
			int x = 3 + steps[h][0];
			int y = 2 + steps[h][1];
			foreach (string[] kind in kinds) {
				for (int rotation = 0; rotation < 360; rotation = rotation + 90) {
					if (Game.code(kind[0], rotation.ToString()) == kind[0]) {
						continue;
					}
					string expected = "wait";
					for (int i = 1; i < kind.Length; i++) {
						// The train enters by the side opposite its heading. For heading E and a
						// rail at 0, entry is turn("E", 180) = "W", which matches a, so the train
						// goes on E; if neither end matches, it waits.
						string entry = turn(heading, 180);
						string a = turn(kind[i].Substring(0, 1), rotation);
						string b = kind[i].Length > 1 ? turn(kind[i].Substring(1), rotation) : null;
						if (a == entry) {
							expected = b != null ? "on " + b : (kind[0] == "end" ? "end" : "back");
						} else if (b == entry) {
							expected = "on " + a;
						}
					}
					Game game = Game.map("start " + (h * 90) + " 3 2, " + kind[0] + " " + rotation + " " + x + " " + y);
					game.go();
					game.host.wait(3.1f);
					int z = (int)game.main.player.transform.localRotation.eulerAngles.z;
					string observed = "wait";
					// After 3.1 s a saved Score99 means the end was reached, a train on the plate
					// leaves by the side its z angle over 90 names, and a z angle other than the
					// start heading means it turned back.
					if (PlayerPrefs.GetInt("Score99", 0) > 0) {
						observed = "end";
					} else if (game.plate(x, y).playerPlate) {
						observed = "on " + sides[z / 90];
					} else if (z != h * 90) {
						observed = "back";
					}
					Assert.Equal(heading + " " + kind[0] + " " + rotation + ": " + expected, heading + " " + kind[0] + " " + rotation + ": " + observed);
				}
			}
		}
	}

	[Fact]
	public void readLevelBuildsTheBaseLayerThenTheOverlayAndReadsTheMarkers() {
		// 951 and 955 are not in the mapping table, so code passes them through unchanged as tile
		// codes.
		Game game = Game.map("rail 0 0 2, rail 0 1 2, curve 0 2 2, rail 90 4 4, 951 0 0 0, 955 0 0 0 | start 90 0 2, surprise 0 1 2, rail_fix 90 2 2, curve_fix 180 3 2, bonus_speed 0 4 4, bonus_time 0 5 0");
		Assert.Equal("start", game.texture(game.plate(0, 2)));
		Assert.True(game.plate(0, 2).playerPlate);
		Assert.Equal("surprise", game.texture(game.plate(1, 2)));
		Assert.True(game.plate(1, 2).hidden);
		Assert.Equal("rail_fix", game.texture(game.plate(2, 2)));
		Assert.Equal(1, game.plate(2, 2).plateType);
		Assert.Equal(90, game.plate(2, 2).transform.localRotation.eulerAngles.z);
		Assert.Equal("curve_fix", game.texture(game.plate(3, 2)));
		Assert.Equal(1, game.plate(3, 2).plateType);
		Assert.Equal("rail", game.texture(game.plate(4, 4)));
		int[] overlays = new int[3];
		foreach (GameObject gameObject in GameObject.scene) {
			PlateScript plate = (PlateScript)gameObject.GetComponent(typeof(PlateScript));
			if (plate) {
				overlays[plate.overlayType]++;
			}
		}
		Assert.Equal(new int[] {5, 1, 1}, overlays);
		game.go();
		game.host.wait(1.5f);
		Assert.Equal(500, game.host.boilerScript.timeLeft, 10f);

		game = Game.level(98, 1);
		// Level 98 has no map file, and the failure is logged with the number padded to three
		// digits.
		Assert.Contains("The level could not be read:098", game.log.ToString());
	}

	[Fact]
	public void turningPlatesByColourBreakingFixedOnesShowingSurprisesButNotUnderTheTrain() {
		Game game = Game.map("start 90 0 2, rail_red 0 1 2, rail 0 2 2, end 270 3 2, rail_red 0 1 0, curve_red 90 2 0, rail_blue 0 3 0, rail_fix 0 4 0, curve 0 5 0, rail 0 6 0 | surprise 0 5 0, curve_fix 90 6 0");
		// the tap that starts the level turns no plate
		game.tapCell(3, 0);
		game.host.wait(2.5f);
		Assert.True(game.plate(1, 2).playerPlate);
		Assert.Equal(0, game.plate(3, 0).transform.localRotation.eulerAngles.z);
		// a frame in which no fixed step runs still takes its tap, here on cell (1, 0)
		Touch touch = new Touch();
		touch.phase = TouchPhase.Began;
		// (125, 52) is the point tapCell(1, 0) taps at (125, 268), with y counted from the bottom
		// as touch positions are, on a 320-pixel-high screen: 320 - 268 = 52.
		touch.position = new Vector2(125, 52);
		Input.touches = new Touch[] {touch};
		game.host.invoke(game.main, "Update");
		Input.touches = new Touch[0];
		Assert.True(game.plate(1, 0).moving);
		game.tapCell(2, 2);
		Assert.True(game.plate(2, 2).moving);
		game.host.wait(0.3f);
		Assert.False(game.plate(2, 2).moving);
		// Tapped plates make a quarter turn, from 0 to 270; the red plate under the train at (1,
		// 2) keeps 0.
		Assert.Equal(270, game.plate(2, 2).transform.localRotation.eulerAngles.z);
		Assert.Equal(270, game.plate(1, 0).transform.localRotation.eulerAngles.z);
		Assert.Equal(0, game.plate(2, 0).transform.localRotation.eulerAngles.z);
		Assert.Equal(0, game.plate(3, 0).transform.localRotation.eulerAngles.z);
		Assert.Equal(0, game.plate(1, 2).transform.localRotation.eulerAngles.z);

		game.tapCell(4, 0);
		Assert.Null(game.plate(4, 0));
		Assert.Contains(GameObject.scene, gameObject => gameObject.name == "kaputtePlatte" && gameObject.active);
		game.tapCell(5, 0);
		Assert.Equal("curve", game.texture(game.plate(5, 0)));
		Assert.False(game.plate(5, 0).hidden);
		// Tapping the fixed overlay on (6, 0) lifts it, leaving the plain rail beneath with
		// plateType 0; neither this tap nor the one revealing the surprise turns a plate.
		game.tapCell(6, 0);
		game.host.wait(0.3f);
		Assert.Equal("rail", game.texture(game.plate(6, 0)));
		Assert.Equal(0, game.plate(6, 0).plateType);
		Assert.Equal(0, game.plate(5, 0).transform.localRotation.eulerAngles.z);
		Assert.Equal(0, game.plate(6, 0).transform.localRotation.eulerAngles.z);
	}

	[Fact]
	public void theTimeBonusGivesWaterAndTheSpeedBonusABoostWhenTheTrainIsTapped() {
		Game game = Game.map("start 90 0 2, rail 0 1 2, rail 0 2 2, rail 0 3 2, rail 0 4 2, rail 0 5 2, end 270 6 2 | bonus_time 0 1 2, bonus_speed 0 3 2");
		game.go();
		game.host.wait(2);
		float water = game.host.boilerScript.timeLeft;
		game.host.wait(1.1f);
		// The water drains 110 over the 1.1 s and the time bonus adds 500: from 3000 it should
		// read 3390, within 4.
		Assert.Equal(water - 110 + 500, game.host.boilerScript.timeLeft, 4f);
		Assert.Single(GameObject.scene.FindAll(gameObject => gameObject.name == "bonusTime"));
		game.host.wait(1.1f);
		Assert.Empty(GameObject.scene.FindAll(gameObject => gameObject.name == "bonusTime"));

		game.waitFor(() => game.main.playerSpeedBonus.active);
		Assert.False(game.main.thrusterSound.isPlaying);
		game.tapTrain();
		Assert.True(game.main.thrusterSound.isPlaying);
		Assert.False(game.main.playerSpeedBonus.active);
		game.host.wait(1.8f);
		Assert.True(PlayerPrefs.GetInt("Score99", 0) > 0);
	}

	public static string achievement(Game game) {
		game.waitFor(() => game.button("Next") != null);
		return game.text(game.main.achievementText2);
	}

	[Fact]
	public void eachOfTheFiveAchievements() {
		Game game = Game.map("start 90 0 2, rail 0 1 2, end 270 2 2, rail 0 0 0, rail 0 1 0, rail 0 2 0, rail 0 3 0, rail 0 4 0, rail 0 5 0, rail 0 6 0, curve 0 0 4, curve 0 1 4, curve 0 2 4, curve 0 3 4, curve 0 4 4, curve 0 5 4, curve 0 6 4, uturn 0 3 3");
		game.go();
		for (int x = 0; x < 7; x++) {
			game.tapCell(x, 0);
			game.tapCell(x, 4);
		}
		game.tapCell(3, 3);
		Assert.Equal("Plate Turner", achievement(game));
		// After the fifteen taps, seven on row 0, seven on row 4 and one on the uturn, the
		// achievement is stored as 99.
		Assert.Equal(99, PlayerPrefs.GetInt("achievement1", 0));

		game = Game.map("start 90 0 2, rail 0 1 2, end 270 2 2, 951 0 0 0, 953 0 0 0");
		game.go();
		Assert.Equal("Pathfinder", achievement(game));

		game = Game.map("start 90 0 2, rail 0 1 2, rail 0 2 2, rail 0 3 2, rail 0 4 2, end 270 5 2 | bonus_time 0 1 2, bonus_time 0 2 2, bonus_speed 0 3 2, bonus_time 0 4 2");
		game.go();
		Assert.Equal("Collector", achievement(game));

		game = Game.map("start 90 0 2, rail 0 1 2, rail 0 2 2, rail 0 3 2, rail 0 4 2, rail 0 5 2, end 270 6 2 | bonus_speed 0 1 2, bonus_speed 0 2 2, bonus_speed 0 3 2");
		game.go();
		for (int i = 0; i < 3; i++) {
			game.waitFor(() => game.main.playerSpeedBonus.active);
			game.tapTrain();
		}
		Assert.Equal("Full Steam", achievement(game));

		// five wins in a row; a loss starts the row again
		game = Game.map("start 90 0 2, end_fix 270 1 2, 953 0 0 0");
		for (int i = 1; i <= 10; i++) {
			game.go();
			// Round 5 taps the fixed end plate at (1, 2), which breaks it and loses; rounds 1 to 4
			// make only four wins, so the achievement waits for rounds 6 to 10, completed at round
			// 10.
			if (i == 5) {
				game.tapCell(1, 2);
				game.waitFor(() => game.button("Retry") != null);
			} else {
				game.waitFor(() => game.button("Next") != null);
			}
			Assert.Equal(i == 10 ? 99 : 0, PlayerPrefs.GetInt("achievement3", 0));
			game.tapButton("Retry");
			game.host.wait(1.6f);
		}
		Assert.Equal("On a Roll", game.text(game.main.achievementText2));
	}

	[Fact]
	public void translateFallsBackFromTheSystemLanguageToEnglishThenToTheBareKey() {
		string german = Path.Combine(AppContext.BaseDirectory, "Resources", "German.txt");
		File.WriteAllText(german, "#next\nWeiter\n");
		CultureInfo culture = CultureInfo.CurrentUICulture;
		try {
			// Changing the process UI culture relies on the assembly attribute in Game.cs, which
			// stops tests from running in parallel; finally restores the culture and deletes
			// German.txt.
			CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
			Game game = Game.menu(1, 1);
			Assert.Equal("Weiter", game.main.translate("#next"));
			// #back is missing from German.txt, so English supplies it; a key missing everywhere
			// comes back without its #.
			Assert.Equal("Back", game.main.translate("#back"));
			Assert.Equal("nosuchkey", game.main.translate("#nosuchkey"));
			Assert.Equal("Curves take the train\nround the corner.", game.main.translate("#tutorial2"));

			CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
			game = Game.menu(1, 1);
			Assert.Contains("The language could not be read:French", game.log.ToString());
			Assert.Equal("Next", game.main.translate("#next"));
		} finally {
			CultureInfo.CurrentUICulture = culture;
			File.Delete(german);
		}
	}
}
