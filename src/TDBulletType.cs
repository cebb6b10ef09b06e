/// <summary>
/// Names the bullet type options, with None as the zero default.
/// </summary>
public enum TDBulletType {
    None,
    Normal,
    Stun,
    Explosive, 
    Aoe,
    LifeSteal,
    Slowing
}
