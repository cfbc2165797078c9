using UnityEngine;
using Photon.Pun;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Counts the local player's kill streak in this match, and the bot duel counts
/// in room properties "BotKills_&lt;name&gt;" and "BotDeaths_&lt;name&gt;", which BotManager clears.
/// </summary>
public class PlayersInfoManager : MonoBehaviour
{
    public static PlayersInfoManager Instance;

    /// <summary>
    /// The longest run of kills without dying in this match; saved as "BestStrike" at the end.
    /// </summary>
    public int BestStreak { get; private set; }

    private int currentStreak;

    private void Awake()
    {
        Instance = this;
    }

    public void AddKill()
    {
        currentStreak++;
        if (currentStreak > BestStreak)
        {
            BestStreak = currentStreak;
        }
    }

    public void AddDeath()
    {
        currentStreak = 0;
    }

    /// <summary>
    /// The named bot killed the local player.
    /// </summary>
    public void AddBotKill(string botName)
    {
        AddToRoomCount("BotKills_" + botName);
    }

    /// <summary>
    /// The local player killed the named bot.
    /// </summary>
    public void AddBotDeath(string botName)
    {
        AddToRoomCount("BotDeaths_" + botName);
    }

    private void AddToRoomCount(string key)
    {
        int count = 0;
        if (PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(key, out object countObj))
        {
            count = (int)countObj;
        }

        Hashtable props = new Hashtable();
        props[key] = count + 1;
        PhotonNetwork.CurrentRoom.SetCustomProperties(props);
    }
}
