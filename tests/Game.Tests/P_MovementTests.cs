using System.Collections.Generic;
using System.Reflection;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using Xunit;

public class P_MovementTests : GameTest
{
    private static void SetField(object target, string name, object value)
    {
        target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }

    [Fact]
    public void TheSecondWeaponKeySwitchesToTheSecondWeapon()
    {
        JoinNewRoom();
        GameObject player = new GameObject("Player");
        player.SetActive(false);
        PhotonView view = player.AddComponent<PhotonView>();
        CharacterController controller = player.AddComponent<CharacterController>();
        Animator animator = player.AddComponent<Animator>();
        WeaponManagement management = player.AddComponent<WeaponManagement>();
        management.animator = animator;
        management.HandRig = player.AddComponent<Rig>();

        List<WeaponEntry> entries = new List<WeaponEntry>();
        foreach (string name in new[] { "Rifle", "Pistol" })
        {
            WeaponScriptibleObject data = ScriptableObject.CreateInstance<WeaponScriptibleObject>();
            data.weaponName = name;
            GameObject gun = new GameObject(name);
            gun.SetActive(false);
            gun.transform.SetParent(player.transform);
            gun.AddComponent<PhotonView>();
            gun.AddComponent<Weapon>().weaponData = data;
            entries.Add(new WeaponEntry { weaponPrefab = gun, HandWeaponlist = new GameObject(name + " Hand") });
        }
        entries[0].weaponPrefab.SetActive(true);
        SetField(management, "weaponEntries", entries);

        P_Movement movement = player.AddComponent<P_Movement>();
        SetField(movement, "characterController", controller);
        SetField(movement, "animator", animator);
        SetField(movement, "photonView", view);
        SetField(movement, "weaponManagement", management);
        player.SetActive(true);
        Engine.Step();

        Input.Tap(KeyCode.Alpha2);

        Assert.True(Engine.RunUntil(() => management.currentWeaponIndex == 1, 5f));
        AssertNoExceptions();
    }
}
