/*
 * Builds and runs the screen shown between stages. Start reads TDGame's static run state to create
 * every sprite, label and button, saves the run to PlayerPrefs, and then calls DoLayout to place
 * everything for the current screen size and orientation. DoLayout runs again on orientation
 * change, on resize and after each purchase, and each run also redraws the buff fill frames from
 * the stored buff counts. Buffs and extra heroes are bought through TDDialog confirmations whose
 * callbacks spend tokens, change TDGame state and save. HandleUpdate is hooked to the per-frame
 * signal only while the page is on stage; it animates the scene and moves key or controller focus
 * through _buttons, in the order Start added them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TDResultPage : TDPage {
	public TDResultPage(Dictionary<string, object> args) : base(args) {
		TDGame.Log("TDResultPage()");
		// Arena ("guild") mode depends only on whether the key exists, not on its value. Field
		// initializers run before this body, so guildMode starts false and is set here.
		guildMode = args.ContainsKey("guildmode");
	}
	
	/// <summary>
	/// One of these tips is picked at random in Start. DoLayout word-wraps it to the screen width.
	/// </summary>
	public static string[] _tips = new string[] {
		"Blue Gems are worth 5 Green Gems.",
		"Red Gems are worth 10 Green Gems! Unlock from the shop.",
		"Stuck? Upgrade Powerups in the shop to kick more butt.",
		"Stuck? Try spending some Tokens on the above Buffs!",
		"Add more Heroes to your Party with the Add Hero button.",
		"Try and target Healers first since they heal other enemies.",
		"Attack enemy Archers when they turn to face away from you.",
		"Try attacking enemy Knights from the rear or sides.",
		"Careful not to step in front of quick enemies!",
		"Upgrading the Chest and Magnet Powerups help you earn more Gems.",
		"Tokens drop randomly from enemies. Purchase in the store!",
		"Progress is saved when you leave the game. Continue your game later!",
		"Unlock new Heroes by beating higher level Stages.",
		"The more Heroes you unlock, the larger your max Party size.",
		"Dying too quickly? Try choosing a different Hero!",
		"Killing the leader of an enemy Party will destroy the entire group!",
		"Collecting Gems will heal your lead Hero.",
		"Upgrade Heroes to higher levels by earning kills or spending Gems.",
		"Upgraded Heroes retain upgrades, even when not in the lead.",
		"Need more Gems or Tokens? You can buy more in the Shop!",
		"Once you beat a stage, you can skip to it using the Fast Forward Buff.",
		"Don't run into your own Party members!",
		"Buffs purchased before any stage will last the entire current game.",
		"Your Party leader Hero gains experience from defeating enemies.",
		"Attacks with splash damage are spread between everyone in the area.",
		"When the Stage progress bar flashes, just a few enemies remain!",
	};
	
	private FRepeatSprite _background;
	private FSprite _parchment;
	private FRepeatSprite _parchmentTexture;
	
	private TDButton _continueButton;
	
	private List<TDCharacter> _heroes;
	
	private TDButton _addHeroButton;
	
	private FContainer _roomLbl;
	
	private int _animFrame;
	/// <summary>
	/// Holds the unwrapped tip chosen in Start. DoLayout wraps from this string each time, so a
	/// resize never wraps text that was already wrapped.
	/// </summary>
	private string tipstring = string.Empty;
	
	/// <summary>
	/// Outer frame corners, pinned to the four screen corners in DoLayout.
	/// </summary>
	private FSprite _tlCorner;
	private FSprite _trCorner;
	private FSprite _blCorner;
	private FSprite _brCorner;
	
	/// <summary>
	/// Middle corners, placed where the parchment's top edge meets the background strip. They reuse
	/// the corner images with top and bottom swapped.
	/// </summary>
	private FSprite _mtlCorner;
	private FSprite _mtrCorner;
	private FSprite _mblCorner;
	private FSprite _mbrCorner;
	private FSprite _barStretch;
	
	/// <summary>
	/// There is one dot per stage and one road segment between each pair of neighbouring dots. With
	/// 5 stages there are 5 dots and 4 lines.
	/// </summary>
	private List<FSprite> _stageDots = new List<FSprite>();
	private List<FSprite> _stageLines = new List<FSprite>();
	private FSprite statue;
	private FSprite curDot;
	/// <summary>
	/// Counts buffs that had uses left at Start, plus each purchase made in BuyBoost.
	/// </summary>
	private int boostsActive = 0; //track boosts that are bought
	
	private FLabel _boostsTitle;
	
	private FLabel _tipLbl;
	
	private TDButton _boostParty;
	private TDButton _boostVital;
	private TDButton _boostSwift;
	private TDButton _boostShield;
	private TDButton _boostAttack;
	
	private TDButton _infoButton;
	private TDButton _buyStarButton;
	
	private FSprite _boostPartyFrame;
	private FSprite _boostVitalFrame;
	private FSprite _boostSwiftFrame;
	private FSprite _boostShieldFrame;
	private FSprite _boostAttackFrame;
	
	private TDScoreLabel _scoreLbl;
	private TDGemLabel _gemLbl;
	private TDPartyLabel _partyLbl;
	private TDCrystalLabel _crystalLbl;
	
	private TDButton _shareButton;
	
	private FLabel _scoreBestLbl;
	private FLabel _gemBestLbl;
	
	private bool guildMode = false;
	
	/// <summary>
	/// Focus order for keyboard and controller input in HandleUpdate. _btnIdx indexes this list, so
	/// buttons that are never added (share, Fast Forward) can't be focused.
	/// </summary>
	private List<TDButton> _buttons = new List<TDButton>();
	/// <summary>
	/// Holds the buff buttons that had no uses left when Start ran.
	/// </summary>
	private List<TDButton> _boostButtons = new List<TDButton>();
	private int _btnIdx;
	/// <summary>
	/// Stays true until the first arrow key is pressed. Until then, select always means continue,
	/// whatever is focused.
	/// </summary>
	private bool _acceptKeyboardDefaults = true;

	/// <summary>
	/// Gives every buff button the same price of 1 token. HandleBoostButton uses it for the prompt
	/// and BuyBoost uses it for the check and the deduction.
	/// </summary>
	private int CostForBoost(TDButton boostBtn)
	{
		return 1;
	}

	/// <summary>
	/// Writes the run as roomLevel:party:runGems:mobs:runRetrys. The party part joins the nonzero
	/// ids with commas. For example, roomLevel 3, party [4,0,7], runGems 120, mobs 55 and runRetrys
	/// 1 give "3:4,7:120:55:1". Arena runs save nothing.
	/// </summary>
	private void SaveProgress()
	{
		if (guildMode) { return; }
		string partyString = "";
		for (int i = 0; i < TDGame.PartySize(); i++) {
			if (TDGame.party[i] > 0) {
				partyString += (partyString.Length > 0 ? "," : "") + TDGame.party[i];
			}
		}
		string progString = string.Concat(TDGame.roomLevel,":",partyString,":",TDGame.runGems,":",TDGame.mobs,":",TDGame.runRetrys);
		TDGame.Log("Saving game progress: "+ progString);
		PlayerPrefs.SetString("progress", progString);
	}

	private TweenChain chainBadge;
	private TweenChain chainChar;
	public override void Start() {
		TDGame.Log("TDResultPage.Start()");
		TDGame.Log("NBReplayManager.StopRecording()");
		// Recording is stopped before the share button is created, so the clip it offers ends on
		// this screen.
		NBReplayManager.StopRecording();
		
		// The parchment gradient fills the lower part of the screen. The tiled texture is laid
		// over it at 10% alpha and sized to match in DoLayout.
		_parchment = new FSprite("parchment_gradient");
		AddChild(_parchment);
		
		Futile.atlasManager.LoadImage("Atlases/parchment_tile");
		_parchmentTexture = new FRepeatSprite("Atlases/parchment_tile", 128, 128);
		_parchmentTexture.alpha = 0.10f;
		AddChild(_parchmentTexture);
		
		// The scrolling strip image is chosen by the zero-based StageNumber(), or is the arena
		// image in guild mode. The stage name sprite below uses StageNumber()+1.
		string atlasName = "Atlases/stagescroll_" + (guildMode ? "arena": ""+(TDGame.StageNumber()));
		Futile.atlasManager.LoadImage(atlasName);
		_background = new FRepeatSprite(atlasName, 128, 128);
		// The strip's height is fixed to one source tile. Only its width is set in DoLayout, and
		// HandleUpdate scrolls it sideways.
		_background.height = _background.element.sourceSize.y;
		AddChild(_background);
		
		_heroes = new List<TDCharacter>();
		// Zero entries in the party array are empty slots and are skipped, so _heroes holds only
		// real heroes, in party order.
		for (int i=0; i < TDGame.PartySize(); i++) {
			if (TDGame.party[i] > 0) {
				TDCharacter hero = new TDCharacter(TDCharacterType.Hero, TDGame.party[i]);
				_heroes.Add(hero);
				AddChild(hero);
				hero.facing = TDCharacterDir.Right;
				hero.Animate();
			}
		}
		
		
		TDGame.Log("TDResultPage.SaveProgress()");
		// The save happens here, before any purchase. Later changes are saved by the purchase
		// handlers.
		SaveProgress();
		
		_addHeroButton = new TDButton("button_addhero");
		_buttons.Add(_addHeroButton);
		_addHeroButton.SignalRelease += HandleAddHeroButton;
		AddChild(_addHeroButton);
		
		_continueButton = new TDButton("button_play");
		_buttons.Add(_continueButton);
		_continueButton.SignalRelease += HandleContinueButton;
		AddChild(_continueButton);
		
		_mtlCorner = new FSprite("corner_bottomleft");
		AddChild(_mtlCorner);
		_mtrCorner = new FSprite("corner_bottomright");
		AddChild(_mtrCorner);
		_mblCorner = new FSprite("corner_topleft");
		AddChild(_mblCorner);
		_mbrCorner = new FSprite("corner_topright");
		AddChild(_mbrCorner);
		
		_tlCorner = new FSprite("corner_topleft");
		AddChild(_tlCorner);
		_trCorner = new FSprite("corner_topright");
		AddChild(_trCorner);
		_blCorner = new FSprite("corner_bottomleft");
		AddChild(_blCorner);
		_brCorner = new FSprite("corner_bottomright");
		AddChild(_brCorner);
		
		
		_barStretch = new FSprite("bar_stretch");
		AddChild(_barStretch);
		
		//outlined stuff
		_scoreLbl = new TDScoreLabel(TDGame.mobs);
		AddChild(_scoreLbl);
		TDEventClient eventClient = (TDEventClient)Futile.instance.gameObject.GetComponent(typeof(TDEventClient));
		// The event client is added if missing, so eventClient is not null when the guild high
		// score is read.
		if (eventClient == null) { Futile.instance.gameObject.AddComponent("TDEventClient"); eventClient = (TDEventClient)Futile.instance.gameObject.GetComponent(typeof(TDEventClient)); }
		// In arena mode, the "top" label shows the event client's high score instead of the
		// player's best hero score.
		_scoreBestLbl = new FLabel("TDGameFont", "top "+(guildMode ? eventClient.eventHighScore : TDGame.BestHeroScore()));
		AddChild(_scoreBestLbl);
		
		_gemLbl = new TDGemLabel(TDGame.runGems);
		AddChild(_gemLbl);
		_crystalLbl = new TDCrystalLabel(TDGame.crystals);
		AddChild(_crystalLbl);
		_gemBestLbl = new FLabel("TDGameFont", "top "+TDGame.bestRunGems);
		AddChild(_gemBestLbl);
		// Both "top" labels are drawn at half alpha so they read as secondary to the current
		// values.
		_gemBestLbl.alpha = _scoreBestLbl.alpha = 0.5f;
		
		_partyLbl = new TDPartyLabel(_heroes.Count);
		AddChild(_partyLbl);
		
		int numStages = TDGame.numStages;
		int curStage = TDGame.StageNumber();
		// Road segments are created before the dots, so the dots are drawn over them.
		for (int i = 0; i < numStages - 1; i++) {
			FSprite stageLine = new FSprite("stage_road");
			_stageLines.Add(stageLine);
			AddChild(stageLine);
		}
		curDot = null;
		// For each index, earlier stages use the completed image, the current stage uses the
		// active image, and later ones use the open image, with a separate image for the last. For
		// example, with 5 stages and curStage 2: completed, completed, active, open, open_last.
		for (int i = 0; i < numStages; i++) {
			string dotStr = "stage_completed";
			if (i == curStage) { dotStr = "stage_active"; }
			if (i >  curStage) { dotStr = (i == numStages - 1 ? "stage_open_last" : "stage_open");}
			FSprite stageDot = new FSprite(dotStr);
			if (i == curStage) {
				curDot = stageDot;
				// The current stage's dot pulses between scale 1 and 1.25, half a second each way.
				// The chain repeats without end (-1 iterations) until HandleRemovedFromStage
				// completes it.
				Tween scaleUp = new Tween(stageDot, 0.5f, new TweenConfig().floatProp("scale", 1.25f));
				Tween scaleDown = new Tween(stageDot, 0.5f, new TweenConfig().floatProp("scale", 1f));
				chainBadge = new TweenChain();
				chainBadge.setIterations(-1, LoopType.PingPong);
				chainBadge.append(scaleUp).append(scaleDown);
				chainBadge.play();
			}
			_stageDots.Add(stageDot);
			AddChild(stageDot);
		}
		
		// The statue is shown only when this room level is mapped to a hero unlock and that hero
		// is not yet in unlockedCharList. It pulses like the active dot, and DoLayout stands it on
		// curDot.
		if (TDGame.heroUnlockedAtStage.ContainsKey(TDGame.roomLevel) && !TDGame.unlockedCharList.Contains(TDGame.heroUnlockedAtStage[TDGame.roomLevel])) {
			int unlockId = TDGame.heroUnlockedAtStage[TDGame.roomLevel];
			statue = new FSprite("hero"+unlockId+"_d2");
			AddChild(statue);
			Tween scaleUp = new Tween(statue, 0.5f, new TweenConfig().floatProp("scale", 1.25f));
			Tween scaleDown = new Tween(statue, 0.5f, new TweenConfig().floatProp("scale", 1f));
			
			chainChar = new TweenChain();
			chainChar.setIterations(-1, LoopType.PingPong);
			chainChar.append(scaleUp).append(scaleDown);
			chainChar.play();
		}
		
		_roomLbl = new FContainer();
		FSprite nameSprite = new FSprite("stagename_"+(guildMode ? "arena": ""+(TDGame.StageNumber()+1)));
		FSprite numberSprite = new FSprite("stage_"+TDGame.PrestigeNumber()+"");
		_roomLbl.AddChild(nameSprite);
		_roomLbl.AddChild(numberSprite);
		// The name sprite is shifted left by the number's width. The number is then placed past
		// the name's right half, so the pair together sits roughly centred in _roomLbl.
		nameSprite.x -= numberSprite.width;
		numberSprite.x = nameSprite.x+nameSprite.width/2f+numberSprite.width;
		AddChild(_roomLbl);
		
		_shareButton = new TDButton("button_sharevideo");
		_shareButton.anchorX = 0f;
		_shareButton.anchorY = 1f;
		_shareButton.y = _crystalLbl.y - _crystalLbl.height;
		// The share button is always created and laid out. It is added to the display and to the
		// focus list only when recording is enabled and the game is over.
		_shareButton.SignalRelease += new System.Action<TDButton>(HandleShareButton);
		if (NBReplayManager.IsRecordingEnabled() && TDGamePage._gameOver) {
			_buttons.Add(_shareButton);
			AddChild(_shareButton);
		}
		
		
		// Random.Range with int arguments excludes the upper bound, so any index from 0 to
		// _tips.Length-1 can be drawn.
		tipstring = _tips[UnityEngine.Random.Range(0, _tips.Length)];
		_tipLbl = new FLabel("TDGameFont",tipstring);
		_tipLbl.alpha = 0.75f;
		AddChild(_tipLbl);
		

		_boostsTitle = new FLabel("TDGameFont", "Select Buffs");
		AddChild(_boostsTitle);
		
		int boostsLeft = 0;
		
		_boostParty = new TDButton("boost_party");
		_boostParty.SignalRelease += HandleBoostButton;
		// Each buff is keyed by its button's sprite element name. The fill frame image is
		// "boostfill_" plus the uses left, and DoLayout rebuilds the same name later.
		boostsLeft = TDGame.GetBoostsLeft(_boostParty.sprite.element.name);
		if (boostsLeft > 0) { boostsActive++; }
		_boostPartyFrame = new FSprite("boostfill_"+boostsLeft+"");
		// Fast Forward is offered only outside arena mode, and only while the room level is more
		// than one below the level the best hero score reaches. Otherwise the button is created
		// but never added, which DoLayout detects through its null container.
		if (!guildMode && TDGame.roomLevel < TDGame.instance.LevelReachedWithScore(TDGame.BestHeroScore())-1) {
			AddChild(_boostParty);
			AddChild(_boostPartyFrame);
			_buttons.Add(_boostParty);
			if (boostsLeft == 0) { _boostButtons.Add(_boostParty); }
		}

		
		_boostVital = new TDButton("boost_vitality");
		_buttons.Add(_boostVital);
		AddChild(_boostVital);
		_boostVital.SignalRelease += HandleBoostButton;
		boostsLeft = TDGame.GetBoostsLeft(_boostVital.sprite.element.name);
		if (boostsLeft > 0) { boostsActive++; }
		if (boostsLeft == 0) { _boostButtons.Add(_boostVital); }
		_boostVitalFrame = new FSprite("boostfill_"+boostsLeft+"");
		AddChild(_boostVitalFrame);
		
		_boostSwift = new TDButton("boost_swiftness");
		_buttons.Add(_boostSwift);
		AddChild(_boostSwift);
		_boostSwift.SignalRelease += HandleBoostButton;
		boostsLeft = TDGame.GetBoostsLeft(_boostSwift.sprite.element.name);
		if (boostsLeft > 0) { boostsActive++; }
		if (boostsLeft == 0) { _boostButtons.Add(_boostSwift); }
		_boostSwiftFrame = new FSprite("boostfill_"+boostsLeft+"");
		AddChild(_boostSwiftFrame);
		
		_boostShield = new TDButton("boost_shield");
		_buttons.Add(_boostShield);
		AddChild(_boostShield);
		_boostShield.SignalRelease += HandleBoostButton;
		boostsLeft = TDGame.GetBoostsLeft(_boostShield.sprite.element.name);
		if (boostsLeft > 0) { boostsActive++; }
		if (boostsLeft == 0) { _boostButtons.Add(_boostShield); }
		_boostShieldFrame = new FSprite("boostfill_"+boostsLeft+"");
		AddChild(_boostShieldFrame);
		
		_boostAttack = new TDButton("boost_attack");
		_buttons.Add(_boostAttack);
		AddChild(_boostAttack);
		_boostAttack.SignalRelease += HandleBoostButton;
		boostsLeft = TDGame.GetBoostsLeft(_boostAttack.sprite.element.name);
		if (boostsLeft > 0) { boostsActive++; }
		if (boostsLeft == 0) { _boostButtons.Add(_boostAttack); }
		_boostAttackFrame = new FSprite("boostfill_"+boostsLeft+"");
		AddChild(_boostAttackFrame);
		

		DoLayout();
		// Start moves the share button off the left edge, overriding the x DoLayout just gave it,
		// then tweens it in over half a second. Later DoLayout calls snap it straight to its
		// resting place.
		this._shareButton.x = -Futile.screen.halfWidth - this._shareButton.width;
		Go.to(this._shareButton, 0.5f, new TweenConfig().setDelay(0f).floatProp("x", -Futile.screen.halfWidth + 6f ));
		// The face-camera tip is checked only when recording is on and the platform reports
		// face-cam recording support.
		if (NBReplayManager.IsRecordingEnabled() && Everyplay.SharedInstance.FaceCamIsVideoRecordingSupported()) {
			NBReplayManager.CheckFaceTip();
		}

		TDGame.Log("TDResultPage.Start() End");
	}
	

	
	
	void HandleShareButton (TDButton btn)
	{
		NBReplayManager.ShowRecording();
	}
	
	void HandleResize(bool fromOrientation) {
		DoLayout();
	}
	
	/// <summary>
	/// Opens a purchase dialog only when the buff has no uses left. A buff that is already active
	/// does nothing when tapped. The dialog carries the button in data, so BuyBoost knows which
	/// buff was confirmed.
	/// </summary>
	void HandleBoostButton(TDButton button) {
		TDGame.Log("Boost: " + button.sprite.element.name + " clicked");
		TDGame.Log("Boosts active:"+boostsActive);
		TDGame.Log("Boosts left:"+TDGame.GetBoostsLeft(button.sprite.element.name));
		
		int cost = CostForBoost(button);
		if (TDGame.GetBoostsLeft(button.sprite.element.name) <= 0) {
			// Fast Forward's text is the default because _boostParty is the only buff button with
			// no branch below.
			string boostText = "Fast Forward:\nSkips to the next stage and adds a party member if available.";
			if (button == _boostAttack) { boostText = "Attack Buff:\nIncreases the attack speed of all your party members by 25%.";
			} else if (button == _boostShield) { boostText = "Shield Buff:\nGives your main hero a bubble shield at the start of each stage.";
			} else if (button == _boostSwift) { boostText = "Swiftness Buff:\nIncreases the run speed of your party by 25%.";
			} else if (button == _boostVital) { boostText = "Vitality Buff:\nIncreases the health of all your party members by 25%.";
			}
			TDDialog boostDialog = new TDDialog(boostText+(button == _boostParty ? "\n\nUse for "+cost+" token?" : "\n\nEnable this buff for this game for "+cost+" token?"), "Cancel,Buy", false);
			boostDialog.data = button;
			boostDialog.SignalSelection += BuyBoost;
			TDDialogQueue.addDialog(boostDialog);
		}
	}
	
	/// <summary>
	/// Button index 1 is "Buy", the second entry in "Cancel,Buy". Any other choice does nothing.
	/// </summary>
	void BuyBoost(TDDialog dlg) {
		if (dlg.buttonIdx == 1) {
			//user confirmed purchase
			TDButton btn = (TDButton)dlg.data;
			// With too few tokens, the sorry dialog is handed to TDPurchasePage.HandleCancelToIAP
			// with data set to 0.
			if (TDGame.crystals < CostForBoost(btn)) {
				TDDialog notEnoughDialog = new TDDialog("You do not have enough tokens, sorry!", "Continue", false);
				notEnoughDialog.data = 0;
				notEnoughDialog.SignalSelection += TDPurchasePage.HandleCancelToIAP;
				TDDialogQueue.addDialog(notEnoughDialog);

			} else {
				boostsActive++;
				TDGame.crystals -= CostForBoost(btn);
				NBSoundManager.PlaySound("crystal_pickup");
				_crystalLbl.SetScore(TDGame.crystals);
				// Fast Forward never gets a use count, so it can be bought again on the next
				// result page. Every other buff is set to one use, which DoLayout shows in its
				// frame and which stops HandleBoostButton from offering it again.
				if (btn != _boostParty) { TDGame.SetBoostsLeft(btn.sprite.element.name, 1); }
                // The layout runs before the save so the frame images pick up the new count right
                // away.
                DoLayout();
                TDGame.instance.SaveGameData();
				
				Dictionary<string,string> dict = new Dictionary<string, string>();
				dict["buff"] = btn.sprite.element.name;
				TDGame.flurryLogEventWithParameters("Buff_Purchase", dict, false);
				
				if (btn == _boostParty) {
					// Fast Forward moves to the next room and sets mobs to the score for that
					// level. It then reopens this page with "reload" (and guild mode carried
					// over), so the screen is rebuilt for the new stage.
					TDGame.roomLevel++;
					TDGame.mobs = TDGame.instance.ScoreAtLevel(TDGame.roomLevel);
					
					// A hero is added only while the party is smaller than the unlocked list. This
					// keeps the redraw loop able to find an unlocked id that is not already in the
					// party.
					if (TDGame.party.Count < TDGame.unlockedCharList.Count) {
						int id = TDGame.unlockedCharList[UnityEngine.Random.Range(0, TDGame.unlockedCharList.Count)];
						while (TDGame.party.Contains(id)) {
							id = TDGame.unlockedCharList[UnityEngine.Random.Range(0, TDGame.unlockedCharList.Count)];
						}
						TDGame.party.Add(id);
						TDCharacter hero = new TDCharacter(TDCharacterType.Hero, id);
						AddChild(hero);
						_heroes.Add(hero);
						hero.facing = TDCharacterDir.Right;
						hero.Animate();
					}
					Dictionary<string,object> args = new Dictionary<string, object>();
					if (guildMode) { args["guildmode"] = 1; }
					args["reload"] = 1;
					TDGame.instance.GoToPage(TDPageType.ResultPage, args);
				}
			}
		}
	}
	/// <summary>
	/// Positions everything from the current screen size. The parchment covers the bottom of the
	/// screen at a height of at least 210. For example, a 320-high screen (halfHeight 160) gets
	/// height 210, so its top edge is at -160+210 = 50. The scrolling strip, the middle corners,
	/// the bar and the party row are all placed at that edge.
	/// </summary>
	void DoLayout() {
		TDGame.Log("TDResultPage.DoLayout()");
		_parchment.SetAnchor(0f,0f);
		_parchment.SetPosition(-Futile.screen.halfWidth, -Futile.screen.halfHeight);
		if (Futile.screen.halfHeight > 210f) {
			_parchment.height = Futile.screen.halfHeight;
		} else {
			_parchment.height = 210f;
		}
		_parchment.width = Futile.screen.width;
		
		_parchmentTexture.SetAnchor(0f, 0f);
		_parchmentTexture.SetPosition(_parchment.x, _parchment.y);
		_parchmentTexture.width = _parchment.width;
		_parchmentTexture.height = _parchment.height;
		
		_background.SetAnchor(0f, 0f);
		_background.SetPosition(-Futile.screen.halfWidth , _parchment.y + _parchment.height);
		_background.width = _parchment.width;
		
		_mtlCorner.SetAnchor(0f, 0f);
		_mtlCorner.SetPosition(-Futile.screen.halfWidth, _parchment.y + _parchment.height);
		_mtrCorner.SetAnchor(1f, 0f);
		_mtrCorner.SetPosition(Futile.screen.halfWidth, _parchment.y + _parchment.height);
		_mblCorner.SetAnchor(0f, 1f);
		_mblCorner.SetPosition(-Futile.screen.halfWidth, _parchment.y + _parchment.height);
		_mbrCorner.SetAnchor(1f, 1f);
		_mbrCorner.SetPosition(Futile.screen.halfWidth, _parchment.y + _parchment.height);
		
		_tlCorner.anchorX = 0f;
		_tlCorner.anchorY = 1f;
		_tlCorner.x = -Futile.screen.halfWidth;
		_tlCorner.y = Futile.screen.halfHeight;
		_trCorner.anchorX = 1f;
		_trCorner.anchorY = 1f;
		_trCorner.x = Futile.screen.halfWidth;
		_trCorner.y = Futile.screen.halfHeight;
		_blCorner.anchorX = 0f;
		_blCorner.anchorY = 0f;
		_blCorner.x = -Futile.screen.halfWidth;
		_blCorner.y = -Futile.screen.halfHeight;
		_brCorner.anchorX = 1f;
		_brCorner.anchorY = 0f;
		_brCorner.x = Futile.screen.halfWidth;
		_brCorner.y = -Futile.screen.halfHeight;
		
		//corners on top of everything else
		_mtlCorner.MoveToTop();
		_mtrCorner.MoveToTop();
		_mblCorner.MoveToTop();
		_mbrCorner.MoveToTop();
		_tlCorner.MoveToTop();
		_trCorner.MoveToTop();
		_blCorner.MoveToTop();
		_brCorner.MoveToTop();
		
		//stretch bar
		_barStretch.SetAnchor(0f,0.5f);
		_barStretch.SetPosition(-Futile.screen.halfWidth + 35f, _parchment.y + _parchment.height);
		_barStretch.width = Futile.screen.width - 70f;
		
		
		// Heroes sit 16 above the parchment edge, 26 apart, centred on x = 0. The list is walked
		// backwards, so _heroes[0] ends up rightmost. For example, with 3 heroes: _heroes[2] at
		// -26, _heroes[1] at 0, _heroes[0] at 26.
		float partyY = _parchment.y + _parchment.height + 16f;
		float charW = 26f;
		float rowWidth = charW * _heroes.Count;
		float charX = -rowWidth/2f; 
		for (int i=0; i < _heroes.Count; i++) {
			TDCharacter hero = _heroes[_heroes.Count - 1 - i];
			if (hero != null) {
				hero.x = charX + i*charW + charW/2f;
				hero.y = partyY;
			}
		}
			
			
		// Continue sits just right of centre. Add Hero mirrors it on the left, using the continue
		// button's width for both.
		_continueButton.x = 10f + _continueButton.sprite.width/2f;
		_continueButton.y = - Futile.screen.halfHeight + 8 + _continueButton.sprite.height / 2;
		
		_addHeroButton.x = - 10f - _continueButton.sprite.width/2f;
		_addHeroButton.y = _continueButton.y;
		
		// Score and gem labels are right-aligned to the screen edge from their own widths. The
		// party and token labels are inset the same amount from the left edge.
		_scoreLbl.x = Futile.screen.halfWidth - _scoreLbl.width - _scoreLbl.height / 8f - 16f;
		_gemLbl.x = Futile.screen.halfWidth - _gemLbl.width - _scoreLbl.height / 8f - 16f;
		
		_partyLbl.x = - Futile.screen.halfWidth + _scoreLbl.height / 8f + 16f;
		_crystalLbl.x = _partyLbl.x;
		
		_scoreBestLbl.anchorX = 1f;
		_scoreBestLbl.x = _scoreLbl.x + _scoreLbl.width;
		_gemBestLbl.anchorX = 1f;
		_gemBestLbl.x = _scoreBestLbl.x;
		
		
		_scoreLbl.y = Futile.screen.halfHeight - _scoreLbl.height / 8f - 2f;
		_scoreBestLbl.y = _scoreLbl.y - _scoreLbl.height - 5f;
		_gemLbl.y = _scoreLbl.y - _scoreLbl.height - 16f;
		_gemBestLbl.y = _gemLbl.y - _gemLbl.height - 9f;
		
		_partyLbl.y = _scoreLbl.y - 4f;
		_crystalLbl.y = _partyLbl.y - _partyLbl.height - 9f;
		
		_shareButton.y = _crystalLbl.y - _crystalLbl.height;
		_shareButton.x = -Futile.screen.halfWidth + 6f;
		
		//stage path indicator
		int separation = 45; //distance between dots
		// Dots are spaced 45 apart and centred on x = 0. separation/2 is integer division (22).
		// For example, with 5 dots: rowWidth 225 and start_x -90.5, giving dots at -90.5, -45.5,
		// -0.5, 44.5 and 89.5. Each road segment starts 22 right of its dot, bridging to the next
		// one.
		rowWidth = separation * _stageDots.Count;
		float start_x = 0f - rowWidth / 2f + separation/2; 
		for (int i = 0; i < _stageDots.Count; i++) {
			FSprite stageDot = _stageDots[i];
			stageDot.SetPosition(start_x + i*separation, _parchment.y + (int)(_parchment.height * 0.75f));
		}
		
		// statue exists only when curDot was also set in Start, since both come from the same
		// Start run.
		if (statue != null) {
			statue.SetAnchor(0.5f, 0f);
			statue.SetPosition(curDot.x, curDot.y - 4f);
		}

		for (int i = 0; i < _stageLines.Count; i++) {
			FSprite stageLine = _stageLines[i];
			stageLine.SetPosition(_stageDots[i].x + separation/2, _stageDots[i].y);
		}
		
		
		_boostsTitle.y = _mblCorner.y - 20f;
		_boostAttack.anchorY = _boostShield.anchorY = _boostParty.anchorY = _boostVital.anchorY = _boostSwift.anchorY = 1f;
		_boostAttackFrame.anchorY = _boostShieldFrame.anchorY = _boostPartyFrame.anchorY = _boostVitalFrame.anchorY = _boostSwiftFrame.anchorY = 1f;
		
		// The frame images are rebuilt from the stored counts on every layout. This is how a
		// purchase in BuyBoost shows up without new sprites.
		_boostAttackFrame.element = Futile.atlasManager.GetElementWithName("boostfill_"+TDGame.GetBoostsLeft(_boostAttack.sprite.element.name)+"");
		_boostShieldFrame.element = Futile.atlasManager.GetElementWithName("boostfill_"+TDGame.GetBoostsLeft(_boostShield.sprite.element.name)+"");
		_boostPartyFrame.element = Futile.atlasManager.GetElementWithName("boostfill_"+TDGame.GetBoostsLeft(_boostParty.sprite.element.name)+"");
		_boostVitalFrame.element = Futile.atlasManager.GetElementWithName("boostfill_"+TDGame.GetBoostsLeft(_boostVital.sprite.element.name)+"");
		_boostSwiftFrame.element = Futile.atlasManager.GetElementWithName("boostfill_"+TDGame.GetBoostsLeft(_boostSwift.sprite.element.name)+"");
		
		// Portrait places the stage name midway between the best-score label and the parchment
		// edge, and spaces buffs one width apart. Landscape pins the name 32 below the top and
		// spaces buffs 1.5 widths apart.
		if (Futile.screen.currentOrientation == ScreenOrientation.Portrait || Futile.screen.currentOrientation == ScreenOrientation.PortraitUpsideDown) {
			_roomLbl.y = (_scoreBestLbl.y - _mtrCorner.y)/2f;
			float boosty;
			boosty = _boostsTitle.y - 6f;
			float boostSpacing = _boostAttack.width*1f;
			// When Fast Forward was never added, the row shifts left half a spacing so the
			// remaining four stay centred. For example, with spacing 40: vital -60, swift -20,
			// shield 20, attack 60.
			float xOffset= (_boostParty.container == null ? -boostSpacing/2f : 0);
			_boostSwift.SetPosition(0 + xOffset, boosty);
			_boostSwiftFrame.SetPosition(_boostSwift.x, _boostSwift.y);
			
			_boostVital.SetPosition(-boostSpacing + xOffset, boosty);
			_boostVitalFrame.SetPosition(_boostVital.x, _boostVital.y);
			
			_boostParty.SetPosition(-boostSpacing*2f + xOffset, boosty);
			_boostPartyFrame.SetPosition(_boostParty.x, _boostParty.y);
			
			_boostShield.SetPosition(boostSpacing + xOffset, boosty);
			_boostShieldFrame.SetPosition(_boostShield.x, _boostShield.y);
			
			_boostAttack.SetPosition(boostSpacing*2f + xOffset, boosty);
			_boostAttackFrame.SetPosition(_boostAttack.x, _boostAttack.y);
		} else {
			_roomLbl.y = Futile.screen.halfHeight - 32f;
			float boosty;
			boosty = _boostsTitle.y - 6f;
			float boostSpacing = _boostAttack.width*1.5f;
			float xOffset= (_boostParty.container == null ? -boostSpacing/2f : 0);
			_boostSwift.SetPosition(0 + xOffset, boosty);
			_boostSwiftFrame.SetPosition(_boostSwift.x, _boostSwift.y);

			_boostVital.SetPosition(-boostSpacing + xOffset, boosty);
			_boostVitalFrame.SetPosition(_boostVital.x, _boostVital.y);

			_boostParty.SetPosition(-boostSpacing*2f + xOffset, boosty);
			_boostPartyFrame.SetPosition(_boostParty.x, _boostParty.y);

			_boostShield.SetPosition(boostSpacing + xOffset, boosty);
			_boostShieldFrame.SetPosition(_boostShield.x, _boostShield.y);

			_boostAttack.SetPosition(boostSpacing*2f + xOffset, boosty);
			_boostAttackFrame.SetPosition(_boostAttack.x, _boostAttack.y);
		}
		
		// The tip is centred vertically in the gap between the buff row and the continue button,
		// moved down 4, and rounded to a whole pixel.
		float tiptop = _boostSwift.y - _boostSwift.height/2f;
		float tipbottom = _continueButton.y + _continueButton.height/2f;
		_tipLbl.y = (int)(tipbottom + (tiptop-tipbottom)/2f - 4f);

		//wrap the tip text to the screen width
		string fullTip = tipstring;
		string wrappedTip = string.Empty;
		_tipLbl.text = wrappedTip;
		// Greedy wrap: each word is tried after a space and measured with CreateTextQuads. If the
		// text grows wider than 95% of the screen, the word goes after a newline instead. After
		// the loop the label's text equals wrappedTip.
		string[] tipWords = fullTip.Split(new char[] {' '});
		float maxTipWidth = Futile.screen.width * 0.95f;
		for (int i = 0; i < tipWords.Length; i++) {
			string word = tipWords[i];
			_tipLbl.text = wrappedTip + " " + word;
			TDGame.Log("new text:" + _tipLbl.text);
			TDGame.Log("new text width:" + _tipLbl.textRect);
			_tipLbl.CreateTextQuads();
			if (_tipLbl.textRect.width > maxTipWidth) {
				_tipLbl.text = wrappedTip + "\n" + word;
				wrappedTip = wrappedTip + "\n" + word;
			} else {
				wrappedTip = wrappedTip + " " + word;
			}
		}
		
		TDGame.Log("TDResultPage.DoLayout() End");
	}
	
	
	
	void HandleContinueButton(TDButton button) {
		TDGame.Log("Continue Button Tapped");
		// Continue goes to the game only when the first party slot holds a hero. Arena mode is
		// passed on through args.
		if (TDGame.party[0] > 0) {
			Dictionary<string, object> args = new Dictionary<string, object>();
			if (guildMode) { args["guildmode"] = 1; }
			TDGame.instance.GoToPage(TDPageType.Game, args);
		}
	}
	
	void HandleAddHeroButton(TDButton button) {
		TDGame.Log("Add hero button tapped");
		// The party counts as full when it has as many heroes as there are unlocked ones. That
		// check is what keeps the redraw loop in HandleAddHeroDialog able to finish.
		if (TDGame.party.Count == TDGame.unlockedCharList.Count) {
			TDDialog full = new TDDialog("Your party is already at full strength!", "Continue", false);
			TDDialogQueue.addDialog(full);
			// cant add to full party
		} else if (TDGame.crystals > 0) {
			TDDialog addHero = new TDDialog("Add a random hero to your party for 1 token?", "Cancel,Add Hero", false);
			addHero.SignalSelection += HandleAddHeroDialog;
			TDDialogQueue.addDialog(addHero);
		} else { //not enough tokens
			TDDialog notEnoughDialog = new TDDialog("You do not have enough tokens, sorry!", "Continue", false);
			notEnoughDialog.data = 0;
			notEnoughDialog.SignalSelection += TDPurchasePage.HandleCancelToIAP;
			TDDialogQueue.addDialog(notEnoughDialog);
		}
	}
	
	void HandleAddHeroDialog(TDDialog dlg) {
		// Index 1 is "Add Hero". Random unlocked ids are drawn until one is not already in the
		// party, then the token is spent. The layout runs so the new hero joins the row, and both
		// the run string and the game data are saved.
		if (dlg.buttonIdx == 1) {
			int id = TDGame.unlockedCharList[UnityEngine.Random.Range(0, TDGame.unlockedCharList.Count)];
			while (TDGame.party.Contains(id)) {
				id = TDGame.unlockedCharList[UnityEngine.Random.Range(0, TDGame.unlockedCharList.Count)];
			}
			TDGame.party.Add(id);
			TDCharacter hero = new TDCharacter(TDCharacterType.Hero, id);
			AddChild(hero);
			_heroes.Add(hero);
			hero.facing = TDCharacterDir.Right;
			hero.Animate();
			TDGame.crystals--;
			_crystalLbl.SetScore(TDGame.crystals);
			_partyLbl.SetCount(TDGame.party.Count);
			
			NBSoundManager.PlaySound("crystal_pickup");
            DoLayout();
			SaveProgress();
            TDGame.instance.SaveGameData();
		}
	}
	
	void HandleUpdate() {
		// Every second frame, the token label is refreshed from TDGame.crystals and the heroes
		// re-animate. This catches token changes made elsewhere, such as a store purchase.
		if (_animFrame % 2 == 0) {
			_crystalLbl.SetScore(TDGame.crystals);
			_crystalLbl.x = _partyLbl.x; 
			for (int i=0; i < _heroes.Count; i++) {
				_heroes[i].Animate();
			}
		}
		
		// The strip scrolls by 30 per second, independent of frame rate.
		_background.scrollX += 30 * Time.deltaTime;
		
		_animFrame++;
		
		
		// While a dialog is shown, input is ignored so keys only act on the dialog.
		if (TDDialogQueue.currentDialog() != null) { return; }
		
		if (NBUtils.selectSelected()) {
			// input select triggers continue
			if (_acceptKeyboardDefaults) {
				HandleContinueButton(_continueButton);
			} else {
				// IndexOf gives -1 for a button that was never added, and _btnIdx is never
				// negative, so absent buttons never match. A focused share button has no branch
				// here and falls through to continue.
				if (_btnIdx == _buttons.IndexOf(_continueButton)) {
					HandleContinueButton(_continueButton);
				} else if (_btnIdx == _buttons.IndexOf(_addHeroButton)) {
					HandleAddHeroButton(_addHeroButton);
				} else if (_btnIdx == _buttons.IndexOf(_boostParty)) {
					HandleBoostButton(_boostParty);
				} else if (_btnIdx == _buttons.IndexOf(_boostVital)) {
					HandleBoostButton(_boostVital);
				} else if (_btnIdx == _buttons.IndexOf(_boostSwift)) {
					HandleBoostButton(_boostSwift);
				} else if (_btnIdx == _buttons.IndexOf(_boostShield)) {
					HandleBoostButton(_boostShield);
				} else if (_btnIdx == _buttons.IndexOf(_boostAttack)) {
					HandleBoostButton(_boostAttack);
				} else {
					HandleContinueButton(_continueButton);
				}
			}
		} else if (NBUtils.rightSelected()) {
			// Left and right wrap around the list. Every button is dimmed to half alpha and only
			// the focused one is shown at full.
			_acceptKeyboardDefaults = false;
			foreach(TDButton b in _buttons) {
				b.sprite.alpha = 0.5f;
			}
			if (_btnIdx+1 >= _buttons.Count) {
				_btnIdx = 0;
			} else {
				_btnIdx++;
			}
			_buttons[_btnIdx].sprite.alpha = 1f;
		} else if (NBUtils.leftSelected()) {
			_acceptKeyboardDefaults = false;
			foreach(TDButton b in _buttons) {
				b.sprite.alpha = 0.5f;
			}
			if (_btnIdx-1 < 0) {
				_btnIdx = _buttons.Count-1;
			} else {
				_btnIdx--;
			}
			_buttons[_btnIdx].sprite.alpha = 1f;
		} else if (NBUtils.upSelected() || NBUtils.downSelected()) {
			_acceptKeyboardDefaults = false;
			// Up and down toggle between the bottom pair and the buff row. The buff row starts at
			// Fast Forward, or at Vitality when Fast Forward is not listed.
			if (_btnIdx == _buttons.IndexOf(_continueButton) || _btnIdx == _buttons.IndexOf(_addHeroButton)) {
				_btnIdx = _buttons.IndexOf(_boostParty);
				if (_btnIdx < 0) { _btnIdx = _buttons.IndexOf(_boostVital); }
			} else {
				_btnIdx = _buttons.IndexOf(_continueButton);
			}
			foreach(TDButton b in _buttons) {
				b.sprite.alpha = 0.5f;
			}
			_buttons[_btnIdx].sprite.alpha = 1f;
		} else if (NBUtils.backSelected()) {
			// Backing out of the first room refunds one token for each hero beyond the first,
			// clears the run and its save (an arena run has none), and returns to party select.
			if (TDGame.roomLevel == 1) {
				if (TDGame.party.Count > 1) {
					TDGame.crystals += TDGame.party.Count - 1;
				}
				if (!guildMode) { PlayerPrefs.DeleteKey("progress"); }
				TDGame.instance.ResetGameVars();
				Dictionary<String,Object> args = new Dictionary<string, object>();
				// Arena mode also gives one more token back on top of the per-hero refund.
				if (guildMode) { TDGame.crystals += 1; args["guildmode"] = 1; }
				// The stored "pcount" value is decremented unless consoleUnlocked is set.
				if (!TDGame.consoleUnlocked) {
					PlayerPrefs.SetInt("pcount", PlayerPrefs.GetInt("pcount") - 1);
				}
				TDGame.instance.GoToPage(TDPageType.PartySelect, args);
			} else {
				// Past the first room, backing out asks before quitting. Index 1 is "Quit", which
				// closes the application.
				TDDialog confirmQuitDialog = new TDDialog("Would you like to quit? (Progress will be saved)", "Cancel,Quit", false);
				confirmQuitDialog.SignalSelection += HandleQuitDialog;
				TDDialogQueue.addDialog(confirmQuitDialog);
			}
		}
	}
	
	void HandleQuitDialog(TDDialog dlg) {
		if (dlg.buttonIdx == 1) {
			TDGame.Log("QUITTING");
			Application.Quit();
		}
	}
	
	/// <summary>
	/// The layout, resize and per-frame handlers are hooked only while the page is on stage. They
	/// are unhooked in HandleRemovedFromStage.
	/// </summary>
	public override void HandleAddedToStage() {
		Futile.screen.SignalOrientationChange += DoLayout;
		Futile.screen.SignalResize += HandleResize;
		Futile.instance.SignalUpdate += HandleUpdate;
		base.HandleAddedToStage();
	}
	
	public override void HandleRemovedFromStage() {
		Futile.screen.SignalOrientationChange -= DoLayout;
		Futile.screen.SignalResize -= HandleResize;
		Futile.instance.SignalUpdate -= HandleUpdate;
		// Unloads the two atlases Start loaded (the background by its element's name) and
		// completes the looping tween chains, which would otherwise repeat without end.
		Futile.atlasManager.UnloadImage("Atlases/parchment_tile");
		Futile.atlasManager.UnloadImage(_background.element.name);
		if (chainBadge != null) { chainBadge.complete(); }
		if (chainChar != null) { chainChar.complete(); }
		base.HandleRemovedFromStage();
	}
}
