/*
 * Builds and runs the arena screen. The constructor finds or adds the TDEventClient component on
 * Futile's GameObject, and Start creates the background, a row of flames, the corners, the labels
 * and four buttons, lays them out and asks the client for the event. Each frame, Update redraws
 * the event text from the client's currentEvent. HandleUpdate is hooked to Futile's update only
 * while the page is on the stage, and it turns keys into button focus and presses. Taps and keys
 * end in the same handlers, which open dialogs or switch pages through TDGame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Arena screen: the running event's hero, stage and hours left (or that none runs), the player's
/// Guild, and buttons to play the event, see the leaderboards, name the Guild and go back.
/// </summary>
public class TDArenaPage : TDPage
{
	private FSprite _bg;
	
	private List<TDAnim> _flames = new List<TDAnim>();
	private int flameWidth;
	
	private FSprite _tlCorner;
	private FSprite _trCorner;
	private FSprite _blCorner;
	private FSprite _brCorner;
	
	private FSprite _titleSpr;
	private TDCharacter _hero;
	private FLabel _infoLbl;
	private FLabel _crewLbl;
	
	private TDButton _playButton;
	private TDButton _lbButton;
	private TDButton _crewButton;
	private TDButton _backButton;
	
	private List<TDButton> _buttons = new List<TDButton>();
	private int _btnIdx;
	
	private TDEventClient _eventClient;
	private TDEventRegister _regDlg;
	private bool _serverError;
	
	public TDArenaPage(Dictionary<string,object> args) : base(args)
	{
		TDGame.Log("TDArenaPage()");
		// The client is a component kept on Futile's GameObject, so later visits to this page find
		// the same one and its currentEvent; it is added only when none is there yet.
		_eventClient = (TDEventClient)Futile.instance.gameObject.GetComponent(typeof(TDEventClient));
		if (_eventClient == null) {
			Futile.instance.gameObject.AddComponent("TDEventClient");
			_eventClient = (TDEventClient)Futile.instance.gameObject.GetComponent(typeof(TDEventClient));
		}
	}
	
	public override void Start()
	{
		_bg = new FSprite("bg_gradient");
		AddChild(_bg);
		
		// The flames run side by side along the bottom, enough of them to span the longer screen
		// side. For example, a 1024-wide screen and 100-wide frames give Ceiling(10.24) = 11
		// flames.
		int maxSize = (int)(Futile.screen.width > Futile.screen.height ? Futile.screen.width : Futile.screen.height);
		FSprite tempFlame = new FSprite("firewall_1");
		flameWidth = (int)tempFlame.width;
		int flameCount = (int)Math.Ceiling((float)maxSize / flameWidth);
		for(int i = 0; i < flameCount; ++i)
		{
			TDAnim flame = new TDAnim("firewall_", 0.1f);
			flame.loop = true;
			// Anchored at the lower-left corner, so DoLayout can put flame i exactly i frame
			// widths from the left edge.
			flame.SetAnchor(0, 0);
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
		
		_titleSpr = new FSprite("stagename_arena");
		AddChild(_titleSpr);
		
		_infoLbl = new FLabel("TDGameFont", "Loading...");
		AddChild(_infoLbl);
		
		_crewLbl = new FLabel("TDGameFont", CrewText());
		AddChild(_crewLbl);
		
		// _buttons order is the controller focus order; play comes first and _btnIdx starts there.
		_playButton = new TDButton("button_playarena");
		_buttons.Add(_playButton);
		AddChild(_playButton);
		_playButton.SignalRelease += HandlePlayButton;
		
		_lbButton = new TDButton("dialog_button");
		_lbButton.AddLabel("TDGameFont", "Leaderboards", Color.white);
		_buttons.Add(_lbButton);
		AddChild(_lbButton);
		_lbButton.SignalRelease += HandleLBButton;
		
		_crewButton = new TDButton("dialog_button");
		_crewButton.AddLabel("TDGameFont", "Guild Name", Color.white);
		_buttons.Add(_crewButton);
		AddChild(_crewButton);
		_crewButton.SignalRelease += HandleCrewButton;
		
		_backButton = new TDButton("button_back");
		_buttons.Add(_backButton);
		AddChild(_backButton);
		_backButton.SignalRelease += HandleBackButton;
		
		DoLayout();
		ShowEvent();
		
		// ShowEvent has already drawn whatever the client holds; anything the client learns later
		// is picked up by the per-frame Update.
		_eventClient.checkForEventIfNeeded();
	}
	
	private void HandleResize(bool fromOrientation)
	{
		DoLayout();
	}
	
	private void DoLayout()
	{
		// Anchored at its left edge and scaled on each axis separately, so the gradient fills the
		// screen whatever its aspect.
		_bg.anchorX = 0;
		_bg.x = -Futile.screen.halfWidth;
		_bg.scaleY = (Futile.screen.height / _bg.textureRect.height);
		_bg.scaleX = (Futile.screen.width / _bg.textureRect.width);
		
		for(int i = 0; i < _flames.Count; ++i)
		{
			TDAnim flame = _flames[i];
			flame.x = -Futile.screen.halfWidth + flameWidth * i;
			flame.y = -Futile.screen.halfHeight;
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
		
		_titleSpr.SetPosition(0, Futile.screen.halfHeight - 8 - _titleSpr.height / 2);
		
		// The hero stands left of the event's description; the Guild name sits below both.
		if (_hero != null) {
			_hero.SetPosition(-Futile.screen.halfWidth / 3, 24);
			_infoLbl.anchorX = 0;
			_infoLbl.SetPosition(-Futile.screen.halfWidth / 6, 24);
		} else {
			_infoLbl.anchorX = 0.5f;
			_infoLbl.SetPosition(0, 24);
		}
		_crewLbl.SetPosition(0, -30);
		
		// The row sits 20 above the bottom plus a whole back-button height, so it clears the back
		// button beneath it. For example, halfHeight 240 with a 60-high play sprite and a 40-high
		// back sprite gives -240 + 20 + 30 + 40 = -150.
		float rowY = -Futile.screen.halfHeight + 20 + _playButton.sprite.height / 2 + _backButton.sprite.height;
		_playButton.SetPosition(0, rowY);
		// Leaderboards goes to the left of play and Guild Name to the right, each with an 8-unit
		// gap.
		_lbButton.SetPosition(-_playButton.sprite.width / 2 - 8 - _lbButton.sprite.width / 2, rowY);
		_crewButton.SetPosition(_playButton.sprite.width / 2 + 8 + _crewButton.sprite.width / 2, rowY);
		
		_backButton.x = -Futile.screen.halfWidth + 16 + _backButton.sprite.width / 2;
		_backButton.y = -Futile.screen.halfHeight + 8 + _backButton.sprite.height / 2;
	}
	
	private string CrewText()
	{
		// Reads the Guild saved under TDEventCrew; the label is refreshed when the register dialog
		// reports a selection.
		return PlayerPrefs.HasKey("TDEventCrew") ? "Your Guild: #" + PlayerPrefs.GetString("TDEventCrew") : "You have no Guild yet.";
	}
	
	/// <summary>
	/// Shows what the event client knows of the running event; called every frame, since the
	/// event arrives from the server some frames after the page opens and the hours go down.
	/// </summary>
	private void ShowEvent()
	{
		TDEvent ev = _eventClient.currentEvent;
		string info;
		// A null currentEvent means no answer yet, or a failed one once HandleClientError has run;
		// an eventID of 0 means an answer saying nothing runs.
		if (ev == null) {
			info = _serverError ? "The arena cannot be reached.\nPlease try again later." : "Loading...";
		} else if (ev.eventID == 0) {
			info = "No arena event is running.\nCome back soon!";
		} else {
			// The hero is made once, from the first running event seen. DoLayout runs again
			// because the info label's anchor and place depend on whether a hero exists.
			if (_hero == null) {
				_hero = new TDCharacter(TDCharacterType.Hero, ev.heroID);
				_hero.scale = 2;
				_hero.facing = TDCharacterDir.Down;
				_hero.Animate();
				AddChild(_hero);
				DoLayout();
			}
			// Hours left as the leaderboards page counts them: days and hours, minutes dropped.
			TimeSpan duration = ev.endTime - DateTime.Now;
			// Hours is only the part below a whole day, so the days are added back: 2 days 5 hours
			// 40 minutes gives 5 + 48 = 53.
			int hours = duration.Hours;
			if (duration.Days > 0) {
				hours += duration.Days * 24;
			}
			info = "Hero: " + _hero.name + "\nStage: " + TDGame.stageNames[ev.stage] + "\n" + hours + "h Left";
		}
		// This runs every frame and usually yields the same string, so the label is touched only
		// when the text differs.
		if (_infoLbl.text != info) {
			_infoLbl.text = info;
		}
	}
	
	public override void Update()
	{
		if (_regDlg != null) {
			// The page steps the Guild dialog for as long as _regDlg holds it;
			// HandleCrewRegistered clears the field.
			_regDlg.Update();
		}
		ShowEvent();
	}
	
	private void HandlePlayButton(TDButton button)
	{
		if (_eventClient.currentEvent == null || _eventClient.currentEvent.eventID == 0) {
			TDDialogQueue.addDialog(new TDDialog("There is no arena event to fight in right now.", "OK"));
			return;
		}
		Dictionary<string, object> args = new Dictionary<string, object>();
		args["guildmode"] = 1;
		TDGame.instance.GoToPage(TDPageType.PartySelect, args);
	}
	
	private void HandleLBButton(TDButton button)
	{
		Dictionary<string, object> args = new Dictionary<string, object>();
		TDGame.instance.GoToPage(TDPageType.EventLBPage, args);
	}
	
	private void HandleCrewButton(TDButton button)
	{
		// A fresh dialog is made on each press; its selection clears _regDlg and rewrites the
		// Guild label.
		_regDlg = new TDEventRegister();
		_regDlg.SignalSelection += HandleCrewRegistered;
		TDDialogQueue.addDialog(_regDlg);
	}
	
	private void HandleCrewRegistered(TDDialog dlg)
	{
		_regDlg = null;
		_crewLbl.text = CrewText();
	}
	
	private void HandleBackButton(TDButton button)
	{
		Dictionary<string, object> args = new Dictionary<string, object>();
		TDGame.instance.GoToPage(TDPageType.MainMenu, args);
	}
	
	public void HandleClientError(bool isError)
	{
		// After any error report, ShowEvent shows the unreachable text for as long as currentEvent
		// stays null.
		_serverError = true;
	}

	public override void HandleAddedToStage ()
	{
		// Each subscription here is undone in HandleRemovedFromStage, so a page off the stage no
		// longer reacts to keys, resizes or client errors.
		_eventClient.SignalError += HandleClientError;
		Futile.screen.SignalOrientationChange += DoLayout;
		Futile.screen.SignalResize += HandleResize;
		Futile.instance.SignalUpdate += HandleUpdate;
		base.HandleAddedToStage ();
	}
	
	protected void HandleUpdate()
	{
		// Controller input is ignored while any dialog is open.
		if (TDDialogQueue.currentDialog() != null){
			return;
		}

		// Select acts on the focused button by comparing _btnIdx with each button's position in
		// _buttons.
		if (NBUtils.selectSelected(false))
		{
			if(_btnIdx == _buttons.IndexOf(_playButton))
			{
				HandlePlayButton(_playButton);
			}
			else if(_btnIdx == _buttons.IndexOf(_lbButton))
			{
				HandleLBButton(_lbButton);
			}
			else if(_btnIdx == _buttons.IndexOf(_crewButton))
			{
				HandleCrewButton(_crewButton);
			}
			else if(_btnIdx == _buttons.IndexOf(_backButton))
			{
				HandleBackButton(_backButton);
			}
		}
		else if (NBUtils.backSelected(false)){
			HandleBackButton(_backButton);
		}
		else if(NBUtils.rightSelected(false))
		{
			FocusButton(_btnIdx + 1);
		}
		else if(NBUtils.leftSelected(false))
		{
			// Adding Count - 1 instead of subtracting 1 keeps the value non-negative for the
			// modulo in FocusButton. With four buttons, left from 0 gives 3, and right from 3
			// gives 4 % 4 = 0.
			FocusButton(_btnIdx + _buttons.Count - 1);
		}
	}
	
	private void FocusButton(int idx)
	{
		// All buttons are dimmed and only the focused one is made opaque; focus wraps at both ends.
		foreach(TDButton btn in _buttons)
		{
			btn.sprite.alpha = 0.5f;
		}
		_btnIdx = idx % _buttons.Count;
		_buttons[_btnIdx].sprite.alpha = 1;
	}

	public override void HandleRemovedFromStage ()
	{
		_eventClient.SignalError -= HandleClientError;
		Futile.screen.SignalOrientationChange -= DoLayout;
		Futile.screen.SignalResize -= HandleResize;
		Futile.instance.SignalUpdate -= HandleUpdate;
		base.HandleRemovedFromStage ();
	}
}
