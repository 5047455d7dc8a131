/*
 * Once activate is called, Update lifts the object one unit per second and destroys it after one
 * second.
 */
using UnityEngine;

// The collected time bonus rises, then goes
[System.Serializable]
public class TimeBonusScript : MonoBehaviour {
	private bool activated;
	private float activeTime;

	public virtual void activate() {
		activated = true;
		activeTime = 0;
	}

	public virtual void Update() {
		if (activated) {
			activeTime = activeTime + Time.deltaTime;
			transform.localPosition = transform.localPosition + new Vector3(0, Time.deltaTime, 0);
			if (activeTime >= 1) {
				Object.Destroy(gameObject);
			}
		}
	}
}
