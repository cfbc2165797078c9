/*
 * Mirrors one PlayerHealth onto a slider: SetTargetPlayer sets its range, value and owner name
 * once, and Update then copies the current health each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthBar : MonoBehaviour
{
    [Header("UI References")]
    public Slider healthSlider;
    public Text playerNameText;

    private PlayerHealth playerHealth;

    public void SetTargetPlayer(PlayerHealth target)
    {
        playerHealth = target;
        healthSlider.maxValue = target.maxHealth;
        healthSlider.value = target.CurrentHealth;

        if (playerNameText != null)
        {
            playerNameText.text = "YOU: " + target.photonView.Owner.NickName;
        }
    }

    void Update()
    {
        // Nothing is polled until a target has been set.
        if (playerHealth != null)
        {
            healthSlider.value = playerHealth.CurrentHealth;
        }
    }
}
