/*
 * Drives the menus like a player, tapping at coordinates the dump shows and pressing keys, then
 * checks page type, dialog text, prefs and dump lines. Alpha scans every Futile stage for a sprite
 * by element name to read which button is highlighted. Example runs the built program as its own
 * process on the same prefs file, so it checks what the real program saves and that it exits by
 * itself. Several tests call Harness.Restart without deleting the save, so values set in one start
 * must be read back from the save in the next.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The menus, driven as a player does: keys and taps at the positions the dump shows.
/// </summary>
public class MenuTests
{
	static void PastTutorial()
	{
		// Called from a NewGame seed so the flag is saved before the start.
		PlayerPrefs.SetInt("tutcomplete", 1);
	}

	static TDPageType Page()
	{
		return TDGame.instance._currentPageType;
	}

	// The alpha of the first node showing the element, on any stage.
	static float Alpha(string element)
	{
		// Stages are searched in order, depth-first within each via Harness.Find; -1 means no
		// stage shows the element, outside any real alpha's 0 to 1 range.
		for (int i = 0; i < Futile.GetStageCount(); i++) {
			FNode sprite = Harness.Find(Futile.GetStageAt(i), n => n is FSprite && ((FSprite)n).element.name == element);
			if (sprite != null) {
				return sprite.alpha;
			}
		}
		return -1;
	}

	[Fact]
	public void MainMenuOpensEachPageOrRefuses()
	{
		Harness.NewGame();
		// On a new save the tutorial is not done, so the shop refuses.
		Harness.Run("tap 72 -4");
		Assert.StartsWith("You must complete the tutorial first", Harness.DialogText());
		// Escape does not close this dialog.
		Harness.Run("key Escape");
		Assert.NotNull(Harness.DialogText());
		// Return closes the dialog and does not reach Play beneath it.
		Harness.Run("key Return");
		Assert.Null(Harness.DialogText());
		Assert.Equal(TDPageType.MainMenu, Page());
		// A new save has no score, so the arena refuses too.
		Harness.Run("tap -72 -4");
		Assert.Equal("You must reach Courtyard 1 before entering the arena.", Harness.DialogText());
		Harness.Run("key Return");
		Harness.Run("key Escape");
		Assert.Equal("Would you like to quit?", Harness.DialogText());
		// Return on the quit dialog's default button closes it without quitting.
		Harness.Run("key Return");
		Assert.Null(Harness.DialogText());

		// The highlight starts on Play, the last button, and wraps to Quests.
		Harness.Run("key RightArrow");
		// The highlighted button is at full alpha and the others at half.
		Assert.Equal(1f, Alpha("button_quests"));
		Assert.Equal(0.5f, Alpha("button_play"));
		Harness.Run("key RightArrow");
		Assert.Equal(1f, Alpha("button_options"));
		Harness.Run("key Return");
		Assert.Equal(TDPageType.Options, Page());
		Harness.Run("key Escape");
		Assert.Equal(TDPageType.MainMenu, Page());
		// While the tutorial is on, Play goes straight into its room.
		Harness.Run("key Return");
		Assert.Equal(TDPageType.Game, Page());

		// A best score of 90 opens the arena, and past the tutorial Play leads to party select.
		Harness.NewGame(() => { PastTutorial(); PlayerPrefs.SetString("scores", "90"); });
		Harness.Run("tap 72 -4");
		Assert.Equal(TDPageType.ShopPage, Page());
		Harness.Run("key Escape");
		Harness.Run("tap 0 -98");
		Assert.Equal(TDPageType.PartySelect, Page());
		Harness.Run("key Escape");
		Harness.Run("tap -72 -4");
		Assert.Equal(TDPageType.ArenaPage, Page());
	}

	[Fact]
	public void OptionsTogglesPersistAndShowTheSupportCode()
	{
		Harness.NewGame();
		Harness.Run("tap 0 -4");
		Assert.Equal(TDPageType.Options, Page());
		// The sliders at -160,74 and 0,74 mute music and sound effects.
		Harness.Run("tap -160 74");
		Harness.Run("tap 0 74");
		Assert.True(NBSoundManager.isMusicMuted);
		Assert.True(NBSoundManager.isSFXMuted);
		// The slider at -160,-2 toggles the tutorial; turning it back on deletes tutcomplete.
		Harness.Run("tap -160 -2");
		Assert.False(TDGame.tutorial);
		Harness.Run("tap -160 -2");
		Assert.True(TDGame.tutorial);
		Assert.False(PlayerPrefs.HasKey("tutcomplete"));
		// A third tap leaves the tutorial off for the restart below.
		Harness.Run("tap -160 -2");
		Harness.Run("tap 0 -116");
		string code = Harness.DialogText();
		Assert.Equal("Support Code: \n" + NBUtils.playerID(), code);
		Harness.Run("key Return");
		Assert.Null(Harness.DialogText());
		Harness.Run("key Escape");
		Assert.Equal(TDPageType.MainMenu, Page());

		// The save is kept, so all three settings must come back from prefs.
		Harness.Restart();
		Assert.True(NBSoundManager.isMusicMuted);
		Assert.True(NBSoundManager.isSFXMuted);
		Assert.False(TDGame.tutorial);
		Harness.Run("tap 0 -4");
		string dump = Harness.Dump();
		foreach (string at in new string[] { "-160,74", "0,74", "-160,-2" }) {
			Assert.Contains("slider_off @ " + at, dump);
		}
		// Unmuting music starts it playing again.
		Harness.Run("tap -160 74");
		Assert.True(NBSoundManager.IsPlayingMusic());
		Harness.Run("tap 0 -116");
		// The support code stays the same across a restart.
		Assert.Equal(code, Harness.DialogText());
	}

	// The example as a program, on the tests' save: it must end by itself within the time.
	static string Example(string input, bool endInput)
	{
		// Runs from the tests' folder with PLAYERPREFS_FILE set, so the process reads and writes
		// the tests' save.
		ProcessStartInfo psi = new ProcessStartInfo("dotnet", "Example.dll");
		psi.WorkingDirectory = AppContext.BaseDirectory;
		psi.Environment["PLAYERPREFS_FILE"] = Harness.prefsFile;
		psi.RedirectStandardInput = true;
		psi.RedirectStandardOutput = true;
		using (Process p = Process.Start(psi)) {
			p.StandardInput.Write(input);
			// Closing stdin marks the end of input; left open, the program must quit through its
			// own menu.
			if (endInput) {
				p.StandardInput.Close();
			}
			// After 30 seconds the process is killed and the assert fails.
			bool ended = p.WaitForExit(30000);
			if (!ended) {
				p.Kill();
			}
			Assert.True(ended);
			return p.StandardOutput.ReadToEnd();
		}
	}

	[Fact]
	public void QuitAndTheEndOfInputWriteTheSaveAndEndTheProgram()
	{
		File.Delete(Harness.prefsFile);
		// Opens options and mutes music, then input ends; the program must save and exit, leaving
		// a music line of 0.
		Example("tap 0 -4\ntap -160 74\n", true);
		Assert.Contains("music\t0", File.ReadAllText(Harness.prefsFile));
		// Escape, RightArrow and Return choose Quit, so the dump after it must never run and no
		// "page:" line appears.
		Assert.DoesNotContain("page:", Example("key Escape\nkey RightArrow\nkey Return\ndump\n", false));
	}

	[Fact]
	public void ShopBuysUpgradesAndTokensWithGems()
	{
		Harness.NewGame(() => { PastTutorial(); PlayerPrefs.SetInt("gems", 1300); });
		Harness.Run("tap 72 -4");
		// Left from item 2 goes to 1 and wraps to 8, the token.
		Assert.Contains("\"1 of 8\"", Harness.Dump());
		Harness.Run("key RightArrow");
		Assert.Contains("\"2 of 8\"", Harness.Dump());
		Harness.Run("key LeftArrow");
		Harness.Run("key LeftArrow");
		Assert.Contains("\"8 of 8\"", Harness.Dump());
		// The token costs 1000 of the 1300 gems, leaving 300 and raising tokens from 10 to 11.
		Harness.Run("key Return");
		Assert.Equal("Buy one Token for 1000 gems?", Harness.DialogText());
		Harness.Run("key RightArrow");
		Harness.Run("key Return");
		Assert.Equal(300, TDGame.gems);
		Assert.Equal(11, TDGame.crystals);

		// Right from item 8 wraps to 1, the chest gems upgrade at 250 gems, leaving 50.
		Harness.Run("key RightArrow");
		Harness.Run("key Return");
		Assert.Equal("Increase Gems in Chests for 250 gems?", Harness.DialogText());
		Harness.Run("key RightArrow");
		Harness.Run("key Return");
		Assert.Equal(50, TDGame.gems);
		Assert.Equal(2, TDGame.GetUpgradeLevel("powerup_loot"));
		Assert.Contains("unlockbar_2 @", Harness.Dump());

		// Item 2 costs more than the 50 gems left, so the purchase is refused.
		Harness.Run("key RightArrow");
		Harness.Run("key Return");
		Harness.Run("key RightArrow");
		Harness.Run("key Return");
		Assert.Equal("You do not have enough gems, sorry!", Harness.DialogText());
		// Closing the refusal opens the gem store on stage 1; Escape empties that stage again.
		Harness.Run("key Return");
		Assert.Contains("IAP2_header @", Harness.Dump());
		Harness.Run("key Escape");
		Assert.Equal(0, Futile.GetStageAt(1).GetChildCount());

		// The total is saved when the program loses focus and read on the next start.
		Harness.Run("focus 0");
		// The values must come from the save written when focus was lost.
		Harness.Restart();
		Assert.Equal(50, TDGame.gems);
		Assert.Equal(11, TDGame.crystals);
	}

	[Fact]
	public void PurchasePageShowsTheStoreAndRefusesToSell()
	{
		// No tokens, with a saved run, so the program opens on the result page.
		Harness.NewGame(() => { PastTutorial(); PlayerPrefs.SetInt("crystals", 0); PlayerPrefs.SetString("progress", "1:1:0:0:0"); });
		// The add-hero button refuses with no tokens; closing the refusal opens the token store.
		Harness.Run("tap -58 -128");
		Assert.Equal("You do not have enough tokens, sorry!", Harness.DialogText());
		Harness.Run("key Return");
		string dump = Harness.Dump();
		foreach (string s in new string[] { "IAP1_header @", "\"1 token\"", "\"$0.99\"", "\"20 tokens\"", "\"$9.99\"" }) {
			Assert.Contains(s, dump);
		}
		// RightArrow moves the store to the gem offer.
		Harness.Run("key RightArrow");
		Assert.Contains("\"A sack of gems\"", Harness.Dump());
		// This tap switches the store to its third offer.
		Harness.Run("tap 100 116");
		dump = Harness.Dump();
		Assert.Contains("IAP3_header @", dump);
		Assert.Contains("\"20 tokens and a chest of gems\"", dump);
		Assert.Contains("\"$17.99\"", dump);
		Harness.Run("key UpArrow");
		// The purchase is refused here; the store stays on stage 1 until Escape closes it.
		Harness.Run("key Return");
		Assert.Equal("Not available on this platform, sorry!", Harness.DialogText());
		Harness.Run("key Return");
		Assert.Null(Harness.DialogText());
		Assert.Equal(1, Futile.GetStageAt(1).GetChildCount());
		Harness.Run("key Escape");
		Assert.Equal(0, Futile.GetStageAt(1).GetChildCount());
		Assert.Equal(TDPageType.ResultPage, Page());
		Assert.Contains("button_addhero @ -58,-128", Harness.Dump());
	}

	[Fact]
	public void PartySelectShowsHeroesSellsStarsAndPlays()
	{
		Harness.NewGame(() => { PastTutorial(); PlayerPrefs.SetInt("gems", 1500); });
		// Past the tutorial, Return on Play opens party select.
		Harness.Run("key Return");
		Assert.Equal(TDPageType.PartySelect, Page());
		// Left from hero 1 wraps to hero 16, locked, shown grey with Play disabled.
		Harness.Run("key LeftArrow");
		string dump = Harness.Dump();
		Assert.Contains("\"16 of 16\"", dump);
		Assert.Contains("hero16_bw @ 0,36", dump);
		Assert.Contains("button_play_disabled @", dump);
		Harness.Run("key RightArrow");
		dump = Harness.Dump();
		Assert.Contains("\"1 of 16\"", dump);
		Assert.Contains("\"Knight\"", dump);
		Assert.Contains("hero_stars0 @", dump);

		// The info tap shows the hero's text and an unlit star-level row.
		Harness.Run("tap 60 34");
		Assert.StartsWith("A sturdy swordsman", Harness.DialogText());
		Assert.Contains("lvlinfo_1_off @", Harness.Dump());
		Harness.Run("key Return");
		// The first star costs 1000 of the 1500 gems, leaving 500.
		Harness.Run("tap 44 -20");
		Assert.Equal("Upgrade Knight to 1 stars for 1000 gems?", Harness.DialogText());
		Harness.Run("key RightArrow");
		Harness.Run("key Return");
		Assert.Equal(500, TDGame.gems);
		Assert.Equal(1, TDGame.LevelForHero(1));
		Assert.Contains("lvlinfo_1 @", Harness.Dump());
		Harness.Run("key Return");
		Assert.Contains("hero_stars1 @", Harness.Dump());

		// Return plays with the one hero shown, leading to the result page.
		Harness.Run("key Return");
		Assert.Equal(TDPageType.ResultPage, Page());
		Assert.Equal(new int[] { 1 }, TDGame.party.ToArray());
	}

	[Fact]
	public void ResultPageSellsBuffsAndHeroesAndKeepsTheRun()
	{
		Harness.NewGame(PastTutorial);
		// Play then Return on party select starts the run at the result page.
		Harness.Run("key Return");
		Harness.Run("key Return");
		Assert.Equal(TDPageType.ResultPage, Page());
		string dump = Harness.Dump();
		// Room 1 unlocks hero 6, shown as a statue.
		foreach (string s in new string[] { "stage_road", "stage_active", "stage_open", "stage_open_last", "hero6_d2", "kills_icon", "gem_icon", "party_1", "party_slash", "party_3", "crystals_1", "crystals_0" }) {
			Assert.Contains(" " + s + " @", dump);
		}

		// The vitality buff costs one token, 10 to 9, and fills its bar under the button.
		Harness.Run("tap -90 4");
		Assert.StartsWith("Vitality Buff:", Harness.DialogText());
		Harness.Run("key RightArrow");
		Harness.Run("key Return");
		Assert.Equal(9, TDGame.crystals);
		Assert.Equal(1, TDGame.GetBoostsLeft("boost_vitality"));
		Assert.Contains("boostfill_1 @ -90,24", Harness.Dump());
		// A random hero costs one more token and is saved into the progress at once.
		Harness.Run("tap -58 -128");
		Assert.Equal("Add a random hero to your party for 1 token?", Harness.DialogText());
		Harness.Run("key RightArrow");
		Harness.Run("key Return");
		Assert.Equal(8, TDGame.crystals);
		Assert.Equal(2, TDGame.party.Count);
		Assert.Contains(" party_2 @", Harness.Dump());
		string progress = "1:1," + TDGame.party[1] + ":0:0:0";
		Assert.Equal(progress, PlayerPrefs.GetString("progress"));

		// The saved run opens the next start.
		Harness.Restart();
		Assert.Equal(TDPageType.ResultPage, Page());
		// The party comes back in the same order after the restart.
		Assert.Equal(progress, "1:" + string.Join(",", TDGame.party) + ":0:0:0");
		Assert.Equal(8, TDGame.crystals);
		// Back in room 1 refunds the added hero's token and drops the run.
		Harness.Run("key Escape");
		Assert.Equal(TDPageType.PartySelect, Page());
		// Escaping room 1 refunds the hero's token, 8 back to 9, and deletes the run.
		Assert.Equal(9, TDGame.crystals);
		Assert.False(PlayerPrefs.HasKey("progress"));
	}
}
