// Stand-in for the game's server: serves the arena events of its data file (events.json), keeps the
// scores sent to it in memory and computes leaderboards, rewards and gifts from them, over HTTP on
// localhost. Run: GameServer PORT [DATAFILE]; or host it in-process with new GameServer(file).Start(port).
//   GET  /event?player=ID            {"id":0} or {"id","heroID","stage","secondsLeft","best"}
//   POST /score  player,crew,event,score   {"best"}
//   GET  /lb?type=TDEventLBType&player=ID&crew=NAME   {"scores":[{"rank","groupName","groupWhitelisted","playerID","score"}]}
//   GET  /reward?player=ID           {"tokens","rank"}: tokens won in ended events, handed once
//   GET  /gift?player=ID             {"tokens","gems","message"}: gifts held for the player, handed once
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

/// <summary>
/// Loads the whitelist, reward table, gifts and events from the data file once, turning relative
/// times such as "+2h" into UTC instants counted from construction, then answers requests one at a
/// time on a background listener thread, holding a lock on the server while a handler runs. Each
/// event keeps one best score per player and the crew last posted for that player; the running
/// event is the first in file order whose start is at or before now and whose end is after it, and
/// a score for any other event id is refused. A crew's standing is the sum of its 30 best members'
/// scores, ranked by total and then by crew name in ordinal order, and a reward goes by the place,
/// in an ended event, of the crew last posted for the player there. Tokens and gifts are paid once
/// per player, remembered by keys in _handedOut, and a null answer, including one for an unknown
/// path, is sent with status 400.
/// </summary>
public class GameServer
{
	class ArenaEvent
	{
		public int id, heroID, stage;
		public DateTime start, end;
		public Dictionary<string, int> best = new Dictionary<string, int>();
		public Dictionary<string, string> crew = new Dictionary<string, string>();
	}

	class Row
	{
		public string crew, player;
		public int score;
	}

	List<ArenaEvent> _events = new List<ArenaEvent>();
	List<string> _whitelist = new List<string>();
	List<int> _rewards = new List<int>();
	List<JsonElement> _gifts = new List<JsonElement>();
	HashSet<string> _handedOut = new HashSet<string>();
	HttpListener _listener;

	public static void Main(string[] args)
	{
		string port = args.Length > 0 ? args[0] : "8642";
		GameServer server = new GameServer(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "events.json"));
		server.Start(int.Parse(port));
		Console.WriteLine("Game server listening on http://localhost:" + port + "/");
		Thread.Sleep(Timeout.Infinite);
	}

	public GameServer(string dataFile)
	{
		JsonElement data = JsonDocument.Parse(File.ReadAllText(dataFile)).RootElement;
		DateTime now = DateTime.UtcNow;
		foreach (JsonElement name in data.GetProperty("whitelist").EnumerateArray())
			_whitelist.Add(name.GetString());
		foreach (JsonElement reward in data.GetProperty("rewards").EnumerateArray())
			_rewards.Add(reward.GetInt32());
		foreach (JsonElement g in data.GetProperty("gifts").EnumerateArray())
			_gifts.Add(g);
		foreach (JsonElement e in data.GetProperty("events").EnumerateArray())
		{
			ArenaEvent ev = new ArenaEvent();
			ev.id = e.GetProperty("id").GetInt32();
			ev.heroID = e.GetProperty("heroID").GetInt32();
			ev.stage = e.GetProperty("stage").GetInt32();
			ev.start = When(e.GetProperty("start").GetString(), now);
			ev.end = When(e.GetProperty("end").GetString(), now);
			foreach (JsonElement s in e.GetProperty("scores").EnumerateArray())
				AddScore(ev, s.GetProperty("player").GetString(), s.GetProperty("crew").GetString(), s.GetProperty("score").GetInt32());
			_events.Add(ev);
		}
	}

	static DateTime When(string s, DateTime now)
	{
		if (s.StartsWith("+") || s.StartsWith("-"))
		{
			double amount = double.Parse(s.Substring(0, s.Length - 1), CultureInfo.InvariantCulture);
			switch (s[s.Length - 1])
			{
				case 'd': return now.AddDays(amount);
				case 'h': return now.AddHours(amount);
				case 'm': return now.AddMinutes(amount);
				default: return now.AddSeconds(amount);
			}
		}
		return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
	}

	public void Start(int port)
	{
		_listener = new HttpListener();
		_listener.Prefixes.Add("http://localhost:" + port + "/");
		_listener.Start();
		Thread thread = new Thread(Serve);
		thread.IsBackground = true;
		thread.Start();
	}

	void Serve()
	{
		while (true)
		{
			HttpListenerContext ctx = _listener.GetContext();
			NameValueCollection query = ctx.Request.QueryString;
			if (ctx.Request.HttpMethod == "POST")
				query = HttpUtility.ParseQueryString(new StreamReader(ctx.Request.InputStream).ReadToEnd());
			object answer = null;
			lock (this)
			{
				switch (ctx.Request.Url.AbsolutePath)
				{
					case "/event": answer = EventInfo(query["player"]); break;
					case "/score": answer = PostScore(query); break;
					case "/lb": answer = Board(query["type"], query["player"], query["crew"] ?? ""); break;
					case "/reward": answer = Reward(query["player"]); break;
					case "/gift": answer = Gift(query["player"]); break;
				}
			}
			byte[] body = Encoding.UTF8.GetBytes(answer == null ? "{\"error\":\"bad request\"}" : JsonSerializer.Serialize(answer));
			ctx.Response.StatusCode = answer == null ? 400 : 200;
			ctx.Response.ContentType = "application/json";
			ctx.Response.OutputStream.Write(body, 0, body.Length);
			ctx.Response.Close();
		}
	}

	static void AddScore(ArenaEvent ev, string player, string crew, int score)
	{
		int best;
		if (!ev.best.TryGetValue(player, out best) || score > best)
			ev.best[player] = score;
		ev.crew[player] = crew;
	}

	ArenaEvent Running()
	{
		DateTime now = DateTime.UtcNow;
		foreach (ArenaEvent ev in _events)
			if (ev.start <= now && now < ev.end)
				return ev;
		return null;
	}

	object EventInfo(string player)
	{
		ArenaEvent ev = Running();
		Dictionary<string, object> info = new Dictionary<string, object>();
		info["id"] = ev == null ? 0 : ev.id;
		if (ev != null)
		{
			int best;
			ev.best.TryGetValue(player ?? "", out best);
			info["heroID"] = ev.heroID;
			info["stage"] = ev.stage;
			info["secondsLeft"] = (int)(ev.end - DateTime.UtcNow).TotalSeconds;
			info["best"] = best;
		}
		return info;
	}

	object PostScore(NameValueCollection query)
	{
		ArenaEvent ev = Running();
		int score;
		if (ev == null || query["player"] == null || query["event"] != ev.id.ToString() || !int.TryParse(query["score"], out score))
			return null;
		AddScore(ev, query["player"], query["crew"] ?? "", score);
		Dictionary<string, object> answer = new Dictionary<string, object>();
		answer["best"] = ev.best[query["player"]];
		return answer;
	}

	// A crew's score in an event is the sum of its 30 best players' scores.
	static Dictionary<string, int> CrewScores(ArenaEvent ev)
	{
		Dictionary<string, List<int>> byCrew = new Dictionary<string, List<int>>();
		foreach (KeyValuePair<string, int> p in ev.best)
		{
			string crew = ev.crew[p.Key];
			if (crew == "") continue;
			if (!byCrew.ContainsKey(crew)) byCrew[crew] = new List<int>();
			byCrew[crew].Add(p.Value);
		}
		Dictionary<string, int> sums = new Dictionary<string, int>();
		foreach (KeyValuePair<string, List<int>> c in byCrew)
		{
			c.Value.Sort();
			c.Value.Reverse();
			int sum = 0;
			for (int i = 0; i < c.Value.Count && i < 30; i++) sum += c.Value[i];
			sums[c.Key] = sum;
		}
		return sums;
	}

	static List<Row> Ranked(Dictionary<string, int> crewScores)
	{
		List<Row> rows = new List<Row>();
		foreach (KeyValuePair<string, int> c in crewScores)
			rows.Add(new Row { crew = c.Key, score = c.Value });
		rows.Sort((a, b) => a.score != b.score ? b.score - a.score : string.CompareOrdinal(a.crew, b.crew));
		return rows;
	}

	object Board(string type, string player, string crew)
	{
		DateTime now = DateTime.UtcNow;
		bool crewBoard = type == "CrewEvent" || type == "Crew10Event";
		bool eventBoard = crewBoard || type == "GlobalEvent" || type == "Global10Event";
		if (!eventBoard && type != "AllTime" && type != "AllTime10")
			return null;
		// Event boards show the running event, else the one that ended last.
		ArenaEvent shown = Running();
		if (shown == null)
			foreach (ArenaEvent ev in _events)
				if (ev.end <= now && (shown == null || ev.end > shown.end))
					shown = ev;
		List<Row> rows = new List<Row>();
		if (crewBoard && shown != null)
		{
			foreach (KeyValuePair<string, int> p in shown.best)
				if (crew != "" && shown.crew[p.Key] == crew)
					rows.Add(new Row { player = p.Key, score = p.Value });
			rows.Sort((a, b) => a.score != b.score ? b.score - a.score : string.CompareOrdinal(a.player, b.player));
		}
		else if (eventBoard && shown != null)
		{
			rows = Ranked(CrewScores(shown));
		}
		else if (!eventBoard)
		{
			// The 30-day boards add up the crews' scores in the events of the last 30 days.
			Dictionary<string, int> total = new Dictionary<string, int>();
			foreach (ArenaEvent ev in _events)
			{
				if (ev.start > now || ev.end < now.AddDays(-30)) continue;
				foreach (KeyValuePair<string, int> c in CrewScores(ev))
				{
					int sum;
					total.TryGetValue(c.Key, out sum);
					total[c.Key] = sum + c.Value;
				}
			}
			rows = Ranked(total);
		}

		// A "10" board is the top ten; the other is the ten rows around the player (or the crew).
		int from = 0;
		if (!type.EndsWith("10"))
		{
			int idx = rows.FindIndex(r => crewBoard ? r.player == player : r.crew == crew);
			from = Math.Max(0, Math.Min(idx - 4, rows.Count - 10));
		}
		List<object> scores = new List<object>();
		for (int i = from; i < rows.Count && i < from + 10; i++)
		{
			Dictionary<string, object> row = new Dictionary<string, object>();
			row["rank"] = i + 1;
			row["groupName"] = rows[i].crew;
			row["groupWhitelisted"] = rows[i].crew != null && _whitelist.Contains(rows[i].crew);
			row["playerID"] = rows[i].player;
			row["score"] = rows[i].score;
			scores.Add(row);
		}
		Dictionary<string, object> answer = new Dictionary<string, object>();
		answer["scores"] = scores;
		return answer;
	}

	object Reward(string player)
	{
		if (player == null) return null;
		int tokens = 0, rank = 0;
		foreach (ArenaEvent ev in _events)
		{
			if (ev.end > DateTime.UtcNow || !ev.best.ContainsKey(player) || !_handedOut.Add("reward " + ev.id + " " + player))
				continue;
			int r = Ranked(CrewScores(ev)).FindIndex(row => row.crew == ev.crew[player]) + 1;
			if (r > 0 && r <= _rewards.Count)
			{
				tokens += _rewards[r - 1];
				rank = r;
			}
		}
		Dictionary<string, object> answer = new Dictionary<string, object>();
		answer["tokens"] = tokens;
		answer["rank"] = rank;
		return answer;
	}

	object Gift(string player)
	{
		if (player == null) return null;
		int tokens = 0, gems = 0;
		string message = "";
		for (int i = 0; i < _gifts.Count; i++)
		{
			JsonElement g = _gifts[i];
			string to = g.GetProperty("player").GetString();
			if ((to != "*" && to != player) || !_handedOut.Add("gift " + i + " " + player))
				continue;
			JsonElement value;
			if (g.TryGetProperty("tokens", out value)) tokens += value.GetInt32();
			if (g.TryGetProperty("gems", out value)) gems += value.GetInt32();
			if (g.TryGetProperty("message", out value)) message = value.GetString();
		}
		Dictionary<string, object> answer = new Dictionary<string, object>();
		answer["tokens"] = tokens;
		answer["gems"] = gems;
		answer["message"] = message;
		return answer;
	}
}
