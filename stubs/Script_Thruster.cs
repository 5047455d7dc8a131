// Stand-in for Script_Thruster, a thruster effect bought as a Unity asset: it marks itself active
// and plays, looping, the AudioSource on its own object.
using System.Collections;
using UnityEngine;

public class Script_Thruster : MonoBehaviour {
	public bool thrusterActive;

	public virtual void startThruster() {
		AudioSource sound = (AudioSource)GetComponent(typeof(AudioSource));
		thrusterActive = true;
		sound.loop = true;
		sound.Play();
	}

	public virtual IEnumerator stopThruster() {
		AudioSource sound = (AudioSource)GetComponent(typeof(AudioSource));
		thrusterActive = false;
		sound.Stop();
		yield break;
	}
}
