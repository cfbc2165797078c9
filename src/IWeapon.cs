/// <summary>
/// What WeaponManagement calls on a carried weapon when a switch puts it away or brings it out.
/// </summary>
public interface IWeapon
{
    void OnEquip();
    void OnUnequip();
}
