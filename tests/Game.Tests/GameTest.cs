using System;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test starts from a fresh engine, server, saved preferences and key bindings, and keeps the
/// game's log so that a test can read it.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly List<string> Log = new List<string>();
    protected readonly List<string> Errors = new List<string>();

    protected GameTest()
    {
        Engine.LogToConsole = false;
        Engine.Reset();
        PhotonServer.Reset();
        PlayerPrefs.DeleteAll();
        UnityEngine.Random.InitState(1);
        Application.InternetAvailable = true;
        Application.logMessageReceived += OnLog;
    }

    private void OnLog(string condition, string stackTrace, LogType type)
    {
        Log.Add(condition);
        if (type == LogType.Exception) Errors.Add(condition + "\n" + stackTrace);
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        Engine.Reset();
        PhotonServer.Reset();
    }

    /// <summary>Connects and creates a room of one, as the lobby does, and waits until the client is in it.</summary>
    protected static void JoinNewRoom(string name = "Room_1000")
    {
        PhotonNetwork.ConnectUsingSettings();
        Assert.True(Engine.RunUntil(() => PhotonNetwork.IsConnectedAndReady, 5f));
        PhotonNetwork.CreateRoom(name, new RoomOptions { MaxPlayers = 8 });
        Assert.True(Engine.RunUntil(() => PhotonNetwork.InRoom, 5f));
    }

    /// <summary>Starts the game as the host does: project settings, then the main menu's first frame.</summary>
    protected static void Launch()
    {
        Host.Setup();
        Host.Start();
    }

    /// <summary>Plays one host command and returns what it printed.</summary>
    protected static string Do(string command) => Host.Execute(command);

    protected static T Find<T>(string name) => Host.Find(name).GetComponent<T>();

    /// <summary>Starts the game, logs in as Alice and plays until the lobby is loaded.</summary>
    protected static void GoToLobby()
    {
        Launch();
        Do("type Username Alice");
        Do("click Login");
        Do("click StartGame");
        Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Lobby", 2f));
    }

    /// <summary>Plays from the menu through the lobby and the hero selection until the hero spawns; returns it.</summary>
    protected static GameObject EnterMatch(int hero = 0)
    {
        GoToLobby();
        return PlayFromLobby(hero);
    }

    /// <summary>From the lobby, starts a public match, picks the hero and readies until it spawns; returns it.</summary>
    protected static GameObject PlayFromLobby(int hero)
    {
        Do("click StartGame");
        Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Floor layout", 2f));
        Engine.Step();
        Do("click SelectCharacter" + hero);
        Engine.Run(0.6f);
        Do("click ReadyButton");
        Assert.True(Engine.RunUntil(() => P_Movement.LocalPlayerInstance != null, 20f));
        Engine.Step();
        return P_Movement.LocalPlayerInstance;
    }

    protected void AssertNoExceptions() => Assert.True(Errors.Count == 0, string.Join("\n", Errors));
}
