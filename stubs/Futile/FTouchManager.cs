// Stand-in for the Futile renderer: touches. There is no touch screen; the host hands each touch
// to SendTouch (points from the screen centre, y up) and it is delivered at once.
using System.Collections.Generic;
using UnityEngine;

public struct FTouch
{
	public Vector2 position;
	public TouchPhase phase;
}

public interface FSingleTouchableInterface
{
	bool HandleSingleTouchBegan(FTouch touch);
	void HandleSingleTouchMoved(FTouch touch);
	void HandleSingleTouchEnded(FTouch touch);
	void HandleSingleTouchCanceled(FTouch touch);
}

public class FTouchManager
{
	private List<FSingleTouchableInterface> _singleTouchables = new List<FSingleTouchableInterface>();
	private FSingleTouchableInterface _theSingleTouchable;

	public void AddSingleTouchTarget(FSingleTouchableInterface touchable)
	{
		if (!_singleTouchables.Contains(touchable))
			_singleTouchables.Add(touchable);
	}

	public void RemoveSingleTouchTarget(FSingleTouchableInterface touchable)
	{
		_singleTouchables.Remove(touchable);
		if (_theSingleTouchable == touchable)
			_theSingleTouchable = null;
	}

	// A touch begins with the newest target on a stage that takes it; that target alone gets the
	// touch's moves and its end.
	public void SendTouch(Vector2 position, TouchPhase phase)
	{
		FTouch touch = new FTouch();
		touch.position = position;
		touch.phase = phase;

		if (phase == TouchPhase.Began)
		{
			_theSingleTouchable = null;
			FSingleTouchableInterface[] touchables = _singleTouchables.ToArray();
			for (int i = touchables.Length - 1; i >= 0; i--)
			{
				FNode node = touchables[i] as FNode;
				if (node != null && node.stage == null)
					continue;
				if (_singleTouchables.Contains(touchables[i]) && touchables[i].HandleSingleTouchBegan(touch))
				{
					_theSingleTouchable = touchables[i];
					break;
				}
			}
			return;
		}

		FSingleTouchableInterface target = _theSingleTouchable;
		if (target == null)
			return;
		if (phase == TouchPhase.Moved)
		{
			target.HandleSingleTouchMoved(touch);
			return;
		}
		_theSingleTouchable = null;
		target.HandleSingleTouchEnded(touch);
	}
}
