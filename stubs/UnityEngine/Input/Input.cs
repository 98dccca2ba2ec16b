// Stands in for UnityEngine.Input, Touch and TouchPhase.
// Plain stand-in: there is no input device; no key, button or touch is ever down.
namespace UnityEngine
{
    /// <summary>The input devices: none here, so nothing is pressed or touched.</summary>
    public static class Input
    {
        public static int touchCount => 0;

        public static Vector3 mousePosition => Vector3.zero;

        public static bool GetKeyDown(KeyCode key)
        {
            return false;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return false;
        }

        public static Touch GetTouch(int index)
        {
            throw new System.ArgumentException("Index out of bounds.");
        }
    }

    /// <summary>One finger on the screen.</summary>
    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public TouchPhase phase { get; set; }
    }

    /// <summary>The stage of a touch.</summary>
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled,
    }
}
