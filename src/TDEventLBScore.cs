using System;
using System.Collections.Generic;

/// <summary>
/// One leaderboard row: a crew's (groupName) or, on crew boards, a player's (playerID) score.
/// </summary>
public class TDEventLBScore
{
	public int rank;
	public string groupName;
	public bool groupWhitelisted;
	public string playerID;
	public int score;
	
	public TDEventLBScore (Dictionary<string, object> data)
	{
		rank = Convert.ToInt32(data["rank"]);
		groupName = data["groupName"] as string;
		groupWhitelisted = (bool)data["groupWhitelisted"];
		playerID = data["playerID"] as string;
		score = Convert.ToInt32(data["score"]);
	}
}
