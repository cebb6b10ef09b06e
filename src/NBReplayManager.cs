using UnityEngine;

/// <summary>
/// Screen recording of each game room through Everyplay. Recording is on wherever the device can
/// record, unless the player turned it off ("replaydisabled").
/// </summary>
public class NBReplayManager
{
	public static bool IsRecordingDeviceSupported()
	{
		return Everyplay.SharedInstance.IsRecordingSupported();
	}

	public static bool IsRecordingEnabled()
	{
		return IsRecordingDeviceSupported() && !PlayerPrefs.HasKey("replaydisabled");
	}

	public static void StartRecording()
	{
		if (IsRecordingEnabled()) {
			Everyplay.SharedInstance.StartRecording();
		}
	}

	public static void StopRecording()
	{
		if (Everyplay.SharedInstance.IsRecording()) {
			Everyplay.SharedInstance.StopRecording();
		}
	}

	public static void ShowVideos()
	{
		Everyplay.SharedInstance.Show();
	}

	public static void ShowRecording()
	{
		Everyplay.SharedInstance.PlayLastRecording();
	}

	/// <summary>
	/// Tells the player once about the face cam, which the options page turns on.
	/// </summary>
	public static void CheckFaceTip()
	{
		if (!PlayerPrefs.HasKey("facetipshown") && !PlayerPrefs.HasKey("frontenabled")) {
			PlayerPrefs.SetInt("facetipshown", 1);
			TDDialogQueue.addDialog(new TDDialog("Record yourself with your game!\n\nTurn on Face Cam in Options.", "OK"));
		}
	}
}
