/// <summary>
/// Names the affect type options, with None as the zero default.
/// </summary>
public enum TDAffectType {
    None,
    Stun,
    Slow
}
