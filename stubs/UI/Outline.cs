// Stand-in for the Quick Outline asset's Outline component (global namespace, with the game's teamColor
// and enemyColor added): it keeps the mode, colour and width set on it; no outline is drawn.
using UnityEngine;

public class Outline : MonoBehaviour
{
    public enum Mode
    {
        OutlineAll,
        OutlineVisible
    }

    private Mode outlineMode = Mode.OutlineAll;
    private Color outlineColor = Color.white;
    private float outlineWidth = 2f;

    /// <summary>The colour the game gives teammates' outlines.</summary>
    public Color teamColor;

    /// <summary>The colour the game gives enemies' outlines.</summary>
    public Color enemyColor;

    public Mode OutlineMode
    {
        get => outlineMode;
        set => outlineMode = value;
    }

    public Color OutlineColor
    {
        get => outlineColor;
        set => outlineColor = value;
    }

    public float OutlineWidth
    {
        get => outlineWidth;
        set => outlineWidth = value;
    }
}
