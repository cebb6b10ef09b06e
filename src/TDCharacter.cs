/*
 * Models one hero or enemy that travels as part of a linked chain: next points toward the front,
 * prev toward the tail, and leader follows next until it reaches the front member. The constructor
 * loads per-type JSON metadata (cached in the static jsonCache), builds directional run frames
 * from the atlas, and creates the body, attack, health bar and effect sprites. Facing changes are
 * recorded in a member's turns list, and Move makes the member behind replay them at the same
 * points while holding charSpacing. TestAttack, TestCharacterCollision and TestLootCollision find
 * overlaps and route them through Attack, AttackedBy and ApplyDamage, which handle shields, armor,
 * death, chain kills and loot drops. Statics such as attackBoost, collisionDamage, _testAttackList
 * and jsonCache are shared by every character.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
public class TDCharacter : FContainer {
    private TDMap _map;
    /// <summary>
    /// After a hit, ApplyDamage sets _hitFramesLeft to this value. Animate hides the hit sprite
    /// only once the counter is at or below zero, so with 1 the sprite stays up through the next
    /// Animate call and is hidden on the one after.
    /// </summary>
    private int _maxHitFrames = 1;

    private int _bodyFrameIndex;
    private int _bodyFrameCount;
    /// <summary>
    /// Seconds per body frame. The constructor sets it from the JSON speed, and Animate then
    /// replaces it on every call using the leader's speed.
    /// </summary>
    private float _bodyFrameRate = 1/3f;
    private float _timeTillNextBodyFrame;
    private float _attackDamage;
    /// <summary>
    /// Static, so all characters share it. Each hero constructor overwrites it from the remaining
    /// attack boosts, and attackCooldown reads it only for heroes.
    /// </summary>
    public static bool attackBoost = false;
    /// <summary>
    /// Stays -1 when the metadata has no bulletspeed key. It is only passed on through bulletSpeed.
    /// </summary>
    private float _bulletSpeed = -1;
    private float _bulletRotation = 0;
    private float _attackAnchorY;
    /// <summary>
    /// Seconds between attacks. dps divides damage by it, so a value of 0 gives float infinity
    /// there.
    /// </summary>
    private float _attackCooldown = 1;
    private string _prefix = string.Empty;
    private string attackSound, hitSound;

    public float bulletRadius = 0;
    private FSprite _collSprite;
    private FSprite _body;
    private FSprite _hitEffect;
    private FSprite _affectSprite;
    private FSprite _webAffect, _iceAffect, _rootAffect;
    public TDAnim lifeStealAnim;
    private FAtlasElement[] _runUpFrames;
    private FAtlasElement[] _runDownFrames;
    private FAtlasElement[] _runLeftFrames;
    private FAtlasElement[] _runRightFrames;
    private FAtlasElement[] _activeBodyFrames;
    private int _hitFramesLeft;
    private string _attackPrefix;
    private int _numBodyFrames;
    /// <summary>
    /// Round-robin index into _bulletCache. It wraps at _bulletCacheSize, so the eleventh
    /// projectile reuses the first pooled bullet.
    /// </summary>
    private int _bulletCacheIndex;
    private int _bulletCacheSize = 10;

    public TDAttackType attackType;
    public TDAffectType attackAffect;
    public TDBulletType bulletType = TDBulletType.Normal;
    private TDCharacterType _type;
    private TDCharacterDir _facing;
    private TDAnim poofAnim;
    private TDAnim _attack;
    /// <summary>
    /// A fixed 16x16 box. collisionRect moves it to be centered on the current position each time
    /// it is read.
    /// </summary>
    private Rect _collisionRect = new Rect(0, 0, 16, 16);
    private float _health;
    /// <summary>
    /// Each point removes 10% of incoming positive damage in ApplyDamage.
    /// </summary>
    private float _armor = 1;
    public float maxHealth = 100;
    private float _runSpeed = 1;
    public float _heroSpeed = 2;
    private FWipeSprite _healthBar;
    private FSprite _healthBarBg;
    private float _healthBarTimer;
    private TDMovementType _moveType;
    private bool _animateAttackOnTarget, _animateCopies;
    /// <summary>
    /// Attack area in pixels, defined for an Up-facing character: the JSON gives tiles and the
    /// constructor multiplies by 32. attackRect rotates it for the other facings.
    /// </summary>
    private Rect _attackRange = new Rect(0, 0, 0, 0);
    private Rect _attackRect = new Rect(0, 0, 0, 0);
    /// <summary>
    /// Set by the facing setter, by Rotate movement and by random or homing turns. Move compares it
    /// with Time.time to space out turns.
    /// </summary>
    private float _lastTurnTime;
    private double _lastAttackTime;
    private int _typeId = 1;
    private List<TDBullet> _bulletCache = new List<TDBullet>();

    public string name, description;
    public TDAffectType curAffect;
    public float affectTimeLeft;
    public float lastWallCollision;
    /// <summary>
    /// Read once when the character is created. ApplyDamage divides shield damage by 50 times this
    /// level, so a higher level makes the bubble last longer.
    /// </summary>
    private int shieldLvl = TDGame.GetUpgradeLevel("powerup_shield");

    public TDLootType powerup;
    public FSprite shield;
    public bool healOnHit;
    public string lvl1Info = string.Empty, lvl2Info = string.Empty, lvl3Info = string.Empty;


    /// <summary>
    /// Grows the shield bubble to full scale.
    /// </summary>
    static TweenConfig shieldTween = new TweenConfig().floatProp("scale", 1f, false);
    /// <summary>
    /// The bubble starts at 0.1 scale and tweens to 1 over 0.1 s. The health bar sprites are moved
    /// on top so they stay visible over it. Calling this again while a shield exists only restores
    /// alpha to 1, which is the bubble's remaining strength, because ApplyDamage lowers alpha with
    /// each hit.
    /// </summary>
    public void SetShield() {
        if (shield == null) {
            shield = new FSprite("bubble");
            AddChild(shield);
            shield.y = 16;
            shield.scale = .1f;
            Go.to(shield, .1f, shieldTween);
            _healthBarBg.MoveToTop();
            _healthBar.MoveToTop();
        }
        shield.alpha = 1;
    }

    /// <summary>
    /// Requires a shield to be present; the callers in this class check shield != null first.
    /// </summary>
    public void RemoveShield() {
        shield.RemoveFromContainer();
        shield = null;
    }

    public void ResetHealth() {
        _health = maxHealth;
    }

    /// <summary>
    /// Steps must run in this order: the prefix and level suffix build the metadata key, the
    /// metadata sets speed, armor, attack type and bullet type, and those values decide which
    /// sprites, pools and animations are created below.
    /// </summary>
    public TDCharacter(TDCharacterType type, int typeId) {
        this._type = type;
        this._typeId = typeId;

        string suffix = string.Empty;
        suffix.ToString();

        switch (_type) {
            case TDCharacterType.Hero:
                _prefix = "hero";
                suffix = "Hero";
                maxHealth = 100;
                _health = maxHealth;
                break;
            case TDCharacterType.Enemy:
                _prefix = "enemy";
                suffix = "Enemy";
                // Enemy health grows with the room: at roomLevel 3 an enemy gets 20 + 15 = 35.
                maxHealth = 20 + 5 * TDGame.roomLevel;
                _health = maxHealth;
                break;
        }

        // A hero above level 0 gets a suffix, so hero 4 at level 2 loads "hero4-2". Enemies never
        // get one.
        string lvlAppend = string.Empty;
        if(type == TDCharacterType.Hero && TDGame.LevelForHero(typeId) > 0) {
            lvlAppend = "-" + TDGame.LevelForHero(typeId);
        }

        string metaPath = string.Empty + _prefix + _typeId + lvlAppend;
        TDGame.Log("metaPath = " + metaPath);
        string jsonFile = null;
        Dictionary<string, object> dataObj = null;
        // The parsed dictionary is shared by every character with the same key. A failed parse is
        // stored as null too, so a missing file is not read again and every later character falls
        // back to defaults.
        if (jsonCache.ContainsKey(metaPath)) {
            dataObj = jsonCache[metaPath];
        } else {
            jsonFile = TDCharacterData.GetFile(metaPath);
            dataObj = MiniJsonExtensions.dictionaryFromJson(jsonFile);
            jsonCache[metaPath] = dataObj;
        }

        // With no metadata, all stats keep their field defaults and the attack type stays at the
        // enum default.
        if (dataObj == null) {
            TDGame.Log("TDCharacter: Couldn't load the meta file: " + metaPath);
        } else {
            // speed, armor and attacktype are required: a missing key makes the dictionary indexer
            // throw KeyNotFoundException and construction fails.
            _runSpeed = float.Parse(dataObj["speed"].ToString());
            // For example, speed 2 gives 1 / 12, so about 0.083 s per frame until Animate
            // recalculates it.
            _bodyFrameRate = 1f / (_runSpeed * 6f);
            _armor = float.Parse(dataObj["armor"].ToString());
            attackType = StringToAttackType(dataObj["attacktype"].ToString());

            if (dataObj.ContainsKey("name"))
                name = dataObj["name"].ToString();
            if (dataObj.ContainsKey("description"))
                description = dataObj["description"].ToString();
            if (dataObj.ContainsKey("cooldown"))
                _attackCooldown = float.Parse(dataObj["cooldown"].ToString());
            if (dataObj.ContainsKey("bulletspeed"))
                _bulletSpeed = float.Parse(dataObj["bulletspeed"].ToString());
            if (dataObj.ContainsKey("bulletradius"))
                bulletRadius = float.Parse(dataObj["bulletradius"].ToString());
            if (dataObj.ContainsKey("bulletrotation"))
                _bulletRotation = float.Parse(dataObj["bulletrotation"].ToString());

            if (dataObj.ContainsKey("bullettype"))
                bulletType = StringToBulletType(dataObj["bullettype"].ToString());

            if (dataObj.ContainsKey("damage"))
                _attackDamage = float.Parse(dataObj["damage"].ToString());

            if (dataObj.ContainsKey("attackanchory"))
                _attackAnchorY = float.Parse(dataObj["attackanchory"].ToString());

            if (dataObj.ContainsKey("movetype"))
                _moveType = StringToMoveType(dataObj["movetype"].ToString());

            if (dataObj.ContainsKey("attackaffect"))
                attackAffect = StringToAffectType(dataObj["attackaffect"].ToString());

            // For these three flags only the presence of the key matters; its value is ignored.
            if (dataObj.ContainsKey("animateon"))
                _animateAttackOnTarget = true;

            if (dataObj.ContainsKey("animatecopies"))
                _animateCopies = true;

            if (dataObj.ContainsKey("healonhit"))
                healOnHit = true;

            if (dataObj.ContainsKey("lvl1"))
                lvl1Info = dataObj["lvl1"].ToString();
            if (dataObj.ContainsKey("lvl2"))
                lvl2Info = dataObj["lvl2"].ToString();
            if (dataObj.ContainsKey("lvl3"))
                lvl3Info = dataObj["lvl3"].ToString();

            if (dataObj.ContainsKey("range")) {
                Dictionary<string, object> range = (Dictionary<string, object>)dataObj["range"];
                // Tile units become pixels. For example, {x:-0.5, y:0.5, width:1, height:2}
                // becomes Rect(-16, 16, 32, 64).
                _attackRange = new Rect(32 * float.Parse(range["x"].ToString()), 32 * float.Parse(range["y"].ToString()),
                    32 * float.Parse(range["width"].ToString()), 32 * float.Parse(range["height"].ToString()));
            }
        }

        FAtlasManager mgr = Futile.atlasManager;
        try {
            // Counts the up-facing frames under the base name without the level suffix, probing
            // _u1, _u2 and so on until a lookup returns null or throws. The level-specific frames
            // are then read using this same count.
            while (mgr.GetElementWithName(_prefix + (typeId) + "_u" + (_numBodyFrames + 1)) != null) {
                _numBodyFrames++;
            }
        }
        catch(Exception e) {
            e.GetType();
        }
        _runUpFrames = new FAtlasElement[_numBodyFrames];
        _runDownFrames = new FAtlasElement[_numBodyFrames];
        _runLeftFrames = new FAtlasElement[_numBodyFrames];
        _runRightFrames = new FAtlasElement[_numBodyFrames];
        try {
            // Probes the level-specific first frame. If the lookup throws, the level suffix is
            // dropped and the base frames are used instead.
            mgr.GetElementWithName(_prefix + typeId + lvlAppend + "_u" + (1));
            TDGame.Log("FOUND ANIMATION:" + _prefix + typeId + lvlAppend + "_u" + (1));
        }
        catch(Exception e) {
            e.GetType();
            TDGame.Log("MISSING ANIMATION:" + _prefix + typeId + lvlAppend + "_u" + (1));
            lvlAppend = string.Empty;
        }

        // Frames are numbered from 1 in the atlas but stored from index 0. Any direction missing a
        // frame leaves a null slot that Animate may later assign to the body.
        for (int i = 0; i < _numBodyFrames; i++) {
            _runUpFrames[i] = mgr.GetElementWithName(_prefix + typeId + lvlAppend + ("_u") + (i + 1));
            _runDownFrames[i] = mgr.GetElementWithName(_prefix + typeId + lvlAppend + "_d" + (i + 1));
            _runLeftFrames[i] = mgr.GetElementWithName(_prefix + typeId + lvlAppend + "_l" + (i + 1));
            _runRightFrames[i] = mgr.GetElementWithName(_prefix + typeId + lvlAppend + "_r" + (i + 1));
        }

        // Attack
        _attackPrefix = _prefix + _typeId + "_a";
        // The attack animation always uses the base prefix without the level suffix. It stays
        // hidden and stopped until Attack shows and plays it.
        _attack = new TDAnim(_attackPrefix);
        _attack.removeOnCompletion = false;
        _attack.isVisible = false;
        _attack.Stop();
        _attack.anchorX = .5f;
        _attack.anchorY = _attackAnchorY;
        _attack.y = 16;
        AddChild(_attack);

        // The active frames start as the down set while the body shows the first up frame; the
        // first facing change or Animate tick brings them into line.
        _activeBodyFrames = _runDownFrames;
        _body = new FSprite(_prefix + _typeId + "_u1");
        _body.anchorX = .5f;
        _body.anchorY = 0;
        _body.x = 0;
        _body.y = -7;


        // A debug outline that is sized to the collision rect once here and kept hidden. It does
        // not follow later changes to collisionRect.
        _collSprite = new FSprite("white_pixel");
        _collSprite.alpha = .1f;
        Rect r = collisionRect;
        _collSprite.anchorY = _collSprite.anchorX = 0;
        _collSprite.x = r.x;
        _collSprite.y = r.y;
        _collSprite.scaleX = r.width;
        _collSprite.scaleY = r.height;
        AddChild(_collSprite);
        _collSprite.isVisible = false;

        AddChild(_body);
        _hitEffect = new FSprite("hit");
        _hitEffect.y = 12;
        _hitEffect.isVisible = false;
        AddChild(_hitEffect);

        // Affect sprites
        _iceAffect = new FSprite("hero14_h1");
        // Only these three sprites can appear as status effects; SetAffectSprite picks one by
        // element name.
        _webAffect = new FSprite("enemy5_h1");
        _rootAffect = new FSprite("hero8_h1");

        // Create health bar
        _healthBarBg = new FSprite(type == TDCharacterType.Hero ? "herohealth_bg" : "mobhealth_bg");
        // Both bar sprites are centered horizontally and placed 32 px above the character's
        // origin.
        _healthBarBg.anchorY = _healthBarBg.anchorX = 0;
        _healthBarBg.x = -_healthBarBg.width / 2f;
        _healthBarBg.y = 32;
        AddChild(_healthBarBg);
        _healthBar = new FWipeSprite(type == TDCharacterType.Hero ? "herohealth_fill" : "mobhealth_fill");
        _healthBar.anchorY = _healthBar.anchorX = 0;
        _healthBar.x = -_healthBar.width / 2f;
        _healthBar.y = _healthBarBg.y;
        AddChild(_healthBar);

        // Hidden until ApplyDamage raises _healthBarTimer; Animate copies that timer into the
        // alpha.
        _healthBar.alpha = _healthBarBg.alpha = 0;

        // Create pool of bullets to prevent garbage
        poofAnim = new TDAnim("poof");
        poofAnim.Stop();
        // Only projectile attackers get a pool, and Attack only indexes the pool for projectile
        // attacks.
        if (attackType == TDAttackType.Projectile) {
            for (int i = 0; i < _bulletCacheSize; i++) {
                _bulletCache.Add(new TDBullet(_prefix + _typeId + "_p", this));
            }
        }
        // AttackedBy plays lifeStealAnim only for LifeSteal attackers, which is the only case
        // where it is created.
        if(bulletType == TDBulletType.LifeSteal) {
            string prefix = type == TDCharacterType.Hero ? "hero" : "enemy";
            prefix += typeId.ToString() + "_a";
                lifeStealAnim = new TDAnim(prefix);
            lifeStealAnim.Stop();
            lifeStealAnim.removeOnCompletion = false;

            lifeStealAnim.y = 16;
            AddChild(lifeStealAnim);
        }

        // Boost checks apply to heroes only. Because attackBoost is static, the most recently
        // built hero decides it for all heroes.
        if (type == TDCharacterType.Hero) {
            if (TDGame.GetBoostsLeft("boost_attack") > 0) {
                attackBoost = true;
            } else {
                attackBoost = false;
            }
            if (TDGame.GetBoostsLeft("boost_vitality") > 0) {
                maxHealth = 125;
                _health = maxHealth;
            }
        }
        // Sound names follow the sprite naming: for example "enemy3_a" when attacking and
        // "enemy_hit" when hit.
        attackSound = _prefix + _typeId + "_a";
        hitSound = _prefix + "_hit";
    }
    public static float minSpeed = 1, maxSpeed = 2.5f, minArmor = 0, maxArmor = 6, minDPS = 0, maxDPS = 40;
    public static int[] xpLevels = {500,5500,25500};
    public TDMap map {
        get { return _map; }
        set { _map = value; }
    }

    /// <summary>
    /// Recursively follows next to the front member and returns this when next is null. A loop in
    /// the chain would recurse without end.
    /// </summary>
    public TDCharacter leader {
        get { return _next == null ? this : _next.leader; }
    }

    /// <summary>
    /// _next points toward the leader and _prev toward the tail. Kill cascades, affect sprites and
    /// speed averaging walk prev, while leader and turn replay use next.
    /// </summary>
    private TDCharacter _next, _prev;

    public TDCharacter next {
        get { return _next; }
        set { _next = value; }
    }

    public TDCharacter prev {
        get { return _prev; }
        set { _prev = value; }
    }
    /// <summary>
    /// Heroes move at the public _heroSpeed (2 by default) and enemies at their JSON speed.
    /// </summary>
    public float rawSpeed {
        get { return type == TDCharacterType.Hero ? _heroSpeed : _runSpeed; }
    }

    /// <summary>
    /// Heroes use their own raw speed. An enemy averages the raw speeds of itself and every living
    /// member behind it, so a chain slows or speeds up as members die.
    /// </summary>
    public float speed {
        get {
            if(type == TDCharacterType.Hero)
                return rawSpeed;

            int numAlive = 0;
            float speedSum = 0;
            for (TDCharacter tc = this; tc != null; tc = tc.prev) {
                if (tc.isAlive()) {
                    // If this character and every one behind it are dead, numAlive stays 0 and
                    // the division gives NaN.
                    numAlive++;
                    speedSum += tc.rawSpeed;
                }
            }
            // Math.Round rounds halves to even: speeds 1, 2 and 2 average 1.67 and give 2, while 1
            // and 2 average 1.5 and also give 2.
            float avgSpeed = (float)Math.Round(speedSum / numAlive);
            // A rounded average of 0 is raised to 1 so the chain keeps moving; Rotate movers are
            // allowed to stay at 0.
            if (avgSpeed == 0 && moveType != TDMovementType.Rotate)
                avgSpeed = 1f;

            // While the global enemy slow timer runs, every enemy chain moves at a quarter of its
            // speed.
            if (TDGamePage.enemySlowTime > 0)
                avgSpeed /= 4f;

            return avgSpeed;
        }
    }

    /// <summary>
    /// Damage per second of cooldown. For example, damage 10 with a cooldown of 0.5 gives 20.
    /// </summary>
    public float dps {
        get { return _attackDamage / _attackCooldown; }
    }

    public float armor {
        get { return _armor; }
    }
    public float health {
        get {
            return _health;
        }
    }

    public float bulletSpeed {
        get { return _bulletSpeed; }
    }

    public float bulletRotation {
        get { return _bulletRotation; }
    }

    public float bodyFrameRate {
        get { return _bodyFrameRate; }
    }

    public TDCharacterType type {
        get { return _type; }
    }

    public int typeId {
        get { return _typeId; }
    }

    public TDMovementType moveType {
        get { return _moveType; }
    }

    /// <summary>
    /// Rotates the Up-based _attackRange around the character's position. With range (-16, 16, 32,
    /// 64) at (100, 100): Up gives (84, 116, 32, 64), Down gives (84, 20, 32, 64), Right gives
    /// (116, 84, 64, 32) and Left gives (20, 84, 64, 32). The result is written into _attackRect
    /// and returned as a copy.
    /// </summary>
    public Rect attackRect {
        get {
            float x;
            float y;
            float w;
            float h;

            if (_facing == TDCharacterDir.Up) {
                x = base.x + _attackRange.x;
                y = base.y + _attackRange.y;
                w = _attackRange.width;
                h = _attackRange.height;

            } else if (_facing == TDCharacterDir.Down) {
                x = base.x + _attackRange.x;
                y = (base.y - _attackRange.y - _attackRange.height);
                w = _attackRange.width;
                h = _attackRange.height;

            } else if (_facing == TDCharacterDir.Right) {
                x = base.x + _attackRange.y;
                y = (base.y - _attackRange.x - _attackRange.width);
                w = _attackRange.height;
                h = _attackRange.width;

            } else {
                // This branch covers Left and also None.
                x = (base.x - _attackRange.y - _attackRange.height);
                y = (base.y - _attackRange.x - _attackRange.width);
                w = _attackRange.height;
                h = _attackRange.width;
            }

            _attackRect.x = x;
            _attackRect.y = y;
            _attackRect.width = w;
            _attackRect.height = h;
            return _attackRect;
        }
    }

    /// <summary>
    /// Only a living leader picks up loot. The first uncollected loot that overlaps is collected
    /// and returned, so at most one item is picked up per call. Every child of lootCont is cast to
    /// TDLoot, so the container must hold only loot.
    /// </summary>
    public TDLoot TestLootCollision(FContainer lootCont) {
        if (!isAlive() || this != leader)
            return null;
        int numLootChildren = lootCont.GetChildCount();

        for (int i = 0; i < numLootChildren; i++) {
            TDLoot loot = (TDLoot)lootCont.GetChildAt(i);
            if (loot != null && loot.collected == false) {
                if(RectExtensions.CheckIntersect(collisionRect, loot.collRect)) {
                    loot.CollectedBy(this);
                    return loot;
                }
                else if(TDGamePage.coinMagnetTime > 0 || TDGamePage.instance.AllMobsDead()) {
                    if(loot.type == TDLootType.Gem1 || loot.type == TDLootType.Gem10 || loot.type == TDLootType.Gem5) {
                        float dX = ((x - loot.x));
                        float dY = (y - loot.y);

                        // dist is the squared distance divided by 250, so each call moves the gem
                        // 250 / distance pixels toward the character. At 50 px it moves 5 px; at 5
                        // px the step is 50 px, which is larger than the gap.
                        float dist = ((dX * dX) + (dY * dY))/250;

                        loot.x += dX / dist;
                        loot.y += dY / dist;
                    }
                }
            }
            
        }

        return null;
    }

    /// <summary>
    /// First checks enemies, then, for the leader only, its own side. A contact deals damage once:
    /// while the same character is still the recorded last collision the method returns early, and
    /// the record is cleared only when a call finds no contact at all.
    /// </summary>
    public void TestCharacterCollision(List<TDCharacter> baddies, List<TDCharacter> goodies) {
        if (!isAlive())
            return;
        Rect rect = collisionRect;
        for (int i = 0; i < baddies.Count; i++) {
            TDCharacter target = baddies[i];
            if (target.isAlive() && target.alpha == 1) {
                Rect trect = target.collisionRect;
                if (RectExtensions.CheckIntersect(rect, trect)) {
                    // Touching the same character as last time does nothing, which stops 999
                    // damage from repeating every call during one continuous overlap.
                    if(target == _lastCharacterCollision) return;
                    if(shield != null) {
                        RemoveShield();
                    } else {
                        // Without a shield, this character takes half of collisionDamage (499.5)
                        // and the enemy always takes the full 999. A shield is used up instead of
                        // taking the self-damage.
                        ApplyDamage(collisionDamage / 2);
                        // Death messages are indexed by typeId - 1, so enemy ids must start at 1
                        // and stay within the message array.
                        if(this == leader) TDGamePage.deathMessage = TDGamePage.deathByEnemyCollisionMsgs[target.typeId-1];
                    }
                    target.ApplyDamage(collisionDamage);
                    _lastCharacterCollision = target;
                    return;
                }
            } 
        }
        if (this == leader) {
            // The nearest living member behind the leader is skipped; dead members in between are
            // passed over so they never count as that member.
            TDCharacter ignoreThis = prev;
            while (ignoreThis != null && !ignoreThis.isAlive())
                ignoreThis = ignoreThis.prev;
            // collides against friendlies
            for (int i = 0; i < goodies.Count; i++) {
                TDCharacter target = goodies[i];

                if (target == this || target == ignoreThis || !target.isAlive()) {
                        continue;
                }
                Rect trect = target.collisionRect;

                if (RectExtensions.CheckIntersect(rect, trect)) {
                    if(target == _lastCharacterCollision) return;
                        if(shield != null) {
                            RemoveShield();
                        } else {
                            // On hitting a friendly, the other member takes half of
                            // collisionDamage unless this leader's shield absorbs the hit.
                            target.ApplyDamage(collisionDamage/2);
                             TDGamePage.deathMessage = TDGamePage.deathByHeroCollisionMsgs[UnityEngine.Random.Range(0, TDGamePage.deathByHeroCollisionMsgs.Length)];
                        }
                       
                    _lastCharacterCollision = target;
                    return;
                }
            }

        }
        // Only reached when nothing overlapped, which allows the next contact to deal damage
        // again.
        _lastCharacterCollision = null;
    }

    /// <summary>
    /// Does not check cooldown, life or fade; CanAttack does that, so callers are expected to check
    /// it first. Targets are collected in the static _testAttackList, which the next TestAttack
    /// call clears, so the list must be used up by Attack before then. With no hits, Attack(null)
    /// returns null.
    /// </summary>
    public TDBullet TestAttack(List<TDCharacter> baddies, List<TDCharacter> goodies) {
        List<TDCharacter> opponents = baddies;
        List<TDCharacter> testAttackList = null; // avoid garbage

        if (attackType == TDAttackType.Healing) {
            opponents = goodies; // healers target their own side
        }

        for (int i = 0; i < opponents.Count; i++) {
            TDCharacter target = opponents[i];
            if (target.isAlive()) {
                Rect trect = target.collisionRect;
                if (RectExtensions.CheckIntersect(attackRect, trect)) {
                    // Non-healers accept any living target that overlaps. Healers accept only
                    // targets whose health is below this healer's own maxHealth.
                    if (attackType != TDAttackType.Healing
                        || attackType == TDAttackType.Healing && target.health < maxHealth) {
                        // The shared list is cleared only when the first target of this call is
                        // found, so a call with no targets leaves the previous contents untouched
                        // but passes null.
                        if (testAttackList == null) {
                            _testAttackList.Clear();
                            testAttackList = _testAttackList; //avoids garbage
                        }
                        testAttackList.Add(target);

                        // Projectile attacks end swim lane, AOE attacks keep going
                        if (attackType == TDAttackType.Projectile
                            || attackType == TDAttackType.Healing && !_animateCopies)
                            return Attack(testAttackList);
                    }
                }
            }
        }
        return Attack(testAttackList);
    }

    /// <summary>
    /// Enemies cannot attack while an affect sprite is attached to them, and nobody can attack
    /// while fading in (alpha below 1). For example, with cooldown 1 and the last attack at 10.0 s,
    /// the next attack is possible from 11.0 s.
    /// </summary>
    public bool CanAttack() {
        return isAlive()
            && alpha == 1
            && (type != TDCharacterType.Enemy || _affectSprite == null || _affectSprite.container == null)
            && Time.time >= _lastAttackTime + attackCooldown;
    }

    /// <summary>
    /// Plays the visual first, then the sound, then applies effects; the loop ends as soon as a
    /// projectile is assigned, so projectile attacks only ever use the first target.
    /// </summary>
    public TDBullet Attack(List<TDCharacter> targets) {
        if (targets == null)
            return null;
        TDBullet bullet = null;

        if (attackType != TDAttackType.Projectile && _attack != null) {

                // The AOE ring is centered on the body, starts at 0.25 scale, and attackFade grows
                // it to 1.25 while fading it out over 0.25 s.
                if(attackType == TDAttackType.AOE) {
                    // AOE just spawn attack circle animation over our body
                    _attack.anchorX = .5f;
                    _attack.anchorY = .5f;
                    _attack.x = _attack.y = 0;

                    _attack.scale = .25f;
                    _attack.alpha = 1;
                    Go.to(_attack, .25f, attackFade);
                    _attack.isVisible = true;
                    _attack.Play();
                } else if (_animateAttackOnTarget) {
                    // Creates a new animation on every target for each attack, copying the attack
                    // sprite's transform. A healing attack with one target already at full health
                    // returns before the sound and before _lastAttackTime is updated.
                    int numTargets = targets.Count;
                    if (attackType == TDAttackType.Healing && numTargets == 1 && targets[0].health == targets[0].maxHealth)
                        return null;
                    for (int i = 0; i < numTargets; i++) {
                        TDCharacter target = targets[i];

                        TDAnim anim = new TDAnim(_attackPrefix);
                        target.AddChild(anim);

                        anim.rotation = _attack.rotation;
                        anim.x = _attack.x;
                        anim.y = _attack.y;
                        anim.anchorX = _attack.anchorX;
                        anim.anchorY = _attack.anchorY;
                    }
                } else if (_attack != null) {
                    // Rotation matches the facing, clockwise from Up: Right is 90, Down 180, Left
                    // 270. None uses 270.
                    if (_facing == TDCharacterDir.Up) {
                        _attack.rotation = 0;
                    } else if (_facing == TDCharacterDir.Right) {
                        _attack.rotation = 90;
                    } else if (_facing == TDCharacterDir.Down) {
                        _attack.rotation = 180;
                    } else {
                        _attack.rotation = 270;
                    }
                    _attack.isVisible = true;
                    _attack.Play();
                }
        }
        // The hero leader plays at full volume; everyone else plays at half.
        NBSoundManager.PlaySound(attackSound, type == TDCharacterType.Hero && this == leader ? 1f : .5f);

        int numChars = targets.Count;
        for (int i = 0; i < numChars && bullet == null; i++) {
            TDCharacter target = targets[i];
            if (attackType == TDAttackType.Melee 
                || attackType == TDAttackType.AOE) {
                // Damage is split across all targets: 30 damage on three targets deals 10 to each.
                target.AttackedBy(this, numChars);
            } else if (attackType == TDAttackType.Projectile) {
                // The pooled bullet is retargeted and returned; the caller is expected to launch
                // it.
                bullet = _bulletCache[_bulletCacheIndex]; // avoiding garbage
                _bulletCacheIndex = (_bulletCacheIndex + 1) % _bulletCacheSize;
                bullet.setTarget(target);
            } else if (attackType == TDAttackType.Healing) {
                // Without copies, only the first target is healed and at full strength. With
                // copies, every target is healed and the amount is split by the target count.
                if (i == 0 || _animateCopies)
                    target.AttackedBy(this, _animateCopies ? numChars : 1);
            }
        }
        // Only set on paths that reach this point; both null-target and full-health healing
        // returns skip it.
        _lastAttackTime = Time.time;
        return bullet;
    }


    /// <summary>
    /// Shared by all AOE attacks: fades alpha to 0 while growing scale to 1.25.
    /// </summary>
    private static TweenConfig attackFade = new TweenConfig().setDelay(0).floatProp("alpha", 0f, false).floatProp("scale", 1.25f, false);
    private static TweenConfig charFadeInTween = new TweenConfig().setDelay(0).floatProp("alpha", 1f, false);

    /// <summary>
    /// Static and shared by every character to avoid allocating a list on each TestAttack call.
    /// </summary>
    private static List<TDCharacter> _testAttackList = new List<TDCharacter>();

    public bool isAlive() {
        return _health > 0;
    }

    /// <summary>
    /// Large enough to kill on contact unless armor or a shield reduces it.
    /// </summary>
    public static float collisionDamage = 999;

    /// <summary>
    /// Negative damage heals. Ignored for the dead, for a hero still fading in while its leader
    /// lives, for the hero leader once all mobs are dead or in god mode, and for healing at full
    /// health.
    /// </summary>
    public void ApplyDamage(float damage) {
        if (!isAlive())
            return;
        if (alpha < 1 && type == TDCharacterType.Hero && leader.isAlive())
            return;
        if(type == TDCharacterType.Hero && this == leader && TDGamePage.instance.AllMobsDead())
            return;
        if(type == TDCharacterType.Hero && this == leader && TDGame.godMode)
            return;
        if (damage < 0 && _health == maxHealth)
            return;

        // Shield activated
        if (shield != null && damage > 0) {
            // A shield absorbs all positive damage and loses alpha instead. For example, 25 damage
            // at shieldLvl 1 removes 0.5 alpha, so the second such hit pops it; at level 2 it
            // takes four hits.
            shield.alpha -= (damage / (50 * shieldLvl));
            if (shield.alpha <= 0)
                RemoveShield();
            return;

        }
        else if (damage > 0) {
            // For example, 20 damage at armor 3 reduces by 6 and removes 14 health. Armor 10
            // blocks everything, and above 10 a hit raises health.
            float armorReduction = damage / 10f * _armor; // Each point of armor reduces damage by 10%
            _health -= damage - armorReduction;
        } else {
            _health -= damage;
        }

        // Caps any healing at maxHealth.
        if (_health > maxHealth)
            _health = maxHealth;

        // Update health bar
        _healthBar.wipeLeftAmount = _health / maxHealth;
        if (_healthBar.wipeLeftAmount < .15f)
            _healthBar.wipeLeftAmount = .15f;
        // Animate counts this down and uses it as the bar alpha, so the bar stays fully visible
        // for about 3 s and then fades over the last second.
        _healthBarTimer = 4;
        if (_health <= 0) {
            // Health is clamped to 0 after removal, so isAlive stays false for every death check
            // below.
            RemoveFromContainer();
            _health = 0;
            _collSprite.isVisible = false;

            // Hero 10 at level 3 explodes when it dies.
            if(type == TDCharacterType.Hero && typeId == 10 && TDGame.LevelForHero(10) == 3)
                TDGamePage.instance.SpawnExplosion(this);

            if (type == TDCharacterType.Enemy) 
                TDGame.mobs++;
            // An enemy's death kills every member behind it. Each of those calls cascades further,
            // and members already dead return at once.
            if(type == TDCharacterType.Enemy) {
                RemoveFromContainer();

                for (TDCharacter tc = this; tc.prev != null; tc = tc.prev) {
                    tc.prev.ApplyDamage(9999999);
                }
            }

            // The poof is placed in the map's effect layer and removes itself when done, since
            // this character has already left its container.
            poofAnim.x = x;
            poofAnim.y = y;
            _map.floorLayer.fxTopCont.AddChild(poofAnim);
            poofAnim.removeOnCompletion = true;

            poofAnim.Play();
            _bodyFrameIndex = 0;
            _timeTillNextBodyFrame = 0;
            // Sounds play only for the leader or while the leader lives, so members killed by a
            // cascade after their leader died make no sound.
            if(this == leader || leader.isAlive()) {
                if (type == TDCharacterType.Hero)
                    NBSoundManager.PlaySound("hero_kill");
                else if (type == TDCharacterType.Enemy)
                    NBSoundManager.PlaySound(_affectSprite == _iceAffect ? "enemy_kill_ice" : "enemy_kill");
            }

            // Clears the affect sprite on this character and, through recursion, on every member
            // behind it.
            SetAffectSprite(null);
            if (_type == TDCharacterType.Hero) {
                TDGame.removeFromParty(_typeId);
            }

            // kill mobs behind you to save them from agonizing death
            if(this == leader) {
                for(TDCharacter tc = this; tc.prev != null; tc = tc.prev) {
                    tc.prev.ApplyDamage(9999999);
                }
            }


            if (_type == TDCharacterType.Enemy) {
                var lootType = TDLootType.None;
                bool isGem = false;
                int lootNum = 1;
                // Each power-up has a 1 in powerupOdds chance, where powerupOdds is half the room's
                // total mobs with a floor of 25. The checks run in order, so later items only get a
                // chance if earlier rolls miss.
                int powerupOdds = TDGamePage.instance._totalMobs / 2;
                if(powerupOdds < 25)
                    powerupOdds = 25;
                // A random unlocked hero is picked up front; it is only used if the ghost roll
                // succeeds.
                int randHeroId = TDGame.unlockedCharList[UnityEngine.Random.Range(0, TDGame.unlockedCharList.Count)];
                // Chance to drop a ghost
                if(UnityEngine.Random.Range(0, 2 * (TDGame.party.Count-1)) == 0 && Time.time - TDLoot.lastGhostDrop > 8 // spawn logic
                    && TDGame.party.Contains(randHeroId) == false && TDGame.unlockedChars.ContainsKey(randHeroId)) {

                    lootType = TDLootType.PupGhost;
                    lootNum = randHeroId;
                    TDLoot.lastGhostDrop = Time.time;
                } else if (UnityEngine.Random.Range(0, powerupOdds) == 0 && TDGame.GetUpgradeLevel("powerup_bomb") > 0) {
                    lootType = TDLootType.PupBomb;
                } else if (UnityEngine.Random.Range(0, powerupOdds) == 0 && TDGame.GetUpgradeLevel("powerup_shield") > 0) {
                    lootType = TDLootType.PupShield;
                } else if (UnityEngine.Random.Range(0, powerupOdds) == 0 && TDGame.GetUpgradeLevel("powerup_attack") > 0) {
                    lootType = TDLootType.PupAttack;
                } else if (UnityEngine.Random.Range(0, powerupOdds) == 0 && TDGame.GetUpgradeLevel("powerup_magnet") > 0) {
                    lootType = TDLootType.PupMagnet;
                } else if (UnityEngine.Random.Range(0, powerupOdds) == 0 && TDGame.GetUpgradeLevel("powerup_loot") > 0) {
                    lootType = TDLootType.PupChest;
                } else if (UnityEngine.Random.Range(0, powerupOdds) == 0 && TDGame.GetUpgradeLevel("powerup_blizzard") > 0) {
                    lootType = TDLootType.PupFreeze;
                } else if (UnityEngine.Random.Range(0, powerupOdds) == 0 && TDGame.GetUpgradeLevel("powerup_health") > 0) {
                    lootType = TDLootType.PupHealth;
                } else if (UnityEngine.Random.Range(0, 75) == 0) {
                    lootType = TDLootType.Crystal;
                }
                else {
                    isGem = true;
                }

                // The tutorial cancels every drop.
                if(TDGame.tutorial) {
                    isGem = false;
                    lootType = TDLootType.None;
                }
                if (isGem || lootType != TDLootType.None) {
                    TDLoot loot = null;
                    if(isGem) loot = TDGamePage.GetCachedGem();
                    else loot = TDGamePage.GetCachedLoot(lootType, lootNum);
                    // Outside guild mode, a drop is swapped for a gem if that cached loot is
                    // already placed, or if it is an attack or magnet power-up whose effect is
                    // still running.
                    if (!TDGamePage.guildMode && (loot.container != null || (loot.type == TDLootType.PupAttack && TDGamePage.attackSpeedTime > 0) || (loot.type == TDLootType.PupMagnet && TDGamePage.coinMagnetTime > 0)))
                        loot = TDGamePage.GetCachedGem();
                    // Loot that is still in a container is not placed again, so in guild mode such
                    // a drop is lost.
                    if (loot.container == null) {
                        loot.x = x;
                        loot.y = y;
                        _map.AddLoot(loot);
                    }
                } // ends chance to drop a loot shit.

            }
        } else if (damage > 0) {
            // Tints the body red; Animate raises green and blue by 0.075 per call, so the tint
            // fades over about 14 calls.
            _body.color = new UnityEngine.Color(1, 0, 0);
            _hitEffect.isVisible = true;
            _hitFramesLeft = _maxHitFrames;
            NBSoundManager.PlaySound(hitSound, .5f);
        }
    }

    /// <summary>
    /// divisor splits the attacker's damage across its targets. Life steal heals the attacker by
    /// its full damage regardless of the split, and healOnHit heals 5 / divisor.
    /// </summary>
    public void AttackedBy(TDCharacter attacker, int divisor) {

        ApplyDamage(attacker.attackDamage / divisor);
        if(type == TDCharacterType.Hero && this == leader && !isAlive())
            TDGamePage.deathMessage = TDGamePage.deathByEnemyAttackMsgs[attacker.typeId-1];
        // Healing goes through ApplyDamage with a negative value, so it obeys the same clamps and
        // full-health check.
        if(attacker.bulletType == TDBulletType.LifeSteal) {
            attacker.ApplyDamage(-attacker.attackDamage);

            attacker.lifeStealAnim.Play();
        }
        if(attacker.healOnHit) {
            attacker.ApplyDamage(-5.0f/divisor);
        }
        // The status effect lands on this character's leader, not on this character, and lasts 1.5
        // s. It is only reapplied when it differs from the leader's current effect, so a repeated
        // hit does not extend the timer.
        if(attacker.attackAffect != TDAffectType.None && attacker.attackAffect != leader.curAffect) {
            leader.curAffect = attacker.attackAffect;
            leader.affectTimeLeft = 1.5f;
            leader.SetAffectSprite((attacker.type == TDCharacterType.Hero ? "hero" : "enemy") + attacker.typeId + "_h1");
        }
    }
    /// <summary>
    /// Writes the effect onto the leader, and the sprite then spreads down the whole chain.
    /// </summary>
    public void SetAffect(TDAffectType aType, string spriteElement, float duration) {
        leader.curAffect = aType;
        leader.affectTimeLeft = duration;
        leader.SetAffectSprite(spriteElement);
    }
    /// <summary>
    /// Removes any old sprite, attaches the new one if this member is alive, and then recurses
    /// through prev, so the whole tail after this character changes together. _affectSprite keeps
    /// pointing at the removed sprite, which is why CanAttack checks its container as well as null.
    /// </summary>
    public void SetAffectSprite(string element) {
        if (_affectSprite != null) {
            _affectSprite.RemoveFromContainer();
        }
        if (element != null && isAlive()) {
            // Any element name other than these two shows the ice sprite.
            if (element.Equals("enemy5_h1")) {
                _affectSprite = _webAffect;
            } else if (element.Equals("hero8_h1")) {
                _affectSprite = _rootAffect;
            } else {
                _affectSprite = _iceAffect;
            }
            _affectSprite.anchorY = 0;
            _affectSprite.x = _body.x;
            _affectSprite.y = _body.y;

            AddChild(_affectSprite);
        }
        if(prev != null) {
            prev.SetAffectSprite(element);
        }
    }

    /// <summary>
    /// Sets the direction with none of the setter's side effects: no turn is recorded and no frames
    /// change.
    /// </summary>
    public TDCharacterDir testFacing {
        set { _facing = value; }
    }

    public TDCharacterDir facing {
        get { return _facing; }
        set {
            // Once a direction is set, repeating it or reversing on the same axis is ignored; only
            // perpendicular turns take effect. The first assignment from None is always accepted.
            if (_facing != TDCharacterDir.None &&
                (_facing == value ||
                 ((_facing == TDCharacterDir.Up || _facing == TDCharacterDir.Down) &&
                  (value == TDCharacterDir.Up || value == TDCharacterDir.Down))
                 || ((_facing == TDCharacterDir.Left || _facing == TDCharacterDir.Right) &&
                     (value == TDCharacterDir.Left || value == TDCharacterDir.Right)))) {
                return;
            }

            // Checks this member's own curAffect, while Move checks the leader's.
            if(curAffect == TDAffectType.Stun)
                return;

            TDCharacterDir oldFacing = _facing;
            _facing = value;

            posDir tempPosDir;
            tempPosDir = new posDir();
            tempPosDir.x = x;
            tempPosDir.y = y;
            tempPosDir.dir = _facing;
            // A turn point is stored only when someone follows; the member behind reads it from
            // next.turns in Move. When that follower takes the turn through this setter it records
            // the point for its own follower, so turns pass down the chain.
            if (oldFacing != TDCharacterDir.None && prev != null)
                turns.Add(tempPosDir);
            _lastTurnTime = Time.time;

            if (isAlive()) {
                if (_facing == TDCharacterDir.Up) {
                    _activeBodyFrames = _runUpFrames;
                } else if (_facing == TDCharacterDir.Down) {
                    _activeBodyFrames = _runDownFrames;
                } else if (_facing == TDCharacterDir.Right) {
                    _activeBodyFrames = _runRightFrames;
                } else {
                    _activeBodyFrames = _runLeftFrames;
                }

                // A pending frame wait is zeroed and Animate runs at once so the new direction
                // shows without delay. That call also repeats Animate's timer and tint updates a
                // second time.
                if (_timeTillNextBodyFrame > 0) {
                    _timeTillNextBodyFrame = 0;
                    Animate();
                }
            }
        }
    }

    public override void HandleAddedToStage() {
        base.HandleAddedToStage();
    }

    public override void HandleRemovedFromStage() {
        base.HandleRemovedFromStage();
    }


    /// <summary>
    /// Restores full health and fades in over 3 s. Until alpha reaches 1, the character cannot
    /// attack, enemy collisions skip it, and a hero takes no damage while its leader lives.
    /// </summary>
    public void FadeIn(float delay = 0) {
        _health = maxHealth;
        alpha = 0;
        // The tween config is static, so its delay is changed in place before each use.
        charFadeInTween.delay = delay;
        Go.to(this, 3, charFadeInTween);
    }

    /// <summary>
    /// Only heroes are affected. The attack-speed power-up (a third of the cooldown) takes
    /// precedence over the boost (divided by 1.25): a cooldown of 1.5 becomes 0.5 or 1.2.
    /// </summary>
    public float attackCooldown {
        get {
            // TDGamePage.attackSpeedTime is a global timer, so it speeds up every hero at once.
            if(type == TDCharacterType.Hero && TDGamePage.attackSpeedTime > 0)
                return _attackCooldown / 3;
            if(type == TDCharacterType.Hero && attackBoost)
                return _attackCooldown / 1.25f;
            return _attackCooldown;
        }
    }

    /// <summary>
    /// amt is the distance in pixels for this call. Stationary enemies and stunned chains do not
    /// move, and Rotate movers spend each cooldown turning in place instead of moving.
    /// </summary>
    public void Move(float amt) {
        if(_type == TDCharacterType.Enemy && _moveType == TDMovementType.None)
            return;
        if(leader.curAffect == TDAffectType.Stun)
            return;
        // Slow devices move twice as far per call.
        if(TDGame.sub60device)
            amt *= 2;


        if (_moveType == TDMovementType.Rotate && Time.time > _lastTurnTime + attackCooldown) {
            CollisionTurn();
            _lastTurnTime = Time.time;
            return;
        }
        // While the leader is slowed, a moving enemy stops completely and a hero crawls at 1 px.
        if (amt > 0 && leader.curAffect == TDAffectType.Slow) {
            amt = type == TDCharacterType.Enemy ? 0 : 1f;
        }
        if (amt > 0) {
            if(_moveType == TDMovementType.Random || _moveType == TDMovementType.Homing) {
                // Only the leader turns by itself: at least 1 s after its last turn, with a 1 in
                // 60 chance per call.
                if(Time.time > _lastTurnTime + 1 && this == leader && UnityEngine.Random.Range(0, 60) == 0){
                    TDCharacterDir newDir = TDCharacterDir.None;
                    // The new direction is always perpendicular to the current one; homing picks
                    // the side that points toward the player's character.
                    if(_facing == TDCharacterDir.Down || _facing == TDCharacterDir.Up) {
                        if(_moveType == TDMovementType.Random)
                            newDir = UnityEngine.Random.Range(0, 2) == 0 ? TDCharacterDir.Left : TDCharacterDir.Right;
                        else // Homing
                            newDir = _map.playerChar.x < x ? TDCharacterDir.Left : TDCharacterDir.Right;
                    } else if (_facing == TDCharacterDir.Right || _facing == TDCharacterDir.Left) {
                        if(_moveType == TDMovementType.Random)
                            newDir = UnityEngine.Random.Range(0, 2) == 0 ? TDCharacterDir.Up : TDCharacterDir.Down;
                        else
                            newDir = _map.playerChar.y > y ? TDCharacterDir.Up : TDCharacterDir.Down;
                    }
                    // If the chosen direction is blocked, the opposite one is taken without
                    // testing it. From None, newDir stays None and this falls through to Up.
                    bool canMove = map.TestMoveCharacter(this, newDir);
                    if(canMove) {
                        facing = newDir;
                    } else if(newDir == TDCharacterDir.Up) {
                        facing = TDCharacterDir.Down;
                    } else if (newDir == TDCharacterDir.Left) {
                        facing = TDCharacterDir.Right;
                    } else if (newDir == TDCharacterDir.Right) {
                        facing = TDCharacterDir.Left;
                    } else {
                        facing = TDCharacterDir.Up;
                    }
                    _lastTurnTime = Time.time;
                }
            }
        }
        // Followers try to stay charSpacing (32 px) behind the member in front, but only when
        // exactly aligned with it on a row or column. A gap above 33 adds 2 px and a gap below 31
        // stops movement. Dead followers use a spacing of 0.
        float expectedSpacing = charSpacing;
        float distToFrontX = 0;
        float distToFrontY = 0;

        TDCharacter front = next;
        if (front != null) {
            // The gap is measured along the direction of travel, so it is positive when the front
            // member is ahead.
            distToFrontX = _facing == TDCharacterDir.Right ? (front.x - x) : (x - front.x);
            distToFrontY = _facing == TDCharacterDir.Up ? (front.y - y) : (y - front.y);
        }
        if (!isAlive())
            expectedSpacing = 0;
        if (leader.curAffect != TDAffectType.Slow) {
            // For example, an alive follower 40 px behind moves amt + 2, while a dead one sets amt
            // to 40 and lands on its front member.
            if (front != null && ((front.x == x && distToFrontY > expectedSpacing + 1) || (front.y == y && distToFrontX > expectedSpacing + 1))) {

                if (!isAlive()) {
                    amt = _facing == TDCharacterDir.Right || _facing == TDCharacterDir.Left ? distToFrontX : distToFrontY;
                }
                else {
                    amt += 2;
                }
            }
            else if (front != null && ((front.x == x && distToFrontY < expectedSpacing - 1) || (front.y == y && distToFrontX < expectedSpacing - 1)))	{
                // Both branches stop the follower until the gap opens again.
                if (!isAlive()) {
                    amt = 0;
                } else {
                    amt = 0;
                }
            }
        }

        float moveScale = 1f;
        switch (_facing) {
            case TDCharacterDir.Down:
                y -= amt * moveScale;
                break;
            case TDCharacterDir.Up:
                y += amt * moveScale;
                break;
            case TDCharacterDir.Right:
                x += amt * moveScale;
                break;
            case TDCharacterDir.Left:
                x -= amt * moveScale;
                break;
        }

        float remainingMove = 0;
        // Replays the front member's oldest recorded turn. If this move reached or passed it, the
        // position snaps to the turn point, takes the new facing, drops the turn and keeps the
        // overshoot. For example, moving right from 98 by 4 with a turn at 100 gives x = 100 and
        // remainingMove = 2.
        if (next != null && next.turns.Count > 0) {
            posDir tp = next.turns[0];
            if (_facing == TDCharacterDir.Down && x == tp.x && y <= tp.y) {
                remainingMove = tp.y - y;
                y = tp.y;
                facing = tp.dir;
                next.turns.RemoveAt(0);
            } else if (_facing == TDCharacterDir.Up && x == tp.x && y >= tp.y) {
                remainingMove = y - tp.y;
                y = tp.y;
                facing = tp.dir;
                next.turns.RemoveAt(0);
            } else if (_facing == TDCharacterDir.Right && y == tp.y && x >= tp.x) {
                remainingMove = x - tp.x;
                x = tp.x;
                facing = tp.dir;
                next.turns.RemoveAt(0);
            } else if (_facing == TDCharacterDir.Left && y == tp.y && x <= tp.x) {
                remainingMove = tp.x - x;
                x = tp.x;
                facing = tp.dir;
                next.turns.RemoveAt(0);
            }
        }

        // Lower characters get a higher sortZ and draw in front.
        sortZ = -y;


        // The overshoot is spent in the new direction, running the spacing and turn checks again.
        if (remainingMove > 0)
            Move(remainingMove);
    }


    /// <summary>
    /// Target gap in pixels between neighbouring chain members.
    /// </summary>
    public static int charSpacing = 32;

    /// <summary>
    /// Only x and y change, centering the fixed 16x16 box on the current position; the returned
    /// Rect is a copy.
    /// </summary>
    public Rect collisionRect {
        get {
            _collisionRect.x = base.x - (16f / 2);
            _collisionRect.y = base.y - (16f / 2);
            return _collisionRect;
        }
    }

    public float attackDamage {
        get { return _attackDamage; }
    }


    /// <summary>
    /// The last character touched; TestCharacterCollision uses it to deal contact damage once per
    /// overlap.
    /// </summary>
    private TDCharacter _lastCharacterCollision;

    /// <summary>
    /// Turn points that this member has recorded for the member behind it; the follower consumes
    /// them in order from index 0.
    /// </summary>
    public List<posDir> turns = new List<posDir>();

    /// <summary>
    /// The frame rate comes from the leader's speed: speed 2 gives 1 / 10 s per frame. Leftover
    /// time is carried into the next wait instead of being dropped.
    /// </summary>
    public void Animate() {
        _bodyFrameRate = 1f / (leader.speed * 5f);


        _timeTillNextBodyFrame -= Time.deltaTime;
        if (isAlive() && _timeTillNextBodyFrame <= 0) {
            // Enemies with no movement keep their frame. The int modulo needs at least one body
            // frame; with zero frames it throws DivideByZeroException.
            if(_type == TDCharacterType.Hero || _moveType != TDMovementType.None)
                _bodyFrameIndex = (_bodyFrameIndex + 1) % _numBodyFrames;

            if(!(leader.curAffect == TDAffectType.Slow && type == TDCharacterType.Enemy))
                _body.element = _activeBodyFrames[_bodyFrameIndex];

            // Uses the leader's stored rate, which is only up to date once the leader's own
            // Animate has run.
            _timeTillNextBodyFrame = leader.bodyFrameRate + _timeTillNextBodyFrame;
            _bodyFrameCount++;
        }

        // Each call moves green and blue 0.075 back toward white after a red hit tint.
        if(_body.color.g < 1)
            _body.color = new Color(1, _body.color.g + 0.075f, _body.color.g + 0.075f);
        // The counter is checked before it is decremented, which is why a value of 1 keeps the
        // effect visible for one extra call.
        if (_hitEffect.isVisible) {
            if (_hitFramesLeft <= 0) {
                _hitEffect.isVisible = false;
            }
            _hitFramesLeft--;
        }

        if (isAlive() && _healthBarTimer > 0)
            _healthBarTimer -= Time.deltaTime;
        // A hero below half health keeps its bar fully visible.
        if (type == TDCharacterType.Hero && isAlive() && _health < maxHealth / 2f)
            _healthBarTimer = 1;
        _healthBar.alpha = _healthBarTimer;
        _healthBarBg.alpha = _healthBar.alpha;

        // Effects are written to the leader, so this countdown normally runs on the leader.
        // Clearing the effect clears the sprites on the leader and everyone behind it.
        if (curAffect != TDAffectType.None) {
            affectTimeLeft -= Time.deltaTime;
            if(affectTimeLeft <= 0) {
                affectTimeLeft = 0;
                curAffect = TDAffectType.None;
                SetAffectSprite(null);
            }
        }
    }

    /// <summary>
    /// Always turns to a perpendicular direction. An even whole-number x + y turns clockwise; an
    /// odd or fractional sum turns counterclockwise. For example, Up at (32, 64) turns Right, and
    /// at (33, 64) it turns Left. None is handled like Left.
    /// </summary>
    public void CollisionTurn() {
        if (facing == TDCharacterDir.Up) {
            facing = ((x + y) % 2 == 0) ? TDCharacterDir.Right : TDCharacterDir.Left;
        } else if (facing == TDCharacterDir.Right) {
            facing = ((x + y) % 2 == 0) ? TDCharacterDir.Down : TDCharacterDir.Up;
        } else if (facing == TDCharacterDir.Down) {
            facing = ((x + y) % 2 == 0) ? TDCharacterDir.Left : TDCharacterDir.Right;
        } else {
            facing = ((x + y) % 2 == 0) ? TDCharacterDir.Up : TDCharacterDir.Down;
        }
    }

    /// <summary>
    /// These converters ignore case and return None for unknown text. A null string throws from
    /// ToLower.
    /// </summary>
    public static TDCharacterDir StringToDir(string dir) {
        if (dir.ToLower().Equals("up"))
            return TDCharacterDir.Up;
        if (dir.ToLower().Equals("right"))
            return TDCharacterDir.Right;
        if (dir.ToLower().Equals("left"))
            return TDCharacterDir.Left;
        if (dir.ToLower().Equals("down"))
            return TDCharacterDir.Down;
        return TDCharacterDir.None;
    }
    public static TDMovementType StringToMoveType(string type) {
        if (type.ToLower().Equals("random"))
            return TDMovementType.Random;
        if (type.ToLower().Equals("rotate"))
            return TDMovementType.Rotate;
        if (type.ToLower().Equals("homing"))
            return TDMovementType.Homing;
        return TDMovementType.None;
    }
    public static TDAttackType StringToAttackType(string type) {
        if (type.ToLower().Equals("melee"))
            return TDAttackType.Melee;
        if (type.ToLower().Equals("projectile"))
            return TDAttackType.Projectile;
        if (type.ToLower().Equals("healing"))
            return TDAttackType.Healing;
        if (type.ToLower().Equals("aoe"))
            return TDAttackType.AOE;
        return TDAttackType.None;
    }

    public static TDAffectType StringToAffectType(string type) {
        if(type.ToLower().Equals("stun"))
            return TDAffectType.Stun;
        if (type.ToLower().Equals("slow"))
            return TDAffectType.Slow;
        return TDAffectType.None;
    }
    public static TDBulletType StringToBulletType(string type) {
        if (type.ToLower().Equals("normal"))
            return TDBulletType.Normal;
        if (type.ToLower().Equals("explosive"))
            return TDBulletType.Explosive;  
        if (type.ToLower().Equals("aoe"))
            return TDBulletType.Aoe;
        if (type.ToLower().Equals("lifesteal"))
            return TDBulletType.LifeSteal;       
        if (type.ToLower().Equals("slowing"))
            return TDBulletType.Slowing;           
        return TDBulletType.None;
    }

    /// <summary>
    /// Maps each metadata key such as "hero4-2" to its parsed dictionary, including null results.
    /// Nothing in this class removes entries.
    /// </summary>
    public static Dictionary<string, Dictionary<string, object>> jsonCache = new Dictionary<string, Dictionary<string, object>>();
}
