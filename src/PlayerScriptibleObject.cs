/*
 * Defines the per-character data asset whose values PlayerInfo exposes read-only.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Player", menuName = "PlayerInfo", order = 1)]
public class PlayerScriptibleObject : ScriptableObject
{
    /// <summary>
    /// Unity stores enum fields as their integer value, so reordering these names changes which
    /// character existing assets refer to.
    /// </summary>
    public enum CharachterName
    {
        Ash,
        Nova,
        Blitz,
        Terra,
        Pyro
    }
    public CharachterName charachterName;
    public float health;
    public Sprite CharachterIcon;
    public int CharachterLevel;
    public int MoveSpeed;
    public int WeaponType;
    public Sprite weaponIcon;
    public int grenade; // 0: do not have grenade, 1: have grenade
    public Sprite abilityIcon;
}
