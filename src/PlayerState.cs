using UnityEngine;

/// <summary>
/// One recorded snapshot of a player, used to rewind them for lag compensation.
/// </summary>
public struct PlayerState
{
    public Vector3 position;
}
