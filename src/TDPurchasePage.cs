/*
 * Builds and runs an in-game store screen with three tabs of purchasable products, each shown as a
 * stack of buttons with store prices and descriptions, over an animated flame background. Start
 * creates every sprite, button and label once, then DoLayout positions them and swaps the button
 * art and text for the current tab. _selectIndex is the shared state that drives every layout
 * pass; the prev/next buttons, touches on the tab header and keyboard navigation all change it and
 * then call DoLayout. HandleAddedToStage subscribes to resize, orientation, per-frame update and
 * touch input, and HandleRemovedFromStage removes the same subscriptions. Reward-video callbacks
 * grant crystals and count daily views in PlayerPrefs.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


public class TDPurchasePage : TDPage, FSingleTouchableInterface
{
    /// <summary>
    /// Rows are tabs, indexed by _selectIndex, and columns are button slots. "FREE" marks the video
    /// slot on the first tab. The null fourth slot on the other tabs makes HandleIAPButton do
    /// nothing.
    /// </summary>
    static public string[,] prodIds = new string[,] {{"tokens1", "tokens5", "tokens20", "FREE"},{"gems1", "gems5", "gems20" ,null},{"combo1", "combo5", "combo20",null}};
    /// <summary>
    /// Current tab, 0 to numTabs-1. It picks the header sprite "IAP{n}_header" and the button art
    /// "IAP{n}_button{m}", with n = _selectIndex+1.
    /// </summary>
    private int _selectIndex = 0;
    private FSprite _bg;
    private List<TDAnim> _flames = new List<TDAnim>();
    /// <summary>
    /// Width of one flame frame, used as the tiling step in DoLayout.
    /// </summary>
    private int flameWidth =0 ;
    private FSprite _tlCorner;
    private FSprite _trCorner;
    private FSprite _blCorner;
    private FSprite _brCorner;
    private List<FSprite> _tinyitems = new List<FSprite>();
    private TDButton _backButton;
    private TDButton _prevButton;
    private TDButton _nextButton;
	private TDGemLabel _gemLabel;
	private TDCrystalLabel _crystalLabel;
    /// <summary>
    /// Holds only the four product buttons, in slot order. _descs and _prices are parallel to it by
    /// index.
    /// </summary>
    private List<TDButton> _btns = new List<TDButton>();
    private List<FLabel> _descs = new List<FLabel>();
    private List<FLabel> _prices = new List<FLabel>();
    /// <summary>
    /// Holds the product buttons plus the back button. _btnSelIdx indexes this list, not _btns.
    /// </summary>
    private List<TDButton> _buttons = new List<TDButton>();
    private bool _acceptKeyboardDefaults = true;
    private int numTabs = 3;
    private int numBtns = 4;
    
    private FSprite _iapbg;
    private FSprite _tab;
    
    
    /// <summary>
    /// The index sets the starting tab. Nothing is built until Start runs.
    /// </summary>
    public TDPurchasePage(int index=0):base(null)
    {
        _selectIndex = index;
                
        TDGame.Log("TDPurchasePage()");
    }
    
    /// <summary>
    /// Dialog callback: button 0 reopens the store at the tab stored in dlg.data, which must hold a
    /// boxed int for the cast to succeed.
    /// </summary>
    static public void HandleCancelToIAP(TDDialog dlg){
        if(dlg.buttonIdx==0){
            TDGame.instance.ShowPurchasePage((int)dlg.data);
        }
    }
    /// <summary>
    /// Time.time of the last granted reward. A second end callback in the same frame sees the same
    /// time and is ignored, so one view cannot pay twice.
    /// </summary>
    private float vungleEarnTime;
    private int _btnSelIdx;
    /// <summary>
    /// Keyboard focus level. 0 is the back button, and level L from 2 to 5 highlights
    /// _btns[numBtns+1-L], so level 5 is the top button and level 2 the fourth.
    /// </summary>
    private int _btnLvlIdx = 1;
    private int _btnIdx = 1;
    private bool _hasAd = false;
    
    private int _maxDailyVideos = 9;
    
    public override void Start ()
    {
        _bg = new FSprite("bg_gradient");
        AddChild(_bg);
        
        // Uses the larger screen side so the flame row spans the width in either orientation. For
        // example, 1024x768 with 256-wide frames gives ceil(1024/256) = 4 flames.
        int maxSceneDim = (int)((Futile.screen.width>Futile.screen.height)?Futile.screen.width:Futile.screen.height);
        
        FSprite flame1 = new FSprite("firewall_1");
        flameWidth = (int)flame1.width;
        int numFlames = (int)(Math.Ceiling(maxSceneDim/(float)flameWidth));
        for (int i = 0; i < numFlames; i++){
            TDAnim flame = new TDAnim("firewall_", 0.1f);
            flame.loop = true;
            flame.SetAnchor(0,0);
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
        
        _iapbg = new FSprite("IAP_bg");
        AddChild(_iapbg);
        _tab = new FSprite("IAP"+(_selectIndex+1)+"_header");
        AddChild(_tab);
        
        
        // The product buttons are not added to the stage here; DoLayout decides which ones are
        // shown.
        for(int i=0; i<numBtns; i++){
            string btnName = "IAP"+(_selectIndex+1)+"_button"+(i+1);
            string price = string.Empty;
            string desc = string.Empty;
            
            // On tabs 1 and 2 the fourth slot reuses the first tab's fourth-button art and gets no
            // price. For example, tab 1 slot 3 uses "IAP1_button4".
            if(_selectIndex!=0 && i==numBtns-1){
                btnName = "IAP1_button4";
            }else if(i<3){
                price = NBPurchaseManager.PriceStringForProduct(prodIds[_selectIndex,i]);
                desc = NBPurchaseManager.DescriptionForProduct(prodIds[_selectIndex,i]);
            }
            
            
            
            TDButton btn = new TDButton(btnName);
            _buttons.Add(btn);
            // HandleIAPButton finds the product from this button's position in _btns, so the order
            // of adds must match the prodIds columns.
            btn.SignalRelease+=HandleIAPButton;
            
            _btns.Add(btn);
            
            // The labels are children of the button, so the positions set in DoLayout are relative
            // to the button.
            FLabel priceLabel = new FLabel("TDGameFont", price);
            btn.AddChild(priceLabel);
            _prices.Add(priceLabel);
            
            FLabel descLabel = new FLabel("TDGameFont", desc);
            btn.AddChild(descLabel);
            _descs.Add(descLabel);
        }
        
        _backButton = new TDButton("button_back");
        
        AddChild(_backButton);
        _buttons.Add(_backButton);
        _backButton.SignalRelease+=HandleBackButton;
        
        
        _prevButton = new TDButton("button_left");
        
        AddChild(_prevButton);
        
        _prevButton.SignalRelease+=HandlePrevButton;
        
        
        _nextButton = new TDButton("button_right");
        
        AddChild(_nextButton);
        _nextButton.SignalRelease+=HandleNextButton;
		
		
		_gemLabel = new TDGemLabel(TDGame.gems);
		AddChild(_gemLabel);
		
		
		_crystalLabel = new TDCrystalLabel(TDGame.crystals);
		AddChild(_crystalLabel);
        
        // DoLayout dereferences every object created above, so it can only run after this point.
        DoLayout();
    }
    
    private void HandleResize(bool fromOrientation){
        DoLayout();
    }
    
    /// <summary>
    /// Recomputes every position from the current screen size and _selectIndex. It runs on start,
    /// resize, orientation change and every tab switch.
    /// </summary>
    public void DoLayout()
    {
        _bg.anchorX = 0f;
        _bg.x = -Futile.screen.halfWidth;
        // Stretches the background by the ratio of screen size to texture size, so it fills the
        // screen exactly.
        _bg.scaleY = (Futile.screen.height)/_bg.textureRect.height;
        _bg.scaleX = (Futile.screen.width)/_bg.textureRect.width;
        
        for (int i = 0; i < _flames.Count; i++){
            TDAnim flame = _flames[i];
            // Flames are anchored bottom-left and laid left to right from the screen's left edge,
            // one flameWidth apart.
            flame.x = -Futile.screen.halfWidth + flameWidth*i;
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
        
        _backButton.anchorX = 0f;
        _backButton.anchorY = 0f;
        _backButton.x = -Futile.screen.halfWidth + 16f;
        _backButton.y = -Futile.screen.halfHeight + 8f;
        
        
        // Centres the prev arrow over the back button, raised by three quarters of its own height.
        _prevButton.x = _backButton.x + _backButton.width/2;
        _prevButton.y = _backButton.y + _backButton.height + 0.75f*_prevButton.height;
        
        
        // This simplifies to -_prevButton.x, mirroring prev about the centre. For example, prev at
        // -450 puts next at 450.
        _nextButton.x = Futile.screen.halfWidth+(-Futile.screen.halfWidth-_prevButton.x);
        _nextButton.y = _prevButton.y;
        
        // In portrait the panel is lifted by half an arrow height.
        _iapbg.y = (Futile.screen.currentOrientation == ScreenOrientation.Portrait || Futile.screen.currentOrientation == ScreenOrientation.PortraitUpsideDown) ? _prevButton.height/2 : 0;
        
        _tab.element = Futile.atlasManager.GetElementWithName("IAP"+(_selectIndex+1)+"_header");
        // With a bottom anchor the header sits on the panel's top edge, and the buttons stack down
        // from there.
        _tab.anchorY = 0f;
        _tab.y = _iapbg.y + _iapbg.height/2;
        
        // Running total of button heights. Each button is top-anchored at _tab.y minus the heights
        // of the buttons above it.
        float curY = 0;
        
        for(int i=0; i<_btns.Count; i++){
            TDButton btn = _btns[i];
            string btnName = "IAP"+(_selectIndex+1)+"_button"+(i+1);
            
            // On tabs 1 and 2 the fourth button is taken off the stage. Otherwise the first three
            // are always shown and the fourth only when _hasAd is set. A button added once stays
            // added on later passes.
            if(_selectIndex!=0 && i==numBtns-1){
                btnName = "IAP1_button4";
                if(btn.container!=null){
                    btn.RemoveFromContainer();
                }
            }else{
                if(i<3 || _hasAd){
                    if(btn.container==null){
                        AddChild(btn);
                    }
                }
            }
            
            btn.sprite.element = Futile.atlasManager.GetElementWithName(btnName);
            // Refreshes the quad after the element swap so btn.height, read two lines below,
            // matches the new art.
            btn.sprite.UpdateLocalVertices();
            btn.anchorY = 1f;
            btn.y = _tab.y - curY;
            curY += btn.height;
            
            string price = string.Empty;
            string desc = string.Empty;
            
            // Only the first three slots are real products; the fourth gets empty labels.
            if(i<3){
                string id = prodIds[_selectIndex,i];
                TDGame.Log("prodId["+_selectIndex+","+i+"] = "+id);
                price = NBPurchaseManager.PriceStringForProduct(id);
                desc = NBPurchaseManager.DescriptionForProduct(id);
            }
            
            
            FLabel desclbl = _descs[i];
            desclbl.text = desc;
            desclbl.CreateTextQuads();
            // The combo tab (index 2) centres its description; the other tabs left-align it at x
            // -30.
            desclbl.anchorX = _selectIndex == 2 ? 0.5f : 0f;
            desclbl.SetPosition(_selectIndex == 2 ? 0 : -30,-btn.height/3.2f);
            
            FLabel pricelbl = _prices[i];
            pricelbl.text = price;
            pricelbl.CreateTextQuads();
            pricelbl.anchorX = 0;
            pricelbl.SetPosition(-30,-btn.height/4f*2.5f);
        }
        
		float gemSpace = 10;
		// The widths are read before SetScore, so they reflect the previous text. HandleUpdate
		// repeats this every frame.
		float fullWidth = _gemLabel.width + _crystalLabel.width + gemSpace;
		
        _gemLabel.SetScore(TDGame.gems);
		_crystalLabel.SetScore(TDGame.crystals);
		
		_gemLabel.x = -fullWidth/2 - gemSpace/2;
		_gemLabel.y = Futile.screen.halfHeight - 8;
		
		_crystalLabel.x = _gemLabel.x + _gemLabel.width + gemSpace/2;
		_crystalLabel.y = _gemLabel.y;
        
    }
    
    /// <summary>
    /// Forwards to the shared reward handler unchanged.
    /// </summary>
    private void HandleVungleVideoEnd(Dictionary<string, object> dict)
    {
        HandleVideoEnd(dict);
    }
    
    /// <summary>
    /// Builds a dictionary with equal viewed and length values so the full-view check in
    /// HandleVideoEnd passes.
    /// </summary>
    private void HandleImpactVideoEnd(string reward)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict["videoViewed"] = 1;
        dict["videoLength"] = 1;
        HandleVideoEnd(dict);
    }
    
    private void HandleVideoEnd(Dictionary<string, object> dict)
    {
        Debug.Log("HandleVideoEnd: Time:" + Time.time+", vet:"+vungleEarnTime);
        
        // The time is recorded before the full-view check, so even a partial view claims this
        // frame.
        if(Time.time==vungleEarnTime){
            return;
        }
        vungleEarnTime = Time.time;
        
        TDGame.Log(string.Concat("dict: ",dict));
        // Both values are parsed through ToString so any numeric boxing works. For example, 30
        // viewed of 30 grants a crystal, while 12 of 30 does not.
        if(float.Parse(dict["videoViewed"].ToString())>=float.Parse(dict["videoLength"].ToString())){
        
            Debug.Log("HandleVideoEnd");
            
            TDGame.crystals++;
            
            NBSoundManager.PlaySound("crystal_pickup");
            TDDialog dlg = new TDDialog("Thanks for watching, you've been given 1 free token!","Continue",false);
            TDDialogQueue.addDialog(dlg);
            // Counts views under "vcount", which HandleIAPButton resets when the stored day
            // changes.
            PlayerPrefs.SetInt("vcount", PlayerPrefs.GetInt("vcount")+1);
            TDGame.instance.SaveGameData();
        }
    }
    
    /// <summary>
    /// Same frame guard as HandleVideoEnd, but it grants the reward without reading either
    /// argument.
    /// </summary>
    private void HandleVungleAndroidVideoEnd(double double1, double double2)
    {
        if(Time.time==vungleEarnTime){
            return;
        }
        vungleEarnTime = Time.time;
        
        TDGame.crystals++;
        
        NBSoundManager.PlaySound("crystal_pickup");
        TDDialog dlg = new TDDialog("Thanks for watching, you've been given 1 free token!","Continue",false);
        TDDialogQueue.addDialog(dlg);
        PlayerPrefs.SetInt("vcount", PlayerPrefs.GetInt("vcount")+1);
        TDGame.instance.SaveGameData();
    }
    
    private void HandleVungleDlg(TDDialog dlg)
    {
    }
    
    
    /// <summary>
    /// Looks up the product from the current tab and the button's index in _btns. A null entry does
    /// nothing.
    /// </summary>
    private void HandleIAPButton(TDButton btn)
    {
        string productId = prodIds[_selectIndex,_btns.IndexOf(btn)];
        TDGame.Log("HandleIAPButton: "+productId);
        if(productId!=null){
            if(productId.Equals("FREE")){ // handle free videos
                // Sets up "vday" and "vcount" on first use, then zeroes the count whenever the
                // stored day of the month differs from today's.
                if(!PlayerPrefs.HasKey("vday")){
                    PlayerPrefs.SetInt("vday",DateTime.Now.Day);
                }
                if(!PlayerPrefs.HasKey("vcount")){
                    PlayerPrefs.SetInt("vcount",0);
                }
                
                if(PlayerPrefs.GetInt("vday")!=DateTime.Now.Day){
                    PlayerPrefs.SetInt("vday",DateTime.Now.Day);
                    PlayerPrefs.SetInt("vcount",0);
                }
            
            }else{// handle IAP
                // Picks a store prefix for iPhone, macOS or Android. Any other platform shows a
                // dialog and returns.
                string platform = null;
                if(Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    platform = "ios.";
                }else if(Application.platform == RuntimePlatform.OSXPlayer){
                    platform = "mac.";
                }else if(Application.platform == RuntimePlatform.Android){
                	platform = "play.";
                }else{
                    TDDialogQueue.addDialog(new TDDialog("Not available on this platform, sorry!","Continue", false));
                    return;
                }
            }
        }
        
    }
    
    
    #region FSingleTouchableInterface
    
    /// <summary>
    /// Rebuilds the header rect from its texture size: left edge at _tab.x - width/2, bottom at
    /// _tab.y because anchorY is 0. It returns false so the touch is not claimed.
    /// </summary>
    public bool HandleSingleTouchBegan (FTouch touch)
    {
        Rect tabRect =  _tab.textureRect;
        tabRect.x = _tab.x - _tab.width/2;
        tabRect.y = _tab.y;
        TDGame.Log("_tab.textureRect: "+tabRect.xMin+","+tabRect.yMin);
        TDGame.Log("Touch:"+touch.position.x+","+touch.position.y);
        if(tabRect.Contains(touch.position)){
            float posx = touch.position.x - (_tab.x - _tab.width/2);
            // Splits the header into thirds. For example, a header 300 wide touched 250 from its
            // left gives 250/100 = tab 2.
            int idx = (int)(posx/(_tab.width/3));
            TDGame.Log("Touch in tab:"+idx);
            
            _selectIndex = idx;
            DoLayout();
        }
        
        return false;
    }
    
    public void HandleSingleTouchMoved(FTouch touch)
    {
    }
    
    public void HandleSingleTouchEnded(FTouch touch)
    {
    }
    
    public void HandleSingleTouchCanceled(FTouch touch)
    {
    }
    
    #endregion
    
    /// <summary>
    /// Runs every frame while on stage: it refreshes the counters, then handles keyboard and
    /// controller navigation.
    /// </summary>
    void HandleUpdate()
    {
        
		float gemSpace = 10;
		float fullWidth = _gemLabel.width + _crystalLabel.width + gemSpace;
		
        _gemLabel.SetScore(TDGame.gems);
		_crystalLabel.SetScore(TDGame.crystals);
		
		_gemLabel.x = -fullWidth/2 - gemSpace/2;
		_gemLabel.y = Futile.screen.halfHeight - 8;
		
		_crystalLabel.x = _gemLabel.x + _gemLabel.width + gemSpace/2;
		_crystalLabel.y = _gemLabel.y;
        
        // Set every frame; only HandleRemovedFromStage clears it.
        NBUtils.inputBlocked = true;
        
        bool acceptKeyboardDefaults = true;
        // An open dialog stops this page from accepting the default keys.
        if(TDDialogQueue.currentDialog()!=null){
            acceptKeyboardDefaults = false;
        }
        
        if(NBUtils.rightSelected(acceptKeyboardDefaults)){
            // Left and right switch tabs unless focus is on the back button. If focus sits on the
            // fourth row of a tab that hides it, focus moves up one row.
            if(_btnLvlIdx>0){
                HandleNextButton(null);
                
                if(_selectIndex>0 && _hasAd && _btnLvlIdx==2){
                    if(_btnLvlIdx<numBtns+1) _btnLvlIdx++;
                    
                    _btns[numBtns+1 - _btnLvlIdx].sprite.alpha = 1f;
                    _btns[numBtns+1 - _btnLvlIdx].sprite.color = Color.white;
                    _btnSelIdx = _buttons.IndexOf(_btns[numBtns+1 - _btnLvlIdx]);
                }
            }
        }else if(NBUtils.leftSelected(acceptKeyboardDefaults)){ 
            if(_btnLvlIdx>0){
                HandlePrevButton(null);
                
                if(_selectIndex>0 && _hasAd && _btnLvlIdx==2){
                    if(_btnLvlIdx<numBtns+1) _btnLvlIdx++;
                    
                    _btns[numBtns+1 - _btnLvlIdx].sprite.alpha = 1f;
                    _btns[numBtns+1 - _btnLvlIdx].sprite.color = Color.white;
                    _btnSelIdx = _buttons.IndexOf(_btns[numBtns+1 - _btnLvlIdx]);
                }
            }
        }else if(NBUtils.upSelected(acceptKeyboardDefaults)){ 
            foreach(TDButton btn in _buttons){
                btn.sprite.alpha = 0.5f;
            }
            foreach(TDButton btn in _btns){
                btn.sprite.color = Color.grey;
            }
            
            // Skips rows with no visible button. For example, from level 0 on tab 0 with no ad,
            // focus jumps to 2 and then increments to 3, which is _btns[2], the third button. The
            // cap at 5 keeps the top button as the limit.
            if(_btnLvlIdx<=1 && !_hasAd && _selectIndex==0 || (_btnLvlIdx<=1 && _selectIndex>0)) _btnLvlIdx = 2;
            
            if(_btnLvlIdx<numBtns+1) _btnLvlIdx++;
            
            _prevButton.sprite.alpha = 1f;
            _nextButton.sprite.alpha = 1f;
            
            
            _btns[numBtns+1 - _btnLvlIdx].sprite.alpha = 1f;
            _btns[numBtns+1 - _btnLvlIdx].sprite.color = Color.white;
            _btnSelIdx = _buttons.IndexOf(_btns[numBtns+1 - _btnLvlIdx]);
        }else if(NBUtils.downSelected(acceptKeyboardDefaults)){ 
            foreach(TDButton btn in _buttons){
                btn.sprite.alpha = 0.5f;
            }
            foreach(TDButton btn in _btns){
                btn.sprite.color = Color.grey;
            }
            
            // Moves focus down past the hidden fourth row. For example, level 3 on tab 1 is reset
            // to 1 and then decremented to 0, which selects the back button.
            if((_btnLvlIdx==3 && !_hasAd && _selectIndex==0) || (_btnLvlIdx==3 && _selectIndex>0) || (_btnLvlIdx==2 && _selectIndex==0)){
                _btnLvlIdx = 1; // reset since it's not selectable
            }
            
            if(_btnLvlIdx>0) _btnLvlIdx --;
            
            Debug.Log(_btnLvlIdx +" - "+ _selectIndex);
            
            if(_btnLvlIdx==0){
                _prevButton.sprite.alpha = 0.5f;
                _nextButton.sprite.alpha = 0.5f;
                _backButton.sprite.alpha = 1f;
                    
                _btnSelIdx = _buttons.IndexOf(_backButton);
            }else{
                _btns[numBtns+1 - _btnLvlIdx].sprite.alpha = 1f;
                _btns[numBtns+1 - _btnLvlIdx].sprite.color = Color.white;
                _btnSelIdx = _buttons.IndexOf(_btns[numBtns+1 - _btnLvlIdx]);
            }
            
        }else if(NBUtils.selectSelected(acceptKeyboardDefaults)){ 
            // Activates whichever entry of _buttons holds focus. Before any arrow key is pressed,
            // _btnSelIdx is 0, the first product button.
            if(_btnSelIdx==_buttons.IndexOf(_backButton)){
                HandleBackButton(_backButton);
            }else{
                HandleIAPButton(_buttons[_btnSelIdx]);
            }
        }else if(NBUtils.backSelected(acceptKeyboardDefaults)){
            HandleBackButton(_backButton);
        }
        if(TDDialogQueue.currentDialog()!=null) return;
        
    }
    private void HandlePrevButton(TDButton button)
    {
        _selectIndex--;
        // Wraps from the first tab to the last.
        if(_selectIndex<0) _selectIndex = numTabs-1;
        DoLayout();
    }
    
    private void HandleNextButton(TDButton button)
    {
        // Wraps from the last tab back to 0.
        _selectIndex = (_selectIndex+1) % numTabs;
        DoLayout();
    }
    
    private void HandleBackButton(TDButton button)
    {
        TDGame.instance.ClosePurchasePage();
    }
    
    
    public override void HandleAddedToStage()
    {
        NBUtils.inputBlocked = true;
        // Each subscription here is undone in HandleRemovedFromStage. Without that, DoLayout and
        // HandleUpdate would keep firing after the page is gone.
        Futile.screen.SignalOrientationChange+=DoLayout;
        Futile.screen.SignalResize+=HandleResize;
        Futile.instance.SignalUpdate+=HandleUpdate;
        
        Futile.touchManager.AddSingleTouchTarget(this);
        base.HandleAddedToStage();
    }
    
    public override void HandleRemovedFromStage()
    {
        // Unblocks input that HandleUpdate blocks every frame.
        NBUtils.inputBlocked = false;
        Futile.screen.SignalOrientationChange-=DoLayout;
        Futile.screen.SignalResize-=HandleResize;
        Futile.instance.SignalUpdate-=HandleUpdate;
        
        Futile.touchManager.RemoveSingleTouchTarget(this);
        base.HandleRemovedFromStage();
    }
}
