/*
 * Shows a GUI gauge whose fill height tracks the remaining time against a maximum. show stores the
 * maximum, scales the gauge once on screens taller than 320 pixels, pins it to the top-right
 * corner, fills it and activates the parent object; updateTimeLeft then resizes the fill.
 */
using System;
using UnityEngine;

[Serializable]
public class BoilerScript : MonoBehaviour
{
	private float maxHeight;

	public GameObject boilerparent;

	public GUITexture boiler;

	public GUITexture boilerLevel;

	private float maxTimePerLevel;

	public float timeLeft;

	private float screenMultiplier;

	private bool valuesDoubled;

	public BoilerScript()
	{
		maxHeight = 215;
		maxTimePerLevel = 9000;
		timeLeft = 9000;
		screenMultiplier = 1;
	}

	public virtual void hide()
	{
		boilerparent.SetActiveRecursively(false);
	}

	public virtual void updateTimeLeft(float _timeLeft)
	{
		timeLeft = _timeLeft;
		Rect levelInset = boilerLevel.pixelInset;
		// No clamping: with 4500 of 9000 left and maxHeight 215, height is 107.5, and values
		// outside that range overshoot or go negative.
		levelInset.height = maxHeight * (timeLeft / maxTimePerLevel);
		boilerLevel.pixelInset = levelInset;
	}

	public virtual void show(float maxTime)
	{
		maxTimePerLevel = maxTime;
		// valuesDoubled keeps the scaling to the first call, so repeated calls don't compound it;
		// a 640-pixel-high screen gives a multiplier of 2.
		if (Screen.height > 320 && !valuesDoubled)
		{
			screenMultiplier = Screen.height / 320f;
			valuesDoubled = true;
			Rect boilerInset = boiler.pixelInset;
			boilerInset.width *= screenMultiplier;
			boilerInset.height *= screenMultiplier;
			boiler.pixelInset = boilerInset;
			Rect levelInset = boilerLevel.pixelInset;
			levelInset.width *= screenMultiplier;
			boilerLevel.pixelInset = levelInset;
			maxHeight *= screenMultiplier;
		}
		Rect inset = boiler.pixelInset;
		inset.x = Screen.width - inset.width;
		// Top edge sits 10 scaled pixels below the screen top.
		inset.y = Screen.height - inset.height - 10 * screenMultiplier;
		boiler.pixelInset = inset;
		inset = boilerLevel.pixelInset;
		inset.x = boiler.pixelInset.x + 12 * screenMultiplier;
		inset.y = boiler.pixelInset.y + 28 * screenMultiplier;
		boilerLevel.pixelInset = inset;
		updateTimeLeft(maxTimePerLevel);
		boilerparent.SetActiveRecursively(true);
	}

	public virtual void Main()
	{
	}
}
