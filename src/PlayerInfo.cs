/*
 * Exposes one character's asset values read-only. Each property reads playerData on every access,
 * so the asset must be assigned before first use, and PlayerHealth.Awake already reads health at
 * startup.
 */
using UnityEngine;

public class PlayerInfo : MonoBehaviour
{
    [SerializeField] private PlayerScriptibleObject playerData;


    public PlayerScriptibleObject.CharachterName charachterName => playerData.charachterName;
    public float health => playerData.health;
    public Sprite CharachterIcon => playerData.CharachterIcon;
    public int CharachterLevel => playerData.CharachterLevel;
    public int MoveSpeed => playerData.MoveSpeed;
    public int WeaponType => playerData.WeaponType;
    public int grenade => playerData.grenade;
    public Sprite abilityIcon => playerData.abilityIcon;
    public Sprite weaponIcon => playerData.weaponIcon;
}
