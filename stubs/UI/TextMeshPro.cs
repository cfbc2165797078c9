// Stand-in for TextMeshPro's TMP_Text, TextMeshProUGUI and TMP_InputField: the texts keep what is set
// on them (colour through Graphic); the host types into the input field through Type. Nothing is laid
// out or drawn.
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

    public class TMP_InputField : Selectable
    {
        private string textValue = "";

        public string text
        {
            get => textValue;
            set => textValue = value ?? "";
        }

        /// <summary>Host: a user types the given text over the field's text; only on an active, interactable field. Returns whether it typed.</summary>
        public bool Type(string typed)
        {
            if (!AcceptsInput) return false;
            text = typed;
            return true;
        }
    }
}
