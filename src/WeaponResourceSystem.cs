using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the rounds of every carried weapon. The current weapon's rounds are loaded into
/// MagazineAmmo and ReserveAmmo, and saved back by index when AttackManager switches away.
/// </summary>
public class WeaponResourceSystem : MonoBehaviour
{
    /// <summary>
    /// Rounds one weapon has left, in its magazine and in reserve.
    /// </summary>
    private class AmmoState
    {
        public int magazine;
        public int reserve;
    }

    private readonly Dictionary<int, AmmoState> weaponStates = new Dictionary<int, AmmoState>();
    private WeaponManagement weaponManagement;

    private int magazineCapacity;
    private bool infiniteAmmo;

    /// <summary>
    /// Rounds now in the current weapon's magazine.
    /// </summary>
    public int MagazineAmmo { get; private set; }

    /// <summary>
    /// Rounds the current weapon has left in reserve.
    /// </summary>
    public int ReserveAmmo { get; private set; }

    public bool AutoReload { get; private set; }

    /// <summary>
    /// Every weapon starts with a full magazine and a full reserve from its weaponData.
    /// </summary>
    public void InitializeAmmoForAllWeapons(WeaponManagement management)
    {
        weaponManagement = management;
        weaponStates.Clear();

        for (int i = 0; i < management.WeaponEntries.Count; i++)
        {
            WeaponScriptibleObject data = management.WeaponEntries[i].weaponPrefab.GetComponent<Weapon>().weaponData;
            weaponStates[i] = new AmmoState { magazine = data.magazineSize, reserve = data.maxAmmoReserve };
        }
    }

    public void SaveCurrentWeaponState(int weaponIndex)
    {
        weaponStates[weaponIndex] = new AmmoState { magazine = MagazineAmmo, reserve = ReserveAmmo };
    }

    /// <summary>
    /// Makes the given weapon current with its saved rounds.
    /// </summary>
    public void LoadWeaponState(int weaponIndex, WeaponScriptibleObject weaponData)
    {
        magazineCapacity = weaponData.magazineSize;
        infiniteAmmo = weaponData.infiniteAmmo;
        AutoReload = weaponData.autoReload;

        AmmoState state = weaponStates[weaponIndex];
        MagazineAmmo = state.magazine;
        ReserveAmmo = state.reserve;
    }

    public bool CanFireProjectile()
    {
        return infiniteAmmo || MagazineAmmo > 0;
    }

    /// <summary>
    /// One round per shot. An infinite-ammo weapon never runs down.
    /// </summary>
    public void ConsumeAmmo()
    {
        if (infiniteAmmo) return;

        MagazineAmmo--;
    }

    public bool CanReload()
    {
        return !infiniteAmmo && MagazineAmmo < magazineCapacity && ReserveAmmo > 0;
    }

    /// <summary>
    /// Plays the weapon's reload on every client and holds WeaponManagement.isReloading for
    /// reloadTime; then fills the magazine from the reserve, as far as the reserve goes, and calls
    /// onComplete.
    /// </summary>
    public void StartReload(Weapon weapon, float reloadTime, System.Action onComplete)
    {
        weaponManagement.isReloading = true;
        weapon.Reloading();
        StartCoroutine(ReloadCoroutine(reloadTime, onComplete));
    }

    private IEnumerator ReloadCoroutine(float reloadTime, System.Action onComplete)
    {
        yield return new WaitForSeconds(reloadTime);

        int moved = Mathf.Min(magazineCapacity - MagazineAmmo, ReserveAmmo);
        MagazineAmmo += moved;
        ReserveAmmo -= moved;
        weaponManagement.isReloading = false;
        Debug.Log($"Reloaded {moved} rounds: {MagazineAmmo} in the magazine, {ReserveAmmo} in reserve.");

        onComplete?.Invoke();
    }
}
