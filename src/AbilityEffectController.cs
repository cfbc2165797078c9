/*
 * Drives a shader effect on a UI Image by writing effect, colour and float properties into a
 * per-instance copy of the Image's material, so these changes stay off the shared material asset.
 * Awake makes the copy, the public setters only write properties, and OnDestroy destroys the copy.
 */
using UnityEngine;
using UnityEngine.UI;

public class AbilityEffectController : MonoBehaviour
{
    /// <summary>
    /// SetEffect writes these numeric values as-is to _EffectType, so Radar sends 2 and None sends
    /// 0.
    /// </summary>
    public enum EffectMode
    {
        None = 0,
        Shine = 1,
        Radar = 2,
        Stealth = 3,
        Electric = 4
    }

    [Header("UI Reference")]
    [SerializeField] private Image targetImage;

    private Material uiMaterial;

    private void Awake()
    {
        if (targetImage == null)
        {
            targetImage = GetComponent<Image>();
        }

        if (targetImage.material != null)
        {
            uiMaterial = new Material(targetImage.material);
            targetImage.material = uiMaterial;
        }
    }

    public void SetEffect(EffectMode mode)
    {
        // With no material on the Image at Awake, no copy exists and every setter here is a no-op.
        if (uiMaterial == null) return;
        uiMaterial.SetInt("_EffectType", (int)mode);
    }

    public void ConfigureHide(Color stealthColor, float speed)
    {
        if (uiMaterial == null) return;
        uiMaterial.SetColor("_HideColor", stealthColor);
        uiMaterial.SetFloat("_HideSpeed", speed);
    }

    public void ConfigureElectric(Color lightningColor, float speed, float intensity)
    {
        if (uiMaterial == null) return;
        uiMaterial.SetColor("_ElectricColor", lightningColor);
        uiMaterial.SetFloat("_ElectricSpeed", speed);
        uiMaterial.SetFloat("_ElectricIntensity", intensity);
    }

    private void OnDestroy()
    {
        if (uiMaterial != null)
        {
            // Materials created with new are not freed together with the GameObject, so the copy
            // from Awake is destroyed here.
            Destroy(uiMaterial);
        }
    }
}
