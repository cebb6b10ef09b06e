/*
 * Holds the game's global state in static fields and runs the app from one MonoBehaviour. Start
 * builds the rendering stages, loads saved data from PlayerPrefs and calls startGame, which either
 * resumes a saved run on the result page or opens the main menu. GoToPage swaps the single active
 * page on the main stage, derives room difficulty for game pages, and saves data on every switch.
 * Hero XP and upgrade and boost levels live directly in PlayerPrefs keys, while gems, crystals,
 * unlocks and scores are held in statics and written back by SaveGameData together with a check
 * hash. Update forwards each frame to the current page, and pause or focus changes route to
 * leaveGame and returnGame.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;

using UnityEngine;

public class TDGame : MonoBehaviour
{
    public static TDGame instance;

    // VERSION 1.0.8
    public static string version = "1.0.8";
    public static bool gameCenterOn = true;
    public static string gameName = "NimbleQuest";
    public static int fps = 60;

    //UNLOCK SETTINGS
    public static int numHeroes = 16;
    public static int maxPartySize = 1;
    /// <summary>
    /// Number of map variants per stage, indexed by StageNumber(), so it needs an entry for each of
    /// the numStages stages; GoToPage picks one at random.
    /// </summary>
    private int[] roomsInStage = { 1, 1, 1, 1, 1, 1, 1 };
    public static int startingPartySize = 3;
    /// <summary>
    /// With 1 room per stage, every room is a boss room and each new room level moves on to the
    /// next stage.
    /// </summary>
    public static int roomsPerStage = 1;

    //DEVELOPMENT SETTINGS
    public static bool rightHanded = true;
    public static bool godMode = false;
    public static bool tutorial = true;
    public static bool consoleUnlocked = false;
    public static int consoleFreePlay = 5;
    public static int consoleFreePlayFirst = 10;

    //DIALOG QUEUE
    public static TDDialogQueue dialogQueue = TDDialogQueue.instance;
    public static NBShareManager shareManager = NBShareManager.instance;

    //STATIC MEMBERS
    public static int roomLevel = 1;
    public static int numStages = 7;
    /// <summary>
    /// Filled once by LoadGameData with keys -2 to 13, each mapped to a distinct value from 1 to
    /// 16.
    /// </summary>
    public static Dictionary<int, int> heroUnlockedAtStage = new Dictionary<int, int>();
    public static string[] stageNames = { "Forest", "Graveyard", "Sewer", "Courtyard", "Castle", "Dungeon", "The Depths" };

    /// <summary>
    /// Hero ids in the current run; startGame restores them from the progress key and ResetGameVars
    /// clears them.
    /// </summary>
    public static List<int> party = new List<int>();
    //char ids removed during run
    public static List<int> partyGhosts = new List<int>();
    /// <summary>
    /// One score per hero slot, padded to numHeroes zeros by LoadGameData and saved as a comma
    /// list.
    /// </summary>
    public static List<int> heroScores = new List<int>();
    public static int lastCharIndex = 0;
    public static Dictionary<int, bool> usedHeroes = new Dictionary<int, bool>();
    public static int gems = 0;
    public static int crystals = 0;
    public static int runRetrys = 0;
    //number gems achieved in current run.
    public static int runGems = 0;
    //best gems achieved in a single run
    public static int bestRunGems = 0;
    /// <summary>
    /// Written only through the mobs setter, which keeps _mobCheck in step with it.
    /// </summary>
    private static int _mobs = 0;
    public static int mobs
    {
        get
        {
            return _mobs;
        }

        set
        {
            _mobs = value;
            // Stores an encoded copy of the new count, and AreMobsValid recomputes the same
            // expression and compares. Any change to _mobs that bypasses this setter makes that
            // check fail. For mobs = 3 the encoded input is 3 * 17 + 42 = 93.
            _mobCheck = NBUtils.toBase26((_mobs * 17) + 42);
        }
    }

    private static string _mobCheck = string.Empty;

    public static Dictionary<int, bool> unlockedChars = new Dictionary<int, bool>();
    public static List<int> unlockedCharList = new List<int>();

    public static TDLootType savedPowerupType = TDLootType.None;
    public static string savedPowerupElement = null;

    //Check if device can run at 30 right now
    public static bool sub60device = false;

    /// <summary>
    /// True only while _mobCheck matches the encoding of the current count.
    /// </summary>
    public static bool AreMobsValid()
    {
        bool val = _mobCheck.Equals(NBUtils.toBase26((_mobs * 17) + 42));
        return val;
    }

    public static void Log(object msg)
    {
    }

    // INSTANCE
    public TDPageType _currentPageType;
    public TDPage _currentPage;

    private float _mobStartRate = 0.5f;
    private int _mobStartCap = 5; //never start with more than this
    private float _mobBaseSpawnValue = 5.0f; // 5s between spawns
    private float _mobSpawnRate = 0.5f; // subtract from base spawns
    private float _mobSpawnMin = 1.0f; // must be at least this
    /// <summary>
    /// Room n has ceil(15 * n) mobs in total; LevelReachedWithScore and ScoreAtLevel use the same
    /// rule.
    /// </summary>
    private float _totalMobCountRate = 15; // levels to add num mobs (not multiplied by roomslevel)

    private FStage _stage; // the main world we live in
    private FStage _purchaseStage; // the layer to display the purchase pages over everything
    private FStage _dlgStage;
    private FStage _steamworksStage;
    private bool _gameLoaded;
    private TDEventClient _eventClient;

    public int controllerID = -1;

    /// <summary>
    /// Adds up the per-room mob totals until they exceed score, then returns the last level whose
    /// start was reached. Score 0 gives 1, 15 gives 2, 44 gives 2 and 45 gives 3, which inverts
    /// ScoreAtLevel.
    /// </summary>
    public int LevelReachedWithScore(int score)
    {
        int acc = 0;
        int lvl = 1;

        while (acc <= score)
        {
            acc += (int)Math.Ceiling(_totalMobCountRate * lvl);
            lvl++;
        }

        return lvl - 1;
    }

    /// <summary>
    /// Sums the mob totals of rooms 1 to level - 1. Level 2 gives 15 and level 3 gives 15 + 30 =
    /// 45, while any level of 1 or less gives 0.
    /// </summary>
    public int ScoreAtLevel(int level)
    {
        int score = 0;
        for (int i = 1; i < level; i++)
        {
            score += (int)Math.Ceiling(_totalMobCountRate * i);
        }
        return score;
    }

    /// <summary>
    /// Adds to the hero's stored XP and creates the key on first use. The write is not flushed
    /// here; it is written by the next PlayerPrefs.Save call, which SaveGameData and
    /// SetUpgradeLevel both make.
    /// </summary>
    public static void AddXPForHero(int heroId, int xp)
    {
        string xpKey = "hero" + heroId + "xp";
        if (PlayerPrefs.HasKey(xpKey))
        {
            PlayerPrefs.SetInt(xpKey, PlayerPrefs.GetInt(xpKey) + xp);
        }
        else
        {
            PlayerPrefs.SetInt(xpKey, xp);
        }
    }

    /// <summary>
    /// Overwrites the XP with the threshold for level lvl instead of adding to it. lvl must be 1 or
    /// more and within TDCharacter.xpLevels, or the index throws.
    /// </summary>
    public static void UpgradeHeroToLevel(int heroId, int lvl)
    {
        string xpKey = "hero" + heroId + "xp";
        PlayerPrefs.SetInt(xpKey, TDCharacter.xpLevels[lvl - 1]);
    }

    public static int XPForHero(int heroId)
    {
        string xpKey = "hero" + heroId + "xp";
        if (PlayerPrefs.HasKey(xpKey))
        {
            return PlayerPrefs.GetInt(xpKey);
        }
        return 0;
    }

    /// <summary>
    /// Counts how many of the first three XP thresholds the hero has met, giving a level from 0 to
    /// 3.
    /// </summary>
    public static int LevelForHero(int heroId)
    {
        int lvl = 0;
        int xp = XPForHero(heroId);
        for (int i = 0; i < 3; i++)
        {
            if (xp >= TDCharacter.xpLevels[i])
            {
                lvl++;
            }
        }
        return lvl;
    }

    /// <summary>
    /// Costs two gems for each XP point still missing to the next threshold, and 0 at level 3. With
    /// thresholds of 100 and 250, a level 1 hero with 180 XP has xpStart 100, xpEnd 250 and xpDif
    /// 80, so the cost is (250 - 100 - 80) * 2 = 140.
    /// </summary>
    public static int GemsToBuyNextLevel(int heroId)
    {
        // No level ups left.
        int lvl = LevelForHero(heroId);
        if (lvl >= 3)
            return 0;

        int xp = XPForHero(heroId);
        int xpStart = 0;
        int xpEnd = TDCharacter.xpLevels[0];
        int xpDif = xp;

        if (lvl == 1)
        {
            xpStart = TDCharacter.xpLevels[0];
            xpEnd = TDCharacter.xpLevels[1];
        }
        else if (lvl == 2)
        {
            xpStart = TDCharacter.xpLevels[1];
            xpEnd = TDCharacter.xpLevels[2];
        }

        xpDif = xp - xpStart;
        return (xpEnd - xpStart - xpDif) * 2;
    }

    /// <summary>
    /// Returns a fraction from 0 to 1 of the progress between the current and next thresholds, not
    /// a percentage. With the same thresholds and 180 XP it is 80 / 150, about 0.53, and at level 3
    /// it is 0.
    /// </summary>
    public static float PercentToNextLevel(int heroId)
    {
        // No level ups left.
        int lvl = LevelForHero(heroId);
        if (lvl >= 3)
            return 0;

        int xp = XPForHero(heroId);
        int xpStart = 0;
        int xpEnd = TDCharacter.xpLevels[0];
        int xpDif = xp;

        if (lvl == 1)
        {
            xpStart = TDCharacter.xpLevels[0];
            xpEnd = TDCharacter.xpLevels[1];
        }
        else if (lvl == 2)
        {
            xpStart = TDCharacter.xpLevels[1];
            xpEnd = TDCharacter.xpLevels[2];
        }

        xpDif = xp - xpStart;
        return (float)xpDif / (xpEnd - xpStart);
    }


    public static int PartySize()
    {
        return party.Count;
    }

    public static bool IsBossRoom()
    {
        // With roomsPerStage at 1 the remainder is always 0.
        return (roomLevel % roomsPerStage) == 0;
    }

    /// <summary>
    /// Maps the 1-based roomLevel to a 0-based stage that wraps after numStages. With one room per
    /// stage, room 1 is stage 0, room 7 is stage 6 and room 9 wraps to stage 1.
    /// </summary>
    public static int StageNumber()
    {
        return (((roomLevel - 1) / roomsPerStage) % numStages);
    }

    /// <summary>
    /// Counts completed stage cycles starting at 1: rooms 1 to 7 give 1, and room 9 gives 8 / 7 + 1
    /// = 2.
    /// </summary>
    public static int PrestigeNumber()
    {
        return (((roomLevel - 1) / roomsPerStage) / numStages) + 1;
    }


    /// <summary>
    /// List.Remove drops only the first match, and the id is added to partyGhosts even if it was
    /// not in the party.
    /// </summary>
    public static void removeFromParty(int removeId)
    {
        party.Remove(removeId);
        partyGhosts.Add(removeId);
    }

    public static int GetUpgradeLevel(string element)
    {
        if (PlayerPrefs.HasKey(element))
        {
            return PlayerPrefs.GetInt(element);
        }
        return 0;
    }

    /// <summary>
    /// Saves immediately. Changing any of the three listed keys also clears TDGamePage's gem cache.
    /// </summary>
    public static void SetUpgradeLevel(string element, int newLvl)
    {
        PlayerPrefs.SetInt(element, newLvl);
        PlayerPrefs.Save();
        if (element.Equals("2gem_1") || element.Equals("3gem_1") || element.Equals("powerup_loot"))
        {
            TDGamePage.ClearGemCache();
        }
    }

    /// <summary>
    /// Boost counts share the flat PlayerPrefs key space with upgrade levels; a missing key reads
    /// as 0.
    /// </summary>
    public static int GetBoostsLeft(string element)
    {
        if (PlayerPrefs.HasKey(element))
        {
            return PlayerPrefs.GetInt(element);
        }
        return 0;
    }

    public static void SetBoostsLeft(string element, int boostsLeft)
    {
        PlayerPrefs.SetInt(element, boostsLeft);
        PlayerPrefs.Save();
    }

    //INIT
    void Start()
    { godMode = false;
        Log("TDGame init begin:");
        // leaveGame checks instance before saving, so it is set before any other setup.
        instance = this;
        
        // The gift client is added here so that startGame and returnGame can find it later with
        // GetComponent.
        Futile.instance.gameObject.AddComponent("TDGiftClient");
               NBSoundManager.SetResourcePrefix("Audio/");
        NBSoundManager.Init();

        //setup go
        Go.defaultEaseType = EaseType.Linear;
        Go.duplicatePropertyRule = DuplicatePropertyRuleType.RemoveRunningProperty;

        // Each level below pairs a screen length with a display scale. All of them use resource
        // scale 1 and no resource suffix, so one set of atlases is loaded on every device.
        FutileParams fparams = new FutileParams(true, true, true, true);
        fparams.shouldLerpToNearestResolutionLevel = false;
        
        //iPod 4
        fparams.AddResolutionLevel(480.0f, 1.0f, 1.0f, string.Empty);
        //iPad 1
        fparams.AddResolutionLevel(900.0f, 1.5f, 1.0f, string.Empty);
        
        //ipad 2
        fparams.AddResolutionLevel(960.0f, 2.0f, 1.0f, string.Empty);
        //iPod 5
        fparams.AddResolutionLevel(1024.0f, 2.0f, 1.0f, string.Empty);
        
        //Kindle Fire
        fparams.AddResolutionLevel(1136.0f, 2.0f, 1.0f, string.Empty);

        //iPad 3 only?
        fparams.AddResolutionLevel(1280.0f, 2.0f, 1.0f, string.Empty);
        
        //1920x1080
        fparams.AddResolutionLevel(1920.0f, 3.0f, 1.0f, string.Empty);
        //iphone 5
        fparams.AddResolutionLevel(2048.0f, 4.0f, 1.0f, string.Empty);

        // sub60device is read only here, so it must be set before Start runs to affect the frame
        // rate.
        fparams.targetFrameRate = sub60device? 30 : 60;

        // Futile must be initialised before any stage below is created or any atlas is loaded.
        Futile.instance.Init(fparams);

        // Initialize second stage for purchase pages
        _stage = Futile.stage;
        _purchaseStage = new FStage("purchase");
        // Purchase pages get their own stage above the main one, so ShowPurchasePage can move the
        // main stage off-screen without moving them.
        Futile.AddStageAtIndex(_purchaseStage, 1);

        //Init new Page:
        _dlgStage = new FStage("dialog");
        Futile.AddStageAtIndex(_dlgStage, 2);
        _dlgStage.AddChildAtIndex(dialogQueue, 2);

        // Initialize atlas?
        Futile.atlasManager.LoadAtlas("Atlases/Game");
        Futile.atlasManager.LoadAtlas("Atlases/Tutorial");
        Futile.atlasManager.LoadFont("TDGameFont", "TDGameFont", "Atlases/TDGameFont", 0.0f, 0.0f);

        NBPurchaseManager.Init();

        // Runs after the atlases and the purchase manager are ready but before startGame, which
        // relies on the statics it fills.
        LoadGameData();
        Log("Game Data Loaded");

        _steamworksStage = new FStage("steamworks");
        Futile.AddStageAtIndex(_steamworksStage, 2);
        _steamworksStage.AddChild(new NBSteamworksPage());

        _eventClient = (TDEventClient)Futile.instance.gameObject.GetComponent(typeof(TDEventClient));

        // Reuses an event client that is already attached, and adds one only if it is missing.
        if (_eventClient == null)
        {
            Futile.instance.gameObject.AddComponent("TDEventClient");
            _eventClient = (TDEventClient)Futile.instance.gameObject.GetComponent(typeof(TDEventClient));
        }
        Log("Event Loaded");

        //Domain Lock
        if (Application.platform == RuntimePlatform.OSXWebPlayer ||
            Application.platform == RuntimePlatform.WindowsWebPlayer ||
            Application.platform == RuntimePlatform.FlashPlayer)
        {
            // On web players served from any path other than the two expected ones, the dialog
            // shows the data path and Start returns before startGame. No page loads, and
            // _gameLoaded stays false, so returnGame also does nothing.
            if (!Application.dataPath.Equals("http://game.example/tdweb") &&
                !Application.dataPath.Equals("http://www.game.example/tdweb"))
            {
                TDDialogQueue.addDialog(new TDDialog(Application.dataPath, "continue", false));
                return;
            }
        }
        Log("Domain Locking");
        Log("Gift client Loaded");

        initVungle();
        initFlurry();
        initChartBoost();
        
        // attempt to make video recording better... only for ipad 1
        if (SystemInfo.deviceModel.Contains("iPhone2") ||
            SystemInfo.deviceModel.Contains("iPod2") ||
            SystemInfo.deviceModel.Contains("iPad1"))
        {
            // Turns on low-memory mode only for the older device models matched above, and only
            // where recording is supported.
            if(Everyplay.SharedInstance.IsSupported()) {
                Everyplay.SharedInstance.SetLowMemoryDevice(true);
            }
        }


        // Runs after the other setup steps because it opens the first page, which needs the
        // stages, atlases and loaded data.
        startGame();
        Log("TDGame init end.");

        if (OuyaSDK.isIAPInitComplete())
            Debug.Log("IAP is initialized");
        else
            Debug.Log("IAP initializing...");

        OuyaSDK.requestReceiptList();
    }


    // GAME FLOW
    public void startGame()
    {
        // Lets returnGame run its reward and gift checks only once the first page has been
        // requested.
        _gameLoaded = true;
        Log("TDGame.startGame()");
        Dictionary<string, object> args = new Dictionary<string, object>();
        if (PlayerPrefs.HasKey("progress"))
        {
            string prog = PlayerPrefs.GetString("progress");
            // A saved run has the form room:partyIds:runGems:mobs:retries. For example
            // 4:1,2,3:120:30:0 resumes room 4 with heroes 1, 2 and 3, 120 run gems, 30 mobs and no
            // retries.
            string[] fields = prog.Split(':');
            if (fields.Length == 5)
            {
                string roomField = fields[0];
                string partyField = fields[1];
                string runGemsField = fields[2];
                string mobsField = fields[3];
                string retryField = fields[4];

                // The retry field is not checked for length, so an empty one makes int.Parse throw.
                if (roomField.Length > 0 && partyField.Length > 0 && runGemsField.Length > 0 && mobsField.Length > 0)
                {
                    roomLevel = int.Parse(roomField);
                    string[] partyIds = partyField.Split(',');
                    // Cleared first so the restored ids replace the current members instead of
                    // being appended.
                    party.Clear();
                    for (int i = 0; i < partyIds.Length; i++)
                    {
                        party.Add(int.Parse(partyIds[i]));
                    }
                    runGems = int.Parse(runGemsField);
                    // Set through the property so that the mob check is refreshed for the restored
                    // count.
                    mobs = int.Parse(mobsField);
                    runRetrys = int.Parse(retryField);

                    // includes level & party
                    GoToPage(TDPageType.ResultPage, args);
                    // Returning here skips the reward and gift checks below while a run is
                    // resumed.
                    return;
                }

                // Only a five-field string with an empty field is deleted. A string with any other
                // field count stays in PlayerPrefs, and the main menu opens.
                PlayerPrefs.DeleteKey("progress");
            }
        }
        //this is default.. doesnt require a real party
        GoToPage(TDPageType.MainMenu, args);

        // Reward and gift checks run on players other than iPhone and macOS, or on any player when
        // gameCenterOn is false.
        if ((Application.platform != RuntimePlatform.IPhonePlayer &&
             Application.platform != RuntimePlatform.OSXPlayer) ||
             !gameCenterOn)
            _eventClient.checkForRewardIfNeeded();

        if ((Application.platform != RuntimePlatform.IPhonePlayer &&
           Application.platform != RuntimePlatform.OSXPlayer) ||
           !gameCenterOn)
        {
            // Fetches the client that Start attached.
            TDGiftClient giftClient = (TDGiftClient)Futile.instance.gameObject.GetComponent(typeof(TDGiftClient));
            giftClient.checkForGiftIfNeeded();
        }
    }
    /// <summary>
    /// Set by loadGCFriends; null until that callback runs.
    /// </summary>
    public static List<GameCenterPlayer> gcFriends;

    void ProcessAuthentication(bool success = true)
    {
    }

    void loadGCFriends(List<GameCenterPlayer> friendsList)
    {
        gcFriends = friendsList;
    }

    public static string friendName(string friendID)
    {
        if (gcFriends == null || friendID == null || friendID == string.Empty)
        {
            return string.Empty;
        }
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Highest stored hero score, or 0 when the list is empty or holds no positive score.
    /// </summary>
    public static int BestHeroScore()
    {
        int best = 0;
        for (int i = 0; i < heroScores.Count; i++)
        {
            if (heroScores[i] > best)
            {
                best = heroScores[i];
            }
        }
        return best;
    }

    /// <summary>
    /// Expects one call per session. unlockedCharList and heroScores are appended to rather than
    /// replaced, so a second call would duplicate their entries.
    /// </summary>
    public void LoadGameData()
    {
        Log("LOADGAMEDATA");
        // Filled only when empty, so a reload keeps the same table.
        if (heroUnlockedAtStage.Count == 0)
        {
            heroUnlockedAtStage[-2] = 1;//sam
            heroUnlockedAtStage[-1] = 2;//helga
            heroUnlockedAtStage[0] = 3;//foxy
            heroUnlockedAtStage[1] = 6;//pikachu
            heroUnlockedAtStage[2] = 13;//cain
            heroUnlockedAtStage[3] = 10;//monique
            heroUnlockedAtStage[4] = 12;//zero
            heroUnlockedAtStage[5] = 4;//twen
            heroUnlockedAtStage[6] = 15;//brock
            heroUnlockedAtStage[7] = 5;//dude
            heroUnlockedAtStage[8] = 8;//plisken
            heroUnlockedAtStage[9] = 11;//dandam
            heroUnlockedAtStage[10] = 7;//balantius
            heroUnlockedAtStage[11] = 9;//linksword
            heroUnlockedAtStage[12] = 14;//drax
            heroUnlockedAtStage[13] = 16;//miles
        }
        Log("PlayerPrefs.gems:" + PlayerPrefs.GetInt("gems"));
        if (PlayerPrefs.HasKey("gems"))
        {
            // A stored value is kept even if it is 0; only a first launch without the key starts
            // with 500 gems.
            gems = PlayerPrefs.GetInt("gems");
        }
        else
        {
            gems = 500;
        }
        // Both gem upgrades are forced to level 1 on every load, and each call also clears the gem
        // cache.
        SetUpgradeLevel("2gem_1", 1);
        SetUpgradeLevel("3gem_1", 1);

        // Set on every load, so SaveGameData always writes the cu key.
        consoleUnlocked = true;

        Log("PlayerPrefs.crystals:" + PlayerPrefs.GetInt("crystals"));
        if (PlayerPrefs.HasKey("crystals"))
        {
            crystals = PlayerPrefs.GetInt("crystals");
        }
        else
        {
            crystals = 10;
        }

        bestRunGems = PlayerPrefs.GetInt("bestgems");
        // Saved unlocks are a comma list of hero ids. Without a list, heroes 1 to 3 start
        // unlocked.
        if (PlayerPrefs.HasKey("unlocked") && PlayerPrefs.GetString("unlocked") != string.Empty)
        {
            string unlockStr = PlayerPrefs.GetString("unlocked");
            Log("Loading PlayerPrefs.unlocked:" + unlockStr);
            string[] unlocks = unlockStr.Split(',');
            foreach (string s in unlocks)
            {
                unlockedChars[int.Parse(s)] = true;
                unlockedCharList.Add(int.Parse(s));
            }
        }
        else
        {
            unlockedChars[1] = true;
            unlockedChars[2] = true;
            unlockedChars[3] = true;
            unlockedCharList.Add(1);
            unlockedCharList.Add(2);
            unlockedCharList.Add(3);
        }
        // Any hero from 1 to numHeroes with positive saved XP counts as unlocked even if it is
        // missing from the list. The ContainsKey check keeps this loop from adding repeats.
        for (int i = 0; i < numHeroes; i++)
        {
            if (!unlockedChars.ContainsKey(i + 1))
            {
                if (PlayerPrefs.HasKey("hero" + (i + 1) + "xp"))
                {
                    if (PlayerPrefs.GetInt("hero" + (i + 1) + "xp") > 0)
                    {
                        unlockedChars[i + 1] = true;
                        unlockedCharList.Add(i + 1);
                    }
                }
            }
        }

        // Each powerup upgrade starts at level 1; a stored level above 0 is left alone.
        if (GetUpgradeLevel("powerup_loot") == 0)
        {
            SetUpgradeLevel("powerup_loot", 1);
        }

        if (GetUpgradeLevel("powerup_bomb") == 0)
        {
            SetUpgradeLevel("powerup_bomb", 1);
        }

        if (GetUpgradeLevel("powerup_blizzard") == 0)
        {
            SetUpgradeLevel("powerup_blizzard", 1);
        }

        if (GetUpgradeLevel("powerup_shield") == 0)
        {
            SetUpgradeLevel("powerup_shield", 1);
        }

        if (GetUpgradeLevel("powerup_health") == 0)
        {
            SetUpgradeLevel("powerup_health", 1);
        }

        if (GetUpgradeLevel("powerup_magnet") == 0)
        {
            SetUpgradeLevel("powerup_magnet", 1);
        }

        if (GetUpgradeLevel("powerup_attack") == 0)
        {
            SetUpgradeLevel("powerup_attack", 1);
        }

        {
            string scores = PlayerPrefs.GetString("scores");
            Log("Loading PlayerPrefs.scores:" + scores);
            // Pads to numHeroes zeros first so that saved fields can be written by index. A saved
            // list has at most that many entries, because SaveGameData writes heroScores.Count of
            // them.
            for (int i = 0; i < numHeroes; i++)
            {
                heroScores.Add(0);
            }

            if (scores != null && scores.Length > 0)
            {
                string[] scoreFields = scores.Split(',');
                for (int i = 0; i < scoreFields.Length; i++)
                {
                    heroScores[i] = int.Parse(scoreFields[i]);
                }
            }
        }

        lastCharIndex = PlayerPrefs.GetInt("lastCharIndex");

        // The tutorial stays on until the tutcomplete key exists; its value is never read.
        tutorial = !PlayerPrefs.HasKey("tutcomplete");

        //BASE VALUES IF NOT SET:
        if (!PlayerPrefs.HasKey("music"))
        {
            // Defaults are written only when a key is absent, so a stored choice of 0 is kept.
            PlayerPrefs.SetInt("music", 1);
        }
        if (!PlayerPrefs.HasKey("sfx"))
        {
            PlayerPrefs.SetInt("sfx", 1);
        }
        if (!PlayerPrefs.HasKey("righthanded"))
        {
            PlayerPrefs.SetInt("righthanded", 1);
        }

        // Taken from the stored preference, which replaces the static default.
        rightHanded = PlayerPrefs.GetInt("righthanded") == 1;
    }

    /// <summary>
    /// Writes currency, unlocks, scores and the last hero, then stores a hash of the saved values
    /// under sec. The final Save also flushes earlier writes that were not flushed, such as hero
    /// XP.
    /// </summary>
    public void SaveGameData()
    {
        PlayerPrefs.SetInt("gems", gems);
        PlayerPrefs.SetInt("bestgems", bestRunGems);
        PlayerPrefs.SetInt("crystals", crystals);

        //Save Unlocked Heroes
        {
            string unlockStr = "";
            // Keys come from the dictionary, so each unlocked id appears once, in dictionary
            // enumeration order.
            foreach (int i in unlockedChars.Keys)
            {
                unlockStr += (unlockStr.Length > 0 ? "," : "") + i.ToString();
            }
            Log("Saving PlayerPrefs.unlocked:" + unlockStr);
            PlayerPrefs.SetString("unlocked", unlockStr);
        }

        //Save Heroes
        {
            string scoreStr = "";
            for (int i = 0; i < heroScores.Count; i++)
            {
                scoreStr += (scoreStr.Length > 0 ? "," : "") + heroScores[i].ToString();
            }
            Log("Saving PlayerPrefs.scores:" + scoreStr);
            PlayerPrefs.SetString("scores", scoreStr);
        }
        //Save Last Char
        PlayerPrefs.SetInt("lastCharIndex", lastCharIndex);


        //SAVE DATA CHECK!
        string who = PlayerPrefs.GetInt("gems").ToString() + PlayerPrefs.GetInt("crystals").ToString()
            + PlayerPrefs.GetInt("bestgems").ToString() + PlayerPrefs.GetString("unlocked")
            + PlayerPrefs.GetString("scores");

        //Go through each character in string, alternately adding and multiplying it into the hash, starting at 17.
        int checkHash = 17;
        // The string is rebuilt from PlayerPrefs rather than from the statics, so the hash covers
        // exactly what was stored. For a string starting with 12, the characters are 49 and 50: 17
        // + 49 = 66, then 66 * 50 = 3300. Later products wrap on int overflow because C#
        // arithmetic is unchecked by default.
        for (int ich = 0; ich < who.Length; ich++)
        {
            int ch = (int)who[ich];
            if (ich % 2 == 0)
            {
                checkHash += ch;
            }
            else
            {
                checkHash *= ch;
            }
        }

        // cu is set here and never removed.
        if (consoleUnlocked)
        {
            PlayerPrefs.SetString("cu", "1");
        }
        // The hash is made non-negative before it is encoded.
        PlayerPrefs.SetString("sec", NBUtils.toBase26(Math.Abs(checkHash)));

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Resets per-run state before a new run. The chained assignment sets mobs through its setter,
    /// so the check value is refreshed too.
    /// </summary>
    public void ResetGameVars()
    {
        TDGamePage.attackSpeedTime = TDGamePage.coinMagnetTime = 0;
        runGems = mobs = runRetrys = 0;
        roomLevel = 1;
        savedPowerupType = TDLootType.None;
        savedPowerupElement = null;
        party.Clear();
        partyGhosts.Clear();
        usedHeroes.Clear();
    }

    // SCENE MANAGEMENT
    public void ShowPurchasePage(int index = 0)
    {
        Log("ShowPurchasePage");
        // Each call adds a new page, and ClosePurchasePage removes all of them at once.
        TDPurchasePage tdPurchase = new TDPurchasePage(index);
        _purchaseStage.AddChild(tdPurchase);
        tdPurchase.Start();

        // Moves the main stage far off-screen instead of removing it, so the current page keeps
        // its state; ClosePurchasePage puts it back at 0.
        _stage.x = -10000000000000;
    }

    public void ClosePurchasePage()
    {
        _purchaseStage.RemoveAllChildren();
        _stage.x = 0;
    }

    /// <summary>
    /// Builds the page for pageType, makes it the current page on the main stage, then saves game
    /// data. A request for the current type is ignored unless args contains a reload key, whose
    /// value is not read. For game pages it writes the room settings into args, so the caller's
    /// dictionary is changed.
    /// </summary>
    public void GoToPage(TDPageType pageType, Dictionary<string, object> args)
    {
        if (_currentPageType == pageType && !args.ContainsKey("reload"))
        {
            return;
        }

        // clean up current page, go to new page
        TDPage page = null;
        NBSoundManager.StopSounds();
        if (pageType == TDPageType.Game)
        {
            int stageNum = StageNumber();
            Log("stageNum:" + stageNum);
            // The int form of Random.Range excludes its upper bound. With one map per stage,
            // mapNum is always 0 and the map is named like 2_0.
            int mapNum = UnityEngine.Random.Range(0, roomsInStage[stageNum]);

            // At room 4 this gives 60 mobs, 2 at the start and 58 to spawn, one every 3 seconds.
            // At room 12 the total is 180, the start value 6 is capped to 5, and the spawn
            // interval 5 - 6 = -1 is raised to the 1 second minimum.
            int mobCountThisRoom = (int)Math.Ceiling(this._totalMobCountRate * roomLevel);
            int mobStartCalc = (int)Math.Ceiling(_mobStartRate * roomLevel);

            if (mobStartCalc > mobCountThisRoom)
            {
                mobStartCalc = mobCountThisRoom;
            }
            if (mobStartCalc > this._mobStartCap)
            {
                mobStartCalc = this._mobStartCap;
            }

            float mobSpawnRateCalc = this._mobBaseSpawnValue - (_mobSpawnRate * roomLevel);
            if (mobSpawnRateCalc < _mobSpawnMin)
            {
                mobSpawnRateCalc = _mobSpawnMin;
            }

            args["roomlvl"] = roomLevel;
            args["map"] = stageNum + "_" + mapNum;
            args["startmobs"] = mobStartCalc;
            args["mobstospawn"] = (mobCountThisRoom - mobStartCalc);
            args["mobspawnrate"] = mobSpawnRateCalc;

            // The tutorial keeps the computed spawn rate but replaces the map and the mob counts.
            if (tutorial)
            {
                args["map"] = "tutorial";
                args["startmobs"] = 1;
                args["mobstospawn"] = 0;
            }

            // Guild mode is checked after the tutorial, so its arena settings win when both apply.
            if (args.ContainsKey("guildmode"))
            {
                args["roomlvl"] = 1;
                args["map"] = "arena";
                args["startmobs"] = 3;
                args["mobstospawn"] = 0;
                args["mobspawnrate"] = _mobBaseSpawnValue;
            }

            Log("roomlvl: " + roomLevel);
            Log("startmobs: " + args["startmobs"]);
            Log("mobstospawn: " + args["mobstospawn"]);
            Log("mobspawnrate: " + args["mobspawnrate"]);

            // In guild mode the soundtrack follows the current event's stage instead of the
            // room's.
            NBSoundManager.PlayMusic("soundtrack_" + (args.ContainsKey("guildmode") ? _eventClient.currentEvent.stage : StageNumber()), 0.5f);
            page = new TDGamePage(args);
        }
        else if (pageType == TDPageType.MainMenu)
        {
            page = new TDMainMenuPage(args);
        }
        else if (pageType == TDPageType.PartySelect)
        {
            page = new TDPartySelectPage(args);
        }
        else if (pageType == TDPageType.ResultPage)
        {
            page = new TDResultPage(args);
            // _currentPageType still holds the previous page here. Title music starts only when
            // arriving from a page other than party select or a result page.
            if (_currentPageType != TDPageType.PartySelect && _currentPageType != TDPageType.ResultPage)
            {
                NBSoundManager.PlayMusic("title");
            }
        }
        else if (pageType == TDPageType.ShopPage)
        {
            page = new TDShopPage(args);
        }
        else if (pageType == TDPageType.Options)
        {
            page = new TDOptionsPage(args);
        }
        else if (pageType == TDPageType.EventLBPage)
        {
            page = new TDEventLBPage(args);
        }
        else if (pageType == TDPageType.ArenaPage)
        {
            page = new TDArenaPage(args);
        }
        else if (pageType == TDPageType.BetaPage)
        {
            page = new NBBetaPage(args);
        }

        // A page type not handled above leaves page null, so the current page and type stay
        // unchanged, though data is still saved.
        if (page != null)
        {
            // change page type, if needed
            _currentPageType = pageType;

            // remove existing page
            if (_currentPage != null)
            {
                _stage.RemoveChild(_currentPage);
            }

            // add new page to stage & start it
            _currentPage = page;
            // Index 0 places the page first among the main stage's children.
            _stage.AddChildAtIndex(_currentPage, 0);
            _currentPage.Start();
        }

        SaveGameData();
    }

    // UPDATE
    void Update()
    {
        // The Shift shortcuts work only in the macOS editor.
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                if (Input.GetKeyDown(KeyCode.G))
                {
                    gems += 10000;
                    NBSoundManager.PlaySound("coin_pickup1");
                }
                else if (Input.GetKeyDown(KeyCode.T))
                {
                    crystals += 100;
                    NBSoundManager.PlaySound("crystal_pickup");
                }
                else if (Input.GetKeyDown(KeyCode.R))
                {
                    SetUpgradeLevel("3gem_1", 1);
                    PlayerPrefs.Save();
                }
                else if (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete))
                {
                    Log("DELETING PLAYER PREFS");
                    // The statics are not reset, so the next SaveGameData writes the current
                    // values back.
                    PlayerPrefs.DeleteAll();
                    PlayerPrefs.Save();
                }
                else if (Input.GetKeyDown(KeyCode.I))
                {
                    godMode = true;
                }
                else if (Input.GetKeyDown(KeyCode.S))
                {
                    Application.CaptureScreenshot("screenshots/" + Futile.screen.pixelWidth + "x" + Futile.screen.pixelHeight + "_" + NBUtils.ToUnixTimespan(DateTime.Now) + ".png");
                }
            }
        }

        // The current page gets its update from here every frame.
        if (_currentPage != null)
        {
            _currentPage.Update();
        }
    }

    /**********
	   EVENTS
	   **********/
    void OnApplicationQuit()
    {
    }

    /// <summary>
    /// Called on pause and on focus loss, and both can happen for one switch, so it may save twice.
    /// </summary>
    void leaveGame()
    {
        // instance is null until Start has run.
        if (instance == null)
        {
            return;
        }

        instance.SaveGameData();

        if (_currentPageType == TDPageType.Game && TDGamePage.instance != null)
        {
            // A running game outside the tutorial is paused here so that it is not running when
            // the player returns.
            if (TDGamePage.paused == false && !tutorial)
            {
                TDGamePage.instance.HandlePauseButton(null);
            }
        }

        endFlurry();
    }

    void returnGame()
    {
        // _gameLoaded is set only by startGame. This method does nothing before the first page
        // opens, or after Start has returned early.
        if (!_gameLoaded)
        {
            return;
        }

        if ((Application.platform != RuntimePlatform.IPhonePlayer &&
             Application.platform != RuntimePlatform.OSXPlayer) ||
             !gameCenterOn)
            _eventClient.checkForRewardIfNeeded();

        if ((Application.platform != RuntimePlatform.IPhonePlayer &&
           Application.platform != RuntimePlatform.OSXPlayer) ||
           !gameCenterOn)
        {
            TDGiftClient giftClient = (TDGiftClient)Futile.instance.gameObject.GetComponent(typeof(TDGiftClient));
            if (giftClient != null)
            {
                giftClient.checkForGiftIfNeeded();
            }
        }
        initFlurry();
        showAd("promo");

    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            leaveGame();
        }
        else
        {
            returnGame();
        }
    }

    void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            returnGame();
        }
        else
        {
            leaveGame();
        }
    }

    public static void showAd(string type)
    {
        // Paid players skip every ad type except promo. Any type is skipped when today's day of
        // the month matches lastpromoday; only the day number is compared, so the same day in
        // another month also matches.
        if (type != "promo" && PlayerPrefs.HasKey("paidplayer"))
        {
            return;
        }
        if(PlayerPrefs.GetInt("lastpromoday") == System.DateTime.Now.Day) {
            return;
        }
    }

    public static void cacheAd(string type)
    {
        
    }

    // ADS
    void initChartBoost()
    {
    }

    public void vungleStatusUpdate(Dictionary<string, object> status)
    {
        Log(status.toJson());
    }

    public void initVungle()
    {
    }

    // HOOKS
    #region STATS
    public void initFlurry()
    {
    }

    public void endFlurry()
    {
    }

    public virtual string FlurryApiKey { get { return null; } }

    public static void flurryLogEventWithParameters(string eventName, Dictionary<string, string> eventParams, bool isTimed)
    {
    }

    public static void flurryLogEvent(string eventName, bool isTimed)
    {
    }

    public virtual string CBAppID { get { return null; } }

    public virtual string CBAppSig { get { return null; } }
    #endregion
}
