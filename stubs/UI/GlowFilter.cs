// Stand-in for the UIFX asset's GlowFilter (ChocDino.UIFX): a component on a UI object that keeps the
// glow colour set on it; no glow is drawn.
using UnityEngine;

namespace ChocDino.UIFX
{
    public class GlowFilter : MonoBehaviour
    {
        private Color glowColor = Color.white;

        public Color Color
        {
            get => glowColor;
            set => glowColor = value;
        }
    }
}
