using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Asks the game server (see TDEventClient.serverURL) for a gift held for this player and grants
/// it; the server hands each gift out once.
/// </summary>
public class TDGiftClient : MonoBehaviour
{
	private bool _checking;
	
	public void checkForGiftIfNeeded()
	{
		if (_checking) {
			return;
		}
		_checking = true;
		StartCoroutine(checkForGift());
	}
	
	private IEnumerator checkForGift()
	{
		WWW www = new WWW(TDEventClient.serverURL + "gift?player=" + Uri.EscapeDataString(NBUtils.playerID()));
		yield return www;
		_checking = false;
		if (www.error != null) {
			TDGame.Log("gift check failed: " + www.error);
			yield break;
		}
		
		Dictionary<string, object> data = www.text.dictionaryFromJson();
		int tokens = Convert.ToInt32(data["tokens"]);
		int gems = Convert.ToInt32(data["gems"]);
		if (tokens > 0 || gems > 0) {
			TDGame.crystals += tokens;
			TDGame.gems += gems;
			TDGame.instance.SaveGameData();
			string got = (tokens > 0 ? tokens + " tokens" : "") + (tokens > 0 && gems > 0 ? " and " : "") + (gems > 0 ? gems + " gems" : "");
			TDDialogQueue.addDialog(new TDDialog(data["message"] + "\n\nYou received " + got + ".", "OK"));
		}
	}
}
