/*
 * Shows an event leaderboard page with a stretched gradient background, a row of animated flames
 * along the bottom, corner decorations, a title, a board panel and six buttons. Start lays these
 * out and asks the event client for the global board, with loadDefault as the callback; a loading
 * dialog stays open until loadLB or clientError removes it. The three tab buttons switch between
 * the global, crew and all-time boards. The score button switches each board to or from its "10"
 * variant, and every request passes loadLB as the callback. HandleUpdate adds directional
 * controller navigation over the same buttons. Screen and update signals are attached while the
 * page is on stage.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TDEventLBPage : TDPage
{
	private FSprite _bg;
	private FSprite _tlCorner;
	private FSprite _trCorner;
	private FSprite _blCorner;
	private FSprite _brCorner;
	/// <summary>
	/// Panel that the title, tab row, score button and score rows are all positioned against; its y
	/// is never moved, so it stays at 0.
	/// </summary>
	private FSprite _lbBg;
	private TDButton _guildBtn;
	private TDButton _inGuildBtn;
	private TDButton _pastBtn;
	private TDButton _myScoreBtn;
	private TDButton _helpButton;
	private TDButton _backButton;
	private FLabel _titleLbl;
	/// <summary>
	/// Holds only the score rows; tab handlers may set it to null while waiting, and loadLB
	/// recreates it.
	/// </summary>
	private FContainer _lbContain;
	
	private TDEventClient _eventClient;
	/// <summary>
	/// Holds whichever blocking dialog is current, either the loading dialog or the error dialog;
	/// each replacement first removes the previous one from the queue.
	/// </summary>
	private TDDialog _loadingDlg;
	private TDEventRegister _regDlg;
	
	/// <summary>
	/// The board on screen; its type decides which board each button requests next, and it is null
	/// while a requested board has not arrived.
	/// </summary>
	private TDEventLB _currentLB;
	
	/// <summary>
	/// Navigation row: 0 is the bottom row (back and score buttons), 1 is the tab row and 2 is the
	/// help button.
	/// </summary>
	private int _btnLvlIdx;
	/// <summary>
	/// Column within the tab row: 0 all guilds, 1 in guild, 2 past 30 days.
	/// </summary>
	private int _btnIdx = 1;
	/// <summary>
	/// Index into _buttons of the highlighted button, which select input activates.
	/// </summary>
	private int _btnSelIdx;
	/// <summary>
	/// Width of one flame frame, used both for the flame count and for spacing the flames.
	/// </summary>
	private int flameWidth;
	private List<TDAnim> _flames = new List<TDAnim>();
	private List<TDButton> _buttons = new List<TDButton>();
	
	/// <summary>
	/// Reuses a TDEventClient component already on the Futile game object, adding one only when
	/// none is found.
	/// </summary>
	public TDEventLBPage (Dictionary<string, object> args) : base(args)
	{
		TDGame.Log ("TDEventPage()");
		_eventClient = (TDEventClient)Futile.instance.gameObject.GetComponent(typeof(TDEventClient));
		if (_eventClient == null) {
			Futile.instance.gameObject.AddComponent("TDEventClient");
			_eventClient = (TDEventClient)Futile.instance.gameObject.GetComponent(typeof(TDEventClient));
		}
	}
	
	/// <summary>
	/// Children draw in the order they are added, so the flames sit over the gradient and the
	/// panel, tabs and buttons sit over the corners.
	/// </summary>
	public override void Start ()
	{
		_bg = new FSprite("bg_gradient");
		AddChild(_bg);
		
		// This takes the larger screen side, so the flame row covers the full
		// width in either orientation. For example, width 1024 with 200-pixel frames gives
		// ceil(5.12) = 6 flames.
		int maxSize = (int)(Futile.screen.width > Futile.screen.height ? Futile.screen.width : Futile.screen.height);

		// Created only to measure the frame width; it is never added to the page.
		FSprite tempFlame = new FSprite("firewall_1");
		flameWidth = (int)tempFlame.width;
		
		int flameCount = (int)Math.Ceiling((float)maxSize / flameWidth);
		for (int i = 0; i < flameCount; i++)
		{
			TDAnim flame = new TDAnim("firewall_", 0.1f);
			flame.loop = true;
			// A bottom-left anchor lets DoLayout place each flame at the screen's left edge plus i
			// flame widths.
			flame.SetAnchor(0f, 0f);
			flame.shader = FShader.Additive;
			AddChild(flame);
			_flames.Add(flame);
		}
	
		_tlCorner = new FSprite("corner_topleft");
		AddChild(_tlCorner);
		
		_trCorner = new FSprite("corner_topright");
		AddChild(_trCorner);
		
		_blCorner = new FSprite("corner_bottomleft");
		AddChild(_blCorner);
		
		_brCorner = new FSprite("corner_bottomright");
		AddChild(_brCorner);
		
		// The title starts as "#" plus the saved crew name; loadDefault later appends the hours
		// left.
		_titleLbl = new FLabel("TDGameFont","#"+PlayerPrefs.GetString("TDEventCrew", "Velrebex"));
		AddChild(_titleLbl);
		
		_lbBg = new FSprite("dialog_bg");
		AddChild(_lbBg);
		
		_lbContain = new FContainer();
		AddChild(_lbContain);
		_lbContain.y = _lbBg.y;
		
		_inGuildBtn = new TDButton("button_inguild");
		_buttons.Add(_inGuildBtn);
		_inGuildBtn.SignalRelease += HandleInGuildButton;
		AddChild(_inGuildBtn);
		
		// Starts with its "_off" sprite because the default board is the global one, and the
		// "_off" sprite marks the active tab.
		_guildBtn = new TDButton("button_allguilds_off");
		_buttons.Add(_guildBtn);
		_guildBtn.SignalRelease += HandleAllGuildButton;
		// The all-guilds and past tabs sit one button width plus 10 pixels to either side of the
		// in-guild tab at x 0.
		_guildBtn.x = -_guildBtn.sprite.width - 10;
		AddChild(_guildBtn);
		
		_pastBtn = new TDButton("button_guilds30d");
		_buttons.Add(_pastBtn);
		_pastBtn.SignalRelease += HandleGuild30d;
		_pastBtn.x = _pastBtn.sprite.width+10;
		AddChild(_pastBtn);
		
		_myScoreBtn = new TDButton("button_top10");
		_buttons.Add(_myScoreBtn);
		_myScoreBtn.SignalRelease += HandleMyScoreButton;
		AddChild(_myScoreBtn);
		
		_backButton = new TDButton("button_back");
		_buttons.Add(_backButton);
		// The back button is highlighted first, which matches the starting row 0.
		_btnSelIdx = _buttons.IndexOf(_backButton);
		AddChild(_backButton);
		_backButton.SignalRelease += HandleBackButton;
		
		_helpButton = new TDButton("button_help");
		_buttons.Add(_helpButton);
		_helpButton.SignalRelease += HandleHelpButton;
		AddChild(_helpButton);
		
		// DoLayout reads sizes from every sprite, so it must run after all of them exist.
		DoLayout();
		
		// Show loading dialog
		_loadingDlg = new TDDialog("Loading...", null);
		_loadingDlg.shouldPop = false;
		TDDialogQueue.addDialog(_loadingDlg);
		
		
		// check for events
		_eventClient.SignalError += clientError;
		
		// A non-null result is shown at once; otherwise the page waits under the loading dialog
		// for loadDefault to be called back.
		TDEventLB lb = _eventClient.getEventLB(TDEventLBType.GlobalEvent, loadDefault);
		if (lb != null) {
			loadDefault(lb);
		}
		
		_eventClient.checkForEventIfNeeded();
	}
	
	private void HandleResize(bool fromOrientation)
	{
		DoLayout();
	}
	
	private void DoLayout ()
	{
		// background
		_bg.anchorX = 0;
		_bg.x = -Futile.screen.halfWidth;
		// Stretches the texture to fill the screen, e.g. a 512-pixel-wide texture on a
		// 1024-pixel-wide screen gets scaleX 2.
		_bg.scaleY = Futile.screen.height / _bg.textureRect.height;
		_bg.scaleX = Futile.screen.width / _bg.textureRect.width;
		
		for (int i = 0; i < _flames.Count; i++)
		{
			TDAnim flame = _flames[i];
			flame.x = -Futile.screen.halfWidth + flameWidth*i;
			flame.y = -Futile.screen.halfHeight;
		}
		
		// tl corner
		_tlCorner.anchorX = 0f;
		_tlCorner.anchorY = 1f;
		_tlCorner.x = -Futile.screen.halfWidth;
		_tlCorner.y = Futile.screen.halfHeight;
		
		// tr corner
		_trCorner.anchorX = 1f;
		_trCorner.anchorY = 1f;
		_trCorner.x = Futile.screen.halfWidth;
		_trCorner.y = Futile.screen.halfHeight;
		
		// bl corner
		_blCorner.anchorX = 0f;
		_blCorner.anchorY = 0f;
		_blCorner.x = -Futile.screen.halfWidth;
		_blCorner.y = -Futile.screen.halfHeight;
		
		// br corner
		_brCorner.anchorX = 1f;
		_brCorner.anchorY = 0f;
		_brCorner.x = Futile.screen.halfWidth;
		_brCorner.y = -Futile.screen.halfHeight;
		
		// Places the title 16 pixels above the panel's top edge.
		_titleLbl.y = _lbBg.height / 2 + 16;
		
		if (_lbContain != null) {
			_lbContain.y = _lbBg.y;
		}
		
		// Centres the tabs one third of their height below the panel top, so they overlap the
		// edge. For example, a 400-pixel panel and 60-pixel tabs give tabY 180, and the tabs span
		// 150 to 210.
		float tabY = _lbBg.y + _lbBg.height/2 - _inGuildBtn.sprite.height/3;
		_pastBtn.y = tabY;
		_guildBtn.y = tabY;
		_inGuildBtn.y = tabY;
		
		// The score button is centred on the panel's bottom edge.
		_myScoreBtn.y = _lbBg.y - _lbBg.height/2;
		
		// Keeps the back button 16 pixels in from the left edge and 8 pixels up from the bottom.
		_backButton.x = -Futile.screen.halfWidth + 16 + _backButton.sprite.width/2;
		_backButton.y = -Futile.screen.halfHeight + 8 + _backButton.sprite.height/2;
		
		// Right-aligns the help button inside the panel, level with the title.
		_helpButton.x = _lbBg.width/2 - _helpButton.width/2;
		_helpButton.y = _titleLbl.y + _helpButton.height/6;
	}
	
	private void HandleBackButton (TDButton button)
	{
		Dictionary<string, object> args = new Dictionary<string, object>();
		TDGame.instance.GoToPage(TDPageType.ArenaPage, args);
	}
	
	private void HandleHelpButton (TDButton button)
	{
		TDDialog dlg = new TDDialog("The top 30 scores from each #GuildName are counted.\n\nScores take up to 30 minutes to register.", "OK");
		TDDialogQueue.addDialog(dlg);
	}
	
	/// <summary>
	/// Swaps between a board and its "10" variant within the same category. The sprite always names
	/// the other option: "button_top10" while the full board shows and "button_myscore" while the
	/// variant shows. A type matching none of the branches leaves nextLB null.
	/// </summary>
	private void HandleMyScoreButton (TDButton button)
	{
		TDEventLB nextLB = null;
		if (_currentLB.type == TDEventLBType.GlobalEvent) {
			nextLB = _eventClient.getEventLB(TDEventLBType.Global10Event, loadLB);
			_myScoreBtn.sprite.element = Futile.atlasManager.GetElementWithName("button_myscore");
		}else if (_currentLB.type == TDEventLBType.Global10Event) {
			nextLB = _eventClient.getEventLB(TDEventLBType.GlobalEvent, loadLB);
			_myScoreBtn.sprite.element = Futile.atlasManager.GetElementWithName("button_top10");
		}else if (_currentLB.type == TDEventLBType.CrewEvent) {
			nextLB = _eventClient.getEventLB(TDEventLBType.Crew10Event, loadLB);
			_myScoreBtn.sprite.element = Futile.atlasManager.GetElementWithName("button_myscore");
		}else if (_currentLB.type == TDEventLBType.Crew10Event) {
			nextLB = _eventClient.getEventLB(TDEventLBType.CrewEvent, loadLB);
			_myScoreBtn.sprite.element = Futile.atlasManager.GetElementWithName("button_top10");
		}else if (_currentLB.type == TDEventLBType.AllTime) {
			nextLB = _eventClient.getEventLB(TDEventLBType.AllTime10, loadLB);
			_myScoreBtn.sprite.element = Futile.atlasManager.GetElementWithName("button_myscore");
		}else if (_currentLB.type == TDEventLBType.AllTime10) {
			nextLB = _eventClient.getEventLB(TDEventLBType.AllTime, loadLB);
			_myScoreBtn.sprite.element = Futile.atlasManager.GetElementWithName("button_top10");
		}
		
		if (nextLB != null) {
			loadLB(nextLB);
		} else {
			// When the board is not available yet, the rows are cleared and a fresh loading dialog
			// is shown until the loadLB callback fills them.
			_currentLB = null;
			TDDialogQueue.removeDialog(_loadingDlg);
			
			_lbContain.RemoveAllChildren();
		
			_loadingDlg = new TDDialog("Loading...", null);
			_loadingDlg.shouldPop = false;
			TDDialogQueue.addDialog(_loadingDlg);
		}
	}
	
	/// <summary>
	/// Does nothing if either global board is already showing. Otherwise the "_off" sprite marks
	/// this tab, and the score button resets to "button_top10" because the full board is requested.
	/// </summary>
	private void HandleAllGuildButton (TDButton button)
	{
		if (_currentLB.type != TDEventLBType.GlobalEvent && _currentLB.type != TDEventLBType.Global10Event) {
			_guildBtn.sprite.element = Futile.atlasManager.GetElementWithName("button_allguilds_off");
			_inGuildBtn.sprite.element = Futile.atlasManager.GetElementWithName("button_inguild");
			_pastBtn.sprite.element = Futile.atlasManager.GetElementWithName("button_guilds30d");
			_myScoreBtn.sprite.element = Futile.atlasManager.GetElementWithName("button_top10");
			
			TDEventLB eventLb = _eventClient.getEventLB(TDEventLBType.GlobalEvent, loadLB);
			if (eventLb != null) {
				loadLB(eventLb);
			} else {
				_currentLB = null;
				TDDialogQueue.removeDialog(_loadingDlg);
				
				if (_lbContain != null) {
					// The whole container is dropped here; loadLB creates a new one when the board
					// arrives.
					RemoveChild(_lbContain);
					_lbContain = null;
				}
	
			
				_loadingDlg = new TDDialog("Loading...", null);
				_loadingDlg.shouldPop = false;
				TDDialogQueue.addDialog(_loadingDlg);
			}
			
		}
	}

	/// <summary>
	/// Same as the all-guilds tab, but for the crew boards.
	/// </summary>
	private void HandleInGuildButton (TDButton button)
	{
		if (_currentLB.type != TDEventLBType.CrewEvent && _currentLB.type != TDEventLBType.Crew10Event) {
			_guildBtn.sprite.element = Futile.atlasManager.GetElementWithName("button_allguilds");
			_inGuildBtn.sprite.element = Futile.atlasManager.GetElementWithName("button_inguild_off");
			_pastBtn.sprite.element = Futile.atlasManager.GetElementWithName("button_guilds30d");
			_myScoreBtn.sprite.element = Futile.atlasManager.GetElementWithName("button_top10");
			
			TDEventLB eventLb = _eventClient.getEventLB(TDEventLBType.CrewEvent, loadLB);
			if (eventLb != null) {
				loadLB(eventLb);
			} else {
				_currentLB = null;
				TDDialogQueue.removeDialog(_loadingDlg);
				
				if (_lbContain != null) {
					RemoveChild(_lbContain);
					_lbContain = null;
				}
				
				_loadingDlg = new TDDialog("Loading...", null);
				_loadingDlg.shouldPop = false;
				TDDialogQueue.addDialog(_loadingDlg);
			}
		}
	}

	/// <summary>
	/// Same as the all-guilds tab, but for the all-time boards.
	/// </summary>
	private void HandleGuild30d (TDButton button)
	{
		if (_currentLB.type != TDEventLBType.AllTime && _currentLB.type != TDEventLBType.AllTime10) {
			_guildBtn.sprite.element = Futile.atlasManager.GetElementWithName("button_allguilds");
			_inGuildBtn.sprite.element = Futile.atlasManager.GetElementWithName("button_inguild");
			_pastBtn.sprite.element = Futile.atlasManager.GetElementWithName("button_guilds30d_off");
			_myScoreBtn.sprite.element = Futile.atlasManager.GetElementWithName("button_top10");
			
			TDEventLB eventLb = _eventClient.getEventLB(TDEventLBType.AllTime, loadLB);
			if (eventLb != null) {
				loadLB(eventLb);
			} else {
				_currentLB = null;
				TDDialogQueue.removeDialog(_loadingDlg);
				
				if (_lbContain != null) {
					RemoveChild(_lbContain);
					_lbContain = null;
				}
	
			
				_loadingDlg = new TDDialog("Loading...", null);
				_loadingDlg.shouldPop = false;
				TDDialogQueue.addDialog(_loadingDlg);
			}
			
		}
	
	}
	
	public override void Update ()
	{
		// Per-frame updates are forwarded only when a registration dialog is set.
		if (_regDlg != null) {
			_regDlg.Update();
		}
	}
	
	/// <summary>
	/// Runs every frame through SignalUpdate. While any dialog is queued, input is ignored so
	/// navigation cannot act behind the loading or error dialog. Each move dims every button to 0.5
	/// alpha and then lights the chosen one.
	/// </summary>
	private void HandleUpdate()
	{
		if(TDDialogQueue.currentDialog()!=null){ return; }
		
		if(NBUtils.rightSelected(false)){
			// Right on the tab row moves from column 0 to in-guild and from column 1 or 2 to past;
			// on the bottom row it moves to the score button.
			if(_btnLvlIdx==1){
				foreach(TDButton button in _buttons){
					button.sprite.alpha = 0.5f;
				}
				if(_btnIdx==0){
					_inGuildBtn.sprite.alpha=1;
					_btnSelIdx=_buttons.IndexOf(_inGuildBtn);
					_btnIdx=1;_btnLvlIdx=1;
				}else if(_btnIdx>0){
					_pastBtn.sprite.alpha=1;
					_btnSelIdx=_buttons.IndexOf(_pastBtn);
					_btnIdx=2;_btnLvlIdx=1;
				}
			}
			else if(_btnLvlIdx==0){
				foreach(TDButton button in _buttons)
					button.sprite.alpha = 0.5f;
				_myScoreBtn.sprite.alpha=1;_btnIdx=0;
				_btnSelIdx=_buttons.IndexOf(_myScoreBtn);
			}
		}else if(NBUtils.leftSelected(false)){
			// Left mirrors right: column 2 goes to in-guild and column 0 or 1 goes to all-guilds;
			// on the bottom row it moves to back.
			if(_btnLvlIdx==1){
				foreach(TDButton button in _buttons){
					button.sprite.alpha = 0.5f;
				}
				if(_btnIdx==2){
					_inGuildBtn.sprite.alpha=1;
					_btnSelIdx=_buttons.IndexOf(_inGuildBtn);
					_btnIdx=1;_btnLvlIdx=1;
				}else if(_btnIdx<2){
					_guildBtn.sprite.alpha=1;
					_btnSelIdx=_buttons.IndexOf(_guildBtn);
					_btnIdx=0;_btnLvlIdx=1;
				}
			}
			else if(_btnLvlIdx==0){
				foreach(TDButton button in _buttons){
					button.sprite.alpha = 0.5f;
				}
				_backButton.sprite.alpha=1;_btnIdx=0;
				_btnSelIdx=_buttons.IndexOf(_backButton);
			}
		}
		else if(NBUtils.downSelected(false)){
			foreach(TDButton button in _buttons){
				button.sprite.alpha = 0.5f;
			}
			// Down from the tab row or the bottom row lands on back; down from help lands on the
			// all-guilds tab.
			if(_btnLvlIdx==1 || _btnLvlIdx==0){
				_backButton.sprite.alpha=1;
				_btnSelIdx=_buttons.IndexOf(_backButton);
				_btnIdx=0;_btnLvlIdx=0;
			}
			else if(_btnLvlIdx==2){
				_guildBtn.sprite.alpha=1;
				_btnSelIdx=_buttons.IndexOf(_guildBtn);
				_btnIdx=0;_btnLvlIdx=1;
			}
		}else if(NBUtils.upSelected(false)){
			foreach(TDButton button in _buttons){
				button.sprite.alpha = 0.5f;
			}
			// Up from the bottom row lands on the all-guilds tab; up from the tab row or from help
			// lands on help.
			if(_btnLvlIdx==0){
				_guildBtn.sprite.alpha=1;
				_btnSelIdx=_buttons.IndexOf(_guildBtn);
				_btnIdx=0;_btnLvlIdx=1;
			}
			else if(_btnLvlIdx>0){
				_helpButton.sprite.alpha=1;
				_btnSelIdx=_buttons.IndexOf(_helpButton);
				_btnIdx=0;_btnLvlIdx=2;
			}
		}
		else if(NBUtils.selectSelected(false)){
			// Runs the handler of the highlighted button, matched by its index in _buttons.
			if(_btnSelIdx == _buttons.IndexOf(_helpButton)){
				HandleHelpButton(_helpButton);
			}else if(_btnSelIdx == _buttons.IndexOf(_backButton)){
				HandleBackButton(_backButton);
			}else if(_btnSelIdx == _buttons.IndexOf(_myScoreBtn)){
				HandleMyScoreButton(_myScoreBtn);
			}else if(_btnSelIdx == _buttons.IndexOf(_inGuildBtn)){
				HandleInGuildButton(_inGuildBtn);
			}else if(_btnSelIdx == _buttons.IndexOf(_guildBtn)){
				HandleAllGuildButton(_guildBtn);
			}else if(_btnSelIdx == _buttons.IndexOf(_pastBtn)){
				HandleGuild30d(_pastBtn);
			}
		}
		else if(NBUtils.backSelected(false)){
			// Back input always leaves the page, whatever is highlighted.
			HandleBackButton(_backButton);
		}
	}
	
	public override void HandleAddedToStage ()
	{
		// These handlers are detached in HandleRemovedFromStage so the page stops laying out and
		// reading input once it leaves the stage.
		Futile.screen.SignalOrientationChange += DoLayout;
		Futile.screen.SignalResize += HandleResize;
		Futile.instance.SignalUpdate += HandleUpdate;
		base.HandleAddedToStage ();
	}
	
	public override void HandleRemovedFromStage ()
	{
		_eventClient.SignalError -= clientError;
		Futile.screen.SignalOrientationChange -= DoLayout;
		Futile.screen.SignalResize -= HandleResize;
		Futile.instance.SignalUpdate -= HandleUpdate;
		base.HandleRemovedFromStage ();
	}
	
	/// <summary>
	/// Hours left are Hours plus Days times 24, with minutes dropped; for example 2 days, 5 hours
	/// and 40 minutes gives "53h Left". With no current event or an event ID of 0, the title gets
	/// no suffix.
	/// </summary>
	public void loadDefault (TDEventLB lb)
	{
		String daysDesc = String.Empty;
		if (_eventClient.currentEvent != null && _eventClient.currentEvent.eventID != 0) {
			TimeSpan duration = _eventClient.currentEvent.endTime - DateTime.Now;
			
			int hours = duration.Hours;
			if (duration.Days > 0) {
				hours += duration.Days * 24;
			}
			daysDesc = hours + "h Left";
		}
		_titleLbl.text = "#"+PlayerPrefs.GetString("TDEventCrew", "Velrebex") + " " + daysDesc;
		loadLB(lb);
	}
	
	/// <summary>
	/// The callback target of every board request: it records the board, closes the loading dialog,
	/// recreates the container if needed and rebuilds the rows.
	/// </summary>
	public void loadLB (TDEventLB lb)
	{
		TDGame.Log ("loadLB");
		_currentLB = lb;
		
		TDDialogQueue.removeDialog(_loadingDlg);
		
		if (_lbContain == null) {
			_lbContain = new FContainer();
			AddChild(_lbContain);
			_lbContain.y = _lbBg.y;
		}
		
		_lbContain.RemoveAllChildren();
		
		if (lb.scores.Count == 0) {
			FLabel label = new FLabel("TDGameFont", "Scores will update shortly.");
			_lbContain.AddChild(label);
		} else {
			
			// The first row sits just below the tab row, and each later row is 16 pixels lower.
			// For example, a 400-pixel panel and 60-pixel tabs give rows at 136, 120, 104 and so
			// on.
			float offY = _lbBg.height/2 - _inGuildBtn.sprite.height - 4;
			foreach (TDEventLBScore score in lb.scores) {
				
				// The group is shown only when it has a name and is either whitelisted or the
				// player's own saved crew.
				String gInfo = (score.groupName!=null && (score.groupWhitelisted || score.groupName==PlayerPrefs.GetString("TDEventCrew"))) ? ".#"+score.groupName : String.Empty;
				
				String playerName = TDGame.friendName(score.playerID);
				// The player's own row shows ".Me", a friend's row shows their name, and any other
				// row shows nothing, giving text such as "3.#Crew.Me (1200)".
				String pInfo = (score.playerID == NBUtils.playerID()) ? ".Me" : (playerName != String.Empty) ? "." + playerName : String.Empty;
					
				FLabel lbl = new FLabel("TDGameFont", score.rank + gInfo + pInfo + " (" + score.score + ")");
				lbl.anchorX = 0;
				lbl.x = -_lbBg.width/2 + 10;
				lbl.y = offY;
				offY -= 16;
				_lbContain.AddChild(lbl);
				
				// Rows of the player's crew and the player's own row are both coloured green.
				if (score.groupName == PlayerPrefs.GetString("TDEventCrew")) {
					lbl.color = Color.green;
				}
				
				if (score.playerID == NBUtils.playerID()) {
					lbl.color = Color.green;
				}
			}
		}
	}
	
	/// <summary>
	/// The flag is ignored. The loading dialog is replaced by an error dialog, and confirming it
	/// returns to the main menu.
	/// </summary>
	public void clientError (bool isError)
	{
		TDDialogQueue.removeDialog(_loadingDlg);
		
		// Show error dialog
		_loadingDlg = new TDDialog("There was an error talking to the server. Please try again later.", "OK");
		_loadingDlg.shouldPop = false;
		_loadingDlg.SignalSelection += clientErrorConfirm;
		TDDialogQueue.addDialog(_loadingDlg);
	}
	
	public void clientErrorConfirm (TDDialog dlg)
	{
		Dictionary<string, object> args = new Dictionary<string, object>();
		TDGame.instance.GoToPage(TDPageType.MainMenu, args);
	}
}
