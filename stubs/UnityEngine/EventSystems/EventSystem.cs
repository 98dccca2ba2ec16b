// Stands in for UnityEngine.EventSystems (EventSystem, event data, drag handler interfaces).
// Plain stand-in: there is no pointer, so nothing is ever under it; tests call the handlers themselves.
namespace UnityEngine.EventSystems
{
    /// <summary>The scene's input dispatcher; the last one enabled is current.</summary>
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        /// <summary>No pointer exists, so it is never over a UI object.</summary>
        public bool IsPointerOverGameObject()
        {
            return false;
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return false;
        }

        private void OnEnable()
        {
            current = this;
        }

        private void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }
    }

    /// <summary>Data handed to an event handler.</summary>
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    /// <summary>Pointer (touch or mouse) event data.</summary>
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }

        public Camera pressEventCamera { get; set; }
    }

    /// <summary>Marker of every event handler interface.</summary>
    public interface IEventSystemHandler
    {
    }

    /// <summary>Called when a drag starts.</summary>
    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    /// <summary>Called each time the pointer moves during a drag.</summary>
    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    /// <summary>Called when a drag ends.</summary>
    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}
