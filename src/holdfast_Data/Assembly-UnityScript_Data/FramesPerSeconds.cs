/*
 * Averages per-frame rates over each updateInterval seconds, then writes the average and the
 * screen size to the attached GUIText.
 */
using System;
using UnityEngine;

[Serializable]
public class FramesPerSeconds : MonoBehaviour
{
	public float updateInterval;

	private float accum;

	private int frames;

	private float timeleft;

	public FramesPerSeconds()
	{
		updateInterval = 0.5f;
	}

	public virtual void Start()
	{
		if (!guiText)
		{
			print("FramesPerSecond needs a GUIText component!");
			enabled = false;
		}
		else
		{
			timeleft = updateInterval;
		}
	}

	public virtual void Update()
	{
		if (Time.deltaTime == 0f)
		{
			return;
		}
		timeleft -= Time.deltaTime;
		// The rate is weighted by timeScale, so slow motion lowers the reported value; zero
		// deltaTime returns early above to avoid dividing by zero.
		accum += Time.timeScale / Time.deltaTime;
		frames++;
		if (timeleft <= 0f)
		{
			guiText.text = (accum / frames).ToString("f2") + "/" + Screen.width + "/" + Screen.height;
			timeleft = updateInterval;
			accum = 0f;
			frames = 0;
		}
	}

	public virtual void Main()
	{
	}
}
