using System;
using UnityEngine;

/// <summary>
/// Keyboard input for the menus, and small helpers. Each press is reported once: the first caller
/// that reads it in a frame takes it. Input is refused while inputBlocked is set or a dialog is up,
/// unless the caller passes ignoreBlock.
/// </summary>
public class NBUtils
{
	public static bool inputBlocked = false;

	private const int SELECT = 0, BACK = 1, LEFT = 2, RIGHT = 3, UP = 4, DOWN = 5;
	private static int[] _takenFrame = new int[] { -1, -1, -1, -1, -1, -1 };

	private static bool Blocked(bool ignoreBlock)
	{
		return !ignoreBlock && (inputBlocked || TDDialogQueue.currentDialog() != null);
	}

	private static bool Take(int action)
	{
		if (_takenFrame[action] == Time.frameCount) {
			return false;
		}
		_takenFrame[action] = Time.frameCount;
		return true;
	}

	/// <summary>
	/// A direction fires when pressed, then repeats while held, each wait shorter than the last,
	/// from maxScrollDT down to minScrollDT.
	/// </summary>
	private static bool Direction(int action, KeyCode key, bool ignoreBlock)
	{
		if (Blocked(ignoreBlock) || !Input.GetKey(key)) {
			return false;
		}
		if (Input.GetKeyDown(key)) {
			TDPage.curScrollDT = TDPage.maxScrollDT;
		} else if (Time.time < TDPage.nextScrollTime) {
			return false;
		} else {
			TDPage.curScrollDT = Mathf.Max(TDPage.minScrollDT, TDPage.curScrollDT * 0.75f);
		}
		if (!Take(action)) {
			return false;
		}
		TDPage.nextScrollTime = Time.time + TDPage.curScrollDT;
		return true;
	}

	public static bool selectSelected(bool ignoreBlock = false)
	{
		return !Blocked(ignoreBlock) && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space)) && Take(SELECT);
	}

	public static bool backSelected(bool ignoreBlock = false)
	{
		return !Blocked(ignoreBlock) && Input.GetKeyDown(KeyCode.Escape) && Take(BACK);
	}

	public static bool leftSelected(bool ignoreBlock = false)
	{
		return Direction(LEFT, KeyCode.LeftArrow, ignoreBlock);
	}

	public static bool rightSelected(bool ignoreBlock = false)
	{
		return Direction(RIGHT, KeyCode.RightArrow, ignoreBlock);
	}

	public static bool upSelected(bool ignoreBlock = false)
	{
		return Direction(UP, KeyCode.UpArrow, ignoreBlock);
	}

	public static bool downSelected(bool ignoreBlock = false)
	{
		return Direction(DOWN, KeyCode.DownArrow, ignoreBlock);
	}

	public static bool axisCenter()
	{
		return !Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.RightArrow)
			&& !Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.DownArrow);
	}

	/// <summary>
	/// Made on first use and kept in PlayerPrefs, so it stays the same between runs.
	/// </summary>
	public static string playerID()
	{
		if (!PlayerPrefs.HasKey("playerid")) {
			PlayerPrefs.SetString("playerid", Guid.NewGuid().ToString("N"));
			PlayerPrefs.Save();
		}
		return PlayerPrefs.GetString("playerid");
	}

	/// <summary>
	/// Writes a number with the letters a to z as digits: 0 is "a", 25 is "z", 26 is "ba".
	/// </summary>
	public static string toBase26(int num)
	{
		string str = string.Empty;
		do {
			str = (char)('a' + num % 26) + str;
			num /= 26;
		} while (num > 0);
		return str;
	}

	public static long ToUnixTimespan(DateTime date)
	{
		return (long)(date.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
	}
}
