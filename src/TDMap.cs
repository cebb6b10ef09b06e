/*
 * Builds a room from a JSON text asset: the floor sprite, the walls as stretched sprites with
 * collision boxes, optional tutorial tips with hidden sprites, and spawn boxes with their
 * directions and enemy ids. The floor layer stacks its children in the order they are added. Walls
 * and tips therefore lie under range boxes, loot, characters and finally fxTopCont.
 * TestMoveCharacter checks walls only. The hero, enemy and playerChar members start empty and are
 * filled by the game page.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One room, read from Resources/Maps/&lt;name&gt;.txt: the party's start, walls, tutorial tips and
/// enemy spawns. It holds the floor, the loot and the characters.
/// </summary>
public class TDMap : FContainer {
    public TDFloorLayer floorLayer = new TDFloorLayer();
    public FContainer rangeCont = new FContainer();
    public FContainer lootCont = new FContainer();
    public FContainer charCont = new FContainer();

    public TDCharacter playerChar;
    public List<TDCharacter> heroes = new List<TDCharacter>();
    public List<TDCharacter> enemies = new List<TDCharacter>();

    public posDir start;
    public List<collisionBox> walls = new List<collisionBox>();
    public List<collisionBox> tips = new List<collisionBox>();
    public List<FSprite> tipSprites = new List<FSprite>();
    public List<spawnBox> spawns = new List<spawnBox>();

    public TDMap(string name) {
        // Resources.Load returns null for a missing map, so a wrong name fails on the cast result.
        // Every key read below, except "tips", must be present.
        Dictionary<string, object> data = ((TextAsset)Resources.Load("Maps/" + name)).text.dictionaryFromJson();

        floorLayer.AddChild(new FSprite(data["floor"].ToString()));

        Dictionary<string, object> startData = (Dictionary<string, object>)data["start"];
        start.x = float.Parse(startData["x"].ToString());
        start.y = float.Parse(startData["y"].ToString());
        start.dir = TDCharacter.StringToDir(startData["dir"].ToString());

        foreach (object o in (List<object>)data["walls"]) {
            collisionBox wall = new collisionBox();
            wall.box = ReadRect(o);
            wall.name = "wall";
            walls.Add(wall);
            // The wall element is 16x16, stretched over the box.
            FSprite sprite = new FSprite("wall");
            // Anchoring at the bottom-left corner lines the sprite up with the box's x and y. A
            // box 64 wide scales the 16-point element by 4.
            sprite.anchorX = sprite.anchorY = 0;
            sprite.SetPosition(wall.box.x, wall.box.y);
            sprite.scaleX = wall.box.width / 16f;
            sprite.scaleY = wall.box.height / 16f;
            floorLayer.AddChild(sprite);
        }

        // Tips are optional. Each tip needs a box, a name, an element name and a swipe direction.
        if (data.ContainsKey("tips")) {
            foreach (object o in (List<object>)data["tips"]) {
                Dictionary<string, object> tipData = (Dictionary<string, object>)o;
                collisionBox tip = new collisionBox();
                tip.box = ReadRect(tipData["box"]);
                tip.name = tipData["name"].ToString();
                tip.tip = tipData["tip"].ToString();
                tip.swipe = TDCharacter.StringToDir(tipData["swipe"].ToString());
                tips.Add(tip);
                FSprite sprite = new FSprite(tip.tip);
                sprite.SetPosition(tip.box.x + tip.box.width / 2f, tip.box.y + tip.box.height / 2f);
                // Hidden here. The game page shows it while the leader stands in its box.
                sprite.isVisible = false;
                tipSprites.Add(sprite);
                floorLayer.AddChild(sprite);
            }
        }

        foreach (object o in (List<object>)data["spawns"]) {
            Dictionary<string, object> spawnData = (Dictionary<string, object>)o;
            spawnBox spawn = new spawnBox();
            spawn.box = ReadRect(spawnData["box"]);
            // Each spawn must list at least one direction and one enemy id, because SpawnGroup
            // picks from both at random.
            spawn.directions = new List<TDCharacterDir>();
            foreach (object d in (List<object>)spawnData["directions"]) {
                spawn.directions.Add(TDCharacter.StringToDir(d.ToString()));
            }
            spawn.enemyIds = new List<int>();
            foreach (object e in (List<object>)spawnData["enemies"]) {
                spawn.enemyIds.Add(int.Parse(e.ToString()));
            }
            spawns.Add(spawn);
        }

        // The order these are added sets the drawing order: range boxes, then loot, then
        // characters, then effects on top.
        floorLayer.AddChild(rangeCont);
        floorLayer.AddChild(lootCont);
        floorLayer.AddChild(charCont);
        floorLayer.AddChild(floorLayer.fxTopCont);
        AddChild(floorLayer);
    }

    /// <summary>
    /// A rect is stored as an array of four numbers: x, y, width and height. For example, [32, 48,
    /// 64, 16] is a box 64 wide and 16 high at 32, 48.
    /// </summary>
    private static Rect ReadRect(object o) {
        List<object> r = (List<object>)o;
        return new Rect(float.Parse(r[0].ToString()), float.Parse(r[1].ToString()),
            float.Parse(r[2].ToString()), float.Parse(r[3].ToString()));
    }

    /// <summary>
    /// False when a 4 point step of the character's collision box that way meets a wall.
    /// </summary>
    public bool TestMoveCharacter(TDCharacter character, TDCharacterDir dir) {
        // Rect is a struct, so shifting r leaves the character's own box alone. With None, the box
        // is tested where it stands.
        Rect r = character.collisionRect;
        if (dir == TDCharacterDir.Up)
            r.y += 4;
        else if (dir == TDCharacterDir.Down)
            r.y -= 4;
        else if (dir == TDCharacterDir.Right)
            r.x += 4;
        else if (dir == TDCharacterDir.Left)
            r.x -= 4;
        for (int i = 0; i < walls.Count; i++) {
            if (RectExtensions.CheckIntersect(r, walls[i].box))
                return false;
        }
        return true;
    }

    public void AddLoot(TDLoot loot) {
        // Clearing the flag lets a reused pooled item be picked up again.
        loot.collected = false;
        lootCont.AddChild(loot);
    }
}
