// Stands in for UnityEngine.UI.ScrollRect.
// Plain stand-in: no scrolling; it holds its content and position.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>A scrolling view over its content.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }

        /// <summary>0 is the bottom, 1 the top.</summary>
        public float verticalNormalizedPosition { get; set; } = 1f;
    }
}
