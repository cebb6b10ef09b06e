using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Talks to the game server about the arena: the running event, the leaderboards, the scores of
/// arena runs and the tokens won in ended events. The server is at the address in the
/// GAME_SERVER_URL environment variable, else at http://localhost:8642/.
/// </summary>
public class TDEventClient : MonoBehaviour
{
	// Null until the server has answered once.
	public TDEvent currentEvent;
	public int eventHighScore;
	public event Action<bool> SignalError;
	
	private float _eventTime;
	private bool _checkingEvent;
	private bool _checkingReward;
	private Dictionary<TDEventLBType, TDEventLB> _lbs = new Dictionary<TDEventLBType, TDEventLB>();
	
	public static string serverURL
	{
		get {
			string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
			return string.IsNullOrEmpty(url) ? "http://localhost:8642/" : url.TrimEnd('/') + "/";
		}
	}
	
	private static string playerQuery()
	{
		return "?player=" + Uri.EscapeDataString(NBUtils.playerID());
	}
	
	private void serverError(WWW www)
	{
		TDGame.Log("event server error: " + www.error);
		if (SignalError != null) {
			SignalError(true);
		}
	}
	
	public void checkForEventIfNeeded()
	{
		// The event is asked for again once the last answer is a minute old.
		if (_checkingEvent || (currentEvent != null && Time.realtimeSinceStartup - _eventTime < 60)) {
			return;
		}
		_checkingEvent = true;
		StartCoroutine(checkForEvent());
	}
	
	private IEnumerator checkForEvent()
	{
		WWW www = new WWW(serverURL + "event" + playerQuery());
		yield return www;
		_checkingEvent = false;
		if (www.error != null) {
			serverError(www);
			yield break;
		}
		
		Dictionary<string, object> data = www.text.dictionaryFromJson();
		TDEvent ev = new TDEvent();
		ev.eventID = Convert.ToInt32(data["id"]);
		if (ev.eventID != 0) {
			ev.heroID = Convert.ToInt32(data["heroID"]);
			ev.stage = Convert.ToInt32(data["stage"]);
			ev.endTime = DateTime.Now.AddSeconds(Convert.ToDouble(data["secondsLeft"]));
			eventHighScore = Convert.ToInt32(data["best"]);
		}
		currentEvent = ev;
		_eventTime = Time.realtimeSinceStartup;
	}
	
	/// <summary>
	/// Returns the board if one under a minute old is cached; otherwise returns null and calls
	/// back with the board once the server sends it.
	/// </summary>
	public TDEventLB getEventLB(TDEventLBType type, Action<TDEventLB> callback)
	{
		TDEventLB lb;
		if (_lbs.TryGetValue(type, out lb) && Time.realtimeSinceStartup - lb.loadTime < 60) {
			return lb;
		}
		StartCoroutine(loadEventLB(type, callback));
		return null;
	}
	
	private IEnumerator loadEventLB(TDEventLBType type, Action<TDEventLB> callback)
	{
		WWW www = new WWW(serverURL + "lb" + playerQuery() + "&type=" + type + "&crew=" + Uri.EscapeDataString(PlayerPrefs.GetString("TDEventCrew")));
		yield return www;
		if (www.error != null) {
			serverError(www);
			yield break;
		}
		
		TDEventLB lb = new TDEventLB(type, (List<object>)www.text.dictionaryFromJson()["scores"]);
		_lbs[type] = lb;
		callback(lb);
	}
	
	/// <summary>
	/// Sends an arena run's score, unless the mob count was tampered with.
	/// </summary>
	public void sendScore(int score)
	{
		if (!TDGame.AreMobsValid() || currentEvent == null || currentEvent.eventID == 0) {
			return;
		}
		if (score > eventHighScore) {
			eventHighScore = score;
		}
		StartCoroutine(postScore(score));
	}
	
	private IEnumerator postScore(int score)
	{
		WWWForm form = new WWWForm();
		form.AddField("player", NBUtils.playerID());
		form.AddField("crew", PlayerPrefs.GetString("TDEventCrew"));
		form.AddField("event", currentEvent.eventID);
		form.AddField("score", score);
		WWW www = new WWW(serverURL + "score", form);
		yield return www;
		if (www.error != null) {
			TDGame.Log("score not sent: " + www.error);
			yield break;
		}
		
		eventHighScore = Convert.ToInt32(www.text.dictionaryFromJson()["best"]);
		// The boards change with the new score.
		_lbs.Clear();
	}
	
	/// <summary>
	/// Grants the tokens won in ended events; the server hands each reward out once.
	/// </summary>
	public void checkForRewardIfNeeded()
	{
		if (_checkingReward) {
			return;
		}
		_checkingReward = true;
		StartCoroutine(checkForReward());
	}
	
	private IEnumerator checkForReward()
	{
		WWW www = new WWW(serverURL + "reward" + playerQuery());
		yield return www;
		_checkingReward = false;
		if (www.error != null) {
			TDGame.Log("reward check failed: " + www.error);
			yield break;
		}
		
		Dictionary<string, object> data = www.text.dictionaryFromJson();
		int tokens = Convert.ToInt32(data["tokens"]);
		if (tokens > 0) {
			TDGame.crystals += tokens;
			TDGame.instance.SaveGameData();
			NBSoundManager.PlaySound("crystal_pickup");
			TDDialogQueue.addDialog(new TDDialog("The arena event has ended and your Guild placed #" + data["rank"] + "!\n\nYou won " + tokens + " tokens.", "OK"));
		}
	}
}
