using UnityEngine;

namespace LitJson {
    /// <summary>
    /// Parser state for where the reader is within JSON structure.
    /// </summary>
    internal enum Condition {
        InArray,
        InObject,
        NotAProperty,
        Property,
        Value
    }
}

// So we can store pos and dir
public struct posDir {
    public float x;
    public float y;
    public TDCharacterDir dir;
}

// For boxes with attached swipes
public struct collisionBox {
    public Rect box;
    public string name;
    public string tip;
    public TDCharacterDir swipe;
}

//For enemy spawns and movement
public struct spawnBox {
    public Rect box;
    // States that require a swipe
    public System.Collections.Generic.List<TDCharacterDir> directions;
    // State that spit out different enemy ids
    public System.Collections.Generic.List<int> enemyIds;
}
