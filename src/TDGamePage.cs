/*
 * Runs one room of play. The constructor reads the map name and enemy counts from the page args.
 * Start builds the TDMap, chains the party from the map's start and spawns the starting enemy
 * groups. After that, Update drives each frame while the game is neither paused nor over: it ticks
 * power-up timers, reads arrow keys, moves and collides both sides, runs bullets, loot and range
 * boxes, prunes dead enemies, spawns timed groups and checks for a dead leader or a cleared room.
 * The static fields are shared with other classes and are reset in Start. Pause and game over show
 * TDDialogQueue dialogs whose handlers move on to the next page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The room: the party runs through a TDMap, turned by arrow keys or swipes, while enemy groups
/// come in from the map's spawns. It ends with the room cleared or the leader dead.
/// </summary>
public class TDGamePage : TDPage, FSingleTouchableInterface {
	/// <summary>
	/// Set by the constructor, so it points at the game page built most recently.
	/// </summary>
	public static TDGamePage instance;
	public static bool paused = false;
	/// <summary>
	/// Set by GameOver and cleared by Start. While it is true, Update, the pause button and touch
	/// input all do nothing.
	/// </summary>
	public static bool _gameOver = false;
	/// <summary>
	/// True when the page args hold a "guildmode" key. It is passed on to the next page, and at the
	/// end of a run it decides between sending the score to TDEventClient and deleting the saved
	/// "progress".
	/// </summary>
	public static bool guildMode = false;

	// Power-up timers, in seconds left.
	public static float attackSpeedTime = 0;
	public static float coinMagnetTime = 0;
	public static float enemySlowTime = 0;

	/// <summary>
	/// GameOver shows whatever this holds when the leader dies. Start puts back the default line
	/// for each room.
	/// </summary>
	public static string deathMessage = string.Empty;
	// Indexed by enemy typeId - 1.
	public static string[] deathByEnemyCollisionMsgs = new string[] {
		"You ran head first into a Goblin!",
		"You ran into a Skeleton Archer and shattered!",
		"You charged straight into a Knight's shield!",
		"You ran into a Healer. Not very healthy!",
		"You ran into a Spider's web!",
		"You flew into a Bat!",
		"You ran into an Ogre. Bad idea!",
		"You ran into a Dark Mage!",
	};
	public static string[] deathByEnemyAttackMsgs = new string[] {
		"A Goblin stabbed you!",
		"A Skeleton Archer shot you down!",
		"A Knight cut you down!",
		"A Healer's staff knocked you out!",
		"A Spider bit you!",
		"A Bat drained you!",
		"An Ogre smashed you flat!",
		"A Dark Mage blew you up!",
	};
	public static string[] deathByHeroCollisionMsgs = new string[] {
		"You ran into your own party!",
		"Watch where you're going! You hit your own hero.",
		"Friendly fire! Don't run into your party.",
	};

	/// <summary>
	/// Pool of gems. An entry whose container is null is off the map and free for GetCachedGem to
	/// hand out again. Each gem keeps the worth it was made with, so a changed gem upgrade only
	/// shows in new gems after ClearGemCache.
	/// </summary>
	private static List<TDLoot> _gemCache = new List<TDLoot>();
	/// <summary>
	/// Holds at most one item per loot type, replaced only as GetCachedLoot allows.
	/// </summary>
	private static Dictionary<TDLootType, TDLoot> _lootCache = new Dictionary<TDLootType, TDLoot>();

	/// <summary>
	/// Enemies for the whole room: startmobs plus mobstospawn. For example, 4 and 10 give 14. Once
	/// _spawnedMobs reaches it, no more groups come.
	/// </summary>
	public int _totalMobs;
	private int _startMobs;
	/// <summary>
	/// Counts every enemy added so far, dead or alive. SpawnGroup never lets it pass _totalMobs.
	/// </summary>
	private int _spawnedMobs;
	/// <summary>
	/// Seconds of Time.time between timed groups.
	/// </summary>
	private float _spawnRate;
	private float _nextSpawnTime;
	/// <summary>
	/// TDGame.mobs as last seen. The difference each frame is the number of new kills.
	/// </summary>
	private int _lastMobs;
	private string _mapName;

	private TDMap _map;
	private List<TDBullet> _bullets = new List<TDBullet>();
	private List<TDRangeBox> _rangeBoxes = new List<TDRangeBox>();
	private TDScoreLabel _scoreLbl;
	private TDGemLabel _gemLbl;
	private TDButton _pauseButton;
	private Vector2 _touchStart;

	public TDGamePage(Dictionary<string, object> args) : base(args) {
		TDGame.Log("TDGamePage()");
		instance = this;
		guildMode = args.ContainsKey("guildmode");
		_mapName = args["map"].ToString();
		// All four args must be present and must parse. Otherwise the constructor throws.
		_startMobs = int.Parse(args["startmobs"].ToString());
		_totalMobs = _startMobs + int.Parse(args["mobstospawn"].ToString());
		_spawnRate = float.Parse(args["mobspawnrate"].ToString());
	}

	public static void ClearGemCache() {
		_gemCache.Clear();
	}

	/// <summary>
	/// A gem that is not on a map, worth 10 with "3gem_1" bought, 5 with "2gem_1", else 1.
	/// </summary>
	public static TDLoot GetCachedGem() {
		// Hands back the first pooled gem that is not in any container.
		for (int i = 0; i < _gemCache.Count; i++) {
			if (_gemCache[i].container == null) {
				return _gemCache[i];
			}
		}
		// The highest bought gem upgrade sets the worth of a new gem.
		TDLoot gem;
		if (TDGame.GetUpgradeLevel("3gem_1") > 0) {
			gem = new TDLoot(TDLootType.Gem10, 10);
		} else if (TDGame.GetUpgradeLevel("2gem_1") > 0) {
			gem = new TDLoot(TDLootType.Gem5, 5);
		} else {
			gem = new TDLoot(TDLootType.Gem1, 1);
		}
		_gemCache.Add(gem);
		return gem;
	}

	/// <summary>
	/// The one cached item of a type, which may already lie on the map; a ghost of another hero
	/// replaces it when it is not on the map.
	/// </summary>
	public static TDLoot GetCachedLoot(TDLootType type, int num) {
		TDLoot loot;
		// A new item is made when none is cached, or when the cached one has another num and is
		// off the map. For example, a ghost cached for hero 2 that still lies on the map is
		// returned even when hero 3 is asked for. Once that ghost is picked up, a request for hero
		// 3 makes a new one.
		if (!_lootCache.TryGetValue(type, out loot) || (loot.num != num && loot.container == null)) {
			loot = new TDLoot(type, num);
			_lootCache[type] = loot;
		}
		return loot;
	}

	public override void Start() {
		TDGame.Log("TDGamePage.Start() map:" + _mapName);
		// These statics outlive a room, so each room starts from cleared flags, normal time scale
		// and no power-ups.
		paused = _gameOver = false;
		Time.timeScale = 1;
		attackSpeedTime = coinMagnetTime = enemySlowTime = 0;
		deathMessage = "Your leader has fallen!";
		NBReplayManager.StartRecording();

		// A tutorial run always uses just the first unlocked hero.
		if (TDGame.tutorial) {
			TDGame.party.Clear();
			TDGame.party.Add(TDGame.unlockedCharList[0]);
		}

		_map = new TDMap(_mapName);
		AddChild(_map);

		// Each hero is chained behind the one added before it, so only the first takes the map's
		// start position and direction.
		TDCharacter tail = null;
		for (int i = 0; i < TDGame.party.Count; i++) {
			tail = AddCharacter(TDCharacterType.Hero, TDGame.party[i], tail, _map.start.x, _map.start.y, _map.start.dir);
		}
		// The first hero added leads, and only the leader picks up loot and obeys input.
		_map.playerChar = _map.heroes[0];
		if (TDGame.GetBoostsLeft("boost_shield") > 0) {
			_map.playerChar.SetShield();
		}

		// SpawnGroup never adds more than the number asked for, so this stops exactly at
		// _startMobs. For example, 5 may come as groups of 3 and 2. With 0 starting enemies,
		// nothing spawns here.
		while (_spawnedMobs < _startMobs) {
			SpawnGroup(_startMobs - _spawnedMobs);
		}
		// The first timed group comes one spawn interval after the room starts.
		_nextSpawnTime = Time.time + _spawnRate;

		// Taking the current kill count as the baseline keeps kills from earlier rooms from giving
		// XP here.
		_lastMobs = TDGame.mobs;
		_scoreLbl = new TDScoreLabel(TDGame.mobs);
		AddChild(_scoreLbl);
		_gemLbl = new TDGemLabel(TDGame.runGems);
		AddChild(_gemLbl);

		_pauseButton = new TDButton("button_pause");
		_pauseButton.SignalRelease += HandlePauseButton;
		AddChild(_pauseButton);

		DoLayout();
	}

	/// <summary>
	/// Pause button in the top-left corner, 8 points in. Score and gem labels sit at the top right
	/// with the gems below the score. Update calls this every frame because the label widths change
	/// with their numbers.
	/// </summary>
	void DoLayout() {
		_pauseButton.x = -Futile.screen.halfWidth + 8f + _pauseButton.width / 2f;
		_pauseButton.y = Futile.screen.halfHeight - 8f - _pauseButton.height / 2f;
		_scoreLbl.x = Futile.screen.halfWidth - _scoreLbl.width - 16f;
		_scoreLbl.y = Futile.screen.halfHeight - 4f;
		_gemLbl.x = Futile.screen.halfWidth - _gemLbl.width - 16f;
		_gemLbl.y = _scoreLbl.y - _scoreLbl.height - 4f;
	}

	/// <summary>
	/// Puts a character in the room: behind front in its chain, or at x, y facing dir when it leads.
	/// </summary>
	private TDCharacter AddCharacter(TDCharacterType type, int typeId, TDCharacter front, float x, float y, TDCharacterDir dir) {
		TDCharacter c = new TDCharacter(type, typeId);
		c.map = _map;
		// A follower takes its front's facing and stands one charSpacing behind it. For example, a
		// front at x 100 facing Right puts the follower at x 100 - charSpacing with the same y.
		// The given x, y and dir are then ignored.
		if (front != null) {
			dir = front.facing;
			x = front.x - (dir == TDCharacterDir.Right ? TDCharacter.charSpacing : (dir == TDCharacterDir.Left ? -TDCharacter.charSpacing : 0));
			y = front.y - (dir == TDCharacterDir.Up ? TDCharacter.charSpacing : (dir == TDCharacterDir.Down ? -TDCharacter.charSpacing : 0));
			front.prev = c;
			c.next = front;
		}
		c.SetPosition(x, y);
		c.facing = dir;
		c.FadeIn();
		_map.charCont.AddChild(c);
		// The swiftness boost gives each hero a quarter more speed.
		if (type == TDCharacterType.Hero) {
			if (TDGame.GetBoostsLeft("boost_swiftness") > 0) {
				c._heroSpeed *= 1.25f;
			}
			// At the end of the run, HandleGameOverDialog raises the best score of every hero
			// recorded here.
			TDGame.usedHeroes[typeId] = true;
			_map.heroes.Add(c);
		} else {
			_map.enemies.Add(c);
		}
		// Every character gets a range box. Update drops the box once it turns invisible.
		TDRangeBox box = new TDRangeBox(c);
		_map.rangeCont.AddChild(box);
		_rangeBoxes.Add(box);
		return c;
	}

	/// <summary>
	/// One enemy group of 1 to 3 (at most max) from a random spawn, each of a random id of that spawn.
	/// </summary>
	private void SpawnGroup(int max) {
		spawnBox spawn = _map.spawns[UnityEngine.Random.Range(0, _map.spawns.Count)];
		TDCharacterDir dir = spawn.directions[UnityEngine.Random.Range(0, spawn.directions.Count)];
		// Integer Random.Range excludes its upper bound, so the + 1 lets the offset reach the
		// box's full width. For example, a width of 32 gives 0 to 32.
		float x = spawn.box.x + UnityEngine.Random.Range(0, (int)spawn.box.width + 1);
		float y = spawn.box.y + UnityEngine.Random.Range(0, (int)spawn.box.height + 1);
		// Random.Range(1, 4) gives 1 to 3, capped by max. For example, with max 2 a group has 1 or
		// 2 members.
		int size = Mathf.Min(UnityEngine.Random.Range(1, 4), max);
		TDCharacter front = null;
		for (int i = 0; i < size; i++) {
			// Every member gets its own random id from the spawn's list. Members after the first
			// are placed behind the previous one.
			front = AddCharacter(TDCharacterType.Enemy, spawn.enemyIds[UnityEngine.Random.Range(0, spawn.enemyIds.Count)], front, x, y, dir);
		}
		_spawnedMobs += size;
	}

	public bool AllMobsDead() {
		// Enemies still due to spawn count as alive, so a room can't clear early between waves.
		if (_spawnedMobs < _totalMobs) {
			return false;
		}
		for (int i = 0; i < _map.enemies.Count; i++) {
			if (_map.enemies[i].isAlive()) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Blows up around the character: every enemy within 96 points takes 50 per bomb level.
	/// </summary>
	public void SpawnExplosion(TDCharacter c) {
		TDAnim boom = new TDAnim("explosion_");
		boom.SetPosition(c.x, c.y);
		_map.floorLayer.fxTopCont.AddChild(boom);
		boom.Play();
		NBSoundManager.PlaySound("explosion");
		// The bomb upgrade level scales the damage: level 2 deals 100, and level 0 deals none.
		float damage = 50 * TDGame.GetUpgradeLevel("powerup_bomb");
		for (int i = 0; i < _map.enemies.Count; i++) {
			TDCharacter e = _map.enemies[i];
			// Compares squared distances so no square root is needed: 96 * 96 = 9216.
			if ((e.x - c.x) * (e.x - c.x) + (e.y - c.y) * (e.y - c.y) < 96 * 96) {
				e.ApplyDamage(damage);
			}
		}
	}

	public override void Update() {
		if (paused || _gameOver) {
			return;
		}
		TDCharacter leader = _map.playerChar;

		// The timers count down in scaled time and may end slightly below zero. Only their being
		// above zero matters.
		if (attackSpeedTime > 0) { attackSpeedTime -= Time.deltaTime; }
		if (coinMagnetTime > 0) { coinMagnetTime -= Time.deltaTime; }
		if (enemySlowTime > 0) { enemySlowTime -= Time.deltaTime; }

		// Input is ignored while a dialog shows. Only one key counts per frame, in the order
		// listed.
		if (TDDialogQueue.currentDialog() == null) {
			if (Input.GetKeyDown(KeyCode.UpArrow)) {
				leader.facing = TDCharacterDir.Up;
			} else if (Input.GetKeyDown(KeyCode.DownArrow)) {
				leader.facing = TDCharacterDir.Down;
			} else if (Input.GetKeyDown(KeyCode.LeftArrow)) {
				leader.facing = TDCharacterDir.Left;
			} else if (Input.GetKeyDown(KeyCode.RightArrow)) {
				leader.facing = TDCharacterDir.Right;
			} else if (NBUtils.backSelected()) {
				HandlePauseButton(null);
				// Returns at once so nothing in the room moves in the frame the pause starts.
				return;
			}
		}

		MoveCharacters(_map.heroes);
		MoveCharacters(_map.enemies);

		// A hero's test hurts both sides, so enemies need none of their own.
		for (int i = 0; i < _map.heroes.Count; i++) {
			_map.heroes[i].TestCharacterCollision(_map.enemies, _map.heroes);
		}
		// Heroes attack enemies and enemies attack heroes, each with their own side passed as
		// allies.
		TestAttacks(_map.heroes, _map.enemies);
		TestAttacks(_map.enemies, _map.heroes);

		// Walks backwards so RemoveAt doesn't skip the next bullet. A bullet is done once it has
		// left its container.
		for (int i = _bullets.Count - 1; i >= 0; i--) {
			_bullets[i].Update();
			if (_bullets[i].container == null) {
				_bullets.RemoveAt(i);
			}
		}

		// Only the leader collects loot.
		TDLoot loot = leader.TestLootCollision(_map.lootCont);
		if (loot != null) {
			CollectLoot(loot);
		}

		for (int i = _rangeBoxes.Count - 1; i >= 0; i--) {
			_rangeBoxes[i].Update();
			if (!_rangeBoxes[i].isVisible) {
				_rangeBoxes[i].RemoveFromContainer();
				_rangeBoxes.RemoveAt(i);
			}
		}
		// Dead enemies leave the list only here, after this frame's moves, collisions and attacks.
		// This page never removes heroes.
		for (int i = _map.enemies.Count - 1; i >= 0; i--) {
			if (!_map.enemies[i].isAlive()) {
				_map.enemies.RemoveAt(i);
			}
		}

		// Each kill is worth one XP to the leader.
		if (TDGame.mobs != _lastMobs) {
			// Kills in the frame the leader dies give no XP, but _lastMobs still moves on. For
			// example, going from 10 to 13 kills gives the living leader 3 XP.
			if (leader.isAlive()) {
				TDGame.AddXPForHero(leader.typeId, TDGame.mobs - _lastMobs);
			}
			_lastMobs = TDGame.mobs;
		}
		_scoreLbl.SetScore(TDGame.mobs);
		_gemLbl.SetScore(TDGame.runGems);
		// Layout is redone every frame because the labels' widths follow their numbers.
		DoLayout();

		// A tip shows while the leader is in its box, until the leader takes the turn it asks for.
		for (int i = 0; i < _map.tips.Count; i++) {
			collisionBox tip = _map.tips[i];
			// A tip with swipe None shows for as long as the leader stands in its box.
			_map.tipSprites[i].isVisible = tip.box.Contains(new Vector2(leader.x, leader.y)) && (tip.swipe == TDCharacterDir.None || leader.facing != tip.swipe);
		}

		// With a rate of 3, a new group comes every 3 seconds until all enemies have spawned.
		// Pausing sets timeScale to 0, which also stops Time.time.
		if (_spawnedMobs < _totalMobs && Time.time >= _nextSpawnTime) {
			SpawnGroup(_totalMobs - _spawnedMobs);
			_nextSpawnTime = Time.time + _spawnRate;
		}

		// A dead leader ends the run before any clear check. Clearing needs every enemy spawned
		// and dead and no loot left lying in the room.
		if (!leader.isAlive()) {
			GameOver();
		} else if (AllMobsDead() && _map.lootCont.GetChildCount() == 0) {
			RoomCleared();
		}
	}

	/// <summary>
	/// A chain's leader that would run into a wall turns first; every character then moves by its
	/// leader's speed. Dead enemies are skipped; dead heroes stay as links of their chain.
	/// </summary>
	private void MoveCharacters(List<TDCharacter> chars) {
		for (int i = 0; i < chars.Count; i++) {
			TDCharacter c = chars[i];
			if (c.type == TDCharacterType.Enemy && !c.isAlive()) {
				continue;
			}
			// Only a chain's head tests the wall. Moving everyone by the head's speed keeps the
			// spacing of the chain.
			if (c == c.leader && !_map.TestMoveCharacter(c, c.facing)) {
				WallTurn(c);
			}
			c.Move(c.leader.speed);
			c.Animate();
		}
	}

	private void WallTurn(TDCharacter c) {
		TDCharacterDir from = c.facing;
		c.CollisionTurn();
		c.lastWallCollision = Time.time;
		TDCharacterDir to = c.facing;
		// The reverse happens only when CollisionTurn actually changed direction and the new way
		// is walled too.
		if (to != from && !_map.TestMoveCharacter(c, to)) {
			// In a corner the leader takes the other side instead of turning back over its chain.
			if (c.prev != null) {
				c.turns.RemoveAt(c.turns.Count - 1);
			}
			c.testFacing = from;
			// Faces opposite to the blocked turn. For example, if CollisionTurn picked Up and Up
			// is walled, the leader goes Down. testFacing keeps the direction it had before.
			c.facing = to == TDCharacterDir.Up ? TDCharacterDir.Down : (to == TDCharacterDir.Down ? TDCharacterDir.Up : (to == TDCharacterDir.Left ? TDCharacterDir.Right : TDCharacterDir.Left));
		}
	}

	private void TestAttacks(List<TDCharacter> chars, List<TDCharacter> opponents) {
		for (int i = 0; i < chars.Count; i++) {
			TDCharacter c = chars[i];
			if (c.CanAttack()) {
				TDBullet bullet = c.TestAttack(opponents, chars);
				// The Contains check stops a bullet that TestAttack returns again from being
				// listed, and so updated, twice.
				if (bullet != null && !_bullets.Contains(bullet)) {
					_bullets.Add(bullet);
				}
			}
		}
	}

	/// <summary>
	/// Power-ups act by the level of their shop item.
	/// </summary>
	private void CollectLoot(TDLoot loot) {
		TDCharacter leader = _map.playerChar;
		switch (loot.type) {
		case TDLootType.Gem1:
		case TDLootType.Gem5:
		case TDLootType.Gem10:
			TDGame.gems += loot.num;
			TDGame.runGems += loot.num;
			// Negative damage heals: each gem pickup gives the leader 2 health.
			leader.ApplyDamage(-2);
			NBSoundManager.PlaySound("coin_pickup1");
			// Returns here so gems and crystals play only their own sound, not the power-up sound.
			return;
		case TDLootType.Crystal:
			TDGame.crystals++;
			NBSoundManager.PlaySound("crystal_pickup");
			return;
		case TDLootType.PupChest:
			// Scatters 5 gems per level of the loot upgrade, each within 24 points of the chest.
			// For example, level 2 gives 10 gems.
			for (int i = 0; i < 5 * TDGame.GetUpgradeLevel("powerup_loot"); i++) {
				TDLoot gem = GetCachedGem();
				gem.SetPosition(loot.x + UnityEngine.Random.Range(-24, 25), loot.y + UnityEngine.Random.Range(-24, 25));
				_map.AddLoot(gem);
			}
			break;
		case TDLootType.PupHealth:
			for (int i = 0; i < _map.heroes.Count; i++) {
				// Heals every hero in the list by 25 per level of the health upgrade.
				_map.heroes[i].ApplyDamage(-25 * TDGame.GetUpgradeLevel("powerup_health"));
			}
			break;
		case TDLootType.PupAttack:
			// Each timed power-up lasts 5 seconds per level of its upgrade. Level 0 gives nothing.
			attackSpeedTime = 5 * TDGame.GetUpgradeLevel("powerup_attack");
			break;
		case TDLootType.PupMagnet:
			coinMagnetTime = 5 * TDGame.GetUpgradeLevel("powerup_magnet");
			break;
		case TDLootType.PupFreeze:
			enemySlowTime = 5 * TDGame.GetUpgradeLevel("powerup_blizzard");
			break;
		case TDLootType.PupBomb:
			SpawnExplosion(leader);
			break;
		case TDLootType.PupShield:
			leader.SetShield();
			break;
		case TDLootType.PupGhost:
			// The ghost's num is a hero id. That hero joins the party and the tail of the chain,
			// so the 0, 0 and None given here are not used.
			TDGame.party.Add(loot.num);
			AddCharacter(TDCharacterType.Hero, loot.num, _map.heroes[_map.heroes.Count - 1], 0, 0, TDCharacterDir.None);
			break;
		}
		NBSoundManager.PlaySound("powerup_pickup");
	}

	private void RoomCleared() {
		Dictionary<string, object> args = new Dictionary<string, object>();
		if (TDGame.tutorial) {
			// Finishing the tutorial records it as complete and starts a fresh run at party
			// selection.
			PlayerPrefs.SetInt("tutcomplete", 1);
			TDGame.tutorial = false;
			TDGame.instance.ResetGameVars();
			TDGame.instance.GoToPage(TDPageType.PartySelect, args);
			return;
		}
		// Unlocking heroes happens only in normal runs and only once per hero.
		if (!guildMode && TDGame.heroUnlockedAtStage.ContainsKey(TDGame.roomLevel)) {
			int heroId = TDGame.heroUnlockedAtStage[TDGame.roomLevel];
			if (!TDGame.unlockedChars.ContainsKey(heroId)) {
				TDGame.unlockedChars[heroId] = true;
				TDGame.unlockedCharList.Add(heroId);
				NBSoundManager.PlaySound("hero_unlock");
			}
		}
		// The room level advances before the result page shows.
		TDGame.roomLevel++;
		if (guildMode) { args["guildmode"] = 1; }
		TDGame.instance.GoToPage(TDPageType.ResultPage, args);
	}

	private void GameOver() {
		_gameOver = true;
		NBSoundManager.PlaySound("game_over");
		// Each continue costs one more token than the last: 1, then 2, then 3.
		int price = 1 + TDGame.runRetrys;
		bool canContinue = TDGame.crystals >= price;
		TDDialog dlg = new TDDialog(deathMessage + (canContinue ? "\n\nContinue for " + price + " token" + (price > 1 ? "s" : "") + "?" : string.Empty),
			canContinue ? "End Run,Continue" : "End Run", false);
		dlg.SignalSelection += HandleGameOverDialog;
		TDDialogQueue.addDialog(dlg);
	}

	void HandleGameOverDialog(TDDialog dlg) {
		Dictionary<string, object> args = new Dictionary<string, object>();
		if (guildMode) { args["guildmode"] = 1; }
		if (dlg.buttonIdx == 1) {
			// Pays the same price GameOver showed, since runRetrys has not changed since then.
			TDGame.crystals -= 1 + TDGame.runRetrys;
			TDGame.runRetrys++;
			NBSoundManager.PlaySound("crystal_pickup");
			// Heroes lost as ghosts come back into the party without duplicates. The run goes on
			// from the result page.
			for (int i = 0; i < TDGame.partyGhosts.Count; i++) {
				if (!TDGame.party.Contains(TDGame.partyGhosts[i])) {
					TDGame.party.Add(TDGame.partyGhosts[i]);
				}
			}
			TDGame.partyGhosts.Clear();
			TDGame.instance.GoToPage(TDPageType.ResultPage, args);
			return;
		}
		// The run ends: heroScores are indexed by typeId - 1.
		foreach (int heroId in TDGame.usedHeroes.Keys) {
			// Every hero used in the run keeps its best kill count.
			if (TDGame.heroScores[heroId - 1] < TDGame.mobs) {
				TDGame.heroScores[heroId - 1] = TDGame.mobs;
			}
		}
		if (TDGame.runGems > TDGame.bestRunGems) {
			TDGame.bestRunGems = TDGame.runGems;
		}
		// Boosts last only for one run.
		TDGame.SetBoostsLeft("boost_vitality", 0);
		TDGame.SetBoostsLeft("boost_swiftness", 0);
		TDGame.SetBoostsLeft("boost_shield", 0);
		TDGame.SetBoostsLeft("boost_attack", 0);
		if (guildMode) {
			// Fetches the component on Futile's game object. sendScore itself decides whether
			// anything is sent.
			TDEventClient ec = (TDEventClient)Futile.instance.gameObject.GetComponent(typeof(TDEventClient));
			ec.sendScore(TDGame.mobs);
		} else {
			// An arena run saves no progress, so only a normal run's save is deleted.
			PlayerPrefs.DeleteKey("progress");
		}
		TDGame.instance.ResetGameVars();
		TDGame.instance.GoToPage(TDPageType.PartySelect, args);
	}

	public void HandlePauseButton(TDButton button) {
		if (paused || _gameOver) {
			return;
		}
		paused = true;
		// A timeScale of 0 stops Time.time and Time.deltaTime until the pause dialog is answered.
		Time.timeScale = 0;
		TDDialog dlg = new TDDialog("Paused", "Resume,Quit", false);
		dlg.SignalSelection += HandlePauseDialog;
		TDDialogQueue.addDialog(dlg);
	}

	void HandlePauseDialog(TDDialog dlg) {
		paused = false;
		Time.timeScale = 1;
		if (dlg.buttonIdx == 1) {
			// The saved "progress" stays for the next start; the run in memory ends here.
			TDGame.instance.ResetGameVars();
			TDGame.instance.GoToPage(TDPageType.MainMenu, new Dictionary<string, object>());
		}
	}

	#region FSingleTouchableInterface
	public bool HandleSingleTouchBegan(FTouch touch) {
		// Refusing the touch while paused, over or under a dialog means no swipe starts.
		if (paused || _gameOver || TDDialogQueue.currentDialog() != null) {
			return false;
		}
		_touchStart = touch.position;
		return true;
	}

	public void HandleSingleTouchMoved(FTouch touch) {
	}

	// The longer axis of the move gives the swipe, once past 10 points.
	public void HandleSingleTouchEnded(FTouch touch) {
		float dX = touch.position.x - _touchStart.x;
		float dY = touch.position.y - _touchStart.y;
		// Moves under 10 points on both axes are taps and are ignored. For example, (30, -12)
		// turns Right because |30| > |12|. A tie on the two axes goes vertical.
		if (paused || _gameOver || (Mathf.Abs(dX) < 10 && Mathf.Abs(dY) < 10)) {
			return;
		}
		if (Mathf.Abs(dX) > Mathf.Abs(dY)) {
			_map.playerChar.facing = dX > 0 ? TDCharacterDir.Right : TDCharacterDir.Left;
		} else {
			_map.playerChar.facing = dY > 0 ? TDCharacterDir.Up : TDCharacterDir.Down;
		}
	}

	public void HandleSingleTouchCanceled(FTouch touch) {
	}
	#endregion

	public override void HandleAddedToStage() {
		// Registered while the page is on stage and removed again in HandleRemovedFromStage, so a
		// page that has left gets no touches.
		Futile.touchManager.AddSingleTouchTarget(this);
		base.HandleAddedToStage();
	}

	public override void HandleRemovedFromStage() {
		Futile.touchManager.RemoveSingleTouchTarget(this);
		// Pooled loot left in the room goes back to the caches.
		_map.lootCont.RemoveAllChildren();
		base.HandleRemovedFromStage();
	}
}
