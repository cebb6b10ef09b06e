// Stand-in for the Unity engine: keyboard input, set by the host through Host.PressKey,
// Host.HoldKey and Host.TypeText; a Backspace pressed also reaches inputString as '\b'.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>();
        // Pressed and released within this frame.
        internal static HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        public static string inputString { get; internal set; }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key) || pressed.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }

        public static bool anyKey
        {
            get { return held.Count > 0 || pressed.Count > 0; }
        }
    }

    public enum KeyCode
    {
        None,
        Backspace,
        Return,
        Escape,
        Space,
        Delete,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow,
        RightShift,
        LeftShift
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Ended
    }
}
