/// <summary>
/// Four directions plus None, stored in posDir, collisionBox and spawnBox.
/// </summary>
public enum TDCharacterDir {
    None,
    Up,
    Down,
    Left,
    Right
}
