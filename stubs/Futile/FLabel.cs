// Stand-in for the Futile renderer: a line (or lines) of text in a loaded font. Nothing is drawn;
// every glyph of the font has one size, so the text's rectangle is glyph size times characters.
using System;
using UnityEngine;

public class FLabel : FNode
{
	protected FFont _font;
	protected string _text;
	protected float _anchorX = 0.5f;
	protected float _anchorY = 0.5f;
	protected Color _color = Color.white;
	protected Rect _textRect;

	public FLabel(string fontName, string text)
	{
		_font = Futile.atlasManager.GetFontWithName(fontName);
		_text = text;
		CreateTextQuads();
	}

	public string text
	{
		get { return _text; }
		set { _text = value; CreateTextQuads(); }
	}

	public float anchorX
	{
		get { return _anchorX; }
		set { _anchorX = value; CreateTextQuads(); }
	}

	public float anchorY
	{
		get { return _anchorY; }
		set { _anchorY = value; CreateTextQuads(); }
	}

	public void SetAnchor(float newX, float newY)
	{
		_anchorX = newX;
		_anchorY = newY;
		CreateTextQuads();
	}

	public Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	// The text's rectangle in the label's own space, placed by the anchors, before scale.
	public Rect textRect
	{
		get { return _textRect; }
	}

	// Measures the text: the longest line's characters across, one glyph height per line.
	public void CreateTextQuads()
	{
		string[] lines = _text.Split('\n');
		int longest = 0;
		foreach (string line in lines)
		{
			longest = Math.Max(longest, line.Length);
		}
		float w = longest * _font.glyphWidth;
		float h = lines.Length * _font.glyphHeight;
		_textRect = new Rect(-_anchorX * w, -_anchorY * h, w, h);
	}
}
