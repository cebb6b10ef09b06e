/*
 * Wraps one sprite as a tappable button. It is a single-touch target only while on the stage, and
 * it claims a touch that begins inside its visible sprite, showing the down element while held. On
 * release inside, it plays the optional sound and fires SignalRelease. Labels and badges are extra
 * children drawn over the sprite.
 */
using System;
using UnityEngine;

/// <summary>
/// A sprite that can be tapped. SignalRelease fires for a touch that begins and ends on the
/// sprite; while the touch is down the sprite shows the down element, if one was given.
/// </summary>
public class TDButton : FContainer, FSingleTouchableInterface
{
	public event Action<TDButton> SignalRelease;

	private FSprite _sprite;
	private FAtlasElement _downElement;
	private FAtlasElement _upElement;
	private string _soundName;

	public TDButton(string upElementName, string downElementName = null, string soundName = null)
	{
		_sprite = new FSprite(upElementName);
		AddChild(_sprite);
		if (downElementName != null) {
			_downElement = Futile.atlasManager.GetElementWithName(downElementName);
		}
		_soundName = soundName;
	}

	public FSprite sprite
	{
		get { return _sprite; }
	}

	public float anchorX
	{
		get { return _sprite.anchorX; }
		set { _sprite.anchorX = value; }
	}

	public float anchorY
	{
		get { return _sprite.anchorY; }
		set { _sprite.anchorY = value; }
	}

	public float width
	{
		get { return _sprite.width; }
	}

	public float height
	{
		get { return _sprite.height; }
	}

	public void AddLabel(string fontName, string text, Color color)
	{
		FLabel label = new FLabel(fontName, text);
		label.color = color;
		AddChild(label);
	}

	public void AddBadge(string elementName, float badgeX, float badgeY)
	{
		FSprite badge = new FSprite(elementName);
		badge.SetPosition(badgeX, badgeY);
		AddChild(badge);
	}

	private bool IsTouchInside(FTouch touch)
	{
		// A touch counts only if the button and every container above it are visible; the point is
		// then turned into button space and tested against the sprite's rectangle.
		for (FNode node = this; node != null; node = node.container) {
			if (!node.isVisible) {
				return false;
			}
		}
		return _sprite.localRect.Contains(GlobalToLocal(touch.position));
	}

	// The element shown before the press is put back afterwards, since handlers may swap it.
	private void Release()
	{
		if (_downElement != null) {
			_sprite.element = _upElement;
		}
	}

	public bool HandleSingleTouchBegan(FTouch touch)
	{
		// Returning false leaves the touch to other targets; returning true claims it, so the
		// ended or canceled call comes back here.
		if (!IsTouchInside(touch)) {
			return false;
		}
		if (_downElement != null) {
			_upElement = _sprite.element;
			_sprite.element = _downElement;
		}
		return true;
	}

	public void HandleSingleTouchMoved(FTouch touch)
	{
	}

	public void HandleSingleTouchEnded(FTouch touch)
	{
		// The sprite is restored before the signal fires, so an element swapped by a handler
		// stays.
		Release();
		if (IsTouchInside(touch)) {
			if (_soundName != null) {
				NBSoundManager.PlaySound(_soundName);
			}
			if (SignalRelease != null) {
				SignalRelease(this);
			}
		}
	}

	public void HandleSingleTouchCanceled(FTouch touch)
	{
		// A canceled touch only restores the sprite, with no sound and no signal.
		Release();
	}

	public override void HandleAddedToStage()
	{
		Futile.touchManager.AddSingleTouchTarget(this);
		base.HandleAddedToStage();
	}

	public override void HandleRemovedFromStage()
	{
		Futile.touchManager.RemoveSingleTouchTarget(this);
		base.HandleRemovedFromStage();
	}
}
