/// <summary>
/// Holder on TDGame's steamworks stage; it shows nothing on this platform.
/// </summary>
public class NBSteamworksPage : FContainer
{
}
