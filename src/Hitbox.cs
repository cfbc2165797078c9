/*
 * Fills in missing player and bot health references when the hitbox wakes, searching its parents
 * first.
 */
using UnityEngine;

public class Hitbox : MonoBehaviour
{
    public PlayerHealth playerHealth;
    public BotHealth botHealth;

    void Awake()
    {
        if (playerHealth == null)
        {
            playerHealth = GetComponentInParent<PlayerHealth>();
            if (playerHealth == null)
            {
                // The fallback searches everything under the root object.
                playerHealth = transform.root.GetComponentInChildren<PlayerHealth>();
            }
        }

        if (botHealth == null)
        {
            botHealth = GetComponentInParent<BotHealth>();
            if (botHealth == null)
            {
                botHealth = transform.root.GetComponentInChildren<BotHealth>();
            }
        }
    }
}
