// Stand-in for the Futile renderer: the screen in points. The resolution level is the one with the
// smallest maxLength that holds the screen's longer side (else the largest), and points are pixels
// divided by its displayScale. A change of UnityEngine.Screen size is seen on the next update.
using System;
using System.Collections.Generic;
using UnityEngine;

public class FScreen
{
	public float width;
	public float height;
	public float halfWidth;
	public float halfHeight;
	public int pixelWidth;
	public int pixelHeight;
	public ScreenOrientation currentOrientation;

	public event Action SignalOrientationChange;
	public event Action<bool> SignalResize;

	private List<FResolutionLevel> _resLevels;

	public FScreen(FutileParams futileParams)
	{
		_resLevels = futileParams.resLevels;
		Measure();
	}

	private void Measure()
	{
		pixelWidth = Screen.width;
		pixelHeight = Screen.height;
		float length = Math.Max(pixelWidth, pixelHeight);
		FResolutionLevel chosen = null;
		FResolutionLevel largest = null;
		foreach (FResolutionLevel level in _resLevels)
		{
			if (level.maxLength >= length && (chosen == null || level.maxLength < chosen.maxLength))
				chosen = level;
			if (largest == null || level.maxLength > largest.maxLength)
				largest = level;
		}
		if (chosen == null)
			chosen = largest;
		width = pixelWidth / chosen.displayScale;
		height = pixelHeight / chosen.displayScale;
		halfWidth = width / 2;
		halfHeight = height / 2;
		currentOrientation = pixelWidth > pixelHeight ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
	}

	internal void Update()
	{
		if (Screen.width == pixelWidth && Screen.height == pixelHeight)
			return;
		ScreenOrientation oldOrientation = currentOrientation;
		Measure();
		bool orientationChanged = currentOrientation != oldOrientation;
		if (orientationChanged && SignalOrientationChange != null)
			SignalOrientationChange();
		if (SignalResize != null)
			SignalResize(orientationChanged);
	}
}
