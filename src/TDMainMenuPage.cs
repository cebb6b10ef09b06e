/*
 * Builds and runs the game's title screen: a stretched background, a row of looping additive flame
 * animations along the bottom edge, four corner pieces, the logo, and the menu buttons, some with
 * pulsing scale tweens. Start creates everything once, and DoLayout positions it for the current
 * screen size and orientation; DoLayout runs again on resize or orientation change. Button presses
 * arrive either as touch release signals or as key and stick input polled each frame by
 * HandleUpdate, which moves a focus index through _buttons and calls the same handlers. The stage
 * add and remove overrides attach and detach the screen and update listeners and finish the tween
 * chains.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using Prime31;


public class TDMainMenuPage :TDPage
{
	private FSprite _bg;
	/// <summary>
	/// Width in pixels of one flame frame, read from a throwaway sprite; used both for the tile
	/// count and for the x spacing of each tile.
	/// </summary>
	private int flameWidth;
	
	private FSprite _tlCorner;
	private FSprite _trCorner;
	private FSprite _blCorner;
	private FSprite _brCorner;
	private FSprite _logo;
	private TDButton _playButton;
	private TDButton _questButton;
	private TDButton _shopButton;
	private TDButton _optionsButton;
	
	private TDButton _awardsButton;
	private TDButton _gamesButton;
	private TDButton _videoButton;
	
	
	private FSprite _copyright;
	
	/// <summary>
	/// Created once in Start and only repositioned in DoLayout, so the count must already cover the
	/// widest layout.
	/// </summary>
	private List<TDAnim> _flames = new List<TDAnim>();
	
	/// <summary>
	/// Focus order for key navigation: quest, options, shop, then awards and games if shown, with
	/// play always last.
	/// </summary>
	private List<TDButton> _buttons = new List<TDButton>();
	/// <summary>
	/// Index into _buttons of the focused button; it stays within 0 to Count-1 because moves wrap
	/// at both ends.
	/// </summary>
	private int _btnIdx;
	
	/// <summary>
	/// Lets one stick or key push move the focus just once; cleared on each move and set again when
	/// the axis returns to centre.
	/// </summary>
	private bool _acceptKeyMovement = true;
	
	private TweenChain chainBtn;
	private TweenChain chainBadge;
	private TweenChain chainLbl;
	private TweenChain chainHover;
	
	
	/// <summary>
	/// Only forwards args to the base page; all building happens in Start.
	/// </summary>
	public TDMainMenuPage(Dictionary<string, object> args) : base(args) 
	{
		TDGame.Log("TDMainMenuPage()");
	}
	
	
	
	
	public override void Start()
	{
		_bg = new FSprite("bg_gradient");
		AddChild(_bg);
		
		
		// Uses the larger screen side so the flames still span the width after a rotation, since
		// no tiles are added on relayout. Example: 1024x768 with 200-wide frames gives ceil(5.12)
		// = 6 tiles.
		int maxSize = (int)(Futile.screen.width > Futile.screen.height ? Futile.screen.width : Futile.screen.height);
		
		FSprite tempFlame = new FSprite("firewall_1");
		flameWidth = (int)tempFlame.width;
		int tileCount = (int)Mathf.Ceil((float)maxSize / flameWidth);
		
		for(int i=0; i<tileCount; i++){
			TDAnim flame = new TDAnim("firewall_", 0.1f);
			flame.loop = true;
			// Bottom-left anchor lets DoLayout lay tiles edge to edge from the left screen edge
			// upward from the bottom.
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
		
		
		_logo = new FSprite("logo");
		AddChild(_logo);
		
		
		_playButton = new TDButton("button_play", null, "clickSound");
		_playButton.SignalRelease += HandlePlayButton;

		// During the tutorial the play button pulses between scale 1 and 1.1, 0.5 seconds each
		// way, with a chain that repeats until completed.
		if (TDGame.tutorial)
		{
			Tween playGrow = new Tween(_playButton, 0.5f, new TweenConfig().floatProp("scale", 1.1f));
			Tween playShrink = new Tween(_playButton, 0.5f, new TweenConfig().floatProp("scale",  1f));
		
			chainBtn = new TweenChain();
			chainBtn.setIterations(-1, LoopType.PingPong);
			chainBtn.append(playGrow).append(playShrink);
		
			chainBtn.play();
		}

		_questButton = new TDButton("button_quests");
		AddChild(_questButton);
		_questButton.SignalRelease += HandleQuestButton;	
		
		
		_shopButton = new TDButton("button_shop");
		AddChild(_shopButton);
		_shopButton.SignalRelease += HandleShopButton;
		
		// The badge shows the number of affordable unlockable items and appears only when there is
		// at least one and the tutorial is off.
		int affordableCount = TDShopPage.AffordableUnlockableItems();
		if (affordableCount > 0 && !TDGame.tutorial) {
			FSprite badge = new FSprite("shopbadge");
			FLabel shopCnt = new FLabel("TDGameFont", affordableCount.ToString());
			
			_shopButton.AddChild(badge);
			_shopButton.AddChild(shopCnt);
			
			// Positions are relative to the shop button, so the badge moves with it; the label
			// sits one pixel down and left of the badge centre.
			badge.SetPosition(12, 44);
			shopCnt.SetPosition(badge.x - 1, badge.y - 1);
			
			Tween badgeGrow = new Tween(badge, 0.5f, new TweenConfig().floatProp("scale", 1.25f));
			Tween badgeShrink = new Tween(badge, 0.5f, new TweenConfig().floatProp("scale",  1f));
		
			chainBadge = new TweenChain();
			chainBadge.setIterations(-1, LoopType.PingPong);
			chainBadge.append(badgeGrow).append(badgeShrink);
		
			chainBadge.play();
			
			
			Tween countGrow = new Tween(shopCnt, 0.5f, new TweenConfig().floatProp("scale", 1.25f));
			Tween countShrink = new Tween(shopCnt, 0.5f, new TweenConfig().floatProp("scale",  1f));
		
			chainLbl = new TweenChain();
			chainLbl.setIterations(-1, LoopType.PingPong);
			chainLbl.append(countGrow).append(countShrink);
		
			chainLbl.play();
			
		}
		
		
		_optionsButton = new TDButton("button_options");
		AddChild(_optionsButton);
		_optionsButton.SignalRelease += HandleOptionsButton;
		
		bool showAwards = false;
		_awardsButton = new TDButton("button_stats");
		bool showGames = false;
		_gamesButton = new TDButton("button_games");
		
		_videoButton = new TDButton("button_videos");
		if (Everyplay.SharedInstance.IsSupported())
		{
			AddChild(_videoButton);
			_videoButton.SignalRelease += HandleVideosButton;
		}
		
		_buttons.Add(_questButton);
		_buttons.Add(_optionsButton);
		_buttons.Add(_shopButton);
		
		Debug.Log(_buttons.Count);
		
		if (showAwards)
		{
			_buttons.Add(_awardsButton);
		}
		
		if (showGames)
		{
			_buttons.Add(_gamesButton);
		}
		
		Debug.Log(_buttons.Count);
		
		_buttons.Add(_playButton);
		// Focus starts on play, which is the last entry.
		_btnIdx = _buttons.IndexOf(_playButton);
		
		
		
		DoLayout();
		
		
		// Leaves the title track running if it is already playing, so it does not restart when
		// returning from another page.
		if (!NBSoundManager.IsPlayingMusic())
		{
			NBSoundManager.PlayMusic("title");
		}

		// Added after the other buttons so it is the last child of the page.
		AddChild(_playButton);
	}
	
	
	/// <summary>
	/// Each call makes a new looping chain and overwrites chainHover, so only the latest one is
	/// completed on removal.
	/// </summary>
	private void HoverButton()
	{
		TDButton btn = _buttons[_btnIdx];
		
		Tween grow = new Tween(btn, 0.3f, new TweenConfig().floatProp("scale", 1.05f));
		Tween shrink = new Tween(btn, 0.3f, new TweenConfig().floatProp("scale",  0.95f));
		
		chainHover = new TweenChain();
		chainHover.setIterations(-1, LoopType.PingPong);
		chainHover.append(grow).append(shrink);
	
		chainHover.play();
	}
	
	
	/// <summary>
	/// Only adapts the resize signal, which passes a bool, to DoLayout.
	/// </summary>
	private void HandleResize(bool fromOrientation)
	{
		DoLayout();
	}
	
	
	private void DoLayout()
	{
		 _bg.anchorX = 0f;
		
		// stretch desired for bg...
		_bg.x = -Futile.screen.halfWidth;
		
		// Scales the background to exactly the screen size on both axes, ignoring the texture's
		// aspect ratio.
		_bg.scaleY = Futile.screen.height / _bg.textureRect.height;
		
		_bg.scaleX = Futile.screen.width / _bg.textureRect.width;
				
		
		
		
		for(int i=0; i<_flames.Count; i++){
			TDAnim flame = _flames[i];
			
			// Tile i has its left edge at i flame widths from the left screen edge.
			flame.x = -Futile.screen.halfWidth + (flameWidth * i);	
			flame.y = -Futile.screen.halfHeight;
		}
		
		
		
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
	
		
		
		
		_logo.anchorY = 1f;
		_logo.y = Futile.screen.halfHeight - 16;
		
		
		
		if (Futile.screen.currentOrientation == ScreenOrientation.Portrait || Futile.screen.currentOrientation == ScreenOrientation.PortraitUpsideDown  ) {
			// doing this for portrait...
			_playButton.anchorY = 1;
			_playButton.y = -Futile.screen.halfHeight / 2;
			
			// The logo is top-anchored, so its bottom edge is y minus height. Example: half height
			// 512, logo 200 high gives logo.y 496 and logoBottom 296; play top at -256 leaves 552
			// units, so the row sits at 296 - 184 = 112.
			float logoBottom = _logo.y - _logo.height;
			float verticalSpaceForButtons = Mathf.Abs(_playButton.y - logoBottom);
			
			_shopButton.x = 0;
			_shopButton.y = (logoBottom - verticalSpaceForButtons / 3);
			
			_optionsButton.y = _questButton.y = _shopButton.y;
			_questButton.x = _shopButton.x - _shopButton.width - 8;
			_optionsButton.x = _shopButton.x + _shopButton.width + 8;
			
			_awardsButton.x = -_shopButton.width/2 - 4;
			_awardsButton.y = (logoBottom - verticalSpaceForButtons * 2/3 - 8);
			_gamesButton.x = _shopButton.width/2 + 4;
			_gamesButton.y = _awardsButton.y;
			// A null container means the awards button is not on stage, so games is centred alone.
			if (_awardsButton.container == null) {
				_gamesButton.x = 0;
			}	
			
			_videoButton.anchorX = 0.5f;
			_videoButton.anchorY = 0;
			_videoButton.x = 0;
			_videoButton.y = -Futile.screen.halfHeight;
		}
		
		else {
			// Doing this for landscape.
			_shopButton.x = 0;
			// Landscape puts all the small buttons in one row under the logo, stepping by the shop
			// width plus an 8-unit gap; this assumes all the buttons share the shop button's
			// width.
			_shopButton.y = _logo.y - _logo.height - _shopButton.height/2 - 16;
			
			_gamesButton.y = _awardsButton.y = _optionsButton.y = _questButton.y = _shopButton.y;
			
			_optionsButton.x = _shopButton.x - _shopButton.width - 8;
			_questButton.x = _optionsButton.x - _shopButton.width - 8;
			_awardsButton.x = _shopButton.x + _shopButton.width + 8;
			_gamesButton.x = _awardsButton.x + _shopButton.width + 8;
			
			
			float buttonBottom = _shopButton.y - _shopButton.height/2;
			float verticalSpaceForButtons = Mathf.Abs(-Futile.screen.halfHeight - buttonBottom);
		
			// Shifts the row so the buttons on stage are centred. With a step of 108: awards but
			// no games moves everything right by 54; neither moves quest, options and shop right
			// by 108 to -108, 0 and 108; games without awards first takes the awards slot and then
			// shifts 54.
			if (_gamesButton.container == null) 
			{
				if (_awardsButton.container != null) {
					_shopButton.x += 0.5f * (_shopButton.width + 8);
					_questButton.x += 0.5f * (_shopButton.width + 8);
					_optionsButton.x += 0.5f * (_shopButton.width + 8);
					_awardsButton.x += 0.5f * (_shopButton.width + 8);
				} 
				else {
					_shopButton.x += 1f * (_shopButton.width + 8);
					_questButton.x += 1f * (_shopButton.width + 8);
					_optionsButton.x += 1f * (_shopButton.width + 8);
				}
			}
			else {
				if (_awardsButton.container == null) {
					_gamesButton.x -= 1f * (_shopButton.width + 8);
					_shopButton.x += 0.5f * (_shopButton.width + 8);
					_questButton.x += 0.5f * (_shopButton.width + 8);
					_optionsButton.x += 0.5f * (_shopButton.width + 8);
					_gamesButton.x += 0.5f * (_shopButton.width + 8);
				} 
			}
			
			
			_playButton.anchorY = 0.5f;
			// Centres the play button vertically in the gap between the row's bottom edge and the
			// screen bottom.
			_playButton.y = buttonBottom - verticalSpaceForButtons/2;
			
			_videoButton.anchorY = _videoButton.anchorX = 0;
			_videoButton.x = -Futile.screen.halfWidth + 16;
			_videoButton.y = -Futile.screen.halfHeight + 12;
		}
	}
	
	
	private void HandlePlayButton(TDButton button)
	{
		TDGame.Log("Play Button Tapped");
		Dictionary<string, object> args = new Dictionary<string, object>();
		
		// Tutorial players go straight into a game and skip party selection.
		if (TDGame.tutorial) {
			TDGame.instance.GoToPage(TDPageType.Game, args);
		}
		else {
			TDGame.instance.GoToPage(TDPageType.PartySelect, args);
		}
	}
	
	
	private void HandleShopButton(TDButton button)
	{
		TDGame.Log("Shop Button Tapped");
		if (TDGame.tutorial) {
			TDDialogQueue.addDialog(new TDDialog("You must complete the tutorial first, sorry!\n\nPress the Play button.", "Continue", false));
		}
		else {
			Dictionary<string, object> args = new Dictionary<string, object>();
			TDGame.instance.GoToPage(TDPageType.ShopPage, args);
		}
	}
	
	
	private void HandleOptionsButton(TDButton button)
	{
		TDGame.Log("Options Button Tapped");
		Dictionary<string, object> args = new Dictionary<string, object>();
		TDGame.instance.GoToPage(TDPageType.Options, args);
	}
	
	
	private void HandleGamesButton(TDButton button)
	{
		TDGame.Log("http://www.games-studio.example/moregames.php?platform=" + Application.platform.ToString());
		Application.OpenURL("http://www.games-studio.example/moregames.php?platform=" + Application.platform.ToString());
	}
	
	
	private void HandleQuestButton(TDButton button)
	{
		// The quest page opens only when the best hero score is at least 90; below that a dialog
		// explains the requirement.
		if (TDGame.BestHeroScore() < 90) {
			TDDialogQueue.addDialog(new TDDialog("You must reach Courtyard 1 before entering the arena.", "Continue", false));
		}
		else {
			TDGame.Log("Quest Button Tapped");
			Dictionary<string, object> args = new Dictionary<string, object>();
			TDGame.instance.GoToPage(TDPageType.ArenaPage, args);
		}
	}
	
	
	private void HandleAwardsButton(TDButton button)
	{
	}
	
	
	private void HandleVideosButton(TDButton button)
	{
		NBReplayManager.ShowVideos();
	}
	
	
	private void HandleQuitDialog(TDDialog dlg)
	{
		// second button (1) quits the game
		if (dlg.buttonIdx == 1) {
			TDGame.Log("QUITTING");
			Application.Quit();
		}
	}
	
	
	
	public override void HandleAddedToStage()
	{
		// Attached here and detached in HandleRemovedFromStage, so layout and input run only while
		// the page is on stage.
		Futile.screen.SignalOrientationChange += DoLayout;
		Futile.screen.SignalResize += HandleResize;
		
		Futile.instance.SignalUpdate += HandleUpdate;
		
		base.HandleAddedToStage();
		
	}
	
	
	protected void HandleUpdate()
	{		
		// Don't process input if a dialog is up.
		if (TDDialogQueue.currentDialog() != null) {
			// Also stops the back key from queuing a second quit dialog while one is open.
			return;
		}
		
		// Matches the focused index against each button's position in _buttons; IndexOf gives -1
		// for a button not in the list, which never equals the index, so buttons not in the list
		// are never chosen.
		if (NBUtils.selectSelected()) {
			if (_btnIdx == _buttons.IndexOf(_playButton)) {
				HandlePlayButton(_playButton);
			}
			else if (_btnIdx == _buttons.IndexOf(_questButton)) {
				HandleQuestButton(_questButton);
			}
			else if (_btnIdx == _buttons.IndexOf(_optionsButton)) {
				HandleOptionsButton(_optionsButton);
			}
			else if (_btnIdx == _buttons.IndexOf(_shopButton)) {
				HandleShopButton(_shopButton);
			}
			else if (_btnIdx == _buttons.IndexOf(_awardsButton)) {
				HandleAwardsButton(_awardsButton);
			}
			else if (_btnIdx == _buttons.IndexOf(_gamesButton)) {
				HandleGamesButton(_gamesButton);
			}
		}
		
		else if (NBUtils.backSelected()) {
			TDDialog qdlg = new TDDialog("Would you like to quit?", "Cancel,Quit", false);
			qdlg.SignalSelection += HandleQuitDialog;
			TDDialogQueue.addDialog(qdlg);
		}
		
		
		else if(_acceptKeyMovement && NBUtils.rightSelected())
		{
			_acceptKeyMovement = false;
			
			// All buttons are dimmed to half alpha and only the focused one is set back to full,
			// so exactly one stands out.
			foreach(TDButton b in _buttons) {
				b.sprite.alpha = 0.5f;
			}
			
			// Wraps from the last entry (play) back to the first.
			if (_btnIdx+1 >= _buttons.Count) {
				_btnIdx = 0;
			}
			else {
				_btnIdx++;
			}
			
			_buttons[_btnIdx].sprite.alpha = 1f;
		}
		
		
		else if(_acceptKeyMovement && NBUtils.leftSelected())
		{
			_acceptKeyMovement = false;

			foreach(TDButton b in _buttons) {
				b.sprite.alpha = 0.5f;
			}
			
			// Wraps from the first entry to the last (play).
			if (_btnIdx-1 < 0) {
				_btnIdx = _buttons.Count-1;
			}
			else {
				_btnIdx--;
			}
			
			_buttons[_btnIdx].sprite.alpha = 1f;
		}
		
		
		else if (_acceptKeyMovement && (NBUtils.upSelected() || NBUtils.downSelected())) {
			_acceptKeyMovement = false;
		
			// Up or down toggles between play and the first entry (quest), treating play as its
			// own row.
			if (_btnIdx == _buttons.IndexOf(_playButton)) {
				_btnIdx = 0;
			}
			else {
				_btnIdx = _buttons.IndexOf(_playButton);
			}

			foreach(TDButton b in _buttons) {
				b.sprite.alpha = 0.5f;
			}
							
			_buttons[_btnIdx].sprite.alpha = 1f;
		}
		
		
		
		// Checked every frame regardless of the branches above, so the next movement is accepted
		// once the stick or key is released.
		if (NBUtils.axisCenter()) {
			_acceptKeyMovement = true;
		}
		
	}
	
	public override void HandleRemovedFromStage()
	{
		Futile.screen.SignalOrientationChange -= DoLayout;
		Futile.screen.SignalResize -= HandleResize;
		Futile.instance.SignalUpdate -= HandleUpdate;

		// Each chain exists only if Start or HoverButton made it, hence the null checks before
		// completing.
		if (chainBtn != null) chainBtn.complete();
		if (chainBadge != null) chainBadge.complete();
		if (chainLbl != null) chainLbl.complete();
		if (chainHover != null) chainHover.complete();
		
		
		base.HandleRemovedFromStage();
		
	}
}
