// Stand-in for the Futile renderer: the atlas manager. There are no textures; an atlas is the list
// Resources/<path>.txt, one element a line as `name width height` (blank and # lines skipped), and
// a font is a name whose glyphs all have one size.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class FutileException : Exception
{
	public FutileException(string message) : base(message)
	{
	}
}

public class FAtlasElement
{
	public string name;
	public Vector2 sourceSize;
}

public class FFont
{
	public string name;
	public float glyphWidth;
	public float glyphHeight;
}

public class FAtlasManager
{
	private Dictionary<string, FAtlasElement> _elements = new Dictionary<string, FAtlasElement>();
	private Dictionary<string, FFont> _fonts = new Dictionary<string, FFont>();
	private List<string> _loadedImages = new List<string>();

	public void LoadAtlas(string atlasPath)
	{
		TextAsset list = Resources.Load(atlasPath) as TextAsset;
		if (list == null)
			throw new FutileException("Couldn't find the atlas " + atlasPath);
		foreach (string line in list.text.Split('\n'))
		{
			string[] parts = line.Trim().Split(new char[] {' ', '\t'}, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0 || parts[0].StartsWith("#"))
				continue;
			AddElement(parts[0], float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));
		}
	}

	// A single image is one element named by its path. Its size is the one an atlas gave that name,
	// else 128x128; unloading forgets only what loading added.
	public void LoadImage(string imagePath)
	{
		if (_elements.ContainsKey(imagePath))
			return;
		AddElement(imagePath, 128, 128);
		_loadedImages.Add(imagePath);
	}

	public void UnloadImage(string imagePath)
	{
		if (_loadedImages.Remove(imagePath))
			_elements.Remove(imagePath);
	}

	// The glyph size is that of the element named elementName, else 8x12.
	public void LoadFont(string name, string elementName, string configPath, float offsetX, float offsetY)
	{
		FFont font = new FFont();
		font.name = name;
		font.glyphWidth = 8;
		font.glyphHeight = 12;
		FAtlasElement element;
		if (_elements.TryGetValue(elementName, out element))
		{
			font.glyphWidth = element.sourceSize.x;
			font.glyphHeight = element.sourceSize.y;
		}
		_fonts[name] = font;
	}

	public FAtlasElement GetElementWithName(string elementName)
	{
		FAtlasElement element;
		if (!_elements.TryGetValue(elementName, out element))
			throw new FutileException("Couldn't find the element named '" + elementName + "'");
		return element;
	}

	public FFont GetFontWithName(string fontName)
	{
		FFont font;
		if (!_fonts.TryGetValue(fontName, out font))
			throw new FutileException("Couldn't find the font named '" + fontName + "'");
		return font;
	}

	private void AddElement(string name, float width, float height)
	{
		FAtlasElement element = new FAtlasElement();
		element.name = name;
		element.sourceSize = new Vector2(width, height);
		_elements[name] = element;
	}
}
