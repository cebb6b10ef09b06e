/*
 * Shows a number as an icon sprite followed by a row of digit sprites, using atlas elements named
 * from a prefix: prefix_icon for the icon and prefixs_N for each digit. The constructor creates
 * all 14 digit sprites once, and SetScore only changes their elements, positions and visibility
 * and updates width.
 */
using UnityEngine;

public class TDGemLabel : FContainer {

	/// <summary>
	/// Caps how many digit sprites exist, so SetScore shows at most this many.
	/// </summary>
	private const int _maxDigits = 14;

	private FSprite _gem;
	private FSprite[] _digits;

	private float _width;

	private int _score = -1;

	private string _prefix;

	public TDGemLabel(int score) : this(score, "gem") {
	}

	/// <summary>
	/// The prefix picks both the icon and the digit elements, so another set can reuse this layout;
	/// the public constructor uses the gem set.
	/// </summary>
	protected TDGemLabel(int score, string prefix) {
		_prefix = prefix;
		_gem = new FSprite(prefix + "_icon");
		AddChild(_gem);
		_gem.anchorX = 0.0f;
		_gem.anchorY = 1.0f;

		_digits = new FSprite[_maxDigits];
		
		for(int i = 0; i < _digits.Length; i++) {
			_digits[i] = new FSprite(prefix + "s_0");
			AddChild(_digits[i]);
			_digits[i].anchorX = 0.0f;
			_digits[i].anchorY = 1.0f;
			// All sprites anchor at their top-left corner, and the digits sit an eighth of the
			// icon's height below its top.
			_digits[i].y = -_gem.height / 8.0f;
		}
		
		SetScore(score);
	}
	
	public int GetScore() {
		return _score;
	}
	
	public void SetScore(int newScore) {
		// _score starts at -1, so the constructor's first call always lays out the digits; a
		// repeated value returns without work.
		if(newScore == _score) {
			return;
		}
		
		_score = newScore;
		
		int place = 10;
		// Finds the highest power of ten that is not above newScore, with a minimum of 1. For 305
		// the loop stops at 1000 and divides back to 100, while 0 to 9 leave place at 1 so one
		// digit shows.
		while(place <= newScore && place <= Mathf.Pow(10, _maxDigits)) {
			place *= 10;
		}
		place /= 10;

		//digits start after the gem icon plus a gap of an eighth of its width
		//so that the display looks less cluttered
		_width = _gem.width + _gem.width / 8.0f;

		for(int i = 0; i < _digits.Length; i++) {
			FSprite digit = _digits[i];
			if(place > 0) {
				digit.isVisible = true;
				// For 305 the passes give 3, then 0, then 5, and the remaining sprites are hidden
				// once place reaches 0. A negative score gives a negative digit, so that sprite
				// keeps its previous element.
				int leadingDigit = (newScore - (newScore % place)) / place;
				
				if(leadingDigit >= 0 && leadingDigit < 10) {
					digit.element = Futile.atlasManager.GetElementWithName(_prefix + "s_" + leadingDigit + "");
				}
				
				newScore %= place; // remainder
				place /= 10;
				
				digit.x = _width;
				// Each digit advances the position by its element's source width, so narrow glyphs
				// take less room.
				_width += digit.element.sourceSize.x;
			} else {
				digit.isVisible = false;
			}
		}
	}
	
	/// <summary>
	/// Width of the icon, the gap and the visible digits as of the last SetScore.
	/// </summary>
	public float width {
		get { return _width; }
	}
	
	public float height {
		get { return _gem.height; }
	}
}
