/// <summary>
/// Names gem, crystal and power-up loot kinds, plus None default.
/// </summary>
public enum TDLootType {
    None,
    Gem1,
    Gem5,
    Gem10,
    Crystal,
    PupGhost,
    PupChest,
    PupFreeze,
    PupMagnet,
    PupAttack,
    PupShield,
    PupHealth,
    PupBomb
}
