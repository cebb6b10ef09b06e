/*
 * These tests drive the room's rules directly through the game's static state and the character,
 * map and loot objects, mostly without the page's key input. StartRun and Map from GameRoomTests
 * give a running room and its map; NewGame gives a fresh game with prefs set by a seed. Time moves
 * only through the harness's "wait" command, so cooldowns, spawn rates and movement can be checked
 * against exact numbers. Static settings such as roomLevel, tutorial, enemySlowTime and
 * attackSpeedTime are set by hand, and they stay set until the next game or run resets them.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules under the room: its arguments, facing and turns, damage, chains, cooldowns, walls,
/// spawns, loot value and hero levels.
/// </summary>
public class GameRoomRuleTests
{
	/// <summary>
	/// Opens the room at a level as the result page does and reads back what GoToPage gave it.
	/// </summary>
	static string Room(int level, bool tutorial, bool guild)
	{
		// GoToPage reads the level and tutorial flag from this static state, not from args.
		TDGame.roomLevel = level;
		TDGame.tutorial = tutorial;
		Dictionary<string, object> args = new Dictionary<string, object>();
		args["reload"] = 1;
		if (guild) {
			args["guildmode"] = 1;
		}
		// GoToPage writes the room's values into the same dictionary, and they are read back
		// below.
		TDGame.instance.GoToPage(TDPageType.Game, args);
		// For example, "4 3_0 2+58=60 every 3" means room 4 on map 3_0, with 2 enemies at the
		// start, 58 spawned later for a total of 60, and a new group every 3 seconds.
		return args["roomlvl"] + " " + args["map"] + " " + args["startmobs"] + "+" + args["mobstospawn"] + "=" + TDGamePage.instance._totalMobs + " every " + args["mobspawnrate"];
	}

	[Fact]
	public void RoomArgumentsFollowTheLevelWithTutorialAndGuildOverrides()
	{
		// Opening the room needs a party, so hero 1 is added first.
		Harness.NewGame(() => PlayerPrefs.SetInt("tutcomplete", 1));
		TDGame.party.Add(1);
		Assert.Equal("1 0_0 1+14=15 every 4.5", Room(1, false, false));
		Assert.Equal("4 3_0 2+58=60 every 3", Room(4, false, false));
		// The start is capped at 5 and the rate floored at 1 second; stage 12 is the fifth's second pass.
		Assert.Equal("12 4_0 5+175=180 every 1", Room(12, false, false));
		// The tutorial overrides level 12 with its own map and a single enemy.
		Assert.Equal("12 tutorial 1+0=1 every 1", Room(12, true, false));
		// The tutorial room leaves the party as it was.
		Assert.Equal(new int[] { 1 }, TDGame.party.ToArray());
		((TDEventClient)Futile.instance.gameObject.GetComponent(typeof(TDEventClient))).currentEvent = new TDEvent();
		// Guild mode needs a current event. It then overrides both the level and the tutorial,
		// giving level 1 on the arena map.
		Assert.Equal("1 arena 3+0=3 every 5", Room(12, true, true));
		Assert.True(TDGamePage.guildMode);
	}

	[Fact]
	public void StageAndPrestigeWrapAfterTheLastStage()
	{
		// There are seven stages per prestige: stage = (room − 1) mod 7 and prestige = (room − 1)
		// / 7 + 1. For example, room 15 gives 14 mod 7 = 0 and 14 / 7 + 1 = 3.
		int[] rooms = { 1, 7, 8, 14, 15 };
		string[] expected = { "0/1", "6/1", "0/2", "6/2", "0/3" };
		for (int i = 0; i < rooms.Length; i++) {
			TDGame.roomLevel = rooms[i];
			Assert.Equal(expected[i], TDGame.StageNumber() + "/" + TDGame.PrestigeNumber());
		}
	}

	[Fact]
	public void FacingNeverReversesAndFollowersReplayTheTurns()
	{
		Harness.NewGame();
		TDCharacter head = new TDCharacter(TDCharacterType.Hero, 1), tail = new TDCharacter(TDCharacterType.Hero, 2);
		head.prev = tail;
		tail.next = head;
		head.facing = TDCharacterDir.Up;
		tail.SetPosition(0, -32);
		tail.facing = TDCharacterDir.Up;
		// Reversing from Up to Down is ignored, so no turn is recorded.
		head.facing = TDCharacterDir.Down;
		head.facing = TDCharacterDir.Up;
		Assert.Equal(TDCharacterDir.Up, head.facing);
		Assert.Empty(head.turns);

		head.facing = TDCharacterDir.Right;
		// A sideways turn is stored once, so that followers can replay it at the same point.
		Assert.Single(head.turns);
		// Left is the reverse of Right and is ignored.
		head.facing = TDCharacterDir.Left;
		Assert.Equal(TDCharacterDir.Right, head.facing);
		// Eleven steps of 3 add up to 33. The tail, starting 32 below, reaches the turn point
		// after 32 and goes its last 1 to the right.
		for (int i = 0; i < 11; i++) {
			head.Move(3);
			tail.Move(3);
		}
		// The tail passed the turn point by 1 and spends it the new way.
		Assert.Equal(new Vector2(1, 0), tail.GetPosition());
		Assert.Equal(TDCharacterDir.Right, tail.facing);
		// Once the follower has used the turn, it is taken off the leader's list.
		Assert.Empty(head.turns);
		Assert.Equal(32, head.x - tail.x);

		head.curAffect = TDAffectType.Stun;
		head.facing = TDCharacterDir.Up;
		head.Move(3);
		Assert.Equal(TDCharacterDir.Right, head.facing);
		// While stunned, the hero neither turns nor moves, so x stays at 33.
		Assert.Equal(33, head.x);
	}

	[Fact]
	public void ArmorCutsDamageAndTheShieldTakesItAll()
	{
		GameRoomTests.StartRun();
		TDMap map = GameRoomTests.Map();
		TDCharacter hero = new TDCharacter(TDCharacterType.Hero, 1);
		hero.map = map;
		hero.ApplyDamage(20);
		// A hit of 20 leaves 86 of 100.
		Assert.Equal(86, hero.health);
		hero.ApplyDamage(-100);
		// Negative damage heals, but never above 100.
		Assert.Equal(100, hero.health);

		hero.SetShield();
		hero.ApplyDamage(25);
		// A hit of 25 only fades the shield, to half alpha. The next hit of 30 breaks it, and
		// health stays whole throughout.
		Assert.Equal(0.5f, hero.shield.alpha);
		hero.ApplyDamage(30);
		Assert.Null(hero.shield);
		Assert.Equal(100, hero.health);

		// A shielded hero that runs into an enemy loses the shield; the enemy dies.
		TDCharacter enemy = new TDCharacter(TDCharacterType.Enemy, 2);
		enemy.map = map;
		enemy.ApplyDamage(10);
		Assert.Equal(16, enemy.health);
		hero.SetShield();
		hero.TestCharacterCollision(new List<TDCharacter> { enemy }, new List<TDCharacter> { hero });
		Assert.Null(hero.shield);
		Assert.Equal(100, hero.health);
		Assert.False(enemy.isAlive());
		// The kill made by the collision counts toward mobs.
		Assert.Equal(1, TDGame.mobs);
	}

	[Fact]
	public void AnEnemysDeathTakesTheChainBehindItAndTheRestSlowDown()
	{
		GameRoomTests.StartRun();
		TDCharacter front = null;
		TDCharacter[] chain = new TDCharacter[3];
		int[] ids = { 1, 2, 1 };
		// Each new enemy goes behind the one before: its next points forward and the front's prev
		// points back. chain[0] ends up at the head.
		for (int i = 0; i < 3; i++) {
			chain[i] = new TDCharacter(TDCharacterType.Enemy, ids[i]);
			chain[i].map = GameRoomTests.Map();
			chain[i].next = front;
			if (front != null) {
				front.prev = chain[i];
			}
			front = chain[i];
		}
		// Speeds 1.5, 0.4 and 1.5 average 1.13: the chain moves at 1.
		Assert.Equal(1, chain[0].speed);
		int mobs = TDGame.mobs;
		chain[1].ApplyDamage(9999);
		Assert.True(chain[0].isAlive());
		// Killing the middle enemy also kills the one behind it, while the front one lives on.
		// That makes two kills.
		Assert.False(chain[2].isAlive());
		Assert.Equal(mobs + 2, TDGame.mobs);
		// Left alone, the front goblin moves at 2.
		Assert.Equal(2, chain[0].speed);
		TDGamePage.enemySlowTime = 1;
		// With enemySlowTime set, the same enemy reads 0.5.
		Assert.Equal(0.5f, chain[0].speed);
	}

	[Fact]
	public void BulletsFlyAtTheirSpeedAndASplashSharesTheDamage()
	{
		GameRoomTests.StartRun();
		TDMap map = GameRoomTests.Map();
		TDCharacter archer = new TDCharacter(TDCharacterType.Enemy, 2), hero = new TDCharacter(TDCharacterType.Hero, 1);
		archer.map = map;
		hero.SetPosition(0, 40);
		TDBullet arrow = archer.Attack(new List<TDCharacter> { hero });
		// The hero is 40 points away, so the arrow lands on the tenth update. It deals 7 and
		// leaves its container.
		for (int i = 0; i < 9; i++) {
			arrow.Update();
		}
		Assert.Equal(100, hero.health);
		arrow.Update();
		Assert.Equal(93, hero.health);
		Assert.Null(arrow.container);

		// A fireball of 30 bursts on a goblin: it and one within 40 points take 15, a far one none.
		TDCharacter mage = new TDCharacter(TDCharacterType.Hero, 5);
		mage.map = map;
		mage.SetPosition(0, -200);
		TDCharacter[] goblins = new TDCharacter[3];
		float[] xs = { 0, 30, 50 };
		for (int i = 0; i < 3; i++) {
			goblins[i] = new TDCharacter(TDCharacterType.Enemy, 1);
			goblins[i].SetPosition(xs[i], -160);
			map.enemies.Add(goblins[i]);
		}
		// The mage is 40 points below the goblins, so the fireball bursts on the tenth update.
		TDBullet fireball = mage.Attack(new List<TDCharacter> { goblins[0] });
		for (int i = 0; i < 10; i++) {
			fireball.Update();
		}
		Assert.Equal(10, goblins[0].health);
		Assert.Equal(10, goblins[1].health);
		// The goblin at x 50 lies outside the splash and keeps its 25.
		Assert.Equal(25, goblins[2].health);
	}

	[Fact]
	public void AttackCooldownIsShortenedByTheBoostAndMoreByThePowerUp()
	{
		Harness.NewGame(() => PlayerPrefs.SetInt("boost_attack", 1));
		TDCharacter hero = new TDCharacter(TDCharacterType.Hero, 1), enemy = new TDCharacter(TDCharacterType.Enemy, 2);
		// The attack boost makes the cooldown 1/1.25 = 0.8 seconds.
		Assert.Equal(1 / 1.25f, hero.attackCooldown);
		Harness.Run("wait 1");
		Assert.True(hero.CanAttack());
		hero.Attack(new List<TDCharacter> { enemy });
		Assert.Equal(7, enemy.health);
		Assert.False(hero.CanAttack());
		// 0.75 seconds is short of the 0.8-second cooldown, while 0.85 seconds is past it.
		Harness.Run("wait 0.75");
		Assert.False(hero.CanAttack());
		Harness.Run("wait 0.1");
		Assert.True(hero.CanAttack());

		TDGamePage.attackSpeedTime = 5;
		// The power-up shortens the hero's cooldown to 1/3 of a second but leaves the enemy's 1.5
		// seconds unchanged.
		Assert.Equal(1 / 3f, hero.attackCooldown);
		Assert.Equal(1.5f, enemy.attackCooldown);
	}

	[Fact]
	public void WallsStopAStepThatWouldOverlapThemAndTheLeaderTurnsAway()
	{
		GameRoomTests.StartRun();
		TDMap map = GameRoomTests.Map();
		TDCharacter c = new TDCharacter(TDCharacterType.Hero, 1);
		// At y 132 a step up still fits, but at y 133 it would overlap the wall. The same holds at
		// x 76 and 77 for the right-hand wall.
		c.SetPosition(0, 132);
		Assert.True(map.TestMoveCharacter(c, TDCharacterDir.Up));
		c.SetPosition(0, 133);
		Assert.False(map.TestMoveCharacter(c, TDCharacterDir.Up));
		Assert.True(map.TestMoveCharacter(c, TDCharacterDir.Down));
		c.SetPosition(76, 0);
		Assert.True(map.TestMoveCharacter(c, TDCharacterDir.Right));
		c.SetPosition(77, 0);
		Assert.False(map.TestMoveCharacter(c, TDCharacterDir.Right));
		Assert.True(map.TestMoveCharacter(c, TDCharacterDir.Left));

		// Into the top left corner: the turn to the left would meet the side wall, so the leader
		// goes right, and the follower gets only that turn.
		TDCharacter leader = map.playerChar;
		leader.SetPosition(-213, 134);
		Harness.Run("wait 0.02");
		Assert.Equal(TDCharacterDir.Right, leader.facing);
		// In one frame the leader turned right and moved 2, from -213 to -211.
		Assert.Equal(-211, leader.x);
		Assert.Single(leader.turns);
		Assert.Equal(TDCharacterDir.Right, leader.turns[0].dir);
		// The bump is stamped with the current time.
		Assert.Equal(Time.time, leader.lastWallCollision);
	}

	[Fact]
	public void EnemyGroupsComeFromTheSpawnsEveryRateUntilTheTotal()
	{
		GameRoomTests.StartRun();
		// God mode keeps the party alive through about 108 seconds of game time: 90 × 60 frames of
		// 0.02 seconds.
		TDGame.godMode = true;
		TDMap map = GameRoomTests.Map();
		Assert.Single(map.enemies);
		List<TDCharacter> seen = new List<TDCharacter>(map.enemies);
		float last = Time.time;
		for (int frame = 0; frame < 90 * 60; frame++) {
			Harness.Run("wait 0.02");
			List<TDCharacter> group = map.enemies.FindAll(e => !seen.Contains(e));
			if (group.Count == 0) {
				continue;
			}
			// The first interval counts from the room's start, a frame before the test's.
			Assert.InRange(Time.time - last, 4.48f, 4.52f);
			last = Time.time;
			Assert.InRange(group.Count, 1, 3);
			// The first enemy of a group leads it, and each one after follows the one before,
			// charSpacing further along y.
			Assert.Null(group[0].next);
			spawnBox spawn = map.spawns.Find(s => group[0].x >= s.box.x && group[0].x <= s.box.xMax && group[0].y >= s.box.y && group[0].y <= s.box.yMax);
			Assert.NotNull(spawn.directions);
			for (int i = 0; i < group.Count; i++) {
				Assert.Contains(group[i].typeId, spawn.enemyIds);
				Assert.Equal(spawn.directions[0], group[i].facing);
				if (i > 0) {
					Assert.Same(group[i - 1], group[i].next);
					Assert.Equal(group[i - 1].y + TDCharacter.charSpacing, group[i].y);
				}
			}
			seen.AddRange(group);
		}
		// Level 1 holds 15 enemies in all: the one present at the start plus 14 spawned.
		Assert.Equal(15, seen.Count);
	}

	[Fact]
	public void GemValueFollowsTheGemUpgradesAndPooledLootIsReused()
	{
		Harness.NewGame();
		FContainer room = new FContainer();
		TDLoot gem = TDGamePage.GetCachedGem();
		Assert.Equal(TDLootType.Gem10, gem.type);
		Assert.Equal(10, gem.num);
		// The same gem keeps coming back until it is added to a container, and then a new one is
		// made.
		Assert.Same(gem, TDGamePage.GetCachedGem());
		room.AddChild(gem);
		Assert.NotSame(gem, TDGamePage.GetCachedGem());
		// Setting the gem upgrades back to 0 lowers a gem's value: 10, then 5, then 1.
		TDGame.SetUpgradeLevel("3gem_1", 0);
		Assert.Equal(5, TDGamePage.GetCachedGem().num);
		TDGame.SetUpgradeLevel("2gem_1", 0);
		Assert.Equal(1, TDGamePage.GetCachedGem().num);

		// A ghost on the map stays as it is; off the map another hero's ghost replaces it.
		TDLoot ghost = TDGamePage.GetCachedLoot(TDLootType.PupGhost, 3);
		room.AddChild(ghost);
		// A ghost already in the room is returned as it is, still holding 3 even though 4 was
		// asked for.
		Assert.Same(ghost, TDGamePage.GetCachedLoot(TDLootType.PupGhost, 4));
		room.RemoveChild(ghost);
		Assert.Equal(4, TDGamePage.GetCachedLoot(TDLootType.PupGhost, 4).num);
	}

	[Fact]
	public void HeroLevelCountsTheXpThresholdsAndPicksTheLevelsStats()
	{
		Harness.NewGame();
		// The thresholds are cumulative: 499 XP is level 0, 500 is level 1, 5500 is level 2, and
		// 105500 is level 3.
		TDGame.AddXPForHero(5, 499);
		Assert.Equal(0, TDGame.LevelForHero(5));
		TDGame.AddXPForHero(5, 1);
		Assert.Equal(1, TDGame.LevelForHero(5));
		TDGame.AddXPForHero(5, 5000);
		Assert.Equal(2, TDGame.LevelForHero(5));
		TDGame.AddXPForHero(5, 100000);
		Assert.Equal(3, TDGame.LevelForHero(5));

		TDGame.UpgradeHeroToLevel(1, 2);
		TDCharacter hero = new TDCharacter(TDCharacterType.Hero, 1);
		// At level 2, hero 1 gets armor 4 and attack damage 26.
		Assert.Equal(4, hero.armor);
		Assert.Equal(26, hero.attackDamage);
	}

	[Fact]
	public void ContinueIsOfferedOnlyWhileTheTokensReachItsPrice()
	{
		// The first game has 3 tokens and can pay for the continue. The second has 2, so the offer
		// is not shown.
		foreach (int crystals in new int[] { 3, 2 }) {
			Harness.NewGame(() => {
				PlayerPrefs.SetInt("tutcomplete", 1);
				PlayerPrefs.SetInt("crystals", crystals);
				PlayerPrefs.SetString("progress", "1:1:0:0:2");
			});
			Harness.Run("key Return");
			Harness.Run("wait 3.2");
			GameRoomTests.Map().playerChar.ApplyDamage(9999);
			Harness.Run("wait 0.02");
			Assert.Equal("Your leader has fallen!" + (crystals == 3 ? "\n\nContinue for 3 tokens?" : ""), Harness.DialogText());
		}
		Harness.Run("key RightArrow");
		// Declining leads back to the party select and spends no tokens.
		Harness.Run("key Return");
		Assert.Equal(TDPageType.PartySelect, TDGame.instance._currentPageType);
		Assert.Equal(2, TDGame.crystals);
	}
}
