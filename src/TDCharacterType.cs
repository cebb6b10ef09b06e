/// <summary>
/// Character kinds and movement kinds, each with a zero None value.
/// </summary>
public enum TDCharacterType {
    None,
    Hero,
    Enemy

}

public enum TDMovementType {
    None,
    Random,
    Rotate,
    Homing
}
