// Stand-in for the Game Center plug-in (GameCenterBinding, GameCenterManager). The sign-in and
// leaderboard service is not rebuilt: it answers that Game Center is available, signs the player in,
// logs each score and achievement it reports and raises the events that the real plug-in raises.
using System;
using UnityEngine;

public enum GameCenterLeaderboardTimeScope {
	AllTime
}

public class GameCenterManager {
	public static event Action playerAuthenticated;
	public static event Action<string> playerFailedToAuthenticate;
	public static event Action playerLoggedOut;
	public static event Action<string> reportScoreFailed;
	public static event Action<string> reportScoreFinished;
	public static event Action<string> reportAchievementFailed;
	public static event Action<string> reportAchievementFinished;

	internal static void onPlayerAuthenticated() {
		if (playerAuthenticated != null) {
			playerAuthenticated();
		}
	}

	internal static void onReportScoreFinished(string category) {
		if (reportScoreFinished != null) {
			reportScoreFinished(category);
		}
	}

	internal static void onReportAchievementFinished(string identifier) {
		if (reportAchievementFinished != null) {
			reportAchievementFinished(identifier);
		}
	}
}

public class GameCenterBinding {
	public static bool isGameCenterAvailable() {
		return true;
	}

	/// <summary>
	/// Raises playerAuthenticated at once, inside this call; the real plug-in signs in with the
	/// device and answers later.
	/// </summary>
	public static void authenticateLocalPlayer() {
		GameCenterManager.onPlayerAuthenticated();
	}

	public static void reportScore(long score, string leaderboardId) {
		Debug.Log("Game Center: score " + score + " on " + leaderboardId);
		GameCenterManager.onReportScoreFinished(leaderboardId);
	}

	public static void reportAchievement(string identifier, float percentComplete) {
		Debug.Log("Game Center: achievement " + identifier + " " + percentComplete + "%");
		GameCenterManager.onReportAchievementFinished(identifier);
	}

	public static void showLeaderboardWithTimeScope(GameCenterLeaderboardTimeScope timeScope) {
		Debug.Log("Game Center: show leaderboard " + timeScope);
	}
}
