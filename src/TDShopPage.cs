/*
 * Shows a shop screen that pages through a fixed list of eight items, with the static arrays
 * indexed in parallel for sprite name, descriptions and maximum level. Start builds the sprites,
 * labels, buttons and a row of looping flames, then DoLayout positions them and fills in the
 * selected item's icon, description, level bar and cost. Touch buttons and the directional and
 * select input in HandleUpdate change _selectIndex and lay out again. The unlock button opens a
 * confirmation dialog whose Buy choice spends gems, raises a level or adds a crystal, saves and
 * lays out again. Screen and update signals are connected only while on stage.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class TDShopPage : TDPage
{
	/// <summary>
	/// Index of the shown item into the parallel static arrays, kept between 0 and
	/// upgradeItems.Length - 1 by the prev and next handlers.
	/// </summary>
	int _selectIndex = 0;

	/// <summary>
	/// This array and lvl0Descs, lvlxDescs and maxUpgradeLvls must keep the same length and order,
	/// since one index is used across all four.
	/// </summary>
	public static string[] upgradeItems = new string[] {
		"powerup_loot",
		"powerup_health",
		"powerup_attack",
		"powerup_magnet",
		"powerup_bomb",
		"powerup_shield",
		"powerup_blizzard",
		"crystal_1"
	};

	public static string[] lvl0Descs = new string[] {
		"Unlock the Gem chest powerup",
		"Unlock the health bottle\npowerup",
		"Unlock the attack speed powerup",
		"Unlock the Gem magnet powerup",
		"Unlock the bomb powerup",
		"Unlock the shield powerup",
		"Unlock the blizzard powerup",
		"Buy one Token"
	};
	public static string[] lvlxDescs = new string[] {
		"Increase Gems in Chests",
		"Increase Potion healing",
		"Increase Attack speed duration",
		"Increase Magnet duration",
		"Increase Bomb blast radius",
		"Increase Shield strength",
		"Increase Ice duration",
		"Buy one Token"
	};

	public static int[] maxUpgradeLvls = new int[] {
		5,
		5,
		5,
		5,
		5,
		5,
		5,
		1
	};



	FSprite _bg;
	List<TDAnim> _flames = new List<TDAnim>();
	/// <summary>
	/// Pixel width of one flame frame, used both to count tiles in Start and to space them in
	/// DoLayout.
	/// </summary>
	int flameWidth;

	FSprite _tlCorner;
	FSprite _trCorner;
	FSprite _blCorner;
	FSprite _brCorner;

	TDButton _backButton;
	List<FSprite> _tinyitems = new List<FSprite>();

	TDButton _gemsButton;

	TDButton _prevButton;
	TDButton _nextButton;

	TDButton _unlockButton;

	TDGemLabel _gemLabel;
	TDGemLabel _unlockCost;
	TDCrystalLabel _crystalLabel;

	FSprite _icon;
	FSprite _upgradeBar;

	FLabel _description;

	FLabel _pageNum;

	/// <summary>
	/// 1 while focus is on the upper row of prev, next and unlock, 0 while it is on the back
	/// button; left, right and down act only on the upper row and up only on the lower.
	/// </summary>
	int _btnLvlIdx = 1;
	int _btnIdx = 1;
	/// <summary>
	/// Position within _buttons of the button the select input activates.
	/// </summary>
	int _btnSelIdx;
	List<TDButton> _buttons = new List<TDButton> ();

	public TDShopPage (Dictionary<string, object> args)
		: base(args)
	{
		TDGame.Log("TDShopPage()");
	}

	public static int UnlockItemCost(int itemIndex) {
		int curLvl = TDGame.GetUpgradeLevel(upgradeItems[itemIndex]);
		// Level 0 costs 0, level 1 costs 250, level 2 costs 250 + 250*1*2 = 750, level 3 costs
		// 1750 and level 4 costs 3250; the token item is a flat 1000 at any level.
		int unlockCost = curLvl == 0 ? 0 : 250 + (250 * (curLvl - 1) * curLvl);
		if (upgradeItems[itemIndex].Equals("crystal_1")) {
			unlockCost = 1000;
		}
		return unlockCost;
	}
	public static int NextAffordableItemIndex() {
		// When no item is both below its maximum level and affordable, the first item is returned.
		int fallbackIndex = 0;
		for(int itemIndex = 0; itemIndex < upgradeItems.Length; itemIndex++) {
			if (TDGame.GetUpgradeLevel(upgradeItems[itemIndex]) < maxUpgradeLvls[itemIndex] && TDGame.gems >= UnlockItemCost(itemIndex)) {
				return itemIndex;
			}
		}
		return fallbackIndex;
	}
	/// <summary>
	/// Uses the same test as NextAffordableItemIndex but counts every match instead of stopping at
	/// the first.
	/// </summary>
	public static int AffordableUnlockableItems() {
		int unlockableItems = 0;
		for(int itemIndex = 0; itemIndex < upgradeItems.Length; itemIndex++) {
			if (TDGame.GetUpgradeLevel(upgradeItems[itemIndex]) < maxUpgradeLvls[itemIndex] && TDGame.gems >= UnlockItemCost(itemIndex)) {
				unlockableItems++;
			}
		}
		return unlockableItems;
	}

	public override void Start() {
		// Opens the page on the first item the player can buy right now.
		_selectIndex = NextAffordableItemIndex();

		_bg = new FSprite("bg_gradient");
		AddChild(_bg);
		
		// Tiles along the larger screen side so the row still spans the width after rotation; a
		// 1024-pixel side with 100-pixel frames gives ceil(10.24) = 11 tiles.
		int maxSize = (int)((Futile.screen.width > Futile.screen.height) ? Futile.screen.width : Futile.screen.height);
		// Only measures a frame; it is not added to the display.
		FSprite templateSprite = new FSprite("firewall_1");
		flameWidth = (int)templateSprite.width;
		int numTiles = (int)Math.Ceiling((float)maxSize / flameWidth);
		
		for (int n = 0; n < numTiles; ++n)
		{
			TDAnim flame = new TDAnim("firewall_", 0.1f);
			flame.loop = true;
			flame.SetAnchor(0, 0);
			flame.shader = FShader.Additive;
			AddChild(flame);
			_flames.Add(flame);
		}

		// One faded thumbnail per item, in upgradeItems order, for the strip laid out in DoLayout.
		for(int itemIndex = 0; itemIndex < upgradeItems.Length; itemIndex++) {
			FSprite tinyItem = new FSprite(upgradeItems[itemIndex]);
			_tinyitems.Add(tinyItem);
			tinyItem.alpha = 0.5f;
			AddChild(tinyItem);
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

		_gemsButton = new TDButton("button_getgems");

		_unlockButton = new TDButton("button_upgrade");

		// Only back and unlock are in this list; select compares _btnSelIdx to positions here,
		// starting on unlock.
		_buttons.Add(_unlockButton);
		_btnSelIdx = _buttons.IndexOf(_unlockButton);


		AddChild(_unlockButton);
		_unlockButton.SignalRelease += HandleUnlockButton;

		_prevButton = new TDButton("button_left");
		AddChild(_prevButton);
		_prevButton.SignalRelease += HandlePrevButton;

		_nextButton = new TDButton("button_right");
		AddChild(_nextButton);
		_nextButton.SignalRelease += HandleNextButton;

		_gemLabel = new TDGemLabel(TDGame.gems);
		AddChild(_gemLabel);

		_crystalLabel = new TDCrystalLabel(TDGame.crystals);
		AddChild(_crystalLabel);

		_description = new FLabel("TDGameFont", "Upgrade description");
		AddChild(_description);

		_unlockCost = new TDGemLabel(5000);
		AddChild(_unlockCost);

		_icon = new FSprite("powerup_loot");
		AddChild(_icon);

		_upgradeBar = new FSprite("unlockbar_0");
		AddChild(_upgradeBar);

		_pageNum = new FLabel("TDGameFont", string.Empty);
		AddChild(_pageNum);

		// DoLayout reads the sprites, labels and buttons made above, so it runs only after they
		// all exist.
		DoLayout();
	}
	void HandleResize(bool fromOrientation)
	{
		DoLayout();
	}

	public void DoLayout()
	{
		_bg.anchorX = 0f;
		_bg.x = -Futile.screen.halfWidth;
		// Stretches the gradient to fill the screen exactly, whatever its texture size.
		_bg.scaleY = Futile.screen.height / _bg.textureRect.height;
		_bg.scaleX = Futile.screen.width / _bg.textureRect.width;
		
		for (int n = 0; n < _flames.Count; ++n)
		{
			TDAnim flame = _flames[n];
			flame.x = -Futile.screen.halfWidth + flameWidth * n;
			flame.y = -Futile.screen.halfHeight;
		}

		_tlCorner.anchorX = 0f; _tlCorner.anchorY = 1f;
		_tlCorner.x = -Futile.screen.halfWidth; _tlCorner.y = Futile.screen.halfHeight;
		_trCorner.anchorX = 1f; _trCorner.anchorY = 1f;
		_trCorner.x = Futile.screen.halfWidth; _trCorner.y = Futile.screen.halfHeight;
		_blCorner.anchorX = 0f; _blCorner.anchorY = 0f;
		_blCorner.x = -Futile.screen.halfWidth; _blCorner.y = -Futile.screen.halfHeight;
		_brCorner.anchorX = 1f; _brCorner.anchorY = 0f;
		_brCorner.x = Futile.screen.halfWidth; _brCorner.y = -Futile.screen.halfHeight;

		_backButton.x = -Futile.screen.halfWidth + 16 + (_backButton.sprite.width / 2);
		_backButton.y = -Futile.screen.halfHeight + 8 + (_backButton.sprite.height / 2);

		_gemsButton.anchorX = 1f; _gemsButton.anchorY = 0f;
		_gemsButton.x = Futile.screen.halfWidth - 16;
		_gemsButton.y = -Futile.screen.halfHeight  + 8;

		_prevButton.x = _backButton.x + (_backButton.width/2);
		_prevButton.y = _backButton.y + _backButton.height + (0.75f * _prevButton.height);
		// Works out to -_prevButton.x, mirroring the previous button across the centre.
		_nextButton.x = Futile.screen.halfWidth + (-Futile.screen.halfWidth - _prevButton.x);
		_nextButton.y = _prevButton.y;

		_icon.element = Futile.atlasManager.GetElementWithName(upgradeItems[_selectIndex]);
		_icon.anchorX = 0.5f; _icon.anchorY = 0.5f;
		_icon.scale = 2f;
		_icon.x = 0f;
		_icon.y = Futile.screen.halfHeight / 2;
		if (Futile.screen.currentOrientation == ScreenOrientation.LandscapeLeft ||
			Futile.screen.currentOrientation == ScreenOrientation.LandscapeRight) {
			_icon.y += 32f;
		}
		// The level is looked up by the icon's element name, which is the selected entry of
		// upgradeItems.
		int upgradeLvl = TDGame.GetUpgradeLevel(_icon.element.name);
		TDGame.Log(string.Format("upgradeLvl for element {0} is:{1}", _icon.element.name, upgradeLvl));
		// Counted as maxed at level 5 or when the item has no later-level description; the unlock
		// button then gets a disabled sprite, which HandleUnlockButton checks before acting.
		if (upgradeLvl > 0 &&
			(lvlxDescs[_selectIndex].Length == 0 ||
			upgradeLvl == 5)) {
			_description.text = "Fully upgraded!";
			_unlockButton.sprite.element = Futile.atlasManager.GetElementWithName((
			                                   upgradeItems[_selectIndex].Equals("3gem_1") ||
			                                   upgradeItems[_selectIndex].Equals("crystal_1")) ?
			                                   "button_purchase_disabled" : "button_upgrade_disabled");
			_unlockCost.isVisible = false;
		}
		else {
			_unlockButton.sprite.element = Futile.atlasManager.GetElementWithName((
			                                   upgradeItems[_selectIndex].Equals("3gem_1") ||
			                                   upgradeItems[_selectIndex].Equals("crystal_1")) ?
			                                   "button_purchase" : "button_upgrade");
			_unlockCost.isVisible = true;
			if (upgradeLvl == 0) {
				_description.text = lvl0Descs[_selectIndex];
			}
			else {
				_description.text = lvlxDescs[_selectIndex];
			}
		}
		_description.anchorY = 1f;
		_description.y = _icon.y - 32 - 12;
		// Expects one bar sprite per level, from unlockbar_0 upward.
		_upgradeBar.element = Futile.atlasManager.GetElementWithName("unlockbar_" + upgradeLvl);
		_upgradeBar.anchorY = 1f;
		_upgradeBar.y = 0f;
		if (lvlxDescs[_selectIndex].Length == 0) {
			_upgradeBar.isVisible = false;
		} else {
			_upgradeBar.isVisible = true;
		}

		float marginW = 10f;
		float pairWidth = _gemLabel.width + _crystalLabel.width + marginW;
		_gemLabel.SetScore(TDGame.gems);
		_crystalLabel.SetScore(TDGame.crystals);
		// Centres the two labels as a pair with a 10-pixel gap: the gem label starts half the pair
		// width left of centre, less 5, and the crystal label follows 5 pixels past its right end.
		_gemLabel.x = 0f - pairWidth/2f - marginW/2;
        _gemLabel.y = Futile.screen.halfHeight - 8;
		_crystalLabel.x = _gemLabel.x + _gemLabel.width + marginW/2;
		_crystalLabel.y = _gemLabel.y;

		// In landscape the unlock button hangs from the centre line and the bar sits under the
		// description; in portrait the button sits just above the back button.
		if (Futile.screen.currentOrientation == ScreenOrientation.LandscapeLeft ||
			Futile.screen.currentOrientation == ScreenOrientation.LandscapeRight) {

			_unlockButton.anchorY = 1f;
			_unlockButton.y = 0f;
			_upgradeBar.y = _description.y - _upgradeBar.height;
		}
		else {
			_unlockButton.anchorY = 0.5f;
			_unlockButton.y = _backButton.y + _backButton.height / 2 + 8;
			_unlockButton.MoveToTop();
		}

		// HandleUnlockButton and BuyItem read the cost back from this label, so layout must run
		// for the current selection before a purchase.
		int itemUnlockCost = TDShopPage.UnlockItemCost(_selectIndex);
		_unlockCost.SetScore(itemUnlockCost);
		_unlockCost.y = _upgradeBar.y - _upgradeBar.height;
		_unlockCost.x = (-_unlockCost.width / 2);
		if (upgradeItems[_selectIndex].Equals("3gem_1")) {
			_unlockCost.isVisible = false;
		}

		float spanW = 38f;
		// Leaves the selected slot empty near x = 0 and shifts later items one extra span right;
		// with _selectIndex 2 the thumbnails land at -95, -57, hidden at -19, then 57, 95 and so
		// on.
		float leftTinyX = _selectIndex * (-spanW) - (spanW/2);
		for(int itemIndex = 0; itemIndex < _tinyitems.Count; itemIndex++) {
			FSprite tinyItem = _tinyitems[itemIndex];
			tinyItem.y = _icon.y;
			tinyItem.x = leftTinyX + (itemIndex * spanW) + (itemIndex > _selectIndex ? spanW : 0);
			tinyItem.scale = 1f;
			tinyItem.isVisible = itemIndex == _selectIndex ? false : true;
		}
		// Puts the page label 16 pixels below the unlock button's bottom edge, which depends on
		// the anchor chosen above.
		_pageNum.SetPosition(0, _unlockButton.y - (_unlockButton.anchorY * _unlockButton.height) - 16);

		// The third item, for example, reads "3 of 8".
		_pageNum.text = (_selectIndex + 1) +" of "+ upgradeItems.Length;
	}

	void HandleUpdate()
	{
		// Repeats the label placement every frame so it follows gem and crystal totals changed
		// elsewhere.
		float marginW = 10f;
		_gemLabel.SetScore(TDGame.gems);
		_crystalLabel.SetScore(TDGame.crystals);
		float pairWidth = _gemLabel.width + _crystalLabel.width + marginW;
		_gemLabel.x = 0f - pairWidth/2f - marginW/2;
        _gemLabel.y = Futile.screen.halfHeight - 8;
		_crystalLabel.x = _gemLabel.x + _gemLabel.width + marginW/2;
		_crystalLabel.y = _gemLabel.y;

		// Left and right page between items only while the upper row has focus, and they also
		// reset focus to the unlock button.
		if (NBUtils.rightSelected(false)) {
			if (_btnLvlIdx == 1) {
				_gemsButton.sprite.alpha = 0.5f;
				_backButton.sprite.alpha = 0.5f;
				_prevButton.sprite.alpha = 1;
				_nextButton.sprite.alpha = 1;
				_unlockButton.sprite.alpha = 1;
				_btnIdx = 1;
				_btnSelIdx = _buttons.IndexOf (_unlockButton);
				HandleNextButton (null);
			}
		} else if (NBUtils.leftSelected(false)) {
			if (_btnLvlIdx == 1) {
				_gemsButton.sprite.alpha = 0.5f;
				_backButton.sprite.alpha = 0.5f;
				_prevButton.sprite.alpha = 1;
				_nextButton.sprite.alpha = 1;
				_unlockButton.sprite.alpha = 1;
				_btnIdx = 1;
				_btnSelIdx = _buttons.IndexOf (_unlockButton);
				HandlePrevButton (null);
			}
		} else if (NBUtils.downSelected(false)) {
			// Down moves focus to the back button and dims the upper row; up restores the upper
			// row.
			if (_btnLvlIdx == 1) {
				_backButton.sprite.alpha = 0.5f;
				_prevButton.sprite.alpha = 0.5f;
				_nextButton.sprite.alpha = 0.5f;
				_unlockButton.sprite.alpha = 0.5f;
				_btnIdx = 1;
				_backButton.sprite.alpha = 1;
				_btnSelIdx = _buttons.IndexOf (_backButton);
				_btnLvlIdx = 0;
			}
		} else if (NBUtils.upSelected(false)) {
			if (_btnLvlIdx == 0) {
				_gemsButton.sprite.alpha = 0.5f;
				_backButton.sprite.alpha = 0.5f;
				_prevButton.sprite.alpha = 1;
				_nextButton.sprite.alpha = 1;
				_unlockButton.sprite.alpha = 1;
				_btnIdx = 1;
				_btnSelIdx = _buttons.IndexOf (_unlockButton);
				_btnLvlIdx = 1;
			}
		} else if (NBUtils.selectSelected(false)) {
			// Select runs whichever button _btnSelIdx names in _buttons.
			if (_btnSelIdx == _buttons.IndexOf (_gemsButton)) {
				HandleMoreGemsButton (_gemsButton);
			} else if (_btnSelIdx == _buttons.IndexOf (_backButton)) {
				HandleBackButton (_backButton);
			} else if (_btnSelIdx == _buttons.IndexOf (_unlockButton)) {
				HandleUnlockButton (_unlockButton);
			}
		} else if (NBUtils.backSelected(false)) {
			HandleBackButton(_backButton);
		} 

		// The back check below runs only when no dialog is current.
		if (TDDialogQueue.currentDialog() != null) {
			return;
		}

		if (NBUtils.backSelected(false)) {
			HandleBackButton(_backButton);
		} 
	}

	//===============
	//  EVENT HANDLERS
	//===============
	void HandlePrevButton(TDButton button) {
		_selectIndex--;
		// Going back from the first item wraps to the last; next wraps with modulo, so from the
		// last item it goes to 0.
		if (_selectIndex < 0) {
			_selectIndex = upgradeItems.Length-1;
		}
		DoLayout();
	}

	void HandleNextButton(TDButton button) {
		_selectIndex = (_selectIndex + 1) % upgradeItems.Length;
		DoLayout();
	}

	void HandleBackButton(TDButton button)
	{
		Dictionary<string, object> args = new Dictionary<string, object>();
		TDGame.instance.GoToPage(TDPageType.MainMenu, args);
	}

	void HandleMoreGemsButton(TDButton button) {
		TDGame.instance.ShowPurchasePage(0);
	}

	void HandleUnlockButton(TDButton button)
	{
		// DoLayout gives fully upgraded items these disabled sprites, so the sprite name doubles
		// as the maxed flag.
		if (_unlockButton.sprite.element.name.Equals("button_upgrade_disabled") ||
			_unlockButton.sprite.element.name.Equals("button_purchase_disabled")) {
			return;
		}

		if (upgradeItems[_selectIndex].Equals("3gem_1")) {
			string iapId = String.Empty;
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				iapId = "YOUR_IOS_IAP_PRODUCT_ID";
			}
			else if (Application.platform == RuntimePlatform.OSXPlayer) {
				iapId = "YOUR_MAC_IAP_PRODUCT_ID";
			}
			else if (Application.platform == RuntimePlatform.Android) {
				iapId = "YOUR_ANDROID_IAP_PRODUCT_ID";
			}
			if (iapId.Length == 0) {
				TDDialogQueue.addDialog(new TDDialog("Not available on this platform, sorry!", "Continue", false));
			}
		}
		else {
			int itemUnlockCost = _unlockCost.GetScore();
			int curLvl = TDGame.GetUpgradeLevel(upgradeItems[_selectIndex]);
			// The prompt reuses the item description and the cost label's value; "Cancel,Buy"
			// makes Buy button 1, which BuyItem tests.
			TDDialog td = new TDDialog(((curLvl == 0) ? lvl0Descs[_selectIndex] : lvlxDescs[_selectIndex]) + " for " + itemUnlockCost + " gems?",
				"Cancel,Buy", false);
			td.data = button;
			td.SignalSelection += BuyItem;
			TDDialogQueue.addDialog(td);
		}
		
	}

	void BuyItem(TDDialog dlg) {
		if (dlg.buttonIdx == 1) {
			int itemUnlockCost = _unlockCost.GetScore();
			// The balance is checked at confirmation time; a shortfall opens a dialog whose
			// selection goes to TDPurchasePage.HandleCancelToIAP.
			if (TDGame.gems >= itemUnlockCost) {
				TDGame.gems -= itemUnlockCost;
				NBSoundManager.PlaySound("coin_pickup1");
				
				string itemToUnlock = upgradeItems[_selectIndex];
				// The token item adds one crystal and leaves its level unchanged; any other item
				// goes up one level.
				if (itemToUnlock.Equals("crystal_1")) {
					TDGame.crystals++;
				}
				else {
					TDGame.SetUpgradeLevel(itemToUnlock, TDGame.GetUpgradeLevel(itemToUnlock) + 1);
				}
				
				// Laying out again before saving refreshes the cost, level bar and disabled state
				// for the new level.
				DoLayout();
				TDGame.instance.SaveGameData();

				Dictionary<string, string> logEvent = new Dictionary<string, string>();
				logEvent["item"] = itemToUnlock;
				// Logs the level as it stands after the purchase.
				logEvent["lvl"] = TDGame.GetUpgradeLevel(itemToUnlock).ToString();
				TDGame.flurryLogEventWithParameters("Shop_Purchase", logEvent, false);

			}
			else {
				TDDialog dg = new TDDialog("You do not have enough gems, sorry!", "Continue", false);
				dg.data = 1;
				dg.SignalSelection += TDPurchasePage.HandleCancelToIAP;
				TDDialogQueue.addDialog(dg);
			}
		}
	}

	void HandlePlayButton(TDButton button) {
	}

	public override void HandleAddedToStage()
	{
		// Attached here and detached in HandleRemovedFromStage, so the page stops reacting to
		// resize, rotation and input once off stage.
		Futile.screen.SignalOrientationChange += DoLayout;
		Futile.screen.SignalResize += HandleResize;
		Futile.instance.SignalUpdate += HandleUpdate;

		base.HandleAddedToStage();
	}
	public override void HandleRemovedFromStage()
	{
		Futile.screen.SignalOrientationChange -= DoLayout;
		Futile.screen.SignalResize -= HandleResize;
		Futile.instance.SignalUpdate -= HandleUpdate;

		// Completes any tween chain still held before the page leaves the stage.
		if (chainBtn != null) {
			chainBtn.complete();
		}
		base.HandleRemovedFromStage();
	}
	TweenChain chainBtn = null;
}
