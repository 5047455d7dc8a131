/*
 * Drives one plate's animations: startMove records a source and target pose, and Update
 * interpolates position and rotation over the given time, then snaps to the target. setStart drops
 * the plate 8 units onto its home, setLost sinks it 8 below home and destroys it on arrival, and
 * rotateRight turns it 90° unless a hidden or fix state takes the call first. animateScore runs a
 * separate 0.2 s scale pulse in the same Update.
 */
using UnityEngine;

// One plate of the field, or one bonus lying on a plate
[System.Serializable]
public class PlateScript : MonoBehaviour {
	// 1 = speed bonus, 2 = time bonus
	public int overlayType = 0;
	// the train is on this plate
	public bool playerPlate;
	public bool moving;
	// 0 = normal, 1 = fix, 2 = red, 3 = blue, 4 = green
	public int plateType = 0;
	public bool hidden;
	public Vector3 startPos;

	private Material hiddenMaterial;
	private Material fixMaterial;
	private Quaternion fixRotation;

	private Vector3 moveSource, moveDestination;
	private Quaternion rotationSource, rotationDestination;
	private float moveTime;
	private float moveTimeTotal;
	private bool lost;
	private float rotateTime = 0.25f;

	/// <summary>
	/// -1 means that no pulse is running.
	/// </summary>
	private float scoreTime = -1;
	private Vector3 scoreScale;

	/// <summary>
	/// Only the suffix counts: a name ending in _blue gives 3, and a name with none of the four
	/// suffixes gives 0.
	/// </summary>
	public virtual int getPlateType(string name) {
		if (name.EndsWith("_fix")) {
			return 1;
		} else if (name.EndsWith("_red")) {
			return 2;
		} else if (name.EndsWith("_blue")) {
			return 3;
		} else if (name.EndsWith("_green")) {
			return 4;
		}
		return 0;
	}

	public virtual void startMove(Vector3 source, Vector3 destination, Quaternion destinationRotation, float time) {
		transform.localPosition = source;
		moveSource = source;
		moveDestination = destination;
		// The start rotation is the current one, so a turn begun during another turn carries on
		// from where the plate is.
		rotationSource = transform.localRotation;
		rotationDestination = destinationRotation;
		moveTime = 0;
		moveTimeTotal = time;
		moving = true;
	}

	// the plate flies into its place in the field
	public virtual void setStart(float x, float y, float z, float rotation, float time, string name) {
		startPos = new Vector3(x, y, z);
		plateType = getPlateType(name);
		transform.localRotation = Quaternion.Euler(0, 0, rotation);
		startMove(startPos + new Vector3(0, 8, 0), startPos, transform.localRotation, time);
	}

	// returns true when the plate breaks
	public virtual bool rotateRight() {
		// A hidden plate is uncovered instead of turned.
		if (hidden) {
			hidden = false;
			renderer.material = hiddenMaterial;
			return false;
		}
		// After setFix, the next call brings back the stored material, the type read from its name
		// and the rotation from before setFix, all at once and without animation.
		if (fixMaterial) {
			renderer.material = fixMaterial;
			plateType = getPlateType(fixMaterial.name);
			fixMaterial = null;
			transform.localRotation = rotationSource = rotationDestination = fixRotation;
			return false;
		}
		if (plateType == 1 && !playerPlate) {
			return true;
		}
		if (playerPlate) {
			return false;
		}
		// The target builds on rotationDestination, not on the current angle: a plate heading to
		// 90 that is tapped mid-turn heads to 0, and a target of 0 becomes Euler(-90), which wraps
		// to 270.
		startMove(startPos, startPos, Quaternion.Euler(0, 0, rotationDestination.eulerAngles.z - 90), rotateTime);
		return false;
	}

	public virtual void setHidden(Material material) {
		hiddenMaterial = material;
		hidden = true;
	}

	public virtual void setFix(Material material, float rotation) {
		fixMaterial = material;
		fixRotation = rotationDestination;
		plateType = 1;
		transform.localRotation = rotationSource = rotationDestination = Quaternion.Euler(0, 0, rotation);
	}

	// the level dissolves
	public virtual void setLost(float time) {
		lost = true;
		startMove(transform.localPosition, startPos - new Vector3(0, 8, 0), rotationDestination, time);
	}

	public virtual void animateScore() {
		// The base scale is taken only when no pulse runs, so a pulse restarted mid-way doesn't
		// grow from the enlarged scale.
		if (scoreTime < 0) {
			scoreScale = transform.localScale;
		}
		scoreTime = 0;
	}

	public virtual void Update() {
		if (moving) {
			moveTime = moveTime + Time.deltaTime;
			if (moveTime >= moveTimeTotal) {
				moving = false;
				transform.localPosition = moveDestination;
				transform.localRotation = rotationDestination;
				if (lost) {
					Object.Destroy(gameObject);
					return;
				}
			} else {
				transform.localPosition = Vector3.Lerp(moveSource, moveDestination, moveTime / moveTimeTotal);
				transform.localRotation = Quaternion.Lerp(rotationSource, rotationDestination, moveTime / moveTimeTotal);
			}
		}

		// the score pulse: grows for 0.1 s, then shrinks back
		if (scoreTime >= 0) {
			scoreTime = scoreTime + Time.deltaTime;
			if (scoreTime >= 0.2f) {
				scoreTime = -1;
				transform.localScale = scoreScale;
			} else {
				// grow peaks at 0.1 when scoreTime is 0.1, giving 1.3 times the base scale; at
				// 0.05 the scale is 1.15 times.
				float grow = scoreTime < 0.1f ? scoreTime : 0.2f - scoreTime;
				transform.localScale = scoreScale * (1 + grow * 3);
			}
		}
	}
}
