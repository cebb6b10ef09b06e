using UnityEngine;

public class TDPartyLabel : FContainer {
    private const int _maxDigits = 5;

    private FSprite _icon;
     
    private FSprite[] _digits;

    private float _width;

    private int _partyCount = -1;

    public TDPartyLabel(int count) {
        _icon = new FSprite("party_icon");
        AddChild(_icon);
        _icon.anchorX = 0;
        _icon.anchorY = 1;

        _digits = new FSprite[_maxDigits];
        for (int v = 0; v < _digits.Length; v++) {
            _digits[v] = new FSprite("party_0");
            AddChild(_digits[v]);
            _digits[v].anchorX = 0;
            _digits[v].anchorY = 1;
            _digits[v].y = -_icon.height / 8;
        }

        SetCount(count);
    }

    public int GetCount() { return _partyCount; }

    public void SetCount(int partyCount) {
        // A party is never shown as smaller than one.
        if (partyCount < 1) partyCount = 1;

        // Skips the atlas lookups when the count is unchanged; _partyCount starts at -1 so the first
        // call always draws.
        if (partyCount == _partyCount) return;
        _partyCount = partyCount;
        // Get the max size of the score we can show
        int unlockedChars = TDGame.unlockedCharList.Count;
        // Packs party and unlocked count into one number, e.g. 3 of 12 gives 3*1000+12 = 3012,
        // whose second digit is a zero overwritten by the slash.
        int packedCount = partyCount * (unlockedChars > 9 ? 1000 : 100) + unlockedChars;

        // Index of the digit replaced by the slash: right after one or two party digits.
        int slashIndex = partyCount > 9 ? 2 : 1;

        int div = 10;
        // div climbs to the first power of ten above packedCount, capped near 10^5, so only five digits
        // show; 3012 stops at 10000, then becomes 1000.
        for (; div <= packedCount && div <= Mathf.Pow(10, _maxDigits); div *= 10) { }
        div /= 10;

        // Dynamically position the stuff
        _width = _icon.width + _icon.width / 8;
        // A full party switches the icon and digits to the "full" sprite set.
        string fullSuffix = partyCount == unlockedChars ? "full" : ""; // Party Suffix

        _icon.element = Futile.atlasManager.GetElementWithName("party" + fullSuffix + "_icon");

        for (int v = 0; v < _digits.Length; v++) {
            FSprite digit = _digits[v];
            if (div > 0) { // All digits filled
                digit.isVisible = true;
                int digitValue = (packedCount - packedCount % div) / div;
                if (v == slashIndex) {
                    digit.element = Futile.atlasManager.GetElementWithName("party" + fullSuffix + "_slash");
                } else {
                    digit.element = Futile.atlasManager.GetElementWithName("party" + fullSuffix + "_" + digitValue + "");
                }
                packedCount %= div;
                div /= 10;
                digit.x = _width;
                // Each digit sits after the previous one by its own sprite width, so the width
                // grows with varying glyph sizes.
                _width += digit.element.sourceSize.x;
            } else {
                digit.isVisible = false;
            }
        }
    }

    public float width { get { return _width; } }
    public float height { get { return _icon.height; } }
}
