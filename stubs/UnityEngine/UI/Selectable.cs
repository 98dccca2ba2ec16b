// Stands in for UnityEngine.UI's controls: Selectable, Button, Toggle and InputField.
// Plain stand-in: no pointer; a click is button.onClick.Invoke(), a toggle is toggle.isOn = value.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Base of the controls a player can touch.</summary>
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    /// <summary>A push button.</summary>
    public class Button : Selectable
    {
        /// <summary>The event a click raises.</summary>
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    /// <summary>An on/off switch; changing isOn raises onValueChanged with the new value.</summary>
    public class Toggle : Selectable
    {
        /// <summary>The event a change of isOn raises.</summary>
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool _isOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn == value)
                {
                    return;
                }
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    /// <summary>A text entry field; no keyboard, so it is never focused.</summary>
    public class InputField : Selectable
    {
        private string _text = "";

        /// <summary>The Text that shows what the field holds.</summary>
        public Text textComponent;

        /// <summary>The field's text; setting it shows it in textComponent.</summary>
        public string text
        {
            get { return _text; }
            set
            {
                _text = value ?? "";
                if (textComponent != null)
                {
                    textComponent.text = _text;
                }
            }
        }

        public bool isFocused => false;
    }
}
