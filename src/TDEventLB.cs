using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A leaderboard as the server sent it; loadTime lets TDEventClient hand it out again while fresh.
/// </summary>
public class TDEventLB
{
	public TDEventLBType type;
	public List<TDEventLBScore> scores = new List<TDEventLBScore>();
	public float loadTime;
	
	public TDEventLB (TDEventLBType type, List<object> rows)
	{
		this.type = type;
		loadTime = Time.realtimeSinceStartup;
		foreach (object row in rows) {
			scores.Add(new TDEventLBScore((Dictionary<string, object>)row));
		}
	}
}
