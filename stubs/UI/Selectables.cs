// Stand-in for UnityEngine.UI's Selectable, ColorBlock, Button, Slider, Toggle and InputField: they
// keep their values and fire their events as Unity does. The host presses, drags and types through the
// methods marked Host, which act only on an active, interactable widget, as a user's input would.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color selectedColor { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        private bool isInteractable = true;
        private ColorBlock colorBlock = new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f)
        };

        public bool interactable
        {
            get => isInteractable;
            set => isInteractable = value;
        }

        public ColorBlock colors
        {
            get => colorBlock;
            set => colorBlock = value;
        }

        /// <summary>Whether the component is enabled on an active object.</summary>
        public virtual bool IsActive() => isActiveAndEnabled;

        /// <summary>Whether it accepts input (no CanvasGroup exists here to block it).</summary>
        public virtual bool IsInteractable() => isInteractable;

        internal bool AcceptsInput => IsActive() && IsInteractable();
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent clickEvent = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => clickEvent;
            set => clickEvent = value;
        }

        /// <summary>Host: a user's click: invokes onClick when the button is active and interactable; returns whether it did.</summary>
        public bool Press()
        {
            if (!AcceptsInput) return false;
            onClick.Invoke();
            return true;
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float minimum;
        private float maximum = 1f;
        private float current;
        private SliderEvent changeEvent = new SliderEvent();

        public float minValue
        {
            get => minimum;
            set
            {
                if (minimum == value) return;
                minimum = value;
                Set(current, true);
            }
        }

        public float maxValue
        {
            get => maximum;
            set
            {
                if (maximum == value) return;
                maximum = value;
                Set(current, true);
            }
        }

        /// <summary>Clamped to [minValue, maxValue]; fires onValueChanged when it changes.</summary>
        public virtual float value
        {
            get => current;
            set => Set(value, true);
        }

        public SliderEvent onValueChanged
        {
            get => changeEvent;
            set => changeEvent = value;
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        /// <summary>Host: a user's drag to the given value: sets it (firing onValueChanged) when the slider is active and interactable; returns whether it did.</summary>
        public bool Drag(float input)
        {
            if (!AcceptsInput) return false;
            value = input;
            return true;
        }

        private void Set(float input, bool sendCallback)
        {
            float clamped = Mathf.Clamp(input, minimum, maximum);
            if (current == clamped) return;
            current = clamped;
            if (sendCallback) onValueChanged.Invoke(clamped);
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool on;
        private ToggleEvent changeEvent = new ToggleEvent();

        /// <summary>Fires onValueChanged when it changes.</summary>
        public bool isOn
        {
            get => on;
            set => Set(value, true);
        }

        public ToggleEvent onValueChanged
        {
            get => changeEvent;
            set => changeEvent = value;
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        /// <summary>Host: a user's click: flips isOn (firing onValueChanged) when the toggle is active and interactable; returns whether it did.</summary>
        public bool Press()
        {
            if (!AcceptsInput) return false;
            isOn = !isOn;
            return true;
        }

        private void Set(bool value, bool sendCallback)
        {
            if (on == value) return;
            on = value;
            if (sendCallback) onValueChanged.Invoke(on);
        }
    }

    /// <summary>A legacy input field: GameManager.UpdateName reads what was typed.</summary>
    public class InputField : Selectable
    {
        public string text { get; set; } = "";
    }
}
