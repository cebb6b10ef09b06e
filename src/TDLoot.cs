/*
 * A drop in the room whose sprite element comes from its type, and for ghosts from the hero id in
 * num, with a 16-point square hit box centred on its position. Being collected marks it and takes
 * it off its container. The game page's caches treat a drop with no container as free, so the same
 * object can be handed out and placed again.
 */
using UnityEngine;

/// <summary>
/// A drop lying in the room: a gem worth num, a crystal (token) or a power-up; a ghost carries the
/// hero id num.
/// </summary>
public class TDLoot : FSprite {
    public static float lastGhostDrop;

    public TDLootType type;
    public int num;
    public bool collected;
    /// <summary>
    /// One Rect kept and repositioned on each read, so no new rect is made per check.
    /// </summary>
    private Rect _collRect = new Rect(0, 0, 16, 16);

    /// <summary>
    /// The element is chosen from the arguments before the fields are set, because the base
    /// constructor needs it.
    /// </summary>
    public TDLoot(TDLootType type, int num) : base(ElementForType(type, num)) {
        this.type = type;
        this.num = num;
        // Ghost drops are drawn half transparent.
        if (type == TDLootType.PupGhost)
            alpha = .5f;
    }

    /// <summary>
    /// Centres the 16-point box on the sprite: x 100 gives 92 to 108. Rect is a struct, so callers
    /// get a copy.
    /// </summary>
    public Rect collRect {
        get {
            _collRect.x = x - 8;
            _collRect.y = y - 8;
            return _collRect;
        }
    }

    public void CollectedBy(TDCharacter character) {
        collected = true;
        RemoveFromContainer();
    }

    /// <summary>
    /// Any type not listed, PupBomb included, uses the bomb element.
    /// </summary>
    private static string ElementForType(TDLootType type, int num) {
        switch (type) {
            case TDLootType.Gem1:
                return "gem1";
            case TDLootType.Gem5:
                return "gem5";
            case TDLootType.Gem10:
                return "gem10";
            case TDLootType.Crystal:
                return "crystal";
            case TDLootType.PupGhost:
                return "hero" + num + "_d1";
            case TDLootType.PupChest:
                return "powerup_loot";
            case TDLootType.PupFreeze:
                return "powerup_blizzard";
            case TDLootType.PupMagnet:
                return "powerup_magnet";
            case TDLootType.PupAttack:
                return "powerup_attack";
            case TDLootType.PupShield:
                return "powerup_shield";
            case TDLootType.PupHealth:
                return "powerup_health";
            default:
                return "powerup_bomb";
        }
    }
}
