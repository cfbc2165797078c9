/*
 * Builds a weapon and a player from bare GameObjects to check WeaponResourceSystem's reload timing
 * and ammo transfer. Each object is kept inactive until its data or fields are in place, so
 * Unity's enable callbacks see them. The private weaponEntries list is set through reflection
 * before InitializeAmmoForAllWeapons reads the WeaponManagement.
 */
using System.Collections.Generic;
using System.Reflection;
using Photon.Pun;
using UnityEngine;
using Xunit;

public class WeaponResourceSystemTests : GameTest
{
    /// <summary>
    /// Builds weapon data with the given magazine and reserve sizes and a fixed one-second reload.
    /// </summary>
    private static WeaponScriptibleObject Data(string name, int magazine, int reserve)
    {
        WeaponScriptibleObject data = ScriptableObject.CreateInstance<WeaponScriptibleObject>();
        data.weaponName = name;
        data.magazineSize = magazine;
        data.maxAmmoReserve = reserve;
        data.reloadTime = 1f;
        return data;
    }

    /// <summary>A weapon needs its weaponData before it is activated: OnEnable reads it.</summary>
    private static Weapon MakeWeapon(WeaponScriptibleObject data)
    {
        GameObject go = new GameObject(data.weaponName);
        go.SetActive(false);
        go.AddComponent<PhotonView>();
        Weapon weapon = go.AddComponent<Weapon>();
        weapon.weaponData = data;
        go.SetActive(true);
        return weapon;
    }

    /// <summary>
    /// Each weapon gets an entry with its own empty "Hand" object. Activating the player only after
    /// the entries are set means the components start with a filled list.
    /// </summary>
    private static (WeaponManagement, WeaponResourceSystem) MakePlayer(params Weapon[] weapons)
    {
        GameObject player = new GameObject("Player");
        player.SetActive(false);
        player.AddComponent<PhotonView>();
        WeaponManagement management = player.AddComponent<WeaponManagement>();
        List<WeaponEntry> entries = new List<WeaponEntry>();
        foreach (Weapon w in weapons)
        {
            entries.Add(new WeaponEntry { weaponPrefab = w.gameObject, HandWeaponlist = new GameObject("Hand") });
        }
        typeof(WeaponManagement).GetField("weaponEntries", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(management, entries);
        WeaponResourceSystem resources = player.AddComponent<WeaponResourceSystem>();
        player.SetActive(true);
        resources.InitializeAmmoForAllWeapons(management);
        return (management, resources);
    }

    [Fact]
    public void ReloadMovesOnlyWhatTheReserveHoldsAfterTheReloadTime()
    {
        WeaponScriptibleObject rifle = Data("Rifle", 10, 4);
        Weapon weapon = MakeWeapon(rifle);
        (WeaponManagement management, WeaponResourceSystem resources) = MakePlayer(weapon);
        // Worked example: a full 10-round magazine minus 6 shots leaves 4, with all 4 rounds still
        // in reserve.
        resources.LoadWeaponState(0, rifle);
        for (int i = 0; i < 6; i++) resources.ConsumeAmmo();

        bool done = false;
        resources.StartReload(weapon, rifle.reloadTime, () => done = true);
        // At 0.8 seconds, inside the one-second reload, the weapon is still reloading and the
        // magazine is unchanged.
        Engine.Run(0.8f);
        Assert.True(management.isReloading);
        Assert.Equal(4, resources.MagazineAmmo);

        Assert.True(Engine.RunUntil(() => done, 0.5f));
        Assert.False(management.isReloading);
        // Only the 4 reserve rounds can move, so the magazine ends at 8 rather than 10, the
        // reserve at 0, and the callback has fired.
        Assert.Equal(8, resources.MagazineAmmo);
        Assert.Equal(0, resources.ReserveAmmo);
    }
}
