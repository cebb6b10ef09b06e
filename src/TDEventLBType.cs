/// <summary>
/// Names the event leaderboard kinds, with None as the zero default.
/// </summary>
public enum TDEventLBType {
    None,
    CrewEvent,
    GlobalEvent,
    Crew10Event,
    Global10Event,
    AllTime,
    AllTime10
}
