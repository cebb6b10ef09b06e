/*
 * These tests check the arena server's rules and the arena client against a real server. Each test
 * starts its own GameServer on a copy of events.json that has been changed by plain string
 * replacements. It then calls the server either over raw HTTP through the shared helpers, or
 * through a new game whose client is pointed at that server by Play. Rows flattens a leaderboard
 * into "rank:name=score" pairs, so a whole board can be checked in one assertion. Serve, Play and
 * Board are internal because ArenaTests builds on them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ArenaRuleTests
{
	/// <summary>
	/// One HttpClient is shared by every helper and every test in the class.
	/// </summary>
	static HttpClient _http = new HttpClient();

	/// <summary>
	/// Hosts a server of its own on the served data file, changed, so that the scores sent and the
	/// rewards handed out in a test are seen by no other. Its gift goes to p-rowan alone, so other
	/// players' games show no dialog at start.
	/// </summary>
	internal static string Serve(params string[] changes)
	{
		// String.Replace changes every quoted "*" in the data, wherever it occurs, not only the
		// first.
		string data = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "events.json")).Replace("\"*\"", "\"p-rowan\"");
		// The changes come as old/new pairs and are applied in order. A pair whose old text is not
		// found leaves the data unchanged without any error.
		for (int i = 0; i < changes.Length; i += 2) {
			data = data.Replace(changes[i], changes[i + 1]);
		}
		string file = Path.GetTempFileName();
		File.WriteAllText(file, data);
		// Port 0 makes the system choose a free loopback port. The listener is stopped only to
		// release that port, so that the server can bind it.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		new GameServer(file).Start(port);
		// The temporary copy is deleted once Start returns, so no test leaves a file behind.
		File.Delete(file);
		return "http://localhost:" + port + "/";
	}

	static Dictionary<string, object> Get(string url)
	{
		return _http.GetStringAsync(url).Result.dictionaryFromJson();
	}

	/// <summary>
	/// PostAsync does not throw on an error status. The body is returned whatever the status, which
	/// is why callers can look for "bad request" in it.
	/// </summary>
	static string Post(string url, string player, string crew, int eventID, int score)
	{
		Dictionary<string, string> form = new Dictionary<string, string>();
		form["player"] = player;
		form["crew"] = crew;
		form["event"] = eventID.ToString();
		form["score"] = score.ToString();
		return _http.PostAsync(url + "score", new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
	}

	static string Reward(string url, string player)
	{
		Dictionary<string, object> reward = Get(url + "reward?player=" + player);
		// The result joins tokens and rank with a space, for example "15 2" for 15 tokens at rank
		// 2.
		return reward["tokens"] + " " + reward["rank"];
	}

	static string Gift(string url, string player)
	{
		Dictionary<string, object> gift = Get(url + "gift?player=" + player);
		// When the message is empty, the result ends in a space, as in "0 0 ".
		return gift["tokens"] + " " + gift["gems"] + " " + gift["message"];
	}

	internal static List<TDEventLBScore> Board(string url, string query)
	{
		// The "scores" array is wrapped in a TDEventLB of type None only to reuse its row parsing.
		return new TDEventLB(TDEventLBType.None, (List<object>)Get(url + "lb?" + query)["scores"]).scores;
	}

	static string Rows(string url, string query)
	{
		string s = "";
		foreach (TDEventLBScore r in Board(url, query)) {
			// A row shows the group name, or the player ID when there is none, with "*" when the
			// group is whitelisted. For example, "2:Ironfang*=235" is rank 2 with a score of 235.
			s += (s.Length > 0 ? " " : "") + r.rank + ":" + (r.groupName ?? r.playerID) + (r.groupWhitelisted ? "*" : "") + "=" + r.score;
		}
		return s;
	}

	/// <summary>
	/// A new game of a player who may enter the arena, the prefs set by seed, whose client talks to
	/// the given server during the test; then the address is the harness's again.
	/// </summary>
	internal static void Play(string url, Action seed, Action test)
	{
		// Read and set in the seed: the harness sets the address when first used.
		string old = null;
		try {
			Harness.NewGame(() => {
				old = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
				Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
				// These two prefs are set before seed runs, so a seed can override them.
				PlayerPrefs.SetInt("tutcomplete", 1);
				PlayerPrefs.SetString("scores", "90");
				if (seed != null) {
					seed();
				}
			});
			test();
		} finally {
			// A null old value removes the variable again, which leaves the harness free to set it
			// on next use.
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", old);
		}
	}

	static TDEventClient Client()
	{
		return (TDEventClient)Futile.instance.gameObject.GetComponent(typeof(TDEventClient));
	}

	[Fact]
	public void BoardsRankCrewPlayersCrewTop30SumsAnd30DayTotals()
	{
		string url = Serve();
		// Players t0 to t30 score 1 to 31 in Tally. Tally's top 30 therefore sum to 496 − 1 = 495,
		// because t0's single point drops out.
		for (int i = 0; i < 31; i++) {
			Post(url, "t" + i, "Tally", 3, i + 1);
		}
		// t30 posts a lower 5 afterwards. The board still shows its 31, so only a player's best
		// counts.
		Post(url, "t30", "Tally", 3, 5);
		// A score with an empty crew does not appear as any group on the global board.
		Post(url, "loner", "", 3, 900);
		Assert.Equal("1:p-oakley=175 2:p-tansy=60", Rows(url, "type=Crew10Event&crew=Ironfang"));
		Assert.Equal("1:Tally=495 2:Ironfang*=235 3:Velrebex*=140 4:Moonward*=120 5:Ashcloak=45", Rows(url, "type=Global10Event"));
		Assert.Equal("1:Velrebex*=700 2:Ironfang*=525 3:Tally=495 4:Moonward*=300 5:Ashcloak=135", Rows(url, "type=AllTime10"));
		Assert.StartsWith("1:t30=31 2:t29=30 ", Rows(url, "type=Crew10Event&crew=Tally"));
		Assert.Equal(10, Board(url, "type=Crew10Event&crew=Tally").Count);
		// t15 scored 16 and sits at rank 16 of 31. The window around it runs from rank 12 to rank
		// 21, which is four above it and five below.
		List<TDEventLBScore> around = Board(url, "type=CrewEvent&crew=Tally&player=t15");
		Assert.Equal(12, around[0].rank);
		Assert.Equal(21, around[9].rank);
		Assert.Equal(16, around.Find(r => r.playerID == "t15").rank);
		// t0 is last at rank 31, so its window is pushed up to start at rank 22 and end at 31.
		Assert.Equal(22, Board(url, "type=CrewEvent&crew=Tally&player=t0")[0].rank);
	}

	[Fact]
	public void RewardsGoByCrewRankAndGiftsToTheirPlayerEachOnce()
	{
		// The extra gift is written in as the first entry of the gifts array.
		string url = Serve("\"gifts\": [", "\"gifts\": [ { \"player\": \"p-briar\", \"gems\": 5, \"message\": \"For you\" },");
		// Ended events 1 and 2: Ironfang 1st then 2nd; Moonward 3rd; Ashcloak 4th wins nothing.
		Assert.Equal("15 2", Reward(url, "p-oakley"));
		Assert.Equal("3 3", Reward(url, "p-briar"));
		// Asking a second time gives nothing, so each reward is handed out once.
		Assert.Equal("0 0", Reward(url, "p-briar"));
		Assert.Equal("0 0", Reward(url, "p-wren"));
		Assert.Equal("0 0", Reward(url, "p-tansy"));
		Assert.Equal("0 5 For you", Gift(url, "p-briar"));
		// Once p-briar's gift has been taken, a second call comes back empty.
		Assert.Equal("0 0 ", Gift(url, "p-briar"));
		Assert.Equal("2 0 A gift for every hero of the arena!", Gift(url, "p-rowan"));
		Assert.Equal("0 0 ", Gift(url, "p-wren"));
	}

	[Fact]
	public void ScoresCountOnlyInARunningEventAndWithUntamperedMobs()
	{
		// Moving event 3's end from two days ahead to one minute in the past leaves no event
		// running.
		Play(Serve("\"end\": \"+2d\"", "\"end\": \"-1m\""), null, () => {
			Harness.Run("key UpArrow");
			Harness.Run("key Return");
			// Event 3 has ended: none runs.
			Harness.WaitFor(() => Harness.Dump().Contains("\"No arena event is running. Come back soon!\""));
			Harness.Run("key Return");
			Assert.Equal("There is no arena event to fight in right now.", Harness.DialogText());
			Harness.Run("key Return");
			// With no event running, the client keeps no high score. The server also refuses a
			// direct post.
			TDGame.mobs = 12;
			Client().sendScore(TDGame.mobs);
			Assert.Equal(0, Client().eventHighScore);
			Assert.Contains("bad request", Post(TDEventClient.serverURL, NBUtils.playerID(), "", 3, 12));
		});
		Play(Serve(), null, () => {
			TDEventClient ec = Client();
			ec.checkForEventIfNeeded();
			Harness.WaitFor(() => ec.currentEvent != null);
			// Event 2 has ended, so a score posted for it is refused.
			Assert.Contains("bad request", Post(TDEventClient.serverURL, NBUtils.playerID(), "", 2, 12));
			TDGame.mobs = 7;
			ec.sendScore(TDGame.mobs);
			string query = "event?player=" + NBUtils.playerID();
			Harness.WaitFor(() => Get(TDEventClient.serverURL + query)["best"].ToString() == "7");
			// The count changed behind the mobs property, as a memory editor would.
			typeof(TDGame).GetField("_mobs", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 40);
			ec.sendScore(40);
			// Nothing marks a refused send, so the test waits one second before checking that
			// nothing changed.
			DateTime answered = DateTime.Now.AddSeconds(1);
			Harness.WaitFor(() => DateTime.Now > answered);
			Assert.Equal(7, ec.eventHighScore);
			Assert.Equal("7", Get(TDEventClient.serverURL + query)["best"].ToString());
		});
	}

	[Fact]
	public void BoardsAreCachedForAMinuteAndDroppedWhenAScoreIsSent()
	{
		Play(Serve(), null, () => {
			TDEventClient ec = Client();
			TDEventLB first = null;
			Assert.Null(ec.getEventLB(TDEventLBType.GlobalEvent, lb => first = lb));
			Harness.WaitFor(() => first != null);
			// While the board is cached, it is returned at once as the same object and no callback
			// is needed.
			Assert.Same(first, ec.getEventLB(TDEventLBType.GlobalEvent, null));
			// A minute on, the board is asked for again.
			first.loadTime -= 60;
			TDEventLB second = null;
			Assert.Null(ec.getEventLB(TDEventLBType.GlobalEvent, lb => second = lb));
			Harness.WaitFor(() => second != null);
			Assert.Same(second, ec.getEventLB(TDEventLBType.GlobalEvent, null));
			ec.checkForEventIfNeeded();
			Harness.WaitFor(() => ec.currentEvent != null);
			TDGame.mobs = 3;
			ec.sendScore(TDGame.mobs);
			// After a score is sent, the cached board is dropped, so asking for it returns null
			// again while it reloads.
			Harness.WaitFor(() => ec.getEventLB(TDEventLBType.GlobalEvent, lb => { }) == null);
		});
	}

	[Fact]
	public void GuildNameTakesLettersAndDigitsUpTo16AndOkKeepsIt()
	{
		// No server is expected on port 1. Naming the guild does not need one.
		Play("http://localhost:1/", () => PlayerPrefs.SetString("TDEventCrew", "Old"), () => {
			Harness.Run("key UpArrow");
			Harness.Run("key Return");
			Harness.Run("key RightArrow");
			Harness.Run("key RightArrow");
			Harness.Run("key Return");
			Assert.Equal("Name your Guild:\n#Old", Harness.DialogText());
			Backspace(4);
			// Only letters and digits are kept, so "Ab-1 _2!" becomes "Ab12".
			Harness.Run("type Ab-1 _2!");
			Assert.Equal("Name your Guild:\n#Ab12", Harness.DialogText());
			Harness.Run("type CDEFGHIJKLMNOPQRS");
			// The name stops at 16 characters: "Ab12" plus the first 12 typed letters.
			Assert.Equal("Name your Guild:\n#Ab12CDEFGHIJKLMN", Harness.DialogText());
			Harness.Run("key RightArrow");
			Harness.Run("key Return");
			// Leaving the dialog through the other button keeps the saved "Old".
			Assert.Equal("Old", PlayerPrefs.GetString("TDEventCrew"));
			Harness.Run("key Return");
			Backspace(3);
			Harness.Run("key Return");
			// An emptied name is not saved either.
			Assert.Equal("Old", PlayerPrefs.GetString("TDEventCrew"));
			Harness.Run("key Return");
			Harness.Run("type New1");
			Harness.Run("key Return");
			// The text typed next lands after the saved "Old", which gives "OldNew1".
			Assert.Equal("OldNew1", PlayerPrefs.GetString("TDEventCrew"));
			Assert.Contains("\"Your Guild: #OldNew1\"", Harness.Dump());
		});
	}

	static void Backspace(int times)
	{
		for (int i = 0; i < times; i++) {
			Harness.Run("key Backspace");
		}
	}
}
