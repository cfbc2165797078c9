using UnityEngine;
using UnityEngine.UI;

// This allows us to right-click in the Project window and create a new BotInfo asset
[CreateAssetMenu(fileName = "NewBotInfo", menuName = "Bot Logic/Bot Info")]
public class BotInfoSO : ScriptableObject
{
    /// <summary>
    /// botName plus the slot number forms the unique name shown for a spawned bot.
    /// </summary>
    [Header("General Info")]
    public string botName = "Bot";
    
    [Header("Combat Stats")]
    public float maxHealth = 100f;
    public float damage = 15f;
    
    public Sprite weaponIcon; 
    public string weaponName;

    [Header("Victory Screen")]
    [Tooltip("Type the exact name of the character prefab in SpawnManager to use for this bot on the victory screen.")]
    public string victoryCharacterName;
}
