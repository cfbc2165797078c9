// Stand-in for UnityEngine.UI's Graphic, MaskableGraphic, Image and Text: they keep the colour,
// material, sprite, fill amount and text set on them; nothing is drawn.
using UnityEngine;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        private static Material defaultMaterial;

        private Color graphicColor = Color.white;
        private Material graphicMaterial;

        /// <summary>The material every Graphic reports while none is set on it (Unity's default UI material).</summary>
        public static Material defaultGraphicMaterial
        {
            get
            {
                if (!IsAlive(defaultMaterial)) defaultMaterial = new Material(Shader.Find("UI/Default"));
                return defaultMaterial;
            }
        }

        public virtual Color color
        {
            get => graphicColor;
            set => graphicColor = value;
        }

        /// <summary>The material set on it, or the default UI material, so it is never null (as in Unity).</summary>
        public virtual Material material
        {
            get => IsAlive(graphicMaterial) ? graphicMaterial : defaultGraphicMaterial;
            set => graphicMaterial = value;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        private Sprite imageSprite;
        private float imageFillAmount = 1f;

        public Sprite sprite
        {
            get => imageSprite;
            set => imageSprite = value;
        }

        /// <summary>Clamped to [0, 1].</summary>
        public float fillAmount
        {
            get => imageFillAmount;
            set => imageFillAmount = Mathf.Clamp01(value);
        }
    }

    public class Text : MaskableGraphic
    {
        private string textValue = "";

        public virtual string text
        {
            get => textValue;
            set => textValue = value ?? "";
        }
    }
}
