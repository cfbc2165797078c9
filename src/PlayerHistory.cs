using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Records where this player was over the last moments, stamped with PhotonNetwork.Time, so the
/// master client can put them back where the shooter saw them (AttackManager.Server_ValidateShot).
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class PlayerHistory : MonoBehaviourPun
{
    /// <summary>
    /// Every live player, on every client. Entries are added and removed by the players themselves.
    /// </summary>
    public static List<PlayerHistory> AllPlayers = new List<PlayerHistory>();

    [Tooltip("Seconds of positions kept")]
    [SerializeField] private float historyDuration = 1f;

    private readonly List<double> times = new List<double>();
    private readonly List<PlayerState> states = new List<PlayerState>();

    private void OnEnable()
    {
        if (!AllPlayers.Contains(this))
        {
            AllPlayers.Add(this);
        }
    }

    private void OnDisable()
    {
        AllPlayers.Remove(this);
    }

    /// <summary>
    /// Records after the frame's movement, and drops what is older than historyDuration.
    /// </summary>
    private void LateUpdate()
    {
        double now = PhotonNetwork.Time;
        times.Add(now);
        states.Add(new PlayerState { position = transform.position });

        while (times.Count > 0 && now - times[0] > historyDuration)
        {
            times.RemoveAt(0);
            states.RemoveAt(0);
        }
    }

    /// <summary>
    /// The recorded state nearest the given PhotonNetwork.Time. Before anything is recorded, the
    /// current position.
    /// </summary>
    public PlayerState GetStateAtTime(double photonTime)
    {
        if (states.Count == 0)
        {
            return new PlayerState { position = transform.position };
        }

        int nearest = 0;
        for (int i = 1; i < times.Count; i++)
        {
            if (System.Math.Abs(times[i] - photonTime) < System.Math.Abs(times[nearest] - photonTime))
            {
                nearest = i;
            }
        }
        return states[nearest];
    }
}
