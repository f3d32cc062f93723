// Stand-in for the Unity Input System: not the real package. Keys are pressed by
// EngineHost.PressKey: pressed for one frame, or held for a given time, released the next frame.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        internal readonly Dictionary<string, KeyControl> keys = new Dictionary<string, KeyControl>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Never null in this stub; the Input System's Keyboard.current is null while no keyboard
        /// is connected.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        internal KeyControl Key(string name)
        {
            if (!keys.TryGetValue(name, out KeyControl key)) keys[name] = key = new KeyControl();
            return key;
        }

        public KeyControl digit0Key => Key("0");
        public KeyControl digit1Key => Key("1");
        public KeyControl digit2Key => Key("2");
        public KeyControl digit3Key => Key("3");
        public KeyControl digit4Key => Key("4");
        public KeyControl digit5Key => Key("5");
        public KeyControl digit6Key => Key("6");
        public KeyControl digit7Key => Key("7");
        public KeyControl digit8Key => Key("8");
        public KeyControl digit9Key => Key("9");
        public KeyControl numpad0Key => Key("Numpad0");
        public KeyControl numpad1Key => Key("Numpad1");
        public KeyControl numpad2Key => Key("Numpad2");
        public KeyControl numpad3Key => Key("Numpad3");
        public KeyControl numpad4Key => Key("Numpad4");
        public KeyControl numpad5Key => Key("Numpad5");
        public KeyControl numpad6Key => Key("Numpad6");
        public KeyControl numpad7Key => Key("Numpad7");
        public KeyControl numpad8Key => Key("Numpad8");
        public KeyControl numpad9Key => Key("Numpad9");
        public KeyControl enterKey => Key("Enter");
        public KeyControl numpadEnterKey => Key("NumpadEnter");
        public KeyControl spaceKey => Key("Space");
        public KeyControl tabKey => Key("Tab");
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        internal int pressedFrame = -1, releasedFrame = -1;
        internal bool held;
        internal float releaseAt;

        public bool wasPressedThisFrame => pressedFrame == EngineHost.frame;
        public bool wasReleasedThisFrame => releasedFrame == EngineHost.frame;
        public bool isPressed => held;
    }
}
