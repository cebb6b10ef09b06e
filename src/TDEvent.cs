using System;

/// <summary>
/// The arena event the server runs now, as TDEventClient.currentEvent; eventID is 0 when none runs.
/// </summary>
public class TDEvent
{
	public int eventID;
	public int heroID;
	public int stage;
	public DateTime endTime;
}
