using UnityEngine;
using Xunit;

/// <summary>
/// Issue 3's jobs, driven as a player does: keys and taps at the positions the dump shows.
/// </summary>
public class MenuTests
{
	static void PastTutorial()
	{
		PlayerPrefs.SetInt("tutcomplete", 1);
	}

	static TDPageType Page()
	{
		return TDGame.instance._currentPageType;
	}

	// The alpha of the first node showing the element, on any stage.
	static float Alpha(string element)
	{
		for (int i = 0; i < Futile.GetStageCount(); i++) {
			FSprite s = Find(Futile.GetStageAt(i), element);
			if (s != null) {
				return s.alpha;
			}
		}
		return -1;
	}

	static FSprite Find(FContainer c, string element)
	{
		for (int i = 0; i < c.GetChildCount(); i++) {
			FNode n = c.GetChildAt(i);
			if (n is FSprite && ((FSprite)n).element.name == element) {
				return (FSprite)n;
			}
			if (n is FContainer) {
				FSprite s = Find((FContainer)n, element);
				if (s != null) {
					return s;
				}
			}
		}
		return null;
	}

	[Fact]
	public void MainMenuOpensEachPageOrRefuses()
	{
		Harness.NewGame();
		Harness.Run("tap 72 -4");
		Assert.StartsWith("You must complete the tutorial first", Harness.DialogText());
		Harness.Run("key Escape");
		Assert.NotNull(Harness.DialogText());
		Harness.Run("key Return");
		Assert.Null(Harness.DialogText());
		Assert.Equal(TDPageType.MainMenu, Page());
		Harness.Run("tap -72 -4");
		Assert.Equal("You must reach Courtyard 1 before entering the arena.", Harness.DialogText());
		Harness.Run("key Return");
		Harness.Run("key Escape");
		Assert.Equal("Would you like to quit?", Harness.DialogText());
		Harness.Run("key Return");
		Assert.Null(Harness.DialogText());

		Harness.Run("key RightArrow");
		Assert.Equal(1f, Alpha("button_quests"));
		Assert.Equal(0.5f, Alpha("button_play"));
		Harness.Run("key RightArrow");
		Assert.Equal(1f, Alpha("button_options"));
		Harness.Run("key Return");
		Assert.Equal(TDPageType.Options, Page());
		Harness.Run("key Escape");
		Assert.Equal(TDPageType.MainMenu, Page());
		Harness.Run("key Return");
		Assert.Equal(TDPageType.Game, Page());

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
		Harness.Run("tap -160 74");
		Harness.Run("tap 0 74");
		Assert.True(NBSoundManager.isMusicMuted);
		Assert.True(NBSoundManager.isSFXMuted);
		Harness.Run("tap -160 -2");
		Assert.False(TDGame.tutorial);
		Harness.Run("tap -160 -2");
		Assert.True(TDGame.tutorial);
		Assert.False(PlayerPrefs.HasKey("tutcomplete"));
		Harness.Run("tap -160 -2");
		Harness.Run("tap 0 -116");
		string code = Harness.DialogText();
		Assert.Equal("Support Code: \n" + NBUtils.playerID(), code);
		Harness.Run("key Return");
		Assert.Null(Harness.DialogText());
		Harness.Run("key Escape");
		Assert.Equal(TDPageType.MainMenu, Page());

		Harness.Restart();
		Assert.True(NBSoundManager.isMusicMuted);
		Assert.True(NBSoundManager.isSFXMuted);
		Assert.False(TDGame.tutorial);
		Harness.Run("tap 0 -4");
		string dump = Harness.Dump();
		foreach (string at in new string[] { "-160,74", "0,74", "-160,-2" }) {
			Assert.Contains("slider_off @ " + at, dump);
		}
		Harness.Run("tap -160 74");
		Assert.True(NBSoundManager.IsPlayingMusic());
		Harness.Run("tap 0 -116");
		Assert.Equal(code, Harness.DialogText());
	}

	[Fact]
	public void ShopBuysUpgradesAndTokensWithGems()
	{
		Harness.NewGame(() => { PastTutorial(); PlayerPrefs.SetInt("gems", 1300); });
		Harness.Run("tap 72 -4");
		Assert.Contains("\"1 of 8\"", Harness.Dump());
		Harness.Run("key RightArrow");
		Assert.Contains("\"2 of 8\"", Harness.Dump());
		Harness.Run("key LeftArrow");
		Harness.Run("key LeftArrow");
		Assert.Contains("\"8 of 8\"", Harness.Dump());
		Harness.Run("key Return");
		Assert.Equal("Buy one Token for 1000 gems?", Harness.DialogText());
		Harness.Run("key RightArrow");
		Harness.Run("key Return");
		Assert.Equal(300, TDGame.gems);
		Assert.Equal(11, TDGame.crystals);

		Harness.Run("key RightArrow");
		Harness.Run("key Return");
		Assert.Equal("Increase Gems in Chests for 250 gems?", Harness.DialogText());
		Harness.Run("key RightArrow");
		Harness.Run("key Return");
		Assert.Equal(50, TDGame.gems);
		Assert.Equal(2, TDGame.GetUpgradeLevel("powerup_loot"));
		Assert.Contains("unlockbar_2 @", Harness.Dump());

		Harness.Run("key RightArrow");
		Harness.Run("key Return");
		Harness.Run("key RightArrow");
		Harness.Run("key Return");
		Assert.Equal("You do not have enough gems, sorry!", Harness.DialogText());
		Harness.Run("key Return");
		Assert.Contains("IAP2_header @", Harness.Dump());
		Assert.Equal(50, TDGame.gems);

		// Issue 2: the total is saved when the program loses focus and read on the next start.
		Harness.Run("focus 0");
		Harness.Restart();
		Assert.Equal(50, TDGame.gems);
		Assert.Equal(11, TDGame.crystals);
	}
}
