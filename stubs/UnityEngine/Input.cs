// Stand-in for Unity's Input: the host sets the mouse position and button and the touches.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Ended
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
        public int tapCount;
    }

    public static class Input
    {
        public static Vector3 mousePosition;
        static readonly bool[] buttons = new bool[3];
        static readonly bool[] buttonsDown = new bool[3];
        static readonly bool[] buttonsUp = new bool[3];
        static readonly List<Touch> touches = new List<Touch>();

        public static int touchCount
        {
            get { return touches.Count; }
        }

        public static Touch GetTouch(int _index)
        {
            return touches[_index];
        }

        public static bool GetMouseButton(int _button)
        {
            return buttons[_button];
        }

        public static bool GetMouseButtonDown(int _button)
        {
            return buttonsDown[_button];
        }

        public static bool GetMouseButtonUp(int _button)
        {
            return buttonsUp[_button];
        }

        /// <summary>Sets the state of the next frame: where the mouse is and whether its button is held.</summary>
        public static void SetMouse(Vector3 _position, bool _held)
        {
            mousePosition = _position;
            buttonsDown[0] = _held && !buttons[0];
            buttonsUp[0] = !_held && buttons[0];
            buttons[0] = _held;
        }

        /// <summary>Clears the one-frame button edges once a frame has seen them.</summary>
        public static void EndFrame()
        {
            buttonsDown[0] = false;
            buttonsUp[0] = false;
        }

        public static void SetTouches(params Touch[] _touches)
        {
            touches.Clear();
            touches.AddRange(_touches);
        }

        internal static void Reset()
        {
            mousePosition = Vector3.zero;
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i] = buttonsDown[i] = buttonsUp[i] = false;
            }
            touches.Clear();
        }
    }
}
