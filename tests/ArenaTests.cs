/*
 * These tests play the arena through the harness. They press keys, then read the scene dump, the
 * dialog text and the colours of labels. Every test runs against a server from
 * ArenaRuleTests.Serve, or against an address with no server behind it for the error cases. Arena
 * opens the arena page from the main menu and waits until the event's time-left text appears
 * before running a test's steps. Board results from ArenaRuleTests confirm what the client has
 * sent.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The arena: its page, an arena run's score, the leaderboards, and the rewards and gifts, played
/// through the example's commands against a server of the test's own.
/// </summary>
public class ArenaTests
{
	/// <summary>
	/// A player who may enter the arena opens it from the main menu once the event has come.
	/// </summary>
	static void Arena(Action seed, Action test)
	{
		ArenaRuleTests.Play(ArenaRuleTests.Serve(), seed, () => {
			Harness.Run("key UpArrow");
			Harness.Run("key Return");
			// The "h Left" countdown only appears once the event has been loaded from the server.
			Harness.WaitFor(() => Harness.Dump().Contains("h Left"));
			test();
		});
	}

	static Color LabelColor(string text)
	{
		// The tests use the colour to tell the player's own row, shown green, from the others,
		// shown white.
		return ((FLabel)Harness.Find(Futile.stage, n => n is FLabel && ((FLabel)n).text == text)).color;
	}

	static void WaitLoaded()
	{
		// The tests take a dialog's closing as the sign that a board has finished loading.
		Harness.WaitFor(() => Harness.DialogText() == null);
	}

	[Fact]
	public void ArenaPageShowsTheEventAndNamesTheGuild()
	{
		Arena(null, () => {
			string dump = Harness.Dump();
			Assert.Contains("page: ArenaPage", dump);
			// The running event ends two days after the server loads the data. Just under 48 hours
			// remain, so the label shows 47h.
			Assert.Contains("\"Hero: Archer Stage: Courtyard 47h Left\"", dump);
			Assert.Contains(" hero3_d", dump);
			Assert.Contains("\"You have no Guild yet.\"", dump);
			Harness.Run("key RightArrow");
			Harness.Run("key RightArrow");
			Harness.Run("key Return");
			Harness.Run("type CREW");
			Assert.Equal("Name your Guild:\n#CREW", Harness.DialogText());
			Harness.Run("key Return");
			Assert.Contains("\"Your Guild: #CREW\"", Harness.Dump());
			Harness.Run("key Escape");
			Assert.Contains("page: MainMenu", Harness.Dump());
			// The guild name is still in the prefs after a restart, so OK saved it.
			Harness.Restart();
			Assert.Equal("CREW", PlayerPrefs.GetString("TDEventCrew"));
		});
	}

	[Fact]
	public void ArenaRunSendsItsScoreAndTheResultPageShowsTheBest()
	{
		Arena(() => PlayerPrefs.SetString("TDEventCrew", "Runners"), () => {
			// A run saved before, as the pause's Quit leaves it, outlives the arena's runs.
			PlayerPrefs.SetString("progress", "3:2,5:120:45:1");
			// Entering is checked against this count: it must drop by exactly one token.
			int tokens = TDGame.crystals;
			Harness.Run("key Return");
			string dump = Harness.Dump();
			Assert.Contains("page: PartySelect", dump);
			Assert.Contains("\"Prepare to Fight!\"", dump);
			Assert.Contains("\"Archer\"", dump);
			Harness.Run("key Return");
			Harness.Run("key RightArrow");
			Harness.Run("key Return");
			Assert.Equal(tokens - 1, TDGame.crystals);
			Harness.Run("key Return");
			Assert.Contains(" floor_arena @", Harness.Dump());
			// The room is random: once the leader has faded in, a kill (of an enemy that no other
			// follows, so that others live on) and his fall are forced.
			TDMap map = GameRoomTests.Map();
			Harness.WaitFor(() => map.playerChar.alpha >= 1);
			// The enemy chosen has no follower (prev is null), so no chain behind it dies along
			// with it.
			map.enemies.Find(e => e.isAlive() && e.prev == null).ApplyDamage(9999);
			map.playerChar.ApplyDamage(9999);
			Harness.Run("wait 0.05");
			Assert.StartsWith("Your leader has fallen!", Harness.DialogText());
			// The score sent is the run's mobs count, which must be above zero after the forced
			// kill.
			int score = TDGame.mobs;
			Assert.True(score > 0);
			Harness.Run("key Return");
			Assert.Contains("page: PartySelect", Harness.Dump());
			// The run's score must reach the guild board under this player's ID before the result
			// page is opened.
			Harness.WaitFor(() => ArenaRuleTests.Board(TDEventClient.serverURL, "type=Crew10Event&crew=Runners").Exists(r => r.playerID == NBUtils.playerID() && r.score == score));
			Harness.Run("key Return");
			Harness.Run("key RightArrow");
			Harness.Run("key Return");
			dump = Harness.Dump();
			Assert.Contains("page: ResultPage", dump);
			// The result page shows the best score as "top" followed by the score, at a fixed
			// position.
			Assert.Contains("\"top " + score + "\" @ 222,135", dump);
			Harness.Run("key Escape");
			Assert.Contains("page: PartySelect", Harness.Dump());
			// The arena run left the saved normal run untouched.
			Assert.Equal("3:2,5:120:45:1", PlayerPrefs.GetString("progress"));
		});
	}

	[Fact]
	public void LeaderboardsShowTheTabsAndAnErrorWhenTheServerIsDown()
	{
		Arena(() => {
			// Playing as p-tansy of Ironfang makes this player's own rows the green ones.
			PlayerPrefs.SetString("playerid", "p-tansy");
			PlayerPrefs.SetString("TDEventCrew", "Ironfang");
		}, () => {
			Harness.Run("key RightArrow");
			Harness.Run("key Return");
			WaitLoaded();
			Assert.Contains("\"#Ironfang 47h Left\"", Harness.Dump());
			Assert.Equal(Color.green, LabelColor("1.#Ironfang (235)"));
			Assert.Equal(Color.white, LabelColor("2.#Velrebex (140)"));
			Harness.Run("key UpArrow");
			Harness.Run("key RightArrow");
			Harness.Run("key Return");
			WaitLoaded();
			Assert.Equal(Color.white, LabelColor("1 (175)"));
			// On the guild's own board, the player's row reads "Me" rather than the player ID.
			Assert.Equal(Color.green, LabelColor("2.Me (60)"));
			Harness.Run("key RightArrow");
			Harness.Run("key Return");
			WaitLoaded();
			Assert.Equal(Color.green, LabelColor("2.#Ironfang (525)"));
			Harness.Run("key DownArrow");
			Harness.Run("key RightArrow");
			Harness.Run("key Return");
			WaitLoaded();
			Assert.Contains(" button_myscore @", Harness.Dump());
			Assert.Equal(Color.white, LabelColor("1.#Velrebex (700)"));
			Harness.Run("key UpArrow");
			Harness.Run("key UpArrow");
			Harness.Run("key Return");
			// The help dialog opens with the top-30 counting rule.
			Assert.StartsWith("The top 30 scores from each #GuildName are counted.", Harness.DialogText());
			Harness.Run("key Return");
		});
		// Nothing listens on port 1, so every request fails.
		ArenaRuleTests.Play("http://localhost:1/", null, () => {
			Harness.Run("key UpArrow");
			Harness.Run("key Return");
			Harness.WaitFor(() => Harness.Dump().Contains("\"The arena cannot be reached. Please try again later.\""));
			Harness.Run("key RightArrow");
			Harness.Run("key Return");
			Harness.WaitFor(() => Harness.DialogText() == "There was an error talking to the server. Please try again later.");
			Harness.Run("key Return");
			Assert.Contains("page: MainMenu", Harness.Dump());
			// The page left earlier no longer answers the server's errors.
			Harness.Run("key UpArrow");
			Harness.Run("key Return");
			Harness.Run("key RightArrow");
			Harness.Run("key Return");
			Harness.WaitFor(() => Harness.DialogText() == "There was an error talking to the server. Please try again later.");
			Harness.Run("key Return");
			// Only one error dialog is shown, so the arena page that was left did not add a
			// second.
			Assert.Null(Harness.DialogText());
			Assert.Contains("page: MainMenu", Harness.Dump());
		});
	}

	[Fact]
	public void RewardAndGiftAreGrantedOnceAtStart()
	{
		ArenaRuleTests.Play(ArenaRuleTests.Serve(), () => PlayerPrefs.SetString("playerid", "p-rowan"), () => {
			// The reward of 10 tokens and the gift of 2 land on top of the 10 tokens the new game
			// starts with.
			Harness.WaitFor(() => TDGame.crystals == 10 + 10 + 2);
			// The order of the two dialogs is not fixed, so both texts are collected and then
			// searched.
			string shown = Harness.DialogText();
			Harness.Run("key Return");
			shown += "|" + Harness.DialogText();
			Harness.Run("key Return");
			Assert.Contains("The arena event has ended and your Guild placed #1!\n\nYou won 10 tokens.", shown);
			Assert.Contains("A gift for every hero of the arena!\n\nYou received 2 tokens.", shown);
			Assert.Null(Harness.DialogText());
			Harness.Restart();
			// Nothing signals that no grant came, so the test waits a second after the restart
			// before checking that the count is still 22.
			DateTime answered = DateTime.Now.AddSeconds(1);
			Harness.WaitFor(() => DateTime.Now > answered);
			Assert.Equal(22, TDGame.crystals);
			Assert.Null(Harness.DialogText());
		});
	}
}
