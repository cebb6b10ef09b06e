/// <summary>
/// Names the attack type options, with None as the zero default.
/// </summary>
public enum TDAttackType {
    None,
    Melee,
    Projectile,
    Healing,
    AOE
}
