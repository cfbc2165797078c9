/*
 * Drives the lobby through host commands after logging in from the menu. The tests cover public
 * matches per mode, joining an open room of a given lobby, private rooms with codes and ready
 * states, and the time-out and disconnect paths. Rooms and peers come from PhotonServer or the
 * peer commands. Results are read from Photon's room state and from the lobby's TMP texts and
 * buttons.
 */
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LobbyTests : GameTest
{
    [Fact]
    public void PublicMatchOfAModeCreatesARoomInThatModesLobbyAndStartsTheMatch()
    {
        GoToLobby();
        Do("click SelectGameMode1");
        Do("click StartGame");
        Assert.True(Engine.RunUntil(() => PhotonNetwork.InRoom, 2f));
        // Mode 1 creates the room in the TeamGame lobby. The room gets a name of "Room_" plus four
        // digits, which the lobby UI shows.
        Assert.Equal("TeamGame", PhotonNetwork.CurrentLobby.Name);
        Assert.Matches("^Room_[0-9]{4}$", PhotonNetwork.CurrentRoom.Name);
        Assert.Equal(PhotonNetwork.CurrentRoom.Name, Find<TMP_Text>("RoomName").text);
        Engine.Step();
        Assert.Equal("Floor layout", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void KillCountJoinsAnOpenRoomOfThatLobby()
    {
        GoToLobby();
        // There are two open rooms in different lobbies, and the KillCount join must pick Bob's.
        PhotonServer.OpenRoom("Room_5555", new RoomOptions { MaxPlayers = 8 }, new TypedLobby("KillCount", LobbyType.Default), "Bob");
        PhotonServer.OpenRoom("Room_6666", new RoomOptions { MaxPlayers = 8 }, new TypedLobby("TeamGame", LobbyType.Default), "Carol");
        Do("click JoinKillCountRoom");
        Assert.True(Engine.RunUntil(() => PhotonNetwork.InRoom, 2f));
        Assert.Equal("Room_5555", PhotonNetwork.CurrentRoom.Name);
        // The room holds two players: Bob, who opened it, and the local player.
        Assert.Equal(2, PhotonNetwork.CurrentRoom.PlayerCount);
    }

    [Fact]
    public void PrivateRoomHostStartsOnlyWhenAGuestIsReady()
    {
        GoToLobby();
        Do("click OpenChooseRoomOptionPannel");
        Do("click CreatePrivateRoom");
        Engine.Run(0.2f);
        // A private room shows a six-digit code and marks the local player as host in slot 0.
        Assert.Matches("^Room Code: [0-9]{6}$", Find<TMP_Text>("PrivateRoomCode").text);
        Assert.Contains("Host", Find<TMP_Text>("Slot0Ready").text);
        // Start stays disabled with only the host present, and again with a guest who is not
        // ready.
        Assert.False(Find<UnityEngine.UI.Button>("StartPrivateGame").interactable);

        Do("peer join Bob");
        Engine.Run(0.2f);
        Assert.Equal("Bob", Find<TMP_Text>("Slot1Name").text);
        Assert.Contains("Not Ready", Find<TMP_Text>("Slot1Ready").text);
        Assert.False(Find<UnityEngine.UI.Button>("StartPrivateGame").interactable);

        Do("peer set Bob IsReady true");
        Engine.Run(0.2f);
        Assert.True(Find<UnityEngine.UI.Button>("StartPrivateGame").interactable);
        Do("click StartPrivateGame");
        // Starting closes the room to further joins before the match scene loads.
        Assert.False(PhotonNetwork.CurrentRoom.IsOpen);
        Engine.Step();
        Assert.Equal("Floor layout", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void GuestJoinsAFriendsRoomByItsCodeAndReadies()
    {
        GoToLobby();
        // Carol opens a private room with code 424242, and the wrong code tried first brings up
        // the error panel.
        Do("peer room 424242 Carol private");
        Do("click OpenChooseRoomOptionPannel");
        Do("click OpenJoindRoom");
        Do("type RoomCodeInput 111111");
        Do("click JoinPrivateRoom");
        Engine.Run(0.2f);
        Assert.Equal("The Room Code is not correct or the room is no longer available.", Find<TMP_Text>("ErrorText").text);

        Do("click CloseErrorPanel");
        Do("type RoomCodeInput 424242");
        Do("click JoinPrivateRoom");
        Engine.Run(0.2f);
        Assert.Equal("Carol", Find<TMP_Text>("Slot0Name").text);
        // For a guest the start button reads Ready. Pressing it sets the IsReady property, and the
        // label switches to Unready.
        Assert.Equal("Ready", Find<TMP_Text>("StartPrivateGame/Text").text);
        Do("click StartPrivateGame");
        Engine.Run(0.2f);
        Assert.Equal(true, PhotonNetwork.LocalPlayer.CustomProperties["IsReady"]);
        Assert.Contains("Ready", Find<TMP_Text>("Slot1Ready").text);
        Assert.Equal("Unready", Find<TMP_Text>("StartPrivateGame/Text").text);
    }

    [Fact]
    public void UnansweredActionTimesOutAndUnlocksTheButtons()
    {
        GoToLobby();
        // While offline, StartGame gets no answer. The join buttons stay locked until the
        // time-out, which comes within 15.5 s, shows its error and unlocks them.
        Do("offline");
        Do("click StartGame");
        Assert.False(Find<UnityEngine.UI.Button>("JoinTeamGameRoom").interactable);
        Do("wait 15.5");
        Assert.Equal("Connection Timed Out. Please try again.", Find<TMP_Text>("ErrorText").text);
        Assert.True(Find<UnityEngine.UI.Button>("JoinTeamGameRoom").interactable);
    }

    [Fact]
    public void LostConnectionShowsItsCauseAndLeavingReturnsToTheMenu()
    {
        GoToLobby();
        Do("drop");
        // The error text includes the cause of the disconnect.
        Assert.Equal("Disconnected from server:\nServerTimeout", Find<TMP_Text>("ErrorText").text);
        Do("click BackToMenu");
        Engine.Step();
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);

        Do("click StartGame");
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Lobby", 2f));
        // Leaving the lobby by its back button also disconnects from Photon.
        Do("click backToMainNenu");
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 2f));
        Assert.False(PhotonNetwork.IsConnected);
    }
}
