// Stands in for UnityEngine.Canvas, CanvasGroup, ICanvasRaycastFilter and RectTransformUtility.
// Plain stand-in: no drawing and no raycasts; the components hold their state.
namespace UnityEngine
{
    /// <summary>The root of a UI tree.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
    }

    /// <summary>Fades and blocks a UI subtree as a whole.</summary>
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;

        public bool blocksRaycasts { get; set; } = true;

        public bool interactable { get; set; } = true;
    }

    /// <summary>Lets a component decide whether a UI raycast at a point hits it.</summary>
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    /// <summary>Screen to UI conversions.</summary>
    public static class RectTransformUtility
    {
        /// <summary>As on a screen-space overlay canvas: the screen point on the rectangle's plane.</summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            return true;
        }
    }
}
