// The host's part of the engine: project settings (the layer table, the audio mixer), the scene
// builders and prefabs, and the player's commands (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    public static AudioMixer Mixer { get; private set; }
    public static AudioMixerGroup MasterGroup { get; private set; }
    public static bool Quit => Engine.QuitRequested;

    /// <summary>The clips the game started since the last "sounds" command, oldest first.</summary>
    private static readonly List<string> sounds = new List<string>();

    /// <summary>What the Unity project holds: the layer table, the mixer, the scenes in the build and the prefabs.</summary>
    public static void Setup()
    {
        // The layer names are passed by position, six nulls ahead of "Player". Setup must run
        // before any scene is built, because MatchScene looks "Ground" and "Climbable" up with
        // NameToLayer and the next line reads the "Ground" mask from this table.
        LayerMask.SetLayerNames(null, null, null, null, null, null, "Player", "PlayerController", "Hitbox", "Climbable", "FriendlyShield", "EnemyShield", "Ground");
        // Only objects on the Ground layer count as walkable. In the match scene that is the
        // single "Ground" block, which BuildArena puts on this layer.
        UnityEngine.AI.NavMesh.WalkableLayers = LayerMask.GetMask("Ground");
        // The mixer and its group are made once here and handed out later: each scene's
        // AudioManager gets both, and MenuSetting gets the mixer. Until Setup runs, both
        // properties are null.
        Mixer = new AudioMixer("MasterMixer");
        MasterGroup = new AudioMixerGroup(Mixer, "Master");
        // Each builder is registered under the scene name that SceneManager.LoadScene is later
        // called with. Start depends on "MainMenu" being registered here.
        Engine.RegisterScene("MainMenu", MenuScene.Build);
        Engine.RegisterScene("Lobby", LobbyScene.Build);
        Engine.RegisterScene("Floor layout", MatchScene.Build);
        // The scene builders read Prefabs.Heroes, Bots, BotInfos, BotBullet and the beam prefabs,
        // so the prefabs are built during Setup, ahead of Start loading any scene.
        Prefabs.Build();
        // Removing the handler before adding it keeps exactly one subscription, even if Setup is
        // called again. A second subscription would log every clip twice.
        AudioSource.Played -= OnPlayed;
        AudioSource.Played += OnPlayed;
        sounds.Clear();
    }

    /// <summary>
    /// Only the clip name is kept, in play order, and repeats are kept too. The list keeps growing
    /// until the "sounds" command or Setup clears it.
    /// </summary>
    private static void OnPlayed(AudioSource source, AudioClip clip) => sounds.Add(clip.name);

    /// <summary>The player starts the game: the first scene loads and runs its first frame.</summary>
    public static void Start()
    {
        SceneManager.LoadScene("MainMenu");
        Engine.Step();
    }

    /// <summary>
    /// Searches every Transform, inactive ones included. A name matches either an object's own name
    /// or the end of its full path, so "Panel/Close" can pick one "Close" out of several. An active
    /// match wins over an inactive one, the first inactive match is the fallback, and null comes
    /// back when nothing matches.
    /// </summary>
    public static GameObject Find(string name)
    {
        Transform[] all = UnityEngine.Object.FindObjectsOfType<Transform>(true);
        Transform[] matches = all.Where(t => t.name == name || Path(t).EndsWith("/" + name)).ToArray();
        Transform found = matches.FirstOrDefault(t => t.gameObject.activeInHierarchy) ?? matches.FirstOrDefault();
        return found != null ? found.gameObject : null;
    }

    /// <summary>
    /// Builds the path from the root down, with a leading slash. For example, root "A" with child
    /// "B" gives "/A/B", which Find matches by the suffix "/B" or "/A/B".
    /// </summary>
    private static string Path(Transform t) => t.parent == null ? "/" + t.name : Path(t.parent) + "/" + t.name;

    /// <summary>Plays one command line and returns what to print (null for nothing).</summary>
    public static string Execute(string line)
    {
        line = line.Trim();
        // Blank lines and lines starting with "#" are script comments. They print nothing and are
        // not echoed.
        if (line.Length == 0 || line.StartsWith("#")) return null;
        // parts holds the space-separated words. arg is everything after the first space with its
        // inner spacing kept, so "click Main Panel" gives parts ["click", "Main", "Panel"] and arg
        // "Main Panel".
        string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string arg = parts.Length > 1 ? line.Substring(line.IndexOf(' ') + 1).Trim() : "";
        // The command is echoed before it runs, so its output or error follows it in the console.
        Console.WriteLine("> " + line);
        try
        {
            return Run(parts[0], parts, arg);
        }
        catch (Exception e)
        {
            return "host: " + e.Message;
        }
    }

    /// <summary>
    /// Invariant culture makes "0.5" parse the same under any locale. Text that is not a number
    /// throws, and Execute reports it.
    /// </summary>
    private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// Commands that drive input or the network advance the game with Engine.Step (or Engine.Run
    /// for "wait") before returning, so the next command sees the result. The read-only queries,
    /// and "offline" and "online", return without stepping.
    /// </summary>
    private static string Run(string command, string[] parts, string arg)
    {
        switch (command)
        {
            case "click":
            {
                GameObject go = Required(arg);
                // A Button is tried before a Toggle. An object with neither throws, and Execute
                // prints the message. Either way, the frame below is stepped only after a press
                // was attempted.
                bool clicked = go.TryGetComponent(out Button button) ? button.Press()
                    : go.TryGetComponent(out Toggle toggle) ? toggle.Press()
                    : throw new InvalidOperationException(arg + " is not a button or toggle");
                Engine.Step();
                return clicked ? null : arg + " did not respond (inactive or not interactable)";
            }
            case "type":
            {
                GameObject go = Required(parts[1]);
                // arg begins with the object name, so cutting that many characters and trimming
                // leaves the text. For example, "type Username  New Player" types "New Player".
                // Without a text word the field is typed empty.
                string text = parts.Length > 2 ? arg.Substring(parts[1].Length).Trim() : "";
                bool typed = go.GetComponent<TMP_InputField>().Type(text);
                Engine.Step();
                return typed ? null : parts[1] + " did not take the text";
            }
            case "slide":
            {
                bool moved = Required(parts[1]).GetComponent<Slider>().Drag(Number(parts[2]));
                Engine.Step();
                return moved ? null : parts[1] + " did not move";
            }
            case "key":
                // A tap is followed by two frames, while hold and release step once. Key names go
                // through Key, so their case does not matter.
                Input.Tap(Key(parts[1]));
                Engine.Step();
                Engine.Step();
                return null;
            case "hold":
                // The key stays down across later commands until a matching "release".
                Input.SetKey(Key(parts[1]), true);
                Engine.Step();
                return null;
            case "release":
                Input.SetKey(Key(parts[1]), false);
                Engine.Step();
                return null;
            case "mouse":
                Input.MoveMouse(Number(parts[1]), Number(parts[2]));
                Engine.Step();
                return null;
            case "wait":
                // Advances the game by the parsed amount through Engine.Run rather than a single
                // Step.
                Engine.Run(Number(parts[1]));
                return null;
            case "screen":
                // The sizes are parsed as floats and truncated, so "1280.9" becomes 1280. The
                // third argument requests windowed mode.
                Screen.SetResolution((int)Number(parts[1]), (int)Number(parts[2]), false);
                Engine.Step();
                return null;
            case "print":
                return Describe(arg);
            case "look":
                return Look(arg);
            case "where":
            {
                Transform t = Required(arg).transform;
                string size = t is RectTransform rt ? " size " + rt.sizeDelta : "";
                // The heading is the Y euler angle rounded to whole degrees, so 179.6 prints as
                // "180". UI objects also show their sizeDelta.
                return arg + ": at " + t.position + " facing " + t.eulerAngles.y.ToString("0", CultureInfo.InvariantCulture) + size;
            }
            case "pref":
                // The defaults are evaluated first: the int reading (0 if absent) is the default
                // for GetFloat, and that float's invariant text is the default for GetString.
                // Wherever those getters fall back to their default, a number still prints. A key
                // that was never set prints "(none)".
                return parts[1] + " = " + (PlayerPrefs.HasKey(parts[1])
                    ? PlayerPrefs.GetString(parts[1], PlayerPrefs.GetFloat(parts[1], PlayerPrefs.GetInt(parts[1], 0)).ToString(CultureInfo.InvariantCulture))
                    : "(none)");
            case "room":
                // Prints "(none)" when there is no current room or the room lacks the key. A
                // stored null converts to an empty string.
                return arg + " = " + (PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(arg, out object roomValue)
                    ? Convert.ToString(roomValue, CultureInfo.InvariantCulture)
                    : "(none)");
            case "sounds":
            {
                // Lists the clips in play order, then clears them, so each call reports only what
                // played since the previous call.
                string heard = sounds.Count > 0 ? string.Join(", ", sounds) : "(none)";
                sounds.Clear();
                return "sounds: " + heard;
            }
            case "mixer":
                // Reads an exposed mixer parameter with at most two decimals, so -20.5 prints
                // "-20.5 dB". A name GetFloat does not know prints "(unset)".
                return Mixer.GetFloat(parts[1], out float db) ? parts[1] + " = " + db.ToString("0.##", CultureInfo.InvariantCulture) + " dB" : parts[1] + " = (unset)";
            case "offline":
                // Only the flag changes here, with no frame stepped. The game sees the change on
                // the next command that steps.
                PhotonServer.Reachable = false;
                return null;
            case "online":
                PhotonServer.Reachable = true;
                return null;
            case "drop":
                // Simulates a server timeout, then runs one frame so the game can react before the
                // next command.
                PhotonServer.DropConnection(DisconnectCause.ServerTimeout);
                Engine.Step();
                return null;
            case "peer":
                return Peer(parts);
            default:
                return "host: unknown command " + command;
        }
    }

    /// <summary>
    /// Parses case-insensitively, so "space" gives KeyCode.Space, and Enum.Parse also accepts a
    /// numeric value. An unknown name throws ArgumentException, which Execute reports.
    /// </summary>
    private static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

    private static GameObject Required(string name) => Find(name) ?? throw new InvalidOperationException("no object named " + name);

    private static string Describe(string name)
    {
        GameObject go = Find(name);
        // Unlike the commands that use Required, a missing object is reported as a value, so a
        // script can check that something is absent.
        if (go == null) return name + ": (none)";
        string state = go.activeInHierarchy ? "active" : "inactive";
        // The first matching component decides the value, so the order of these checks matters. An
        // input field shows its text before any Button check. A Button with no TMP_Text label in
        // its children falls through to the later checks, such as Image. An Animator reports its
        // "Active" bool parameter.
        string value =
            go.TryGetComponent(out TMP_InputField field) ? "\"" + field.text + "\"" :
            go.TryGetComponent(out Button _) && go.GetComponentInChildren<TMP_Text>(true) is TMP_Text label ? "\"" + label.text + "\"" :
            go.TryGetComponent(out Slider slider) ? slider.value.ToString("0.###", CultureInfo.InvariantCulture) :
            go.TryGetComponent(out Toggle toggle) ? (toggle.isOn ? "on" : "off") :
            go.TryGetComponent(out Image image) ? (image.sprite != null ? "sprite " + image.sprite.name + " " : "") + "fill " + image.fillAmount.ToString("0.##", CultureInfo.InvariantCulture) :
            go.TryGetComponent(out TMP_Text text) ? "\"" + text.text + "\"" :
            go.TryGetComponent(out Text plain) ? "\"" + plain.text + "\"" :
            go.TryGetComponent(out Animator animator) ? "Active " + animator.GetBool("Active").ToString().ToLowerInvariant() : null;
        // Buttons, toggles, sliders and input fields all derive from Selectable, so any of them
        // can add "not interactable".
        if (go.TryGetComponent(out Selectable selectable) && !selectable.interactable) state += ", not interactable";
        // With no value the result is "name: (active)". Otherwise it looks like "name: "Play"
        // (active, not interactable)".
        return name + ": " + (value != null ? value + " " : "") + "(" + state + ")";
    }

    /// <summary>How an object is drawn: the colour of its image or text, and its outline when it has one.</summary>
    private static string Look(string name)
    {
        // Unlike "print", a missing object throws here. An object with no Outline prints nothing
        // about an outline, and a disabled Outline prints "no outline".
        GameObject go = Required(name);
        string look = name + ":";
        if (go.TryGetComponent(out Graphic graphic)) look += " colour " + ColourName(graphic.color);
        if (go.TryGetComponent(out Outline outline))
        {
            look += outline.enabled ? " outline " + ColourName(outline.OutlineColor) + " (" + outline.OutlineMode + ")" : " no outline";
        }
        return look + (go.activeInHierarchy ? " (active)" : " (inactive)");
    }

    /// <summary>
    /// Compares against each preset in order with == and returns the first match, so (1, 0, 0, 1)
    /// gives "red". Any other colour, including red with alpha 0.5, falls back to Color.ToString.
    /// </summary>
    private static string ColourName(Color c)
    {
        (string, Color)[] named = { ("red", Color.red), ("green", Color.green), ("blue", Color.blue), ("grey", Color.grey), ("white", Color.white), ("black", Color.black), ("yellow", Color.yellow), ("cyan", Color.cyan) };
        foreach ((string label, Color colour) in named)
        {
            if (c == colour) return label;
        }
        return c.ToString();
    }

    /// <summary>Other players, played by the host on the simulated server.</summary>
    private static string Peer(string[] parts)
    {
        // A successful subcommand steps one frame. An unknown subcommand returns an error without
        // stepping, and a missing word throws into Execute's handler.
        switch (parts[1])
        {
            case "join":
                PhotonServer.AddPlayer(parts[2]);
                break;
            case "leave":
                // Goes through PeerNamed, so only a non-local player can be removed or changed.
                PhotonServer.RemovePlayer(PeerNamed(parts[2]));
                break;
            case "set":
                // Sets one custom property, typed by Value. For example, "peer set P2 Ready true"
                // stores the bool true under "Ready".
                PhotonServer.SetPlayerProperties(PeerNamed(parts[2]), new Hashtable { { parts[3], Value(parts[4]) } });
                break;
            case "spawn":
            {
                // The position lies on the ground plane (y = 0) at the given x and z. The optional
                // sixth word is a heading in degrees about Y and defaults to 0. For example, "peer
                // spawn P2 Hero 4 -10 90" turns the object to face +X.
                float heading = parts.Length > 6 ? Number(parts[6]) : 0f;
                PhotonServer.Instantiate(PeerNamed(parts[2]), parts[3], new Vector3(Number(parts[4]), 0f, Number(parts[5])), Quaternion.Euler(0f, heading, 0f));
                break;
            }
            case "room":
                // A room is private only when the fifth word is exactly "private". A private room
                // is hidden and carries IsPrivate = true, while a public room gets no custom
                // properties. The cap of 8 matches the lobby's eight player slots.
                bool isPrivate = parts.Length > 4 && parts[4] == "private";
                RoomOptions options = new RoomOptions { MaxPlayers = 8, IsVisible = !isPrivate };
                if (isPrivate) options.CustomRoomProperties = new Hashtable { { "IsPrivate", true } };
                PhotonServer.OpenRoom(parts[2], options, null, parts[3]);
                break;
            default:
                return "host: unknown peer command " + parts[1];
        }
        Engine.Step();
        return null;
    }

    /// <summary>
    /// Checks every room's players and returns the first with exactly this nickname
    /// (case-sensitive) that is not the local player. Throws when none matches.
    /// </summary>
    private static Player PeerNamed(string nick)
    {
        foreach (Room room in PhotonServer.Rooms)
        {
            foreach (Player p in room.Players.Values)
            {
                if (p.NickName == nick && !p.IsLocal) return p;
            }
        }
        throw new InvalidOperationException("no other player named " + nick);
    }

    /// <summary>
    /// Tries int first, then bool, whose parse ignores case. "null" becomes null, and anything
    /// else, including "1.5", stays a string. For example, "7" gives the int 7 and "True" gives
    /// true.
    /// </summary>
    private static object Value(string text)
    {
        if (int.TryParse(text, out int i)) return i;
        if (bool.TryParse(text, out bool b)) return b;
        return text == "null" ? null : text;
    }
}
