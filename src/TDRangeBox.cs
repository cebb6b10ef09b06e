/*
 * Draws a faint rectangle over a character's attackRect, green for heroes and red otherwise; hero
 * boxes also get a tween toward zero alpha. Update must be called each frame to follow the owner,
 * and it hides the box for good once the owner is dead.
 */
using UnityEngine;

public class TDRangeBox : FSprite {
    private static TweenConfig fadeOut = new TweenConfig().setDelay(2).floatProp("alpha", 0);

    public TDCharacter _owner;

    public TDRangeBox(TDCharacter owner) : base("white_pixel") {
        _owner = owner;
        _anchorX = 0.5f;
        _anchorY = 0.5f;

        _alpha = 0.1f;
        _color = _owner.type == TDCharacterType.Hero ? new Color(0, 1, 0) : new Color(1, 0, 0);
        Update();
        
        // No need to keep to show for enemy
        if (_owner.type == TDCharacterType.Hero) Go.to(this, 3, fadeOut);
    }

    public void Update() {
        // Kill yourself
        if (isVisible && !_owner.isAlive()) {
            isVisible = false;
        }
        // Update position
        if (isVisible) {
            Rect box = _owner.attackRect;
            x = box.x + box.width/2;
            y = box.y + box.height/2;
            // The base sprite is one white pixel, so scaling by the rect size makes it cover the
            // rect exactly.
            _scaleX = box.width;
            _scaleY = box.height;
        }
    }
}
