// Stand-in for the Futile renderer: the component that owns the screen, the stages, the atlas and
// touch managers, and the per-frame update signal. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the renderer's shared objects in static fields that Init fills, keeps the stages in a
/// list, and each frame rereads the screen size before raising SignalUpdate.
/// </summary>
public class FResolutionLevel
{
	public float maxLength;
	public float displayScale;
	public float resourceScale;
	public string resourceSuffix;
}

public class FutileParams
{
	public bool supportsLandscapeLeft;
	public bool supportsLandscapeRight;
	public bool supportsPortrait;
	public bool supportsPortraitUpsideDown;
	public bool shouldLerpToNearestResolutionLevel = true;
	public int targetFrameRate = 60;
	public List<FResolutionLevel> resLevels = new List<FResolutionLevel>();

	public FutileParams(bool supportsLandscapeLeft, bool supportsLandscapeRight, bool supportsPortrait, bool supportsPortraitUpsideDown)
	{
		this.supportsLandscapeLeft = supportsLandscapeLeft;
		this.supportsLandscapeRight = supportsLandscapeRight;
		this.supportsPortrait = supportsPortrait;
		this.supportsPortraitUpsideDown = supportsPortraitUpsideDown;
	}

	public FResolutionLevel AddResolutionLevel(float maxLength, float displayScale, float resourceScale, string resourceSuffix)
	{
		FResolutionLevel level = new FResolutionLevel();
		level.maxLength = maxLength;
		level.displayScale = displayScale;
		level.resourceScale = resourceScale;
		level.resourceSuffix = resourceSuffix;
		resLevels.Add(level);
		return level;
	}
}

public class Futile : MonoBehaviour
{
	public static Futile instance;
	public static FScreen screen;
	public static FAtlasManager atlasManager;
	public static FTouchManager touchManager;
	public static FStage stage;

	private static List<FStage> _stages = new List<FStage>();

	public event Action SignalUpdate;

	void Awake()
	{
		instance = this;
	}

	public void Init(FutileParams futileParams)
	{
		screen = new FScreen(futileParams);
		atlasManager = new FAtlasManager();
		touchManager = new FTouchManager();
		_stages = new List<FStage>();
		stage = new FStage("Futile.stage");
		AddStageAtIndex(stage, 0);
	}

	// Stages are kept in index order, the first one under the others.
	public static void AddStageAtIndex(FStage stageToAdd, int newIndex)
	{
		_stages.Remove(stageToAdd);
		_stages.Insert(newIndex > _stages.Count ? _stages.Count : newIndex, stageToAdd);
	}

	public static int GetStageCount()
	{
		return _stages.Count;
	}

	public static FStage GetStageAt(int index)
	{
		return _stages[index];
	}

	void Update()
	{
		screen.Update();
		if (SignalUpdate != null)
			SignalUpdate();
	}
}
