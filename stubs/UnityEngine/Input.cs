// Stand-in for the Unity engine's Time, Input, Screen and TouchScreenKeyboard, which a host feeds:
// it sets the mouse, touches, acceleration and orientation, presses keys for one frame and types
// into the on-screen keyboard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Time moves only when the host calls Advance. A key or click queued by the host reads as down
    /// for one frame, from BeginFrame to EndFrame, and GetKeyUp reports that key through the
    /// following frame.
    /// </summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        /// <summary>
        /// Unity gives unscaled real time here; this returns the scaled game time, so it stops
        /// while timeScale is 0.
        /// </summary>
        public static float realtimeSinceStartup { get { return time; } }
        public static int frameCount { get; private set; }
        public static float timeScale = 1f;

        internal static void Advance(float dt)
        {
            deltaTime = dt * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            time = 0;
            deltaTime = 0;
            frameCount = 0;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Return = 13,
        Escape = 27,
        Space = 32,
        E = 101,
        P = 112,
        Home = 278,
        Menu = 319
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public enum DeviceOrientation
    {
        Unknown,
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight,
        FaceUp,
        FaceDown
    }

    public enum ScreenOrientation
    {
        Unknown,
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight,
        AutoRotation
    }

    public static class Input
    {
        static List<KeyCode> s_pressed = new List<KeyCode>();
        static List<KeyCode> s_down = new List<KeyCode>();
        static List<KeyCode> s_up = new List<KeyCode>();
        static List<Touch> s_touches = new List<Touch>();

        public static Vector3 mousePosition { get; set; }
        public static Vector3 acceleration { get; set; }
        public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Portrait;

        public static int touchCount { get { return s_touches.Count; } }

        public static Touch GetTouch(int index)
        {
            return s_touches[index];
        }

        /// Host: the touches of the next frames.
        public static void SetTouches(params Touch[] touches)
        {
            s_touches = new List<Touch>(touches);
        }

        /// Host: the key is down in the next frame and up in the one after.
        public static void PressKey(KeyCode key)
        {
            s_pressed.Add(key);
        }

        static int s_clicks;
        static bool s_mouseDown;

        /// Host: the mouse button goes down in the next frame, at mousePosition.
        public static void PressMouse()
        {
            s_clicks++;
        }

        /// <summary>
        /// Any button other than 0 gives false here, while Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_mouseDown; }

        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }
        /// <summary>
        /// Unlike Unity, where GetKey stays true while a key is held, this is true only in the
        /// frame the key went down, exactly like GetKeyDown.
        /// </summary>
        public static bool GetKey(KeyCode key) { return s_down.Contains(key); }

        internal static void BeginFrame()
        {
            s_down = s_pressed;
            s_pressed = new List<KeyCode>();
            s_mouseDown = s_clicks > 0;
            s_clicks = 0;
        }

        internal static void EndFrame()
        {
            s_up = s_down;
            s_down = new List<KeyCode>();
            s_mouseDown = false;
        }

        internal static void Reset()
        {
            s_pressed.Clear();
            s_down.Clear();
            s_up.Clear();
            s_touches.Clear();
            acceleration = Vector3.zero;
        }
    }

    public static class Screen
    {
        public static int width = 480;
        public static int height = 800;
        public static ScreenOrientation orientation = ScreenOrientation.Portrait;

        public static Resolution currentResolution
        {
            get { return new Resolution { width = width, height = height, refreshRate = 60 }; }
        }
    }

    public enum TouchScreenKeyboardType
    {
        Default,
        ASCIICapable,
        NumbersAndPunctuation,
        URL,
        NumberPad,
        PhonePad,
        NamePhonePad,
        EmailAddress
    }

    /// The phone's on-screen keyboard; the host types into the one last opened (Current) and closes it.
    public class TouchScreenKeyboard
    {
        public static TouchScreenKeyboard Current { get; private set; }

        public string text;
        public bool done { get; private set; }
        public bool wasCanceled { get; private set; }
        public bool active;

        /// <summary>
        /// Every argument but text is ignored and no keyboard is shown; done changes only when the
        /// host calls Finish.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
        {
            Current = new TouchScreenKeyboard { text = text, active = true };
            return Current;
        }

        /// Host: the player typed this text and pressed Done (or Cancel).
        public void Finish(string typed, bool canceled = false)
        {
            text = typed;
            done = true;
            wasCanceled = canceled;
            active = false;
        }
    }
}
