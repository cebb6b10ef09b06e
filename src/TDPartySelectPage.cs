/*
 * Builds a hero-selection screen on Futile display objects and lets the player browse heroes, buy
 * star upgrades and start a run. Start creates every sprite, label and button once, and DoLayout
 * then positions and refreshes them from _selectIndex and the screen orientation. DoLayout runs
 * again after each resize, orientation change, hero switch or purchase. While the page is on
 * stage, HandleUpdate is attached to Futile's update signal and polls keyboard and gamepad input.
 * That input moves a highlight across rows of buttons and passes select to the same handlers that
 * touch releases use. Purchases and confirmations go through TDDialogQueue, and their callbacks
 * read _selectIndex again when they fire.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TDPartySelectPage : TDPage
{
	/// <summary>
	/// Small hero icons shown in a row above the current hero; one entry per hero, in the same
	/// order as _heroes.
	/// </summary>
	private List<FSprite> _tinyheroes  = new List<FSprite>();
	/// <summary>
	/// Full-size animated hero characters, indexed in step with _statues and _tinyheroes.
	/// </summary>
	private List<TDCharacter> _heroes;
	/// <summary>
	/// Greyscale statues shown in place of the animated hero when that hero is still locked.
	/// </summary>
	private List<FSprite> _statues;
	
	/// <summary>
	/// Index into _heroes of the hero in focus; it wraps in both directions and is saved to
	/// TDGame.lastCharIndex by DoLayout outside guild mode.
	/// </summary>
	private int _selectIndex;
	/// <summary>
	/// Frame counter for HandleUpdate; even values trigger the hero animation step and the currency
	/// label refresh.
	/// </summary>
	private int _animateFrame;
	
	TDButton _buyStarButton;
	FSprite _selectFrame;
	FSprite _boostPartyFrame;
	FSprite _boostVitalFrame;
	FSprite _boostSwiftFrame;
	FSprite _boostShieldFrame;
	FSprite _boostAttackFrame;
	
	
	private FSprite _bg;
	/// <summary>
	/// Pixel width of one flame frame, used both to count the flame strips and to space them in
	/// DoLayout.
	/// </summary>
	int flameWidth;
	private List<TDAnim> _flames = new List<TDAnim>();
	private FSprite _tlCorner, _trCorner, _blCorner, _brCorner;
	private TDButton _backButton, _playButton, _prevButton, _nextButton, _unlockButton;
	private TDButton _heroTip = null;
	private TDButton _infoButton;
	FLabel _heroName, _boostsTitle;
	FLabel _unlockLbl;
	TDScoreLabel _heroScore;
	FSprite _heroProgBg;
	FWipeSprite _heroProgFill;
	FSprite _heroStars;
	FLabel _pageNum;
	TDGemLabel _gemLabel;
	TDGemLabel _unlockCost;
	TDCrystalLabel _crystalLabel;
	FLabel _unlockLvlLbl;
	
	TDButton _boostParty, _boostVital,_boostSwift,_boostShield,_boostAttack;
	/// <summary>
	/// Number of the five boosts that still had charges left when the page started;
	/// HandleBoostButton compares it against the limit of 3.
	/// </summary>
	int boostsActive = 0;
	
	public static float nextAnalogTime = 0.0f;
	public static float curAnalogDT = 0.5f;
	
	private TweenChain _chainNext, _chainPrev, chainBtn;
	
	/// <summary>
	/// Latch for directional input: a move clears it, and it is set again only once
	/// NBUtils.axisCenter reports the stick or keys as centred, so a held direction moves one step.
	/// </summary>
	private bool _acceptKeyMovement = true;
	
	/// <summary>
	/// Buttons reachable by keyboard or gamepad; _btnSelIdx is an index into this list and every
	/// focus change first dims all of them to 0.5 alpha.
	/// </summary>
	private List<TDButton> _buttons = new List<TDButton>();
    private bool guildMode = false;
	/// <summary>
	/// Row of the keyboard focus: 0 is back and play, 1 is the prev and next carousel, 2 is unlock
	/// or buy star, and 3 is the info button.
	/// </summary>
	private int _btnLvlIdx = 1;
	/// <summary>
	/// Column within row 0: 0 means back and 1 means play, so moving down returns focus to the side
	/// last used.
	/// </summary>
	private int _btnIdx = 1;
	/// <summary>
	/// Button that select will trigger; in row 1 it stays on the play button even though prev and
	/// next are the ones drawn bright.
	/// </summary>
	private int _btnSelIdx = 0;
	
    /// <summary>
    /// Arena entry price in tokens (crystals), shared by the confirm dialog text and the deduction
    /// in playButtonConfirm.
    /// </summary>
    public static int CostForArena(){
        return 1;
    }
	
    public TDPartySelectPage(Dictionary<string, object> args) : base(args)
	{
		TDGame.Log("TDPartySelectPage()");
		// Only the presence of the "guildmode" key matters; its value is never read.
		this.guildMode = args.ContainsKey("guildmode");
	}
	
	public override void Start ()
	{
		// Resume on the hero chosen last time; the next three lines clear game-over, tutorial and
		// slow-motion state left by a previous run.
		_selectIndex = TDGame.lastCharIndex;
		TDGamePage._gameOver = false;
		TDGame.tutorial = false;
		Time.timeScale = 1.0f;

		_bg = new FSprite("bg_gradient");
		AddChild(_bg);
		
		// Flames cover the longer screen side so the strip still fills the bottom edge after a
		// rotation; e.g. a 1024 side with 100-wide frames gives ceil(10.24) = 11 strips.
		var maxSize = (int)((Futile.screen.width > Futile.screen.height) ? Futile.screen.width : Futile.screen.height);
		

		var tempFlame = new FSprite("firewall_1");
		flameWidth = (int)tempFlame.width;
		var flameCount = (int) Math.Ceiling((float)maxSize / flameWidth);
		for(var i = 0 ; i < flameCount ; i++) {
			var currFlame = new TDAnim("firewall_", 0.1f);
			currFlame.loop = true;
			currFlame.SetAnchor (0, 0);
			currFlame.shader = FShader.Additive;
			AddChild(currFlame);
			_flames.Add(currFlame);
		}
		
		_tlCorner = new FSprite ("corner_topleft");
		AddChild(_tlCorner);
		_trCorner = new FSprite ("corner_topright");
		AddChild(_trCorner);
		_blCorner = new FSprite ("corner_bottomleft");
		AddChild(_blCorner);
		_brCorner = new FSprite ("corner_bottomright");
		AddChild(_brCorner);
		
		_selectFrame = new FSprite ("char_selected");
		AddChild(_selectFrame);
		
		_heroes = new List<TDCharacter>();
		_statues = new List<FSprite>();
		
		// Each pass adds one entry to _heroes, _statues and _tinyheroes, so one index addresses
		// the same hero in all three lists.
		for(int i = 0 ; i < TDGame.heroUnlockedAtStage.Count ; i++) {
			var hero = new TDCharacter(TDCharacterType.Hero, TDGame.heroUnlockedAtStage[i-2]);
			hero.scale = 2;
			hero.facing = TDCharacterDir.Down;
			hero.Animate();
			_heroes.Add (hero);
			
			var statue = new FSprite("hero"+ hero.typeId + "_bw");
			statue.scale = 2;
			_statues.Add (statue);
			
			FSprite tinyhero = null;
			// Unlocked heroes show a coloured icon with a level suffix when above level 0, e.g.
			// type 3 at level 2 gives "hero3-2_d2"; locked ones show the faded greyscale art.
			if(TDGame.unlockedCharList.Contains (hero.typeId)) {
				string lvlStr = string.Empty;
				if (TDGame.LevelForHero(hero.typeId) > 0) {
					lvlStr = "-" + TDGame.LevelForHero(hero.typeId);
				}
				tinyhero = new FSprite("hero"+hero.typeId+ lvlStr +"_d2");
			} else {
				tinyhero = new FSprite("hero"+hero.typeId+"_bw");
				tinyhero.alpha = 0.3f;
			}
			
			_tinyheroes.Add (tinyhero);
			AddChild (tinyhero);
		}

		_buyStarButton = new TDButton("button_buystar");
			_buttons.Add (_buyStarButton);
		_buyStarButton.SignalRelease += HandleBuyStarButton;
		AddChild(_buyStarButton);
		// The buy-star button pulses forever: the ping-pong chain scales it from 1.0 to 1.1 and
		// back over 0.5 s each way.
		var scaleUp = new Tween(_buyStarButton, 0.5f, new TweenConfig().floatProp ("scale", 1.1f, false));

		var scaleDown = new Tween(_buyStarButton, 0.5f, new TweenConfig().floatProp ("scale", 1.0f, false));
		chainBtn = new TweenChain();
		chainBtn.setIterations(-1, LoopType.PingPong);
		chainBtn.append(scaleUp).append(scaleDown);
		chainBtn.play();
		

		_heroStars = new FSprite ("hero_stars0");
		AddChild (_heroStars);
		
		_heroProgBg = new FSprite("heroxp_bg");
		AddChild (_heroProgBg);

		_heroProgFill = new FWipeSprite("heroxp_fill");
		_heroProgFill.wipeLeftAmount = 0;
		AddChild(_heroProgFill);
		
		_heroName = new FLabel("TDGameFont", "Hero");
		AddChild(_heroName);
		
		_heroScore = new TDScoreLabel(9999);
		AddChild (_heroScore);

		_backButton = new TDButton("button_back");
			_buttons.Add (_backButton);
		AddChild(_backButton);
		
		_playButton = new TDButton("button_play");
			_buttons.Add (_playButton);
				// Keyboard focus starts on the play button.
				_btnSelIdx = _buttons.IndexOf(_playButton);
			
		_backButton.SignalRelease += HandleBackButton;
		AddChild(_playButton);
		_playButton.SignalRelease += HandlePlayButton;

		_unlockButton = new TDButton("dialog_button");
		
		_prevButton = new TDButton ("button_left");
			_buttons.Add(_prevButton);
		// In guild mode the hero is fixed, so the arrows are not put on stage, but they stay in
		// _buttons and keep their handlers.
		if(!this.guildMode)
			AddChild(_prevButton);
		_prevButton.SignalRelease += HandlePrevButton;
		
		_nextButton = new TDButton ("button_right");
			_buttons.Add(_nextButton);
		if(!this.guildMode)
			AddChild(_nextButton);
		_nextButton.SignalRelease += HandleNextButton;
		
		_infoButton = new TDButton("button_help");
			_buttons.Add(_infoButton);
		_infoButton.SignalRelease	+= HandleInfoButton;
		AddChild (_infoButton);
		
		_gemLabel = new TDGemLabel(TDGame.gems);
		AddChild (_gemLabel);
		
		_crystalLabel = new TDCrystalLabel(TDGame.crystals);
		AddChild (_crystalLabel);
		
		_unlockCost = new TDGemLabel(5000);
		
		_unlockButton.AddLabel("TDGameFont", "Unlock Now!", Color.white);
		
		_boostsTitle = new FLabel("TDGameFont", "Select Your Leader!");
		AddChild (_boostsTitle);
		_boostParty = new TDButton ("boost_party");
		_boostParty.SignalRelease += HandleBoostButton;
		// Each boost's charge count is looked up by its sprite element name; that count picks the
		// matching "boostfill_N" frame and adds to boostsActive when above zero.
		int boostsLeft = TDGame.GetBoostsLeft(_boostParty.sprite.element.name);
		if(boostsLeft>0)
			boostsActive++;
		_boostPartyFrame = new FSprite ("boostfill_" + boostsLeft + "");
		if(TDGame.BestHeroScore() >= 150) {
		}
		
		_boostVital = new TDButton ("boost_vitality");
		_boostVital.SignalRelease += HandleBoostButton;
		boostsLeft = TDGame.GetBoostsLeft(_boostVital.sprite.element.name);
		if(boostsLeft>0)
			boostsActive++;
		_boostVitalFrame = new FSprite ("boostfill_" + boostsLeft + "");
			
		_boostSwift = new TDButton ("boost_swiftness");
		_boostSwift.SignalRelease += HandleBoostButton;
		boostsLeft = TDGame.GetBoostsLeft(_boostSwift.sprite.element.name);
		if(boostsLeft>0)
			boostsActive++;
		_boostSwiftFrame = new FSprite ("boostfill_" + boostsLeft + "");
		
		_boostShield = new TDButton ("boost_shield");
		_boostShield.SignalRelease += HandleBoostButton;
		boostsLeft = TDGame.GetBoostsLeft(_boostShield.sprite.element.name);
		if(boostsLeft>0)
			boostsActive++;
		_boostShieldFrame = new FSprite ("boostfill_" + boostsLeft + "");
            
        _boostAttack = new TDButton ("boost_attack");
        _boostAttack.SignalRelease += HandleBoostButton;
        boostsLeft = TDGame.GetBoostsLeft(_boostAttack.sprite.element.name);
        if(boostsLeft>0)
            boostsActive++;
        _boostAttackFrame = new FSprite ("boostfill_" + boostsLeft + "");
		 

		 _pageNum = new FLabel("TDGameFont", string.Empty);
		AddChild (_pageNum);

		// Start label for the stage paired with a hero; e.g. index 4 with 5 stage names gives name
		// 6 % 5 = 1 and cycle 6 / 5 + 1 = 2. DoLayout replaces this text with its own formula.
		var pairedLvl = TDGame.stageNames[(_selectIndex + 2) % TDGame.stageNames.Length];
		var cycle = ((_selectIndex+2) /  TDGame.stageNames.Length) + 1;
		var unlockLvl = pairedLvl + " " + cycle;
		_unlockLvlLbl = new FLabel("TDGameFont", unlockLvl);
		AddChild (_unlockLvlLbl);
		
		if(this.guildMode) {
			// The arena hero comes from the TDEventClient component, which is added to the Futile
			// game object first if it is missing.
			TDEventClient eventClient = (TDEventClient) Futile.instance.gameObject.GetComponent(typeof(TDEventClient));
			if(eventClient == null) {
				Futile.instance.gameObject.AddComponent("TDEventClient");
				eventClient = (TDEventClient) Futile.instance.gameObject.GetComponent(typeof(TDEventClient));
			}
			var heroToMatch = eventClient.currentEvent.heroID;
			_selectIndex = 0;
			// Linear search for the hero whose typeId matches the event's hero.
			while(_selectIndex < _heroes.Count && _heroes[_selectIndex].typeId != heroToMatch)
				_selectIndex++;
			// Arena focus starts on the bottom row, because the carousel row is not shown.
			_btnLvlIdx = 0;
			_boostsTitle.text = "Prepare to Fight!";
		}
		
		DoLayout();
		
		// The hero tip appears once, after more than three heroes are unlocked, and uses touch
		// artwork on mobile platforms and keyboard artwork elsewhere.
		if(TDGame.unlockedCharList.Count > 3 && !PlayerPrefs.HasKey("unlocktipshown")) {
			var art = "tip_heroes_keyboard1";
			if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
				art = "tip_heroes1";
			}
			_heroTip = new TDButton(art);
			AddChild (_heroTip);
			_heroTip.SignalRelease += HandleTipButton;
		}
	}

	void HandleTipButton (TDButton button)
	{
		// Storing the key stops the tip from showing again; _heroTip is cleared only after the
		// shrink tween ends, so HandleUpdate keeps treating it as open until then.
		PlayerPrefs.SetInt("unlocktipshown", 1);
		Go.to(button, 0.2f, new TweenConfig()
			.floatProp("scale", 0)
			.onComplete (delegate(AbstractTween c) {
				_heroTip = null;
			}));
	}

	int CostForBoost(TDButton boostBtn)
	{
		// Price depends only on how many heroes are unlocked, e.g. 4 unlocked heroes make any
		// boost cost 200 gems.
		return 50 * TDGame.unlockedCharList.Count;
	}

	void HandleInfoButton (TDButton button)
	{
		var hero = _heroes[_selectIndex];
		var dlg = new TDDialog(hero.description, "OK");
		// Moves the OK button to y = -110, below the three level rows placed at -10, -38 and -66.
		dlg.ButtonWithIndex(0).y = -110;
		
		var charSprite = new TDCharacter(TDCharacterType.Hero, hero.typeId);
		charSprite.facing = TDCharacterDir.Down;
		charSprite.Animate ();
		charSprite.SetPosition(0,94);
		dlg.AddChild(charSprite);
		
		var lvl = TDGame.LevelForHero(hero.typeId);
		// Each level row is lit when the hero has reached that level and uses the "_off" art
		// otherwise; its text is left-anchored at x = -48, 4 px below the row sprite.
		var lvl1Sprite = new FSprite("lvlinfo_1" + (lvl >= 1 ? "" : "_off"));
		lvl1Sprite.SetPosition(0, -10);
		dlg.AddChild (lvl1Sprite);
		var lvl1 = new FLabel("TDGameFont", hero.lvl1Info);
		lvl1.anchorX = 0;
		lvl1.SetPosition(-48, lvl1Sprite.y - 4);
		dlg.AddChild (lvl1);
		
		var lvl2Sprite = new FSprite("lvlinfo_2" + (lvl >= 2 ? "" : "_off"));
		lvl2Sprite.SetPosition(0, -38);
		dlg.AddChild (lvl2Sprite);
		var lvl2 = new FLabel("TDGameFont", hero.lvl2Info);
		lvl2.anchorX = 0;
		lvl2.SetPosition(-48, lvl2Sprite.y - 4);
		dlg.AddChild (lvl2);
		
		var lvl3Sprite = new FSprite("lvlinfo_3" + (lvl >= 3 ? "" : "_off"));
		lvl3Sprite.SetPosition(0, -66);
		dlg.AddChild (lvl3Sprite);
		var lvl3 = new FLabel("TDGameFont", hero.lvl3Info);
		lvl3.anchorX = 0;
		lvl3.SetPosition(-48, lvl3Sprite.y - 4);
		dlg.AddChild (lvl3);
		
		TDDialogQueue.addDialog(dlg);
	}

	void HandleBoostButton (TDButton button)
	{
		TDGame.Log("Boost: " + button.sprite.element.name + " clicked");
		TDGame.Log ("Boosts active:" + boostsActive);
		TDGame.Log ("Boosts left:" + TDGame.GetBoostsLeft(button.sprite.element.name));
		var cost = CostForBoost(button);
		// Boosts that still have charges open no dialog; otherwise the limit of three active
		// boosts is checked before any purchase offer.
		if (TDGame.GetBoostsLeft(button.sprite.element.name) > 0) {
		} else if(boostsActive >= 3) {
			TDDialogQueue.addDialog(new TDDialog("You can only have 3 active boosts.", "Continue"));
		} else {
			// Default text describes the party boost; the chain below swaps in the text for the
			// other four buttons.
			var boostText = "Fast Forward Buff: Begins your quest in the Courtyard with 5 heroes.";
			if(button == _boostAttack) {
				boostText = "Attack Buff: Increases the attack speed of all your party members by 25%.";
			} else if (button == _boostShield) {
				boostText = "Shield Buff: Gives your main hero a bubble shield at the start of each stage.";
			} else if (button == _boostSwift) {
				boostText = "Swiftness Buff: Increases the run speed of your party by 25%.";
			} else if (button == _boostVital) {
				boostText = "Vitality Buff: Increases the health of all your party members by 25%.";
			} 
			var boostDialog = new TDDialog (boostText + "\n\nEnable this buff for 1 game for " + cost + " gems?", "Cancel,Buy");
			// The dialog carries the pressed button so its selection callback can tell which boost
			// was chosen.
			boostDialog.data = button;
			boostDialog.SignalSelection += BuyBoost;
			TDDialogQueue.addDialog(boostDialog);
		} 
	}

	private void BuyBoost (TDDialog dlg)
	{
		return;
	}
	
	private void HandleResize (bool fromOrientation)
	{
		DoLayout();
	}
	
	public void DoLayout ()
	{
		if(!this.guildMode) {
			// Arena selections are not written back, so the normal last-played hero survives a
			// guild match.
			TDGame.lastCharIndex = _selectIndex;
		}
		
		_bg.anchorX = 0;
		_bg.x = -Futile.screen.halfWidth;
        // Stretches the background to exactly fill the screen whatever the texture size.
        _bg.scaleY = Futile.screen.height / _bg.textureRect.height;
        _bg.scaleX = Futile.screen.width / _bg.textureRect.width;
		
		for ( var i = 0 ; i < _flames.Count ; i++) {
			var anim = _flames[i];
			anim.x = -Futile.screen.halfWidth + flameWidth * i;
			anim.y = -Futile.screen.halfHeight;
		}
		
		_tlCorner.anchorX = 0;
		_tlCorner.anchorY = 1;
		_tlCorner.x = -Futile.screen.halfWidth;
		_tlCorner.y = Futile.screen.halfHeight;
		
		_trCorner.anchorX = 1;
		_trCorner.anchorY = 1;
		_trCorner.x = Futile.screen.halfWidth;
		_trCorner.y = Futile.screen.halfHeight;
		
		_blCorner.anchorX = 0;
		_blCorner.anchorY = 0;
		_blCorner.x = -Futile.screen.halfWidth;
		_blCorner.y = -Futile.screen.halfHeight;
		
		_brCorner.anchorX = 1;
		_brCorner.anchorY = 0;
		_brCorner.x = Futile.screen.halfWidth;
		_brCorner.y = -Futile.screen.halfHeight;

		// Back and play buttons sit 16 px in from the side edges and 8 px up from the bottom,
		// positioned by their centres.
		_backButton.x = -Futile.screen.halfWidth + 16 + _backButton.sprite.width/2;
		_backButton.y = -Futile.screen.halfHeight + 8 + _backButton.sprite.height/2;

		_playButton.x = Futile.screen.halfWidth - 16 - _playButton.sprite.width/2;
		_playButton.y = -Futile.screen.halfHeight + 8 + _playButton.sprite.height/2;
		
		// The prev arrow is centred on the back button's right edge and raised above it; next
		// mirrors it around x = 0 by negating its x.
		_prevButton.x = _backButton.x+_backButton.width/2;
		_prevButton.y = _backButton.y + _backButton.height+_prevButton.height;
		
		_nextButton.x = Futile.screen.halfWidth + (-Futile.screen.halfWidth - _prevButton.x);
		_nextButton.y = _prevButton.y;
		
		_selectFrame.anchorX = 0.5f;
		_selectFrame.anchorY = 1;
		_selectFrame.x = 0;
		_selectFrame.y = 50;
		if(Futile.screen.currentOrientation == ScreenOrientation.Portrait || Futile.screen.currentOrientation == ScreenOrientation.PortraitUpsideDown) {
			_selectFrame.y = 80;
		}
		// Locked heroes get the locked frame, the statue, a disabled play sprite and the unlock
		// cost instead of score, stars and progress.
		var heroUnlocked = TDGame.unlockedCharList.Contains(_heroes[_selectIndex].typeId);
		_unlockButton.isVisible = false;
		_heroScore.isVisible = heroUnlocked;
		_unlockCost.isVisible = !heroUnlocked;
		_heroProgBg.isVisible = _heroProgFill.isVisible = _heroStars.isVisible = _buyStarButton.isVisible = heroUnlocked;
		_selectFrame.element = Futile.atlasManager.GetElementWithName (heroUnlocked ?  "char_selected" : "char_selected_locked");
		_playButton.sprite.element = Futile.atlasManager.GetElementWithName(heroUnlocked ? (this.guildMode ? "button_playarena" : "button_play") : (this.guildMode ? "button_playarena_off" : "button_play_disabled"));
		if(!TDGame.consoleUnlocked) {
			// Daily play limit bookkeeping: "pfday" keeps the day of year first seen, "pday" the
			// day of month last seen, and "pcount" the plays counted that day, reset when the day
			// changes.
			if(!PlayerPrefs.HasKey("pfday")) {
				PlayerPrefs.SetInt("pfday", DateTime.Now.DayOfYear);
			}
			if(!PlayerPrefs.HasKey("pday")) {
				PlayerPrefs.SetInt("pday", DateTime.Now.Day);
			}
			if(!PlayerPrefs.HasKey("pcount")) {
				PlayerPrefs.SetInt("pcount", 0);
			}
			if(PlayerPrefs.GetInt("pday") != DateTime.Now.Day) {
				PlayerPrefs.SetInt("pday", DateTime.Now.Day);
				PlayerPrefs.SetInt("pcount", 0);
			}
			
			bool firstday = false;
			if(PlayerPrefs.GetInt("pfday") == DateTime.Now.DayOfYear) {
				firstday = true;
			}
			// The first day allows consoleFreePlayFirst plays and later days consoleFreePlay; once
			// the count reaches the limit the play button shows the buy-game art with a badge.
			if(PlayerPrefs.GetInt("pcount") >= (firstday ? TDGame.consoleFreePlayFirst : TDGame.consoleFreePlay)) {
				_playButton.sprite.element = Futile.atlasManager.GetElementWithName("button_buygame");
				_playButton.AddBadge("gpad_ouya1", 0, 0);
			}
		}
		
		_heroStars.anchorY = 1;
		// Stars hang 58 px below the top of the frame, which is anchored at its top edge; the
		// buy-star button sits just to their right, top-aligned.
		_heroStars.y = _selectFrame.y - 58;
		
		_buyStarButton.SetPosition(_heroStars.width/2 + _buyStarButton.sprite.width/2, _heroStars.y - _buyStarButton.sprite.height/2);
		
		
		_heroProgBg.anchorY = _heroProgFill.anchorY = 0;
		_heroProgBg.y = _heroStars.y - 4;
		_heroProgFill.y = _heroProgBg.y;
		
		_heroName.x = _selectFrame.x;
		_heroName.y = _selectFrame.y - 41;
		
		
		
		// Every hero and statue is detached first, so only the one matching the current index and
		// lock state is added back below.
		for(var i = 0 ; i < _heroes.Count ; i++) {
			var hero = _heroes[i];
			if(hero.container != null) {
				hero.RemoveFromContainer();
			}
			var statue = _statues[i];
			if(statue.container != null) {
				statue.RemoveFromContainer();
			}
		}
		
		// Neighbour indexes wrap, e.g. with 8 heroes index 0 has prev 7 and index 7 has next 0.
		var prevIdx = _selectIndex - 1;
		if(prevIdx < 0) 
			prevIdx = _heroes.Count - 1;
		var nextIdx = (_selectIndex + 1) % _heroes.Count;
		
		TDGame.Log ("prev:" + prevIdx + " cur:" + _selectIndex + " next:"+nextIdx);
		var prevChar = _heroes[prevIdx];
		var currentChar = _heroes[_selectIndex];
		var currStat = _statues[_selectIndex];
		var nextChar = _heroes[nextIdx];
		currentChar.x = _selectFrame.x;
		currentChar.y = _selectFrame.y-6;
		
		currStat.SetAnchor (0.5f, 0);
		currStat.SetPosition(currentChar.x, currentChar.y-8);
		if(!heroUnlocked) {
			AddChild (currStat);
		} else {
			AddChild (currentChar);
		}
		
		currentChar.alpha = 1;
		
		// Places the previous hero midway between the screen's left edge and the frame's left
		// edge, e.g. half-width 480 and frame width 100 give (-480 + -50) / 2 = -265; next mirrors
		// this to +265.
		prevChar.x = -Futile.screen.halfWidth - ((-Futile.screen.halfWidth - (_selectFrame.x - _selectFrame.width/2)))/2;
		prevChar.y = currentChar.y;
		prevChar.alpha = 0.5f;
		
		nextChar.x = Futile.screen.halfWidth + ((-Futile.screen.halfWidth - (_selectFrame.x - _selectFrame.width/2)))/2;
		nextChar.y = currentChar.y;
		nextChar.alpha = 0.5f;
		
		// If the neighbours would overlap the arrow buttons, they are lifted to 32 px above the
		// prev arrow's centre-top.
		if(prevChar.y < _prevButton.y + _prevButton.height/2 + 2) {
			prevChar.y = _prevButton.y + _prevButton.height/2 + 32;
			nextChar.y = prevChar.y;
		}
		
		var stars = TDGame.LevelForHero(currentChar.typeId);
		_heroStars.element = Futile.atlasManager.GetElementWithName("hero_stars" + stars);
		// At 3 stars the hero is maxed, so progress and buy-star are hidden; otherwise the wipe
		// fill shows progress toward the next level.
		if(stars == 3) {
			_heroProgBg.isVisible = _heroProgFill.isVisible = false;
			_buyStarButton.isVisible = false;
		} else if(heroUnlocked) {
			_buyStarButton.isVisible = true;
			_heroProgBg.isVisible = _heroProgFill.isVisible = true;
			_heroProgFill.wipeLeftAmount = TDGame.PercentToNextLevel(currentChar.typeId);
		}
		
		_heroName.text = currentChar.name;
	
		_infoButton.y = _selectFrame.y - _infoButton.sprite.width/2;
		_infoButton.x = _selectFrame.x + 44 + _infoButton.width/2;
		
		// heroScores is indexed by typeId - 1, so type ids start at 1.
		var score = TDGame.heroScores[currentChar.typeId - 1];
		_heroScore.SetScore (score);
		_heroScore.x = 0 - _heroScore.width/2;
		_heroScore.y = _selectFrame.y - 80;
		
		_unlockCost.y = _heroName.y - 14;
		_unlockCost.x = -_unlockCost.width/2;
		var unlockedCount =  TDGame.unlockedCharList.Count; 
		// Unlock price grows with the square of the unlocked count, e.g. 4 unlocked gives 16 *
		// 0.25 * 500 - 1500 = 500 and 6 gives 3000.
		_unlockCost.SetScore((int)((unlockedCount * unlockedCount) * 0.25f * 500) - 1500);
		
		var margin = 10;
		// Gem and crystal labels are centred as one group; e.g. widths 60 and 40 give a group
		// width of 110, gems at x = -60 and crystals at x = 5.
		var goldWidth = _gemLabel.width + _crystalLabel.width + margin;
		
		_gemLabel.SetScore(TDGame.gems);
		_gemLabel.x = 0 - goldWidth/2 - margin/2;
		_gemLabel.y = Futile.screen.halfHeight - 8;
		
		_crystalLabel.x = _gemLabel.x + _gemLabel.width + margin/2;
		_crystalLabel.y = _gemLabel.y;
		
		_boostsTitle.y = _gemLabel.y - 30;
		_boostSwift.anchorY =  _boostAttack.anchorY = _boostShield.anchorY = _boostParty.anchorY = _boostVital.anchorY = 1;
		
		_boostSwiftFrame.anchorY = _boostAttackFrame.anchorY = _boostShieldFrame.anchorY = _boostPartyFrame.anchorY = _boostVitalFrame.anchorY = 1;
		// Fill frames are refreshed from the current charge counts, since they may have changed
		// after Start.
		_boostAttackFrame.element = Futile.atlasManager.GetElementWithName("boostfill_" + TDGame.GetBoostsLeft(_boostAttack.sprite.element.name) + "");
		_boostShieldFrame.element = Futile.atlasManager.GetElementWithName("boostfill_" + TDGame.GetBoostsLeft(_boostShield.sprite.element.name) + "");
		_boostPartyFrame.element = Futile.atlasManager.GetElementWithName("boostfill_" + TDGame.GetBoostsLeft(_boostParty.sprite.element.name) + "");
		_boostVitalFrame.element = Futile.atlasManager.GetElementWithName("boostfill_" + TDGame.GetBoostsLeft(_boostVital.sprite.element.name) + "");
		_boostSwiftFrame.element = Futile.atlasManager.GetElementWithName("boostfill_" + TDGame.GetBoostsLeft(_boostSwift.sprite.element.name) + "");
		
		_unlockButton.anchorY = 1;
		_unlockButton.y = _selectFrame.y - _selectFrame.height - 0.5f;
		_unlockButton.MoveToTop();
		_unlockCost.y = _unlockButton.y - 8;
		_unlockCost.MoveToTop();
		
		_pageNum.SetPosition(0, -Futile.screen.halfHeight + 8);
		_pageNum.text = (_selectIndex+1) + " of " + _heroes.Count;
		
		// Unlock stage label for the selected hero, e.g. index 1 with 5 stage names gives |1 - 3|
		// = 2, so name index 2 and cycle 1.
		var stageName = TDGame.stageNames[Math.Abs(_selectIndex-3) % TDGame.stageNames.Length];
		var cycle = (Math.Abs(_selectIndex-3) /  TDGame.stageNames.Length) + 1;
		var unlockLvl = stageName + " " + cycle;
		_unlockLvlLbl.text = unlockLvl;
		_unlockLvlLbl.y = _unlockButton.y + 6;
		_unlockLvlLbl.isVisible = !heroUnlocked;
		
		if(Futile.screen.currentOrientation == ScreenOrientation.Portrait || Futile.screen.currentOrientation == ScreenOrientation.PortraitUpsideDown) {
			var boostY = _boostsTitle.y - 10;
			
			// Five boost slots in a row, left to right: party, vitality, swiftness, shield,
			// attack. Spacing is one button width in portrait and 1.5 in landscape, and the row
			// shifts left half a step while the party button is not on stage.
			var deltaX = 1f*_boostAttack.width;
			float staggerX = (_boostParty.container == null) ? -deltaX/2 : 0;
			 _boostSwift.SetPosition(0 + staggerX, boostY);
			_boostSwiftFrame.SetPosition(_boostSwift.x, _boostSwift.y);
			
			 _boostVital.SetPosition(-deltaX + staggerX, boostY);
			_boostVitalFrame.SetPosition(_boostVital.x, _boostVital.y);
			
			 _boostParty.SetPosition(-deltaX*2 + staggerX, boostY);
			_boostPartyFrame.SetPosition(_boostParty.x, _boostParty.y);
			
			 _boostShield.SetPosition(deltaX + staggerX, boostY);
			_boostShieldFrame.SetPosition(_boostShield.x, _boostShield.y);
			
			 _boostAttack.SetPosition(deltaX*2 + staggerX, boostY);
			_boostAttackFrame.SetPosition(_boostAttack.x, _boostAttack.y);
			
			_pageNum.y = _unlockButton.y - 70;
		} else {
			var boostY = _boostsTitle.y - 10;
			
			var deltaX = 1.5f*_boostAttack.width;
			float staggerX = (_boostParty.container == null) ? -deltaX/2 : 0;
			 _boostSwift.SetPosition(0 + staggerX, boostY);
			_boostSwiftFrame.SetPosition(_boostSwift.x, _boostSwift.y);
			
			 _boostVital.SetPosition(-deltaX + staggerX, boostY);
			_boostVitalFrame.SetPosition(_boostVital.x, _boostVital.y);
			
			 _boostParty.SetPosition(-deltaX*2 + staggerX, boostY);
			_boostPartyFrame.SetPosition(_boostParty.x, _boostParty.y);
			
			 _boostShield.SetPosition(deltaX + staggerX, boostY);
			_boostShieldFrame.SetPosition(_boostShield.x, _boostShield.y);
			
			 _boostAttack.SetPosition(deltaX*2 + staggerX, boostY);
			_boostAttackFrame.SetPosition(_boostAttack.x, _boostAttack.y);
		}
		
		var indicatorSpacing = 38;
		// Icons sit 38 px apart with an extra gap after the selected slot, which is hidden; e.g.
		// index 2 puts icons 1 and 3 at -57 and +57, and each step away from the selection shrinks
		// scale by 0.1.
		var indicatorStartX = _selectIndex*-indicatorSpacing - indicatorSpacing/2f;
		for(var i = 0 ; i < _tinyheroes.Count ; i++) {
			var dist = Math.Abs(i - _selectIndex);
			var tinyhero = _tinyheroes[i];
			tinyhero.y = currentChar.y + 40;
			tinyhero.x = indicatorStartX + i*indicatorSpacing + ((i > _selectIndex) ? indicatorSpacing : 0);
			tinyhero.scale = 1.5f - dist*0.1f;
			
			tinyhero.isVisible = (this.guildMode || (i == _selectIndex)) ? false : true;
		}
		
		Time.timeScale = 1.0f;
		
		// If focus was in the unlock or buy-star row, it is reset because that row may have
		// vanished with the new hero: to the play button in guild mode and to the carousel row
		// otherwise.
		if(_btnLvlIdx == 2) {
			if(this.guildMode) {
				foreach(var button in _buttons) {
					button.sprite.alpha = 0.5f;
				}
				_playButton.sprite.alpha = 1f;
				_btnIdx = 1;
				_btnLvlIdx = 0;
				_btnSelIdx = _buttons.IndexOf(_playButton);
			} else {
				foreach(var button in _buttons) {
					button.sprite.alpha = 0.5f;
				}
				_prevButton.sprite.alpha = 1f;
				_nextButton.sprite.alpha = 1f;
				_btnIdx = 1;
				_btnLvlIdx = 1;
				_btnSelIdx = _buttons.IndexOf(_playButton);
			}
		}

	}

	private void HandleUpdate ()
	{
		// Every other frame the current hero is re-animated and the currency labels are refreshed
		// and re-centred, since gems and crystals can change from dialogs.
		if(_animateFrame%2 == 0) {
			_heroes[_selectIndex].Animate();
		
			var margin = 10;
			_gemLabel.SetScore(TDGame.gems);
			_crystalLabel.SetScore(TDGame.crystals);
			var goldWidth = _gemLabel.width + _crystalLabel.width + margin;
			
			_gemLabel.x = 0 - goldWidth/2 - margin/2f;
			_gemLabel.y = Futile.screen.halfHeight - 8;
			
			_crystalLabel.x = _gemLabel.x + _gemLabel.width + margin/2f;
			_crystalLabel.y = _gemLabel.y;
		}

		_animateFrame++;
		
		var  tdDialog = TDDialogQueue.currentDialog();
		// While any dialog is queued the page ignores input, so keys meant for the dialog do not
		// also move the selection.
		if(tdDialog != null)
			return;
		
		if(Input.anyKey) {
			// Any key dismisses the hero tip and uses up that frame's input.
			if(_heroTip != null) {
				HandleTipButton(_heroTip);
				return;
			}
		}
		
		// Editor-only shortcuts on macOS: shift+X grants 1000 XP to the current hero and shift+U
		// marks it unlocked, each followed by a relayout.
		if(Application.platform == RuntimePlatform.OSXEditor) {
			if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
				if(Input.GetKeyDown(KeyCode.X)) {
					TDGame.AddXPForHero(_heroes[_selectIndex].typeId, 1000);
					DoLayout();
				} else if(Input.GetKeyDown(KeyCode.U)) {
					TDGame.unlockedChars[_heroes[_selectIndex].typeId] = true;
					TDGame.unlockedCharList.Add(_heroes[_selectIndex].typeId);
					DoLayout();
				}	
			}
		}
			
		// Right and left switch heroes from any row above the bottom outside guild mode, then
		// restore the highlight for the row; in row 0 they choose play or back and record it in
		// _btnIdx.
		if(_acceptKeyMovement && NBUtils.rightSelected(false)) {
			_acceptKeyMovement = false;
			if(_btnLvlIdx > 0 && !guildMode) { // move window horizontally
				HandleNextButton(null);
			}
			if(_btnLvlIdx == 1) {
				foreach(var button in _buttons) {
					button.sprite.alpha = 0.5f;
				}
				_prevButton.sprite.alpha = 1f;
				_nextButton.sprite.alpha = 1f;
				
				_btnIdx = 1;
				_btnSelIdx = _buttons.IndexOf(_playButton);
			} else if(_btnLvlIdx == 2) {
				if(!_unlockButton.isVisible) {
					_buyStarButton.sprite.alpha = 1f;
					_btnSelIdx = _buttons.IndexOf(_buyStarButton);
				} else {
					_unlockButton.sprite.alpha = 1f;
					_btnSelIdx = _buttons.IndexOf(_unlockButton);
				}
			} else if(_btnLvlIdx == 0) {
				foreach(var button in _buttons) {
					button.sprite.alpha = 0.5f;
				}
				_playButton.sprite.alpha = 1f;
				_btnIdx = 1;
				_btnSelIdx = _buttons.IndexOf(_playButton);
			}
		} else if(_acceptKeyMovement && NBUtils.leftSelected(false)) {
			_acceptKeyMovement = false;
			if(_btnLvlIdx > 0 && !guildMode) { // move window horizontally
				HandlePrevButton(null);
			}
			if(_btnLvlIdx == 1) {
				foreach(var button in _buttons) {
					button.sprite.alpha = 0.5f;
				}
				_prevButton.sprite.alpha = 1f;
				_nextButton.sprite.alpha = 1f;
				
				_btnIdx = 1;
				_btnSelIdx = _buttons.IndexOf(_playButton);
			} else if(_btnLvlIdx == 2) {
				if(!_unlockButton.isVisible) {
					_buyStarButton.sprite.alpha = 1f;
					_btnSelIdx = _buttons.IndexOf(_buyStarButton);
				} else {
					_unlockButton.sprite.alpha = 1f;
					_btnSelIdx = _buttons.IndexOf(_unlockButton);
				}
			} else if(_btnLvlIdx == 0) {
				foreach(var button in _buttons) {
					button.sprite.alpha = 0.5f;
				}
				_backButton.sprite.alpha = 1f;
				_btnIdx = 0;
				_btnSelIdx = _buttons.IndexOf(_backButton);
			}
		} else if(_acceptKeyMovement && NBUtils.downSelected(false)) {
			_acceptKeyMovement = false;
			foreach(var button in _buttons) {
				button.sprite.alpha = 0.5f;
			}
			// Down in guild mode skips the hidden carousel row by treating row 2, or an empty row
			// 3, as row 1, which then drops to row 0.
			if(this.guildMode && _btnLvlIdx == 2) {
				_btnLvlIdx = 1;
			} else if(this.guildMode && _btnLvlIdx == 3 && !_unlockButton.isVisible &&  !_buyStarButton.isVisible) {
				_btnLvlIdx = 1;
			}
			if(_btnLvlIdx == 1 || _btnLvlIdx == 0) {
				if(_btnIdx == 1) {
					_playButton.sprite.alpha = 1f;
					_btnSelIdx = _buttons.IndexOf(_playButton);
				} else {
					_backButton.sprite.alpha = 1f;
					_btnSelIdx = _buttons.IndexOf(_backButton);
				}
				_btnLvlIdx = 0;
			} else if(_btnLvlIdx == 2) {
				_nextButton.sprite.alpha = 1f;
				_prevButton.sprite.alpha = 1f;
				_btnSelIdx = _buttons.IndexOf(_playButton);
				_btnIdx = 1;
				_btnLvlIdx = 1;
			} else if(_btnLvlIdx == 3) {
				// With neither unlock nor buy-star visible, down from the info button goes
				// straight to the carousel row.
				if(!_unlockButton.isVisible && !_buyStarButton.isVisible) {
					_nextButton.sprite.alpha = 1f;
					_prevButton.sprite.alpha = 1f;
					_btnSelIdx = _buttons.IndexOf(_playButton);
					_btnIdx = 1;
					_btnLvlIdx = 1;
					return;
				}
				if(!_unlockButton.isVisible) {
					_buyStarButton.sprite.alpha = 1f;
					_btnSelIdx = _buttons.IndexOf(_buyStarButton);
				} else {
					_unlockButton.sprite.alpha = 1f;
					_btnSelIdx = _buttons.IndexOf(_unlockButton);
				}
				_btnLvlIdx = 2;
			}
		} else if(_acceptKeyMovement && NBUtils.upSelected(false)) {
			_acceptKeyMovement = false;
			foreach(var button in _buttons) {
				button.sprite.alpha = 0.5f;
			}
			// Up in guild mode skips the hidden carousel row by treating row 0 as row 1.
			if(this.guildMode && _btnLvlIdx == 0) {
				_btnLvlIdx = 1;
			}
			if(_btnLvlIdx == 1) {
				// From the carousel, up goes to unlock or buy-star when one is visible and
				// otherwise straight to the info button.
				if(_unlockButton.isVisible || _buyStarButton.isVisible) {
					if(!_unlockButton.isVisible) {
						_buyStarButton.sprite.alpha = 1f;
						_btnSelIdx = _buttons.IndexOf(_buyStarButton);
					} else {
						_unlockButton.sprite.alpha = 1f;
						_btnSelIdx = _buttons.IndexOf(_unlockButton);
					}
					_btnLvlIdx = 2;
				} else {
					_infoButton.sprite.alpha = 1f;
					_btnSelIdx = _buttons.IndexOf(_infoButton);
					_btnLvlIdx = 3;
				}
			} else if(_btnLvlIdx == 0) {
				_nextButton.sprite.alpha = 1f;
				_prevButton.sprite.alpha = 1f;
				_btnSelIdx = _buttons.IndexOf(_playButton);
				_btnIdx = 1;
				_btnLvlIdx = 1;
			} else if(_btnLvlIdx == 2 || _btnLvlIdx == 3 || (_btnLvlIdx == 1 && !_unlockButton.isVisible && !_buyStarButton.isVisible)) {
				_infoButton.sprite.alpha = 1f;
				_btnSelIdx = _buttons.IndexOf(_infoButton);
				_btnLvlIdx = 3;
			}
		} else if(NBUtils.selectSelected(false)) {
			// Select runs the handler of the focused button, matched by its position in _buttons.
			if(_btnSelIdx == _buttons.IndexOf(_playButton)) {
				HandlePlayButton(_playButton);
			} else if(_btnSelIdx == _buttons.IndexOf(_backButton)) {
				HandleBackButton(_backButton);
			} else if(_btnSelIdx == _buttons.IndexOf(_prevButton)) {
				HandlePrevButton(_prevButton);
			} else if(_btnSelIdx == _buttons.IndexOf(_nextButton)) {
				HandleNextButton(_nextButton);
			} else if(_btnSelIdx == _buttons.IndexOf(_unlockButton)) {
				HandleUnlockButton(_unlockButton);
			} else if(_btnSelIdx == _buttons.IndexOf(_buyStarButton)) {
				HandleBuyStarButton(_buyStarButton);
			} else if(_btnSelIdx == _buttons.IndexOf(_infoButton)) {
				HandleInfoButton(_infoButton);
			}
		} else if(NBUtils.backSelected(false)) {
			HandleBackButton(_backButton);
		}
		if(Input.anyKey) {
				if(TDDialogQueue.currentDialog() != null)
					return;
		}
		// Directional input is accepted again only after the axis returns to centre.
		if(NBUtils.axisCenter()) {
			_acceptKeyMovement = true;
		}

	}

	private void HandlePrevButton (TDButton button)
	{
		// Going back from the first hero wraps to the last.
		_selectIndex--;
		if(_selectIndex < 0) {
			_selectIndex = _heroes.Count - 1;
		}
		this.DoLayout();
	}
	
	private void HandleNextButton (TDButton button)
	{
		// Going forward from the last hero wraps to the first.
		_selectIndex = (_selectIndex + 1) % _heroes.Count;
		this.DoLayout();
	}

	private void HandleBackButton (TDButton button)
	{
		var pageArgs = new Dictionary<string, object>();
		TDGame.instance.GoToPage(TDPageType.MainMenu, pageArgs);
	}
	
	private void HandleBuyStarButton (TDButton button)
	{
		var hero = _heroes[_selectIndex];
		var level = TDGame.LevelForHero(hero.typeId);
		// At level 3 nothing is offered; when gems are short the dialog has only Cancel, so the
		// upgrade callback cannot get button 1.
		if(level >= 3) {
			return;
		}
		
		var costForStar = TDGame.GemsToBuyNextLevel(hero.typeId);
		var lackGold = costForStar > TDGame.gems;
		TDDialog dlg = new TDDialog("Upgrade " + hero.name + " to " + (level+1) + " stars for " + costForStar + " gems?", lackGold ? "Cancel" :  "Cancel,Upgrade");
		dlg.SignalSelection += HandleBuyStarDialog;
		TDDialogQueue.addDialog(dlg);			
	}

	private void HandleBuyStarDialog (TDDialog dlg)
	{
		if(dlg.buttonIdx == 1) {
			var hero = _heroes[_selectIndex];
			var level = TDGame.LevelForHero(hero.typeId);
			var costForStar = TDGame.GemsToBuyNextLevel(hero.typeId);
			
			// Price and gems are checked again because they may have changed while the dialog was
			// waiting in the queue.
			if(costForStar > TDGame.gems) {
			}else {
				TDGame.gems -= costForStar;
				_gemLabel.SetScore(TDGame.gems);
				TDGame.UpgradeHeroToLevel(hero.typeId, level+1);
				
				// The hero is replaced by a new TDCharacter so its look matches the new level.
				// Inserting at the old index and then removing the old object keeps the index
				// unchanged, and the old object must be detached because DoLayout only detaches
				// heroes still in the list.
				var otherHero = new TDCharacter(TDCharacterType.Hero, hero.typeId);
				otherHero.scale = hero.scale;
				var heroIdx = _heroes.IndexOf(hero);
				_heroes.Insert(heroIdx, otherHero);
				_heroes.Remove(hero);
				hero.RemoveFromContainer();
				var tinyhero = _tinyheroes[heroIdx];
				var levelSuffix = "-" + (level + 1);
				var elementName = "hero"+hero.typeId + (levelSuffix) +"_d2";
				tinyhero.element = Futile.atlasManager.GetElementWithName(elementName);

				DoLayout();
				TDGame.instance.SaveGameData();
				NBSoundManager.PlaySound("hero_unlock");
				// After saving, the info dialog opens to show the newly lit level row.
				HandleInfoButton(_infoButton);
			}
		}
	}
	
	private void HandleUnlockButton (TDButton button)
	{
		TDGame.Log("Unlock Button Tapped: " + _selectIndex);
		var heroType = _heroes[_selectIndex].typeId;
		// Pronoun for the message is picked from a fixed set of type ids.
		var pronoun = (heroType == 2 || heroType == 8 || heroType == 11 || heroType == 14) ? "her" : "him";
		var dlg = new TDDialog(_heroName.text + " can be unlocked by beating " + _unlockLvlLbl.text + ", or you can purchase " + pronoun + " now!", "Cancel,Purchase!");
		dlg.data = button;
		dlg.SignalSelection += HandlePurchaseDialog;
		TDDialogQueue.addDialog(dlg);
	}

	private void HandlePurchaseDialog (TDDialog dlg)
	{
		// Button 1 is "Purchase!"; an in-app item name is built per platform from the hero's type
		// id, and Android gets a not-available dialog.
		if(dlg.buttonIdx == 1) {
			var hero = _heroes[_selectIndex];
			string itemName = null;
			if(Application.platform == RuntimePlatform.IPhonePlayer) {
				itemName = "ios.nimblequest.iap.hero" + hero.typeId;
			} else if(Application.platform == RuntimePlatform.OSXPlayer) {
				itemName = "mac.nimblequest.iap.hero" + hero.typeId;
			} else if(Application.platform == RuntimePlatform.Android && itemName == null) {
				TDDialogQueue.addDialog(new TDDialog("Not available on this platform, sorry!", "Continue"));
				return;
			}
		}
	}
	
    private void HandlePlayButton (TDButton button)
    {
        // Locked heroes cannot be played; for them the press does nothing.
        if (TDGame.unlockedCharList.Contains(_heroes[_selectIndex].typeId))
        {
            if (!TDGame.consoleUnlocked)
            {
                if (!PlayerPrefs.HasKey("pfday"))
                {
                    PlayerPrefs.SetInt("pfday", DateTime.Now.DayOfYear);
                }

                if (!PlayerPrefs.HasKey("pday"))
                {
                    PlayerPrefs.SetInt("pday", DateTime.Now.Day);
                }

                if (!PlayerPrefs.HasKey("pcount"))
                {
                    PlayerPrefs.SetInt("pcount", 0);
                }

                if (PlayerPrefs.GetInt("pday") != DateTime.Now.Day)
                {
                    PlayerPrefs.SetInt("pday", DateTime.Now.Day);
                    PlayerPrefs.SetInt("pcount", 0);
                }

                bool firstday = false;
                if (PlayerPrefs.GetInt("pfday") == DateTime.Now.DayOfYear)
                {
                    firstday = true;
                }
                if (!TDGame.consoleUnlocked)
                {
                    // Same daily counters as DoLayout; at the limit a dialog offers to unlock the
                    // game instead of starting.
                    if (PlayerPrefs.GetInt("pcount") >= (firstday ? TDGame.consoleFreePlayFirst : TDGame.consoleFreePlay))
                    {
                        TDDialog dlg = new TDDialog("You have reached the daily play limit. Come back tomorrow or unlock the Full Game.", "OK,Unlock");
                        dlg.SignalSelection += this.HandleUnlockGame;
                        TDDialogQueue.addDialog(dlg);
                        return;
                    }
                }
            }
            if(this.guildMode)
            {
                // Guild mode asks for confirmation because entry costs tokens; the run starts in
                // playButtonConfirm.
                TDDialog dlg2 = new TDDialog("Fight for your Guild's honor in the arena for " + CostForArena() + " token?", "No,Yes");
                dlg2.SignalSelection += this.playButtonConfirm;
                TDDialogQueue.addDialog(dlg2);
            }
            else {
				TDGame.Log ("Start game with hero id:" + _heroes[_selectIndex].typeId );
            	TDGame.party.Add(_heroes[_selectIndex].typeId);
                var nextArgs = new Dictionary<string, object>();
                // Each started run adds one to the daily play count that the limit check reads.
                PlayerPrefs.SetInt("pcount", PlayerPrefs.GetInt("pcount") + 1);
                TDGame.instance.GoToPage(TDPageType.ResultPage, nextArgs);
			}
        }
    }

    public void playButtonConfirm (TDDialog dlg)
    {
        // Button 1 is "Yes"; with too few crystals the dialog's selection is handed to the
        // purchase page's handler with data 0.
        if (dlg.buttonIdx == 1)
        {
            if(TDGame.crystals < CostForArena())
            {
                // not enough crystals!
                var noCrysts = new TDDialog("You do not have enough tokens, sorry!", "Continue");
                noCrysts.data = 0;
                noCrysts.SignalSelection += TDPurchasePage.HandleCancelToIAP;
                TDDialogQueue.addDialog(noCrysts);                    
            }else
            {
                TDGame.crystals -= CostForArena();
                NBSoundManager.PlaySound("crystal_pickup");
                
                TDGame.Log ("Start game with hero id:" + _heroes[_selectIndex].typeId );
                TDGame.party.Add(_heroes[_selectIndex].typeId);
                var nextArgs = new Dictionary<string, object>();
                nextArgs["guildmode"] = 1; // parameter just has to be not null
                TDGame.flurryLogEvent ("Arena_Played", false);
                PlayerPrefs.SetInt("pcount", PlayerPrefs.GetInt("pcount") + 1);
               TDGame.instance.GoToPage(TDPageType.ResultPage, nextArgs);
            }
        }
    }

	public override void HandleAddedToStage ()
	{
		// Subscriptions are paired with the removals in HandleRemovedFromStage so layout and input
		// polling stop once the page leaves the stage.
		Futile.screen.SignalOrientationChange += DoLayout;
		Futile.screen.SignalResize += HandleResize;
		Futile.instance.SignalUpdate += HandleUpdate;
		
		base.HandleAddedToStage();
	}
	
	public override void HandleRemovedFromStage ()
	{
		Futile.screen.SignalOrientationChange -= DoLayout;
		Futile.screen.SignalResize -= HandleResize;
		Futile.instance.SignalUpdate -= HandleUpdate;
		// Tween chains that exist are completed on exit, including the endless pulse on the
		// buy-star button.
		if(_chainNext != null)
			_chainNext.complete();
		if(_chainPrev != null)
			_chainPrev.complete();
		if(chainBtn != null)
			chainBtn.complete();
		
		base.HandleRemovedFromStage();
	}
	
	public void HandleUnlockGame (TDDialog dlg)
	{
		if(dlg.buttonIdx == 1)
		{
		}
	}
	
	public override void Update ()
	{
	}
}
