using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ArenaRuleTests
{
	static HttpClient _http = new HttpClient();

	/// <summary>
	/// Hosts a server of its own on the served data file, changed, so that the scores sent and the
	/// rewards handed out here are seen by no other test. Its gift goes to p-rowan alone, so games
	/// started on it show no dialog.
	/// </summary>
	static string Serve(params string[] changes)
	{
		string data = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "events.json")).Replace("\"*\"", "\"p-rowan\"");
		for (int i = 0; i < changes.Length; i += 2) {
			data = data.Replace(changes[i], changes[i + 1]);
		}
		string file = Path.GetTempFileName();
		File.WriteAllText(file, data);
		System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		new GameServer(file).Start(port);
		return "http://localhost:" + port + "/";
	}

	static Dictionary<string, object> Get(string url)
	{
		return _http.GetStringAsync(url).Result.dictionaryFromJson();
	}

	static string Post(string url, string player, string crew, int eventID, int score)
	{
		Dictionary<string, string> form = new Dictionary<string, string>();
		form["player"] = player;
		form["crew"] = crew;
		form["event"] = eventID.ToString();
		form["score"] = score.ToString();
		return _http.PostAsync(url + "score", new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
	}

	static string Gift(string url, string player)
	{
		Dictionary<string, object> gift = Get(url + "gift?player=" + player);
		return gift["tokens"] + " " + gift["gems"] + " " + gift["message"];
	}

	internal static List<TDEventLBScore> Board(string url, string query)
	{
		return new TDEventLB(TDEventLBType.None, (List<object>)Get(url + "lb?" + query)["scores"]).scores;
	}

	static string Rows(string url, string query)
	{
		string s = "";
		foreach (TDEventLBScore r in Board(url, query)) {
			s += (s.Length > 0 ? " " : "") + r.rank + ":" + (r.groupName ?? r.playerID) + (r.groupWhitelisted ? "*" : "") + "=" + r.score;
		}
		return s;
	}

	/// <summary>
	/// A new game whose client talks to the given server.
	/// </summary>
	static void Play(string url, Action test)
	{
		// Read and set in the seed: the harness sets the address when first used.
		string old = null;
		try {
			Harness.NewGame(() => {
				old = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
				Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
				PlayerPrefs.SetInt("tutcomplete", 1);
				PlayerPrefs.SetString("scores", "90");
				PlayerPrefs.SetString("TDEventCrew", "Old");
			});
			test();
		} finally {
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", old);
		}
	}

	static TDEventClient Client()
	{
		return (TDEventClient)Futile.instance.gameObject.GetComponent(typeof(TDEventClient));
	}

	static void Settle()
	{
		DateTime end = DateTime.Now.AddSeconds(1);
		Harness.WaitFor(() => DateTime.Now > end);
	}

	[Fact]
	public void BoardsRankCrewPlayersCrewTop30SumsAnd30DayTotals()
	{
		string url = Serve();
		for (int i = 0; i < 31; i++) {
			Post(url, "t" + i, "Tally", 3, i + 1);
		}
		Post(url, "t30", "Tally", 3, 5);
		Post(url, "loner", "", 3, 900);
		Assert.Equal("1:p-oakley=175 2:p-tansy=60", Rows(url, "type=Crew10Event&crew=Ironfang"));
		Assert.Equal("1:Tally=495 2:Ironfang*=235 3:Velrebex*=140 4:Moonward*=120 5:Ashcloak=45", Rows(url, "type=Global10Event"));
		Assert.Equal("1:Velrebex*=700 2:Ironfang*=525 3:Tally=495 4:Moonward*=300 5:Ashcloak=135", Rows(url, "type=AllTime10"));
		Assert.StartsWith("1:t30=31 2:t29=30 ", Rows(url, "type=Crew10Event&crew=Tally"));
		Assert.Equal(10, Board(url, "type=Crew10Event&crew=Tally").Count);
		List<TDEventLBScore> around = Board(url, "type=CrewEvent&crew=Tally&player=t15");
		Assert.Equal(12, around[0].rank);
		Assert.Equal(21, around[9].rank);
		Assert.Equal(16, around.Find(r => r.playerID == "t15").rank);
		Assert.Equal(22, Board(url, "type=CrewEvent&crew=Tally&player=t0")[0].rank);
	}

	[Fact]
	public void RewardsGoByCrewRankAndGiftsToTheirPlayerEachOnce()
	{
		string url = Serve("\"gifts\": [", "\"gifts\": [ { \"player\": \"p-briar\", \"gems\": 5, \"message\": \"For you\" },");
		Assert.Equal(15L, Convert.ToInt64(Get(url + "reward?player=p-sable")["tokens"]));
		Dictionary<string, object> briar = Get(url + "reward?player=p-briar");
		Assert.Equal("3 3", briar["tokens"] + " " + briar["rank"]);
		Assert.Equal("0", Get(url + "reward?player=p-briar")["tokens"].ToString());
		Assert.Equal("0", Get(url + "reward?player=p-wren")["tokens"].ToString());
		Assert.Equal("0", Get(url + "reward?player=p-tansy")["tokens"].ToString());
		Assert.Equal("0 5 For you", Gift(url, "p-briar"));
		Assert.Equal("0 0 ", Gift(url, "p-briar"));
		Assert.Equal("2 0 A gift for every hero of the arena!", Gift(url, "p-rowan"));
		Assert.Equal("0 0 ", Gift(url, "p-wren"));
	}

	[Fact]
	public void ScoresCountOnlyInARunningEventAndWithUntamperedMobs()
	{
		Play(Serve("\"end\": \"+2d\"", "\"end\": \"-1m\""), () => {
			Harness.Run("key UpArrow");
			Harness.Run("key Return");
			Harness.WaitFor(() => Harness.Dump().Contains("\"No arena event is running. Come back soon!\""));
			Harness.Run("key Return");
			Assert.Equal("There is no arena event to fight in right now.", Harness.DialogText());
			Harness.Run("key Return");
			TDGame.mobs = 12;
			Client().sendScore(TDGame.mobs);
			Assert.Equal(0, Client().eventHighScore);
			Assert.Contains("bad request", Post(TDEventClient.serverURL, NBUtils.playerID(), "Old", 3, 12));
		});
		Play(Serve(), () => {
			TDEventClient ec = Client();
			ec.checkForEventIfNeeded();
			Harness.WaitFor(() => ec.currentEvent != null);
			Assert.Contains("bad request", Post(TDEventClient.serverURL, NBUtils.playerID(), "Old", 2, 12));
			TDGame.mobs = 7;
			ec.sendScore(TDGame.mobs);
			string query = "event?player=" + NBUtils.playerID();
			Harness.WaitFor(() => Get(TDEventClient.serverURL + query)["best"].ToString() == "7");
			typeof(TDGame).GetField("_mobs", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 40);
			ec.sendScore(40);
			Settle();
			Assert.Equal(7, ec.eventHighScore);
			Assert.Equal("7", Get(TDEventClient.serverURL + query)["best"].ToString());
		});
	}

	[Fact]
	public void BoardsAreCachedForAMinuteAndDroppedWhenAScoreIsSent()
	{
		Play(Serve(), () => {
			TDEventClient ec = Client();
			TDEventLB first = null;
			Assert.Null(ec.getEventLB(TDEventLBType.GlobalEvent, lb => first = lb));
			Harness.WaitFor(() => first != null);
			Assert.Same(first, ec.getEventLB(TDEventLBType.GlobalEvent, null));
			first.loadTime -= 60;
			TDEventLB second = null;
			Assert.Null(ec.getEventLB(TDEventLBType.GlobalEvent, lb => second = lb));
			Harness.WaitFor(() => second != null);
			Assert.Same(second, ec.getEventLB(TDEventLBType.GlobalEvent, null));
			ec.checkForEventIfNeeded();
			Harness.WaitFor(() => ec.currentEvent != null);
			TDGame.mobs = 3;
			ec.sendScore(TDGame.mobs);
			Harness.WaitFor(() => ec.getEventLB(TDEventLBType.GlobalEvent, lb => { }) == null);
		});
	}

	[Fact]
	public void GuildNameTakesLettersAndDigitsUpTo16AndOkKeepsIt()
	{
		Play("http://localhost:1/", () => {
			Harness.Run("key UpArrow");
			Harness.Run("key Return");
			Harness.Run("key RightArrow");
			Harness.Run("key RightArrow");
			Harness.Run("key Return");
			Assert.Equal("Name your Guild:\n#Old", Harness.DialogText());
			Harness.Run("type \b\b\b\bAb-1 _2!");
			Assert.Equal("Name your Guild:\n#Ab12", Harness.DialogText());
			Harness.Run("type CDEFGHIJKLMNOPQRS");
			Assert.Equal("Name your Guild:\n#Ab12CDEFGHIJKLMN", Harness.DialogText());
			Harness.Run("key RightArrow");
			Harness.Run("key Return");
			Assert.Equal("Old", PlayerPrefs.GetString("TDEventCrew"));
			Harness.Run("key Return");
			Harness.Run("type \b\b\b");
			Harness.Run("key Return");
			Assert.Equal("Old", PlayerPrefs.GetString("TDEventCrew"));
			Harness.Run("key Return");
			Harness.Run("type New1");
			Harness.Run("key Return");
			Assert.Equal("OldNew1", PlayerPrefs.GetString("TDEventCrew"));
			Assert.Contains("\"Your Guild: #OldNew1\"", Harness.Dump());
		});
	}
}
