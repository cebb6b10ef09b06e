/*
 * Plays a sprite animation by swapping in atlas elements named with a prefix plus 1, 2, 3 and so
 * on, one each time the frame interval passes. Its update is hooked to Futile's update signal only
 * while on stage. It can track another node's position. At the end of a pass it loops, removes
 * itself or hides. Frame counts are found once per prefix and shared through a static cache.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TDAnim : FSprite
{
	/// <summary>
	/// Maps an element prefix to how many consecutive numbered elements exist; a count of zero is
	/// cached too.
	/// </summary>
	public static Dictionary<string, int> frameCountCache = new Dictionary<string, int>();

	private FNode _followTarget;
	private FAtlasElement[] _animFrames;
	public float _frameRate = 0.05f;
	private float _nextFrameTime; 
	private int _curFrame;
	public bool loop;
	public bool removeOnCompletion = true;
	private float _timeAlive;

	public TDAnim(string elementPrefix, float frameTime, FNode followNode)
		: base("kills_icon")
	{
		if (followNode != null)
		{
			x = followNode.x;
			y = followNode.y;
			_followTarget = followNode;
		}
		
		if (frameTime > 0)
			_frameRate = frameTime;
			
		int animCount = 0;
		FAtlasManager fam = Futile.atlasManager;

		if (frameCountCache.ContainsKey(elementPrefix)) {
			animCount = frameCountCache[elementPrefix];
		}
		else {
			try
			{
				// Probing stops at the first missing number, so with prefix1 to prefix3 and no
				// prefix4 the count is 3; a throwing lookup ends the probe the same way.
				while (fam.GetElementWithName(elementPrefix + (animCount + 1) + "") != null) {
					animCount++;
				}
			}
			catch (Exception e)
			{
				e.GetType();
			}
			frameCountCache[elementPrefix] = animCount;
		}

		_animFrames = new FAtlasElement[animCount];
		for (int n = 0; n < animCount; n++)
		{
			_animFrames[n] = fam.GetElementWithName(elementPrefix + (n + 1) + "");
		}

		_nextFrameTime = Time.time + _frameRate;
		
		// With no numbered frames the bare prefix is tried as a single still image, and the sprite
		// hides if that lookup throws.
		if (animCount > 0) {
			element = _animFrames[_curFrame];
		}
		else {
			try
			{
				element = fam.GetElementWithName(elementPrefix + "");
			}
			catch (Exception e)
			{
				e.GetType();
				Stop();
			}
		}
	}

	public TDAnim(string elementPrefix, float frameTime) : this(elementPrefix, frameTime, null)
	{
	}

	public TDAnim(string elementPrefix) : this(elementPrefix, 0, null)
	{
	}
	
	public void Reset() {
		_nextFrameTime = Time.time + _frameRate;
		_curFrame = 0;
		_timeAlive = 0;
	}
		
	public void HandleUpdate()
	{
		if (!_isVisible)
			return;
			
		_timeAlive += Time.deltaTime;

		if (_followTarget != null)
		{
			x = _followTarget.x;
			y = _followTarget.y;
		}

		if (_animFrames.Length == 0)
		{
			if (loop == false && Time.time >= _nextFrameTime)
			{
				if (removeOnCompletion && _timeAlive > _frameRate)
					this.RemoveFromContainer();
			}
		}
		else if (Time.time >= _nextFrameTime && _animFrames.Length > 0)
		{
			_curFrame++;
			
			if (_curFrame < _animFrames.Length)
			{
				element = _animFrames[_curFrame];
				_nextFrameTime = Time.time + _frameRate;
			}
			else
			{
				// Past the last frame a looping animation restarts at zero; otherwise it leaves
				// its container only after living longer than one interval, else it just hides.
				if (loop)
				{
					_curFrame = 0;
					element = _animFrames[_curFrame];
					_nextFrameTime = Time.time + _frameRate;
				}
				else if (removeOnCompletion && _timeAlive > _frameRate)
					this.RemoveFromContainer();
				else
					this.isVisible = false;
			}
		}
	}

	public void Stop()
	{
		isVisible = false;
	}

	public void Play()
	{
		if (_animFrames.Length > 0)
		{
			isVisible = true;
			_curFrame = 0;
			_timeAlive = 0;
			element = _animFrames[_curFrame];
			_nextFrameTime = Time.time + _frameRate;
		}
	}

	public override void HandleAddedToStage()
	{
		Futile.instance.SignalUpdate += HandleUpdate;
		base.HandleAddedToStage();
	}

	public override void HandleRemovedFromStage()
	{
		Futile.instance.SignalUpdate -= HandleUpdate;
		base.HandleRemovedFromStage();
	}
}
