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
		float height = maxHeight * (timeLeft / maxTimePerLevel);
		Rect levelInset = boilerLevel.pixelInset;
		levelInset.height = height;
		boilerLevel.pixelInset = levelInset;
	}

	public virtual void show(float maxTime)
	{
		maxTimePerLevel = maxTime;
		if (Screen.height > 320 && !valuesDoubled)
		{
			screenMultiplier = Screen.height / 320f;
			valuesDoubled = true;
			float width = boiler.pixelInset.width * screenMultiplier;
			Rect boilerInset = boiler.pixelInset;
			boilerInset.width = width;
			boiler.pixelInset = boilerInset;
			float height = boiler.pixelInset.height * screenMultiplier;
			boilerInset = boiler.pixelInset;
			boilerInset.height = height;
			boiler.pixelInset = boilerInset;
			float levelWidth = boilerLevel.pixelInset.width * screenMultiplier;
			Rect levelInset = boilerLevel.pixelInset;
			levelInset.width = levelWidth;
			boilerLevel.pixelInset = levelInset;
			maxHeight *= screenMultiplier;
		}
		float x = Screen.width - boiler.pixelInset.width;
		Rect inset = boiler.pixelInset;
		inset.x = x;
		boiler.pixelInset = inset;
		float y = Screen.height - boiler.pixelInset.height - 10 * screenMultiplier;
		inset = boiler.pixelInset;
		inset.y = y;
		boiler.pixelInset = inset;
		float levelX = boiler.pixelInset.x + 12 * screenMultiplier;
		inset = boilerLevel.pixelInset;
		inset.x = levelX;
		boilerLevel.pixelInset = inset;
		float levelY = boiler.pixelInset.y + 28 * screenMultiplier;
		inset = boilerLevel.pixelInset;
		inset.y = levelY;
		boilerLevel.pixelInset = inset;
		updateTimeLeft(maxTimePerLevel);
		boilerparent.SetActiveRecursively(true);
	}

	public virtual void Main()
	{
	}
}
