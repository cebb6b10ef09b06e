using UnityEngine;
using Xunit;

/// <summary>
/// The room: the tutorial, a room played to its end, power-ups and buffs, the leader's death and
/// the pause, played through the example's commands. The room is random (enemy groups, drops),
/// so kills and pick-ups are forced through the room's own lists where a test needs them.
/// </summary>
public class GameRoomTests
{
	public static TDMap Map()
	{
		return (TDMap)TDGamePage.instance.GetChildAt(0);
	}

	/// <summary>
	/// A saved run at room 1 with heroes 1 and 2; its result page's continue enters the room.
	/// </summary>
	internal static void StartRun(params string[] boosts)
	{
		Harness.NewGame(() => {
			PlayerPrefs.SetInt("tutcomplete", 1);
			PlayerPrefs.SetString("progress", "1:1,2:0:0:0");
			foreach (string boost in boosts) {
				PlayerPrefs.SetInt(boost, 1);
			}
		});
		Assert.Equal(TDPageType.ResultPage, TDGame.instance._currentPageType);
		Harness.Run("key Return");
		Assert.Equal(TDPageType.Game, TDGame.instance._currentPageType);
	}

	/// <summary>
	/// Lays the item at the leader and runs frames until the leader takes it (one item a frame) or
	/// half a second. A pooled item taken may come back at once, dropped by an enemy it killed.
	/// </summary>
	public static TDLoot Drop(TDLoot loot)
	{
		TDCharacter leader = Map().playerChar;
		Vector2 at = new Vector2(leader.x, leader.y);
		loot.SetPosition(at);
		Map().AddLoot(loot);
		for (int i = 0; i < 30 && loot.container != null && loot.GetPosition() == at; i++) {
			Harness.Run("wait 0.02");
		}
		return loot;
	}

	public static TDCharacter LivingEnemy()
	{
		return Map().enemies.Find(e => e.isAlive());
	}

	[Fact]
	public void TutorialShowsItsTipsAndOpensPartySelect()
	{
		Harness.NewGame();
		Harness.Run("key Return");
		Assert.Equal(TDPageType.Game, TDGame.instance._currentPageType);
		Assert.Equal(new int[] { 1 }, TDGame.party.ToArray());
		Assert.Single(Map().heroes);
		string dump = Harness.Dump();
		Assert.Contains(" floor_tutorial @", dump);
		Assert.Contains(" tip_turn @ 0,-72", dump);
		Assert.DoesNotContain(" tip_attack @", dump);

		// The turn the tip asks for hides it; up again leads into the attack tip's box.
		Harness.Run("key RightArrow");
		Assert.DoesNotContain(" tip_turn @", Harness.Dump());
		Harness.Run("key UpArrow");
		Harness.Run("wait 1");
		Assert.Contains(" tip_attack @ 112,72", Harness.Dump());

		LivingEnemy().ApplyDamage(9999);
		Harness.Run("wait 0.1");
		Assert.Equal(TDPageType.PartySelect, TDGame.instance._currentPageType);
		Assert.Equal(1, PlayerPrefs.GetInt("tutcomplete"));
		Assert.False(TDGame.tutorial);
	}

	[Fact]
	public void RoomIsPlayedToItsEnd()
	{
		StartRun();
		TDMap map = Map();
		TDCharacter leader = map.playerChar, follower = map.heroes[1];
		Assert.Contains(" floor_0 @", Harness.Dump());
		Assert.Same(leader, follower.next);
		TDGame.godMode = true;

		// Everyone fades in for three seconds: no fight yet, so turns and pick-ups go first.
		Harness.Run("key RightArrow");
		Assert.Equal(TDCharacterDir.Right, leader.facing);
		Assert.Equal(TDCharacterDir.Up, follower.facing);
		Harness.Run("wait 0.5");
		Assert.Equal(TDCharacterDir.Right, follower.facing);
		Assert.Equal(leader.y, follower.y);
		Harness.Run("swipe 0 0 0 60");
		Assert.Equal(TDCharacterDir.Up, leader.facing);
		Harness.Run("wait 0.5");
		Assert.Equal(TDCharacterDir.Up, follower.facing);
		Assert.Equal(leader.x, follower.x);

		int gems = TDGame.gems, crystals = TDGame.crystals;
		Assert.Null(Drop(TDGamePage.GetCachedGem()).container);
		Assert.Null(Drop(TDGamePage.GetCachedLoot(TDLootType.Crystal, 1)).container);
		Assert.Equal(gems + 10, TDGame.gems);
		Assert.Equal(10, TDGame.runGems);
		Assert.Equal(crystals + 1, TDGame.crystals);
		Assert.Contains(" gems_1 @", Harness.Dump());

		// Room 1 starts with one enemy; the next group comes 4.5 seconds on.
		Assert.Single(map.enemies);
		Harness.Run("wait 4.5");
		Assert.True(TDGame.mobs + map.enemies.Count > 1);

		Harness.WaitFor(() => LivingEnemy() != null);
		LivingEnemy().ApplyDamage(9999);
		Harness.Run("wait 0.05");
		Assert.True(TDGame.mobs > 0);
		Assert.Contains(" score_" + TDGame.mobs % 10 + " @", Harness.Dump());

		for (int i = 0; i < 300 && TDGame.instance._currentPageType == TDPageType.Game; i++) {
			for (int e = 0; e < map.enemies.Count; e++) {
				map.enemies[e].ApplyDamage(9999);
			}
			for (int l = 0; l < map.lootCont.GetChildCount(); l++) {
				map.lootCont.GetChildAt(l).SetPosition(leader.x, leader.y);
			}
			Harness.Run("wait 0.5");
		}
		Assert.Equal(TDPageType.ResultPage, TDGame.instance._currentPageType);
		Assert.Equal(15, TDGame.mobs);
		Assert.Equal(15, TDGame.XPForHero(1));
		Assert.True(TDGame.unlockedChars.ContainsKey(6));
		Assert.Equal(2, TDGame.roomLevel);
	}

	[Fact]
	public void PowerUpsAndBuffsAct()
	{
		StartRun("boost_swiftness", "boost_shield");
		TDMap map = Map();
		TDCharacter leader = map.playerChar, follower = map.heroes[1];
		Assert.Equal(2.5f, leader.rawSpeed);
		Assert.Equal(2.5f, follower.rawSpeed);
		Assert.NotNull(leader.shield);
		TDGame.godMode = true;

		// While all fade in nothing else lies in the room.
		TDLoot gem = TDGamePage.GetCachedGem();
		gem.SetPosition(leader.x + 40, leader.y + 40);
		map.AddLoot(gem);
		Drop(TDGamePage.GetCachedLoot(TDLootType.PupMagnet, 1));
		Assert.InRange(TDGamePage.coinMagnetTime, 4.9f, 5f);
		Harness.Run("wait 1");
		Assert.Null(gem.container);
		Drop(TDGamePage.GetCachedLoot(TDLootType.PupChest, 1));
		Assert.Equal(5, map.lootCont.GetChildCount());

		Harness.Run("wait 2");
		Harness.WaitFor(() => LivingEnemy() != null);
		TDCharacter enemy = LivingEnemy();
		enemy.SetPosition(leader.x + 40, leader.y);
		Drop(TDGamePage.GetCachedLoot(TDLootType.PupBomb, 1));
		Assert.False(enemy.isAlive());
		Assert.Contains(" explosion_", Harness.Dump());

		follower.ApplyDamage(50);
		float health = follower.health;
		Assert.True(health <= 75);
		Drop(TDGamePage.GetCachedLoot(TDLootType.PupHealth, 1));
		Assert.Equal(health + 25, follower.health);

		Drop(TDGamePage.GetCachedLoot(TDLootType.PupAttack, 1));
		Assert.InRange(TDGamePage.attackSpeedTime, 4.9f, 5f);
		Assert.Equal(1 / 3f, leader.attackCooldown);
		Drop(TDGamePage.GetCachedLoot(TDLootType.PupFreeze, 1));
		Assert.InRange(TDGamePage.enemySlowTime, 4.9f, 5f);

		if (leader.shield != null) {
			leader.RemoveShield();
		}
		Drop(TDGamePage.GetCachedLoot(TDLootType.PupShield, 1));
		Assert.NotNull(leader.shield);

		Drop(TDGamePage.GetCachedLoot(TDLootType.PupGhost, 3));
		Assert.Equal(new int[] { 1, 2, 3 }, TDGame.party.ToArray());
		Assert.Same(follower, map.heroes[2].next);
	}

	[Fact]
	public void LeadersDeathContinuesOrEndsTheRun()
	{
		StartRun("boost_vitality");
		Drop(TDGamePage.GetCachedGem());
		Harness.Run("wait 2.9");
		Harness.WaitFor(() => Map().playerChar.alpha == 1 && LivingEnemy() != null && LivingEnemy().alpha == 1);
		TDCharacter enemy = LivingEnemy();
		enemy.SetPosition(Map().playerChar.x, Map().playerChar.y);
		Harness.Run("wait 0.05");
		Assert.True(TDGamePage._gameOver);
		Assert.Equal(TDGamePage.deathByEnemyCollisionMsgs[enemy.typeId - 1] + "\n\nContinue for 1 token?", Harness.DialogText());
		Assert.Empty(TDGame.party);

		Harness.Run("key RightArrow");
		Harness.Run("key Return");
		Assert.Equal(TDPageType.ResultPage, TDGame.instance._currentPageType);
		Assert.Equal(9, TDGame.crystals);
		Assert.Equal(1, TDGame.runRetrys);
		// Back in the order they fell.
		Assert.Equal(2, TDGame.party.Count);
		Assert.True(TDGame.party.Contains(1) && TDGame.party.Contains(2));

		Harness.Run("key Return");
		Harness.Run("wait 3.2");
		Map().playerChar.ApplyDamage(9999);
		Harness.Run("wait 0.05");
		Assert.Equal("Your leader has fallen!\n\nContinue for 2 tokens?", Harness.DialogText());
		int mobs = TDGame.mobs, runGems = TDGame.runGems;
		Assert.True(mobs > 0 && runGems >= 10);
		Harness.Run("key Return");
		Assert.Equal(TDPageType.PartySelect, TDGame.instance._currentPageType);
		Assert.Equal(mobs, TDGame.heroScores[0]);
		Assert.Equal(mobs, TDGame.heroScores[1]);
		Assert.Equal(runGems, TDGame.bestRunGems);
		Assert.Equal(0, TDGame.GetBoostsLeft("boost_vitality"));
		Assert.False(PlayerPrefs.HasKey("progress"));
		Assert.Equal(0, TDGame.mobs);

		// Backing out of room 1 after a continue leaves nothing of the run to the next.
		StartRun();
		Harness.Run("wait 3.2");
		Map().playerChar.ApplyDamage(9999);
		Harness.Run("wait 0.05");
		Harness.Run("key RightArrow");
		Harness.Run("key Return");
		Harness.Run("key Escape");
		Assert.Equal(TDPageType.PartySelect, TDGame.instance._currentPageType);
		Assert.Equal(0, TDGame.runRetrys);
	}

	[Fact]
	public void PauseHoldsTheRoomUntilResumeOrQuit()
	{
		StartRun();
		TDCharacter leader = Map().playerChar;
		Harness.Run("tap -216 136");
		Assert.True(TDGamePage.paused);
		Assert.Equal(0, Time.timeScale);
		Assert.Equal("Paused", Harness.DialogText());
		float y = leader.y;
		Harness.Run("wait 1");
		Assert.Equal(y, leader.y);

		Harness.Run("key Return");
		Assert.False(TDGamePage.paused);
		Harness.Run("wait 0.2");
		Assert.True(leader.y > y);

		Harness.Run("focus 0");
		Assert.True(TDGamePage.paused);
		Assert.Equal("Paused", Harness.DialogText());
		Harness.Run("key RightArrow");
		Harness.Run("key Return");
		Assert.Equal(TDPageType.MainMenu, TDGame.instance._currentPageType);
		Assert.Equal(1, Time.timeScale);
		Assert.True(PlayerPrefs.HasKey("progress"));
	}
}
