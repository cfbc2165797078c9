// The "Lobby" scene as the Unity scene holds it: LobbyManager with its panels, inputs, texts, the
// buttons it locks while loading and the eight player slots. Buttons are named after the method
// their click calls.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Ui;

public static class LobbyScene
{
    public static void Build()
    {
        // LobbyManager lives on its own object. The helpers below assign the panels, texts and
        // buttons it reads.
        LobbyManager lobby = Obj("LobbyManager").AddComponent<LobbyManager>();
        Transform canvas = Canvas().transform;

        // Collects the buttons handed to LobbyManager at the end. The close, cancel and copy
        // buttons are never added to it.
        List<Button> locked = new List<Button>();
        // Both buttons call SelectGameMode, with the arguments 0 and 1.
        locked.Add(Btn("SelectGameMode0", canvas, lobby, "SelectGameMode", 0));
        locked.Add(Btn("SelectGameMode1", canvas, lobby, "SelectGameMode", 1));
        foreach (string m in new[] { "StartGame", "JoinKillCountRoom", "JoinTeamGameRoom", "OpenChooseRoomOptionPannel", "BackToMenu", "backToMainNenu" })
        {
            locked.Add(Btn(m, canvas, lobby, m));
        }
        lobby.RoomName = Label("RoomName", canvas);
        lobby.Loading = Panel("Loading", canvas, false);

        lobby.ChooseRoomOptionPannel = Panel("ChooseRoomOptionPannel", canvas, false);
        Transform choose = lobby.ChooseRoomOptionPannel.transform;
        // Buttons inside the hidden panels are added to the same list, so the list covers more
        // than the main canvas.
        locked.Add(Btn("CreatePrivateRoom", choose, lobby, "CreatePrivateRoom"));
        locked.Add(Btn("OpenJoindRoom", choose, lobby, "OpenJoindRoom"));
        Btn("CloseChooseRoomOptionPannel", choose, lobby, "CloseChooseRoomOptionPannel");

        lobby.JoinRoomPanel = Panel("JoinRoomPanel", canvas, false);
        lobby.RoomCodeInput = Field("RoomCodeInput", lobby.JoinRoomPanel.transform);
        locked.Add(Btn("JoinPrivateRoom", lobby.JoinRoomPanel.transform, lobby, "JoinPrivateRoom"));
        Btn("CloseJoinRoom", lobby.JoinRoomPanel.transform, lobby, "CloseJoinRoom");

        lobby.PrivateWaitingPanel = Panel("PrivateWaitingPanel", canvas, false);
        Transform waiting = lobby.PrivateWaitingPanel.transform;
        lobby.PrivateRoomCodeText = Label("PrivateRoomCode", waiting);
        Button startPrivate = Btn("StartPrivateGame", waiting, lobby, "StartPrivateGame");
        lobby.StartPrivateGameButton = startPrivate.gameObject;
        // The true argument lets the search reach the label even though PrivateWaitingPanel is
        // built inactive. A search limited to active objects would return null here.
        lobby.StartButtonText = startPrivate.GetComponentInChildren<TextMeshProUGUI>(true);
        Btn("CancelPrivateRoom", waiting, lobby, "CancelPrivateRoom");
        Btn("CopyRoomCode", waiting, lobby, "CopyRoomCode");
        // The three arrays are index-aligned. Slot i is a hidden panel holding its own name and
        // ready labels, and there are eight slots, matching the room cap of 8.
        lobby.PlayerSlotObjects = new GameObject[8];
        lobby.PlayerSlotTexts = new TMP_Text[8];
        lobby.PlayerReadyTexts = new TMP_Text[8];
        for (int i = 0; i < 8; i++)
        {
            lobby.PlayerSlotObjects[i] = Panel("Slot" + i, waiting, false);
            lobby.PlayerSlotTexts[i] = Label("Slot" + i + "Name", lobby.PlayerSlotObjects[i].transform);
            lobby.PlayerReadyTexts[i] = Label("Slot" + i + "Ready", lobby.PlayerSlotObjects[i].transform);
        }

        lobby.ErrorPanel = Panel("ErrorPanel", canvas, false);
        lobby.ErrorText = Label("ErrorText", lobby.ErrorPanel.transform);
        Btn("CloseErrorPanel", lobby.ErrorPanel.transform, lobby, "CloseErrorPanel");
        lobby.ConnexionLostPanel = Panel("ConnexionLostPanel", canvas, false);
        Btn("closeConnectionPannel", lobby.ConnexionLostPanel.transform, lobby, "closeConnectionPannel");
        // Assigned last, once every locked button, including those inside panels, exists.
        lobby.buttonsToLockDuringLoading = locked.ToArray();
    }
}
