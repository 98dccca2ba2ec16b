// Stands in for UnityEngine.EventSystems.UIBehaviour, the base of the UI components.
// Plain stand-in: no layout or drawing; the components hold their state only.
namespace UnityEngine.EventSystems
{
    /// <summary>Base of every UI component.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }
}
