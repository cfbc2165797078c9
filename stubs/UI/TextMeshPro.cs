// Stand-in for TextMeshPro's TMP_Text, TextMeshProUGUI, TextMeshPro and TMP_InputField: the texts keep
// what is set on them (colour through Graphic); the input field fires its events as TMP does, and the
// host types into it through Type. Nothing is laid out or drawn.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private string textValue = "";

        public virtual string text
        {
            get => textValue;
            set => textValue = value ?? "";
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        private string textValue = "";
        private OnChangeEvent changeEvent = new OnChangeEvent();
        private SubmitEvent endEditEvent = new SubmitEvent();

        /// <summary>Fires onValueChanged when it changes.</summary>
        public string text
        {
            get => textValue;
            set => SetText(value);
        }

        public OnChangeEvent onValueChanged
        {
            get => changeEvent;
            set => changeEvent = value;
        }

        public SubmitEvent onEndEdit
        {
            get => endEditEvent;
            set => endEditEvent = value;
        }

        /// <summary>
        /// Host: a user selects the field's text and types the given text over it, one character at a
        /// time (onValueChanged for each), then leaves the field (onEndEdit). Only on an active,
        /// interactable field; returns whether it typed.
        /// </summary>
        public bool Type(string typed)
        {
            if (!AcceptsInput) return false;
            typed = typed ?? "";
            if (typed.Length == 0) text = "";
            for (int i = 0; i < typed.Length; i++) text = typed.Substring(0, i + 1);
            onEndEdit.Invoke(text);
            return true;
        }

        private void SetText(string input)
        {
            input = input ?? "";
            if (textValue == input) return;
            textValue = input;
            onValueChanged.Invoke(textValue);
        }
    }
}
