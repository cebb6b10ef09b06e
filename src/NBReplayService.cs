/// <summary>
/// Names the replay service options, with None as the zero default.
/// </summary>
public enum NBReplayService {
    None,
    Kamcord,
    Everyplay
}
