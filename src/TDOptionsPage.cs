/*
 * Builds and runs the options screen. Start creates the background, a strip of animated flames,
 * corner art, labels and slider buttons whose art comes from the sound manager, game flags and
 * PlayerPrefs keys, then calls DoLayout to place them. DoLayout positions everything from the
 * current screen size, in two columns for portrait and three for landscape, and runs again on
 * orientation change or resize while the page is on stage. Each toggle handler flips its setting
 * and swaps the button's sprite element between on and off art. _buttons and _btnIdx form a focus
 * order that HandleUpdate steps through with left and right input and fires on select, so handlers
 * run both from touch release and from that polling.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TDOptionsPage : TDPage
{
	private FSprite _bg;
	
	/// <summary>
	/// One flame animation per flameWidth-wide slot; DoLayout lines them up left to right along the
	/// bottom edge.
	/// </summary>
	private List<TDAnim> _flames = new List<TDAnim>();
	/// <summary>
	/// Width of one flame frame, measured once in Start from a sprite that is never added to the
	/// page.
	/// </summary>
	private int flameWidth;
	
	private FSprite _tlCorner;
	private FSprite _trCorner;
	private FSprite _blCorner;
	private FSprite _brCorner;
	
	private FLabel _musicLbl;
	private FLabel _sfxLbl;
	private FLabel _tutLbl;
	private FLabel _rightHLbl;
	private FLabel _playerLbl;
	private FLabel _replayLbl;
	private FLabel _faceLbl;
	
	private TDButton _musicBtn;
	private TDButton _sfxBtn;
	private TDButton _tutBtn;
	private TDButton _rightHBtn;
	private TDButton _infoBtn;
	private TDButton _replayBtn;
	private TDButton _restoreBtn;
	private TDButton _faceBtn;
	private FLabel _verLbl;
	
	private TDButton _backButton;
	
	/// <summary>
	/// Focus order for directional input: the order of Add calls in Start is the order left and
	/// right step through, and a button not in this list cannot be focused.
	/// </summary>
	private List<TDButton> _buttons = new List<TDButton>();
	/// <summary>
	/// Index into _buttons of the focused button; it starts at 0, which is the back button because
	/// that is added first.
	/// </summary>
	private int _btnIdx;
	
	public TDOptionsPage(Dictionary<string,object> args) : base(args)
	{
		TDGame.Log("TDOptionsPage()");
	}
	
	public override void Start()
	{
		_bg = new FSprite("bg_gradient");
		AddChild(_bg);
		
		// Using the larger screen side makes the flame strip wide enough in either orientation.
		// Example: a 1024 by 768 screen with 100-wide frames gives ceil(10.24) = 11 flames.
		int maxSize = (int)(Futile.screen.width > Futile.screen.height ? Futile.screen.width : Futile.screen.height);
		FSprite tempFlame = new FSprite("firewall_1");
		flameWidth = (int)tempFlame.width;
		int flameCount = (int)Math.Ceiling((float)maxSize / flameWidth);
		for(int i = 0; i < flameCount; ++i)
		{
			TDAnim flame = new TDAnim("firewall_", 0.1f);
			flame.loop = true;
			// Bottom-left anchor lets DoLayout place each flame by its left edge on the screen
			// bottom.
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
		
		_backButton = new TDButton("button_back");
		_buttons.Add(_backButton);
		AddChild(_backButton);
		_backButton.SignalRelease += HandleBackButton;
		
		_musicLbl = new FLabel("TDGameFont", "Music");
		AddChild(_musicLbl);
		
		// Slider art shows the current state at creation; the handlers later swap only the sprite
		// element rather than rebuilding the button.
		_musicBtn = new TDButton(NBSoundManager.isMusicMuted ? "slider_off" : "slider_on");
		_buttons.Add(_musicBtn);
		AddChild(_musicBtn);
		_musicBtn.SignalRelease += HandleMusicButton;
		
		_sfxLbl = new FLabel("TDGameFont", "Sounds");
		
		_sfxBtn = new TDButton(NBSoundManager.isSFXMuted ? "slider_off" : "slider_on");
		AddChild(_sfxLbl);
		_buttons.Add(_sfxBtn);
		AddChild(_sfxBtn);
		_sfxBtn.SignalRelease += HandleSfxButton;
		
		_tutLbl = new FLabel("TDGameFont", "Tutorial");
		AddChild(_tutLbl);
		// The tutorial slider reads on while the tutcomplete key is absent.
		_tutBtn = new TDButton(PlayerPrefs.HasKey("tutcomplete") ? "slider_off" : "slider_on");
		_buttons.Add(_tutBtn);
		AddChild(_tutBtn);
		_tutBtn.SignalRelease += HandleTutButton;
		
		_rightHLbl = new FLabel("TDGameFont", "Right-handed");
		_rightHBtn = new TDButton(!TDGame.rightHanded ? "slider_off" : "slider_on");
		
		_replayLbl = new FLabel("TDGameFont", "Record Replays");
		_replayBtn = new TDButton(PlayerPrefs.HasKey("replaydisabled") ? "slider_off" : "slider_on");
		
		_faceLbl = new FLabel("TDGameFont", "Face Cam");
		// Unlike the other keys here, frontenabled being present means on.
		_faceBtn = new TDButton(PlayerPrefs.HasKey("frontenabled") ? "slider_on" : "slider_off");

		// Replay and face-cam toggles appear only on devices that can record; elsewhere they are
		// kept out of the focus order too. The face-cam toggle also needs replays on.
		if(NBReplayManager.IsRecordingDeviceSupported())
		{
			AddChild(_replayBtn);
			AddChild(_replayLbl);
			_buttons.Add(_replayBtn);
			_replayBtn.SignalRelease += HandleReplayButton;
			
			if(!PlayerPrefs.HasKey("replaydisabled"))
			{
				AddChild(_faceBtn);
				AddChild(_faceLbl);
				_buttons.Add(_faceBtn);
			}
		}
		
		_faceBtn.SignalRelease += HandleFaceButton;
		
		
		_restoreBtn = new TDButton("button_restore");
		
		_verLbl = new FLabel("TDGameFont",TDGame.version);
		AddChild(_verLbl);
		
		_infoBtn = new TDButton("button_help");
		_infoBtn.SignalRelease += HandleInfoButton;
		AddChild(_infoBtn);
		_buttons.Add(_infoBtn);
		
		// DoLayout touches every element created above, so it has to run after all of them exist.
		DoLayout();
	}
	
	/// <summary>
	/// Resize passes a bool that layout does not use, so it goes through this wrapper while
	/// orientation change binds DoLayout directly.
	/// </summary>
	private void HandleResize(bool fromOrientation)
	{
		DoLayout();
	}
	
	private void DoLayout()
	{
		// Left anchor with x at the left edge, plus scaling by screen size over texture size,
		// stretches the gradient over the whole screen.
		_bg.anchorX = 0;
		_bg.x = -Futile.screen.halfWidth;
		_bg.scaleY = (Futile.screen.height / _bg.textureRect.height);
		_bg.scaleX = (Futile.screen.width / _bg.textureRect.width);
		
		for(int i = 0; i < _flames.Count; ++i)
		{
			TDAnim flame = _flames[i];
			// Flames abut: slot i starts i frame widths from the left edge.
			flame.x = -Futile.screen.halfWidth + flameWidth * i;
			flame.y = -Futile.screen.halfHeight;
		}
		
		// Each corner is anchored at its own corner so the sprite sits flush with that screen
		// corner whatever its size.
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
		
		// The centre is offset by half the sprite size so the button's edges sit 16 from the left
		// and 8 from the bottom.
		_backButton.x = -Futile.screen.halfWidth + 16 + _backButton.sprite.width / 2;
		_backButton.y = -Futile.screen.halfHeight + 8 + _backButton.sprite.height / 2;
		
		if(Futile.screen.currentOrientation == ScreenOrientation.Portrait || Futile.screen.currentOrientation == ScreenOrientation.PortraitUpsideDown)
		{
			// Portrait: two columns a quarter of the width either side of centre, rows 50 apart,
			// each slider 26 below its label; each row is placed relative to the row above.
			_musicLbl.SetPosition(-Futile.screen.halfWidth / 2, Futile.screen.halfHeight - 50);
			_musicBtn.SetPosition(_musicLbl.x, _musicLbl.y - 26);
			
			_sfxLbl.SetPosition(Futile.screen.halfWidth / 2, _musicLbl.y);
			_sfxBtn.SetPosition(_sfxLbl.x, _sfxLbl.y - 26);
			
			_tutLbl.SetPosition(-Futile.screen.halfWidth / 2, _sfxBtn.y - 50);
			_tutBtn.SetPosition(_tutLbl.x, _tutLbl.y - 26);
			
			_rightHLbl.SetPosition(Futile.screen.halfWidth / 2, _tutLbl.y);
			_rightHBtn.SetPosition(_rightHLbl.x, _rightHLbl.y - 26);
			
			_replayLbl.SetPosition(-Futile.screen.halfWidth / 2, _tutBtn.y - 50);
			_replayBtn.SetPosition(_replayLbl.x, _replayLbl.y - 26);
			
			_faceLbl.SetPosition(Futile.screen.halfWidth / 2, _replayLbl.y);
			_faceBtn.SetPosition(_faceLbl.x, _faceLbl.y - 26);
			
			_verLbl.anchorX = 0.5f;
			_verLbl.SetPosition(_rightHLbl.x, -Futile.screen.halfHeight + 12);
			_restoreBtn.SetPosition(0, _replayBtn.y - 60);
		}
		else
		{
			// Landscape: three columns at -2/3, 0 and +2/3 of the half width, for example -320, 0
			// and 320 when halfWidth is 480; the music row starts at a fixed y of 100.
			_musicLbl.SetPosition(-Futile.screen.halfWidth / 3 * 2, 100);
			_musicBtn.SetPosition(_musicLbl.x, _musicLbl.y - 26);
			
			_sfxLbl.SetPosition(0, _musicLbl.y);
			_sfxBtn.SetPosition(_sfxLbl.x, _sfxLbl.y - 26);
			
			_tutLbl.SetPosition(-Futile.screen.halfWidth / 3 * 2, _sfxBtn.y - 50);
			_tutBtn.SetPosition(_tutLbl.x, _tutLbl.y - 26);
			
			_rightHLbl.SetPosition(0, _tutLbl.y);
			_rightHBtn.SetPosition(_rightHLbl.x, _rightHLbl.y - 26);
			
			// Replay and face cam share the row under the tutorial row, in the middle and right
			// columns.
			_replayLbl.SetPosition(0, _tutBtn.y - 50);
			_replayBtn.SetPosition(_replayLbl.x, _replayLbl.y - 26);
			
			_faceLbl.SetPosition(Futile.screen.halfWidth / 3 * 2, _tutBtn.y - 50);
			_faceBtn.SetPosition(_faceLbl.x, _faceLbl.y - 26);
			
			_verLbl.anchorX = 0.5f;
			_verLbl.SetPosition(_rightHLbl.x, -Futile.screen.halfHeight + 12);
			_restoreBtn.SetPosition(Futile.screen.halfWidth / 3 * 2, _musicBtn.y);
		}
		
		// When _playerLbl is set it takes the spot above the version label; otherwise the info
		// button does, raised by its own sprite height on the same centre line.
		if(_playerLbl != null)
		{
			_playerLbl.anchorX = _verLbl.anchorX;
			_playerLbl.SetPosition(_verLbl.x, _verLbl.y + _playerLbl.textRect.height);
		}
		else if(_infoBtn != null)
		{
			_infoBtn.anchorX = _verLbl.anchorX;
			_infoBtn.SetPosition(_verLbl.x, _verLbl.y + _infoBtn.sprite.height);
		}
	}
	
	private void HandleRestoreButton(TDButton button)
	{
		NBPurchaseManager.RestorePurchases();
	}

	private void HandleInfoButton(TDButton button)
	{
		// Shows the player ID as a support code in a scaled-down dialog; the choice made in it is
		// handled by HandleEmailSupport.
		TDDialog dlg = new TDDialog("Support Code: \n" + NBUtils.playerID(), "OK", false);
		dlg._msgLbl.scale = 0.75f;
		dlg.SignalSelection += HandleEmailSupport;
		TDDialogQueue.addDialog(dlg);
	}

	private void HandleEmailSupport(TDDialog dlg)
	{
		// Only buttonIdx 1 opens a mail draft carrying the support code and device model; any
		// other choice does nothing here.
		if (dlg.buttonIdx == 1) {
			Application.OpenURL("mailto:support@studio.example?subject=Support Code&body=Support Code:\n" + 
				NBUtils.playerID() +
				"\nDevice:\n" + SystemInfo.deviceModel);
		}
	}
	
	private void HandleBackButton(TDButton button)
	{
		// The main menu gets an empty argument dictionary.
		Dictionary<string, object> args = new Dictionary<string, object>();
		TDGame.instance.GoToPage(TDPageType.MainMenu, args);
	}
	
	private void HandleMusicButton(TDButton button)
	{
		NBSoundManager.isMusicMuted = !NBSoundManager.isMusicMuted;
		_musicBtn.sprite.element = Futile.atlasManager.GetElementWithName(NBSoundManager.isMusicMuted ? "slider_off" : "slider_on");
		
		// Unmuting restarts the title track; muting is left to the sound manager's flag.
		if(!NBSoundManager.isMusicMuted)
		{
			NBSoundManager.PlayMusic("title");
		}
	}
	
	private void HandleSfxButton(TDButton button)
	{
		NBSoundManager.isSFXMuted = !NBSoundManager.isSFXMuted;
		_sfxBtn.sprite.element = Futile.atlasManager.GetElementWithName(NBSoundManager.isSFXMuted ? "slider_off" : "slider_on");
	}
	
	private void HandleRightHButton(TDButton button)
	{
		TDGame.rightHanded = !TDGame.rightHanded;
		// Stored as 1 or 0 under righthanded so the choice persists.
		PlayerPrefs.SetInt("righthanded",TDGame.rightHanded ? 1 : 0);
		_rightHBtn.sprite.element = Futile.atlasManager.GetElementWithName(!TDGame.rightHanded ? "slider_off" : "slider_on");
	}
	
	private void HandleTutButton(TDButton button)
	{
		// After the two negations tutComplete equals whether tutcomplete exists, meaning the
		// tutorial is currently off; a press then turns it on by deleting the key, and otherwise
		// sets the key and turns it off.
		bool tutComplete = !PlayerPrefs.HasKey("tutcomplete");
		tutComplete = !tutComplete;
		
		if(tutComplete)
		{
			TDGame.tutorial = true;
			PlayerPrefs.DeleteKey("tutcomplete");
			_tutBtn.sprite.element = Futile.atlasManager.GetElementWithName("slider_on");
		}
		else
		{
			TDGame.tutorial = false;
			PlayerPrefs.SetInt("tutcomplete",1);
			_tutBtn.sprite.element = Futile.atlasManager.GetElementWithName("slider_off");
		}
	}
	
	private void HandleReplayButton(TDButton button)
	{
		if(PlayerPrefs.HasKey("replaydisabled"))
		{
			PlayerPrefs.DeleteKey("replaydisabled");
			// Turning replay recording off hides the face-cam toggle and takes it out of the
			// controller's focus order; turning it on puts it back after the replay toggle.
			AddChild(_faceBtn);
			AddChild(_faceLbl);
			// Inserting right after the replay button restores the focus order Start builds.
			_buttons.Insert(_buttons.IndexOf(_replayBtn) + 1, _faceBtn);
		}
		else
		{
			PlayerPrefs.SetInt("replaydisabled",1);
			RemoveChild(_faceBtn);
			RemoveChild(_faceLbl);
			_buttons.Remove(_faceBtn);
		}
		// The sprite is chosen from the key after the change, so it always matches the stored
		// state.
		_replayBtn.sprite.element = Futile.atlasManager.GetElementWithName(PlayerPrefs.HasKey("replaydisabled") ? "slider_off" : "slider_on");
	}
	
	private void HandleFaceButton(TDButton button)
	{
		if(PlayerPrefs.HasKey("frontenabled"))
		{
			PlayerPrefs.DeleteKey("frontenabled");
		}
		else
		{
			PlayerPrefs.SetInt("frontenabled",1);
		}
		_faceBtn.sprite.element = Futile.atlasManager.GetElementWithName(PlayerPrefs.HasKey("frontenabled") ? "slider_on" : "slider_off");
	}

	public override void HandleAddedToStage ()
	{
		// These subscriptions last only while the page is on stage and are undone in
		// HandleRemovedFromStage, so layout and input polling stop once the page leaves.
		Futile.screen.SignalOrientationChange += DoLayout;
		Futile.screen.SignalResize += HandleResize;
		Futile.instance.SignalUpdate += HandleUpdate;
		base.HandleAddedToStage ();
	}
	protected void HandleUpdate()
	{
		// Input is ignored while a queued dialog is showing, so a select press does not reach the
		// page behind it.
		if (TDDialogQueue.currentDialog() != null){
			return;
		}

		if (NBUtils.selectSelected(false))
		{
			// Select dispatches by matching _btnIdx to each button's position; a button missing
			// from _buttons gives -1 and never matches.
			if(_btnIdx == _buttons.IndexOf(_backButton))
			{
				HandleBackButton(_backButton);
			}
			else if(_btnIdx == _buttons.IndexOf(_musicBtn))
			{
				HandleMusicButton(_musicBtn);
			}
			else if(_btnIdx == _buttons.IndexOf(_sfxBtn))
			{
				HandleSfxButton(_sfxBtn);
			}
			else if(_btnIdx == _buttons.IndexOf(_tutBtn))
			{
				HandleTutButton(_tutBtn);
			}
			else if(_btnIdx == _buttons.IndexOf(_rightHBtn))
			{
				HandleRightHButton(_rightHBtn);
			}
			else if(_btnIdx == _buttons.IndexOf(_replayBtn))
			{
				HandleReplayButton(_replayBtn);
			}
			else if(_btnIdx == _buttons.IndexOf(_faceBtn))
			{
				HandleFaceButton(_faceBtn);
			}
			else if(_btnIdx == _buttons.IndexOf(_infoBtn))
			{
				HandleInfoButton(_infoBtn);	
			}
		}
		else if (NBUtils.backSelected(false)){
			// The back input leaves the page whatever is focused.
			HandleBackButton(_backButton);
		}
		else if(NBUtils.rightSelected(false))
		{
			// Every button dims to half alpha and only the newly focused one is drawn at full, so
			// the highlight follows _btnIdx.
			foreach(TDButton btn in _buttons)
			{
				btn.sprite.alpha = 0.5f;
			}
			// Wraps forward: with 6 buttons, index 5 goes to 0.
			if(_btnIdx + 1 >= _buttons.Count)
			{
				_btnIdx = 0;
			}
			else
			{
				_btnIdx++;
			}
			_buttons[_btnIdx].sprite.alpha = 1;
		}
		else if(NBUtils.leftSelected(false))
		{
			foreach(TDButton btn in _buttons)
			{
				btn.sprite.alpha = 0.5f;
			}
			// Wraps backward: index 0 goes to Count - 1.
			if(_btnIdx - 1 < 0)
			{
				_btnIdx = _buttons.Count - 1;
			}
			else
			{
				_btnIdx--;
			}
			_buttons[_btnIdx].sprite.alpha = 1;
		}
	}

	public override void HandleRemovedFromStage ()
	{
		// Must mirror HandleAddedToStage so no handler stays on the shared screen and update
		// signals.
		Futile.screen.SignalOrientationChange -= DoLayout;
		Futile.screen.SignalResize -= HandleResize;
		Futile.instance.SignalUpdate -= HandleUpdate;
		base.HandleRemovedFromStage ();
	}
}
