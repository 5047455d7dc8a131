/*
 * Runs one scenario for each job of the game through Game, which starts the host, taps cells and
 * buttons and advances frames. Each scenario then checks drawn GUI elements, scene objects,
 * PlayerPrefs and the captured log. Game.fresh, Game.menu and Game.level wipe PlayerPrefs first,
 * so saved state does not carry between tests.
 */
using System.Globalization;
using UnityEngine;
using Xunit;

// One short test a job of the game
public class GameTests {
	/// <summary>
	/// Cells tapped in (x, y) pairs by Game.win: level 1 takes (2, 2) then (4, 2); level 54 takes
	/// (6, 2) three times, then (2, 1) and (5, 1).
	/// </summary>
	public static int[] levelOne = {2, 2, 4, 2};
	public static int[] levelFiftyFour = {6, 2, 6, 2, 6, 2, 2, 1, 5, 1};

	[Fact]
	public void firstStartSetsUpLevelOneAndALaterStartResumesTheSavedLevel() {
		Game game = Game.fresh();
		Assert.Equal("Rusty Yard Part 1", game.text(game.main.levelNameBackText));
		Assert.Equal("end", game.texture(game.plate(6, 2)));
		Assert.Equal(1, PlayerPrefs.GetInt("currentLevel", 0));

		PlayerPrefs.SetInt("currentLevel", 8);
		PlayerPrefs.SetInt("currentTheme", 2);
		game = new Game();
		Assert.NotNull(game.button("Select level"));
		game.tapButton("Resume game");
		Assert.Equal("Desert Line Part 2", game.text(game.main.levelNameBackText));
	}

	[Fact]
	public void selectingAThemeAndALevelSetsItUp() {
		Game game = Game.menu(1, 1);
		game.tapButton("Select level");
		game.tapButton("2");
		Assert.Equal("Desert Line", game.text(game.main.levelNameBackText));
		game.tapButton("3");
		Assert.Equal("Desert Line Part 3", game.text(game.main.levelNameBackText));
		// Levels are numbered across themes: level 3 of theme 2 is saved as 9, just as level 8
		// read back above as Desert Line Part 2.
		Assert.Equal(9, PlayerPrefs.GetInt("currentLevel", 0));
	}

	[Fact]
	public void winningCountsWaterAndPlatesAndSavesOnlyAHigherScore() {
		Game game = Game.level(1, 1);
		game.go();
		game.tapCell(2, 2);
		game.tapCell(4, 2);
		game.waitFor(() => PlayerPrefs.GetInt("Score1", 0) > 0);
		// timeLeft is cut to a whole number before the factor of 5, so with 1234.7 left the
		// expected score is 700 + 1234 * 5 = 6870.
		int score = 7 * 100 + (int)game.host.boilerScript.timeLeft * 5;
		Assert.Equal(score, PlayerPrefs.GetInt("Score1", 0));
		game.waitFor(() => game.button("Next") != null);
		Assert.True(game.shows(score.ToString()));
		Assert.NotNull(game.button("Retry"));
		Assert.NotNull(game.button("Share"));
		Assert.NotNull(game.button("Back to main menu"));

		game.tapButton("Retry");
		game.host.wait(1.6f);
		game.go();
		// Waiting 4 s before the same taps drains more water, so this win scores less and Score1
		// must keep the first, higher score.
		game.host.wait(4);
		game.tapCell(2, 2);
		game.tapCell(4, 2);
		game.waitFor(() => game.button("Next") != null);
		Assert.Equal(score, PlayerPrefs.GetInt("Score1", 0));
	}

	[Fact]
	public void losingOffTheTrackOrWithoutWaterOffersRetryAndBackToMain() {
		Game game = Game.map("start 90 0 2, rail_fix 0 1 2, end 270 2 2");
		game.go();
		game.tapCell(1, 2);
		// The fixed rail breaks when tapped, so no plate is left at (1, 2), and the train runs off
		// the track while water remains.
		Assert.Null(game.plate(1, 2));
		game.waitFor(() => game.button("Retry") != null);
		Assert.NotNull(game.button("Back to main menu"));
		Assert.Null(game.button("Next"));
		Assert.True(game.host.boilerScript.timeLeft > 0);

		game = Game.level(1, 1);
		game.go();
		game.waitFor(() => game.button("Retry") != null);
		Assert.Equal(0, game.host.boilerScript.timeLeft);
		game.tapButton("Retry");
		game.host.wait(1.6f);
		Assert.Equal(90, game.plate(2, 2).transform.localRotation.eulerAngles.z);
	}

	[Fact]
	public void scoresOptionsAndHelpScreens() {
		Game game = Game.menu(54, 9);
		PlayerPrefs.SetInt("Score1", 1200);
		PlayerPrefs.SetInt("Score2", 300);
		PlayerPrefs.SetInt("Score7", 500);
		PlayerPrefs.SetInt("achievement1", 2);
		PlayerPrefs.SetInt("achievement3", 7);
		game.tapButton("Scores");
		string drawn = string.Join("\n", GUI.drawn);
		// Each drawn element goes on its own line starting with "gui ", and .* does not cross a
		// newline, so the pattern demands in order: Rusty Yard with 1500 (Score1 1200 plus Score2
		// 300), a medal-rotate texture, Desert Line with Score7's 500, then a medal-row texture.
		Assert.Matches("\"Rusty Yard\".*\n.*\"1500\".*\ngui texture medal-rotate.*\n.*\"Desert Line\".*\n.*\"500\".*\ngui texture medal-row", "gui " + drawn.Replace("\n", "\ngui "));
		Assert.True(game.shows("Moon Base"));

		game.tapButton("Back to main menu");
		game.tapButton("Options");
		game.tapAt(GUI.drawn.Find(element => element.StartsWith("slider")), 0.5f);
		// The middle of the slider stores 50 and sets the player volume to 0.5, the stored value
		// over 100.
		Assert.Equal(50, PlayerPrefs.GetFloat("soundVolume", 0), 0);
		Assert.Equal(0.5f, game.main.menuSoundPlayer.volume, 0.01f);
		game.tapAt(GUI.drawn.FindLast(element => element.StartsWith("slider")), 0);
		Assert.Equal(0, PlayerPrefs.GetFloat("musicVolume", 80));
		Assert.False(game.main.backgroundPlayer.enabled);
		game.tapButton("Game Center");
		// The log is cleared after Game Center is switched in Options, so the win below shows
		// that, switched off, it reports nothing; the tap at the end switches it on and signs in
		// again.
		game.log.GetStringBuilder().Clear();

		game.tapButton("Back to main menu");
		game.tapButton("Help");
		Assert.Contains(GUI.drawn, element => element.StartsWith("label \"Turn the plates"));
		Assert.Contains(GUI.drawn, element => element.StartsWith("texture helpCrispy"));
		game.tapButton("Back to main menu");
		game.tapButton("Resume game");
		game.host.wait(1.6f);
		game.win(levelFiftyFour);
		Assert.DoesNotContain("Game Center", game.log.ToString());

		game.tapButton("Back to main menu");
		game.tapButton("Options");
		game.tapButton("Game Center");
		Assert.Contains("playerAuthenticated", game.log.ToString());
	}

	[Fact]
	public void theMenuMusicFadesOutAndALevelTrackFadesIn() {
		Game game = Game.menu(1, 1);
		AudioSource music = game.main.backgroundPlayer;
		Assert.Same(game.main.backgroundMusic[0], music.clip);
		Assert.Equal(0.8f, music.volume);
		Assert.True(music.isPlaying);

		game.tapButton("Resume game");
		// One second into the change the menu clip is still playing but quieter; it is then
		// swapped for a level track from backgroundMusic, which starts near silence and is back at
		// 0.8 two seconds later.
		game.host.wait(1);
		Assert.Same(game.main.backgroundMusic[0], music.clip);
		Assert.True(music.volume < 0.8f);
		game.waitFor(() => music.clip != game.main.backgroundMusic[0]);
		Assert.Contains(music.clip, game.main.backgroundMusic);
		Assert.True(music.volume < 0.1f);
		game.host.wait(2);
		Assert.Equal(0.8f, music.volume);
		Assert.True(music.isPlaying);
	}

	[Fact]
	public void sharingOnFacebookPostsTheScores() {
		Game game = Game.level(1, 1);
		game.win(levelOne);
		int score = PlayerPrefs.GetInt("Score1", 0);
		game.tapButton("Share");
		string log = game.log.ToString();
		Assert.Contains("Facebook: init", log);
		// After one won level, the level line, the theme line and the total all carry the same
		// score.
		Assert.Contains("Facebook: post \"Robo-Rail scores:\nRusty Yard Part 1: " + score + "\nRusty Yard: " + score + "\nTotal: " + score + "\"", log);
		Assert.Null(game.button("Share"));
		Assert.True(game.shows("Shared"));
	}

	[Fact]
	public void gameCenterSignsInReportsAndShowsTheLeaderboard() {
		Game game = Game.level(18, 3);
		Assert.Contains("playerAuthenticated", game.log.ToString());
		game.win(new int[] {6, 2, 6, 2, 1, 2, 1, 1, 2, 1, 3, 1, 4, 1, 5, 1, 5, 2});
		Assert.Contains("Game Center: achievement ach02 100%", game.log.ToString());
		Assert.Contains("Game Center: score " + game.main.getThemeScore(3) + " on roborailboard03", game.log.ToString());

		game.tapButton("Back to main menu");
		game.tapButton("Scores");
		// The first Scores tap opens the scores screen from the main menu; the second taps the
		// Scores button on that screen, which shows the leaderboard.
		game.tapButton("Scores");
		Assert.Contains("Game Center: show leaderboard AllTime", game.log.ToString());
	}

	[Fact]
	public void afterLevel54TheEndScreenShows() {
		Game game = Game.level(54, 9);
		game.win(levelFiftyFour);
		Assert.True(game.shows("You have won the game!"));
		Assert.Equal("end", game.main.backgroundPlane.renderer.material.mainTexture.name);
		game.tapButton("Back to main menu");
		Assert.Equal(1, PlayerPrefs.GetInt("currentLevel", 0));
		Assert.NotNull(game.button("Resume game"));
	}

	[Fact]
	public void theBoilerGaugeFallsWithTheWaterAndTheFrameRateShows() {
		Game game = Game.level(1, 1);
		game.go();
		game.host.wait(2.5f);
		float height = game.host.boilerScript.boilerLevel.pixelInset.height;
		game.host.wait(1);
		Assert.True(game.host.boilerScript.boilerLevel.pixelInset.height < height);
		// The gauge height is 215 pixels scaled by timeLeft over 3500: with 1750 left it is 107.5.
		Assert.Equal(215 * game.host.boilerScript.timeLeft / 3500, game.host.boilerScript.boilerLevel.pixelInset.height, 0.01f);
		Assert.Equal("50.00/480/320", game.host.framesPerSeconds.guiText.text);
	}
}
