/*
 * Shows a score as a kills icon followed by up to seven digit sprites laid out left to right. The
 * constructor creates all the sprites once. SetScore then swaps their atlas elements, places each
 * one after the last and hides the unused ones. width reports the resulting total length.
 */
using UnityEngine;

public class TDScoreLabel : FContainer {
    private const int _maxDigits = 7;

    private FSprite _skull;
     
    private FSprite[] _digits;

    private float _width;

    /// <summary>
    /// Starting at -1 makes the constructor's SetScore call draw, unless that score is also -1.
    /// </summary>
    private int _score = -1;
    private string _check = "";

    public TDScoreLabel(int score) {
        _skull = new FSprite("kills_icon");
        AddChild(_skull);
        _skull.anchorX = 0;
        _skull.anchorY = 1;

        _digits = new FSprite[_maxDigits];
        for (int v = 0; v < _digits.Length; v++) {
            _digits[v] = new FSprite("score_0");
            AddChild(_digits[v]);
            _digits[v].anchorX = 0;
            _digits[v].anchorY = 1;
            _digits[v].y = -_skull.height / 8;
        }

        SetScore(score);
    }
    
    public int GetScore() { return _score; }

    public void SetScore(int newScore) {
        if (newScore == _score) return;
        _score = newScore;
        // Get the max size of the score we can show
        int div = 10;
        // div stops at the first power of ten above the score, then drops one step. For 345 that
        // is 1000, then 100; for 0 it stays 10, then 1, so a single zero shows.
        for (; div <= newScore && div <= Mathf.Pow(10, _maxDigits); div *= 10) { }
        div /= 10;

        // Dynamically position the stuff
        _width = _skull.width + _skull.width / 8;

        for (int v = 0; v < _digits.Length; v++) {
            FSprite digit = _digits[v];
            if (div > 0) { // All digits filled
                digit.isVisible = true;
                // This takes the leading digit: for 345 with div 100, (345 - 45) / 100 = 3, then
                // 45 remains and div becomes 10.
                int leadingDigit = (newScore - newScore % div) / div;
                digit.element = Futile.atlasManager.GetElementWithName("score_" + leadingDigit + "");
                newScore %= div;
                div /= 10;
                digit.x = _width;
                // Each digit advances by its own source width, so narrow glyphs pack tightly.
                _width += digit.element.sourceSize.x ;
            } else {
                digit.isVisible = false;
            }
        }
    }

    public float width { get { return _width; } }
    public float height { get { return _skull.height; } }
}
