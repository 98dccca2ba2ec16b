// Stands in for UnityEngine.LayerMask, KeyCode and TextAnchor.
// Plain stand-in: the values the game names, with Unity's numbers.
namespace UnityEngine
{
    /// <summary>A set of layers as a bit mask.</summary>
    public struct LayerMask
    {
        public int value { get; set; }

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }

        public static implicit operator LayerMask(int intVal)
        {
            return new LayerMask { value = intVal };
        }
    }

    /// <summary>Keyboard keys.</summary>
    public enum KeyCode
    {
        None = 0,
        Return = 13,
    }

    /// <summary>Where text sits in its rectangle.</summary>
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight,
    }
}
