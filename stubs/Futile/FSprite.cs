// Stand-in for the Futile renderer: sprites showing one atlas element. Nothing is drawn; a sprite
// keeps its element, anchors, colour and shader, and its size comes from the element and scale.
using System;
using UnityEngine;

public class FShader
{
	public static FShader Normal = new FShader("Normal");
	public static FShader Additive = new FShader("Additive");

	public string name;

	public FShader(string name)
	{
		this.name = name;
	}
}

public class FSprite : FNode
{
	protected FAtlasElement _element;
	protected float _anchorX = 0.5f;
	protected float _anchorY = 0.5f;
	protected Color _color = Color.white;
	protected FShader _shader = FShader.Normal;

	public FSprite(string elementName)
	{
		_element = Futile.atlasManager.GetElementWithName(elementName);
	}

	public FAtlasElement element
	{
		get { return _element; }
		set { _element = value; }
	}

	public float anchorX
	{
		get { return _anchorX; }
		set { _anchorX = value; }
	}

	public float anchorY
	{
		get { return _anchorY; }
		set { _anchorY = value; }
	}

	public void SetAnchor(float newX, float newY)
	{
		_anchorX = newX;
		_anchorY = newY;
	}

	public Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	public FShader shader
	{
		get { return _shader; }
		set { _shader = value; }
	}

	// Setting a size scales the sprite to it.
	public virtual float width
	{
		get { return Math.Abs(_scaleX) * _element.sourceSize.x; }
		set { _scaleX = value / _element.sourceSize.x; }
	}

	public virtual float height
	{
		get { return Math.Abs(_scaleY) * _element.sourceSize.y; }
		set { _scaleY = value / _element.sourceSize.y; }
	}

	// The element's rectangle in the sprite's own space, placed by the anchors, before scale.
	public Rect textureRect
	{
		get { return new Rect(-_anchorX * _element.sourceSize.x, -_anchorY * _element.sourceSize.y, _element.sourceSize.x, _element.sourceSize.y); }
	}

	public virtual Rect localRect
	{
		get { return textureRect; }
	}

	// Sizes and rectangles are worked out from the element whenever they are read, and there are
	// no vertices to rebuild.
	public void UpdateLocalVertices()
	{
	}
}

// A sprite cut from the left: wipeLeftAmount 1 shows all of it, 0 none.
public class FWipeSprite : FSprite
{
	protected float _wipeLeftAmount = 1;

	public FWipeSprite(string elementName) : base(elementName)
	{
	}

	public float wipeLeftAmount
	{
		get { return _wipeLeftAmount; }
		set { _wipeLeftAmount = value; }
	}
}

// An element tiled over a width and height of its own (not a scale), with a scroll offset across.
public class FRepeatSprite : FSprite
{
	protected float _width;
	protected float _height;
	protected float _scrollX;

	public FRepeatSprite(string elementName, float width, float height) : base(elementName)
	{
		_width = width;
		_height = height;
	}

	public override float width
	{
		get { return Math.Abs(_scaleX) * _width; }
		set { _width = value; }
	}

	public override float height
	{
		get { return Math.Abs(_scaleY) * _height; }
		set { _height = value; }
	}

	public override Rect localRect
	{
		get { return new Rect(-_anchorX * _width, -_anchorY * _height, _width, _height); }
	}

	public float scrollX
	{
		get { return _scrollX; }
		set { _scrollX = value; }
	}
}
