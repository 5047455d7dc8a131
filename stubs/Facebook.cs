// Stand-in for the Facebook plug-in (FacebookBinding on iOS, FacebookAndroid on Android). The social
// service is not rebuilt: each call writes what it would post or do to the log, nothing more.
using UnityEngine;

public class FacebookBinding {
	public static void getLoggedinUsersName() {
		Debug.Log("Facebook: ask for the logged in user's name");
	}

	public static void postMessage(string message) {
		Debug.Log("Facebook: post \"" + message + "\"");
	}

	public static void postMessageWithLinkAndLinkToImage(string message, string link, string linkName, string linkToImage, string caption) {
		Debug.Log("Facebook: post \"" + message + "\" with link " + link + " \"" + linkName + "\", image " + linkToImage + ", caption \"" + caption + "\"");
	}
}

public class FacebookAndroid {
	public static void init(string appId) {
		Debug.Log("Facebook: init " + appId);
	}

	public static void showPostMessageDialogWithOptions(string link, string linkName, string linkToImage, string caption) {
		Debug.Log("Facebook: post dialog with link " + link + " \"" + linkName + "\", image " + linkToImage + ", caption \"" + caption + "\"");
	}
}
