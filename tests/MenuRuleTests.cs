/*
 * Checks the rule methods behind the menus on a fresh save each time, seeding prefs through
 * Harness.NewGame before the program starts, then calling static members of TDGame, TDShopPage,
 * TDDialogQueue and NBUtils directly or driving pages with Harness commands. Several tests change
 * a static or a pref after the start and read the derived value straight back. Pages are read only
 * through the dump text and the current dialog's message.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules under the menus: level and price math, the save check, the saved run, the
/// dialog queue and key repeat.
/// </summary>
public class MenuRuleTests
{
	/// <summary>
	/// Called from a NewGame seed, so the flag is saved before Program.Start reads the prefs.
	/// </summary>
	static void PastTutorial()
	{
		PlayerPrefs.SetInt("tutcomplete", 1);
	}

	/// <summary>
	/// Parses the number from the first quoted "N of 8" label in the dump; int.Parse throws when
	/// the shop's label is not shown.
	/// </summary>
	static int ShopItem()
	{
		return int.Parse(Regex.Match(Harness.Dump(), "\"(\\d+) of 8\"").Groups[1].Value);
	}

	[Fact]
	public void LevelReachedWithScoreInvertsScoreAtLevel()
	{
		// A new game is needed only for TDGame.instance, since ScoreAtLevel and
		// LevelReachedWithScore are instance methods.
		Harness.NewGame();
		TDGame g = TDGame.instance;
		// Level 1 needs no score and level 3 needs 45.
		Assert.Equal(0, g.ScoreAtLevel(1));
		Assert.Equal(45, g.ScoreAtLevel(3));
		// Room 4 is Courtyard 1, the arena's threshold on the main menu.
		Assert.Equal(90, g.ScoreAtLevel(4));
		// Both ends of each band must map back to its level, e.g. 89, one below level 4's 90, must
		// still give 3.
		for (int lvl = 1; lvl <= 30; lvl++) {
			Assert.Equal(lvl, g.LevelReachedWithScore(g.ScoreAtLevel(lvl)));
			Assert.Equal(lvl, g.LevelReachedWithScore(g.ScoreAtLevel(lvl + 1) - 1));
		}
	}

	[Fact]
	public void FastForwardMovesTheRunToTheNextRoomsScore()
	{
		Harness.NewGame(() => { PastTutorial(); PlayerPrefs.SetString("scores", "90"); PlayerPrefs.SetString("progress", "1:1:0:0:0"); });
		// A best score of 90 reaches level 4, so room 1 offers Fast Forward.
		TDPage page = TDGame.instance._currentPage;
		// The tap opens the Fast Forward dialog; RightArrow then Return confirms it.
		Harness.Run("tap -120 4");
		Assert.StartsWith("Fast Forward:", Harness.DialogText());
		Harness.Run("key RightArrow");
		Harness.Run("key Return");
		// The room change builds a new page object instead of updating the old one.
		Assert.NotSame(page, TDGame.instance._currentPage);
		Assert.Equal(2, TDGame.roomLevel);
		Assert.Equal(15, TDGame.mobs);
		Assert.True(TDGame.AreMobsValid());
		Assert.Equal(9, TDGame.crystals);
		Assert.Equal(0, TDGame.GetBoostsLeft("boost_party"));
		// The progress fields are room, comma-separated party, run gems, mobs and retries; here
		// room 2, hero 1 plus one added hero, no gems, 15 mobs, no retries.
		Assert.Equal("2:1," + TDGame.party[1] + ":0:15:0", PlayerPrefs.GetString("progress"));
		Assert.Contains(" stage_completed @", Harness.Dump());
	}

	[Fact]
	public void StarPricesAndProgressFollowTheXpBands()
	{
		// Each row pairs an XP value with its star level, the gem price of the next star and the
		// progress through the band. The bands run 0 to 500, 500 to 5500 and 5500 to 25500; e.g.
		// 3000 is halfway from 500 to 5500, so 0.5, and the price there is half the band's start
		// price. Level 3 has price 0.
		int[] xps = { 0, 250, 500, 3000, 5500, 15500, 25500, 30000 };
		int[] levels = { 0, 0, 1, 1, 2, 2, 3, 3 };
		int[] gems = { 1000, 500, 10000, 5000, 40000, 20000, 0, 0 };
		float[] percents = { 0, 0.5f, 0, 0.5f, 0, 0.5f, 0, 0 };
		Harness.NewGame(() => PlayerPrefs.SetInt("hero6xp", 1));
		// XP alone unlocks a hero missing from the saved list.
		Assert.Contains(6, TDGame.unlockedCharList);
		for (int i = 0; i < xps.Length; i++) {
			// Written after the start, so these reads show the methods take the XP from prefs on
			// each call.
			PlayerPrefs.SetInt("hero6xp", xps[i]);
			Assert.Equal(levels[i], TDGame.LevelForHero(6));
			Assert.Equal(gems[i], TDGame.GemsToBuyNextLevel(6));
			Assert.Equal(percents[i], TDGame.PercentToNextLevel(6));
			// The top level, 3, has no next star to buy, so only lower levels try an upgrade.
			if (levels[i] < 3) {
				TDGame.UpgradeHeroToLevel(6, levels[i] + 1);
				Assert.Equal(levels[i] + 1, TDGame.LevelForHero(6));
			}
		}
	}

	[Fact]
	public void SaveCheckFollowsTheSavedTotals()
	{
		// 17, then each character of gems, tokens, best run gems, unlocked heroes and scores
		// added at even places and multiplied at odd ones, wrapping at 32 bits; base 26 of its size.
		Harness.NewGame();
		// SaveGameData writes the check; a new save already carries one, and changing gems and
		// tokens changes it.
		Assert.Equal("cyxsqwe", PlayerPrefs.GetString("sec"));
		TDGame.gems = 50;
		TDGame.crystals = 11;
		TDGame.instance.SaveGameData();
		Assert.Equal("fznpzka", PlayerPrefs.GetString("sec"));
		// Digits run a to z with a as zero, so 26 is "ba" and 675 = 25 × 26 + 25 is "zz".
		Assert.Equal("a", NBUtils.toBase26(0));
		Assert.Equal("z", NBUtils.toBase26(25));
		Assert.Equal("ba", NBUtils.toBase26(26));
		Assert.Equal("zz", NBUtils.toBase26(675));
		Assert.Equal("baa", NBUtils.toBase26(676));
	}

	[Fact]
	public void SavedRunIsRestoredOnlyWhenWhole()
	{
		// A whole five-field run opens on the result page and its fields are read back unchanged.
		Harness.NewGame(() => { PastTutorial(); PlayerPrefs.SetString("progress", "3:2,5:120:45:1"); });
		Assert.Equal(TDPageType.ResultPage, TDGame.instance._currentPageType);
		Assert.Equal(3, TDGame.roomLevel);
		Assert.Equal(new int[] { 2, 5 }, TDGame.party.ToArray());
		Assert.Equal(120, TDGame.runGems);
		Assert.Equal(45, TDGame.mobs);
		Assert.Equal(1, TDGame.runRetrys);
		Assert.True(TDGame.AreMobsValid());
		Assert.Equal("3:2,5:120:45:1", PlayerPrefs.GetString("progress"));
		// A score written past the mobs property no longer matches its check.
		typeof(TDGame).GetField("_mobs", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 46);
		Assert.False(TDGame.AreMobsValid());

		// An empty party field drops the run: main menu, and the progress key is deleted.
		Harness.NewGame(() => { PastTutorial(); PlayerPrefs.SetString("progress", "3::120:45:1"); });
		Assert.Equal(TDPageType.MainMenu, TDGame.instance._currentPageType);
		Assert.False(PlayerPrefs.HasKey("progress"));

		// With only four fields the run is ignored but its pref is left as it was.
		Harness.NewGame(() => { PastTutorial(); PlayerPrefs.SetString("progress", "3:2,5:120:45"); });
		Assert.Equal(TDPageType.MainMenu, TDGame.instance._currentPageType);
		Assert.Equal("3:2,5:120:45", PlayerPrefs.GetString("progress"));
	}

	[Fact]
	public void ShopCountsOnlyAffordableItemsBelowTheirCap()
	{
		// Loot is seeded at level 5 so that item is past its cap and not counted.
		Harness.NewGame(() => { PastTutorial(); PlayerPrefs.SetInt("gems", 1000); PlayerPrefs.SetInt("powerup_loot", 5); });
		// Seven of the eight items qualify at 1000 gems; the capped one is left out.
		Assert.Equal(7, TDShopPage.AffordableUnlockableItems());
		Assert.Contains("\"7\"", Harness.Dump());
		Assert.Equal(1, TDShopPage.NextAffordableItemIndex());
		// The cost grows by 500 more at each level: 250, +500, +1000, +1500.
		int[] costs = { 250, 750, 1750, 3250 };
		for (int lvl = 1; lvl <= 4; lvl++) {
			TDGame.SetUpgradeLevel("powerup_health", lvl);
			Assert.Equal(costs[lvl - 1], TDShopPage.UnlockItemCost(1));
		}
		Assert.Equal(1000, TDShopPage.UnlockItemCost(7));
		// At health level 4 its item costs 3250, over 1000 gems, so one fewer item qualifies.
		Assert.Equal(6, TDShopPage.AffordableUnlockableItems());
		TDGame.gems = 249;
		// 249 gems is below the cheapest price of 250, so nothing qualifies and the next index is
		// 0.
		Assert.Equal(0, TDShopPage.AffordableUnlockableItems());
		Assert.Equal(0, TDShopPage.NextAffordableItemIndex());

		TDGame.gems = 1000;
		Harness.Run("tap 72 -4");
		Assert.Equal(3, ShopItem());
		// Two steps left from item 3 land on item 1, the capped loot upgrade, whose Return opens
		// no dialog.
		Harness.Run("key LeftArrow");
		Harness.Run("key LeftArrow");
		Assert.Contains("\"Fully upgraded!\"", Harness.Dump());
		Harness.Run("key Return");
		Assert.Null(Harness.DialogText());
	}

	[Fact]
	public void DialogQueueShowsInOrderAndKeepsInputFromThePage()
	{
		Harness.NewGame();
		List<int> chosen = new List<int>();
		// first and second take two buttons, gone is removed before it ever shows, second is built
		// with false, and last has no buttons.
		TDDialog first = new TDDialog("first", "Cancel,OK");
		first.SignalSelection += delegate(TDDialog d) { chosen.Add(d.buttonIdx); };
		TDDialog gone = new TDDialog("gone", "OK");
		TDDialog second = new TDDialog("second", "Cancel,OK", false);
		second.SignalSelection += delegate(TDDialog d) { chosen.Add(d.buttonIdx); };
		TDDialog last = new TDDialog("last", null);
		TDDialogQueue.addDialog(first);
		TDDialogQueue.addDialog(gone);
		TDDialogQueue.addDialog(second);
		TDDialogQueue.addDialog(last);
		TDDialogQueue.removeDialog(gone);
		Assert.Equal("first", Harness.DialogText());

		// Taps under a dialog reach nothing but its buttons.
		Harness.Run("tap 0 -98");
		Assert.Equal("first", Harness.DialogText());
		// This tap hits first's OK, recording index 1 and bringing up second.
		Harness.Run("tap 52 -70");
		Assert.Equal("second", Harness.DialogText());
		// Escape does not close second.
		Harness.Run("key Escape");
		Assert.Equal("second", Harness.DialogText());
		Harness.Run("key RightArrow");
		Harness.Run("key RightArrow");
		Harness.Run("key LeftArrow");
		Harness.Run("key Return");
		// Selections are recorded in the order the dialogs closed.
		Assert.Equal(new int[] { 1, 0 }, chosen.ToArray());
		Assert.Equal("last", Harness.DialogText());
		// last has no buttons, so Return does nothing and only Escape closes it.
		Harness.Run("key Return");
		Assert.Equal("last", Harness.DialogText());
		Harness.Run("key Escape");
		Assert.Null(Harness.DialogText());
		Assert.Equal(TDPageType.MainMenu, TDGame.instance._currentPageType);
		// With the queue empty, Escape reaches the main menu again.
		Harness.Run("key Escape");
		Assert.Equal("Would you like to quit?", Harness.DialogText());
	}

	[Fact]
	public void HeldArrowRepeatsFasterDownToTheShortestWait()
	{
		Harness.NewGame(() => { PastTutorial(); PlayerPrefs.SetInt("gems", 0); });
		Harness.Run("tap 72 -4");
		List<float> moves = new List<float>();
		int item = ShopItem();
		Host.HoldKey(KeyCode.RightArrow, true);
		// Steps one frame at a time, noting Time.time whenever the shop item changes, up to 12
		// moves or 600 frames.
		for (int f = 0; f < 600 && moves.Count < 12; f++) {
			Host.Step();
			if (ShopItem() != item) {
				item = ShopItem();
				moves.Add(Time.time);
			}
		}
		Host.HoldKey(KeyCode.RightArrow, false);
		// One frame at 60 fps plus a margin is the allowed error on each gap.
		float step = 1 / 60f + 0.001f;
		// The first repeat comes half a second after the press.
		Assert.InRange(moves[1] - moves[0], 0.5f - step, 0.5f + step);
		for (int i = 2; i < moves.Count; i++) {
			// Each gap is no longer than the one before, give or take a frame.
			Assert.True(moves[i] - moves[i - 1] <= moves[i - 1] - moves[i - 2] + step);
		}
		// By the twelfth move the wait has shrunk to 0.1 seconds.
		Assert.InRange(moves[11] - moves[10], 0.1f - step, 0.1f + step);

		// A new press starts slow again.
		Harness.Run("key RightArrow");
		Assert.Equal(TDPage.maxScrollDT, TDPage.curScrollDT);
	}
}
