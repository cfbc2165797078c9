/*
 * Picks a layer for a networked shield once, in Start. The shield is friendly when the local
 * player owns it, or when the owner and the local player both carry equal "team" custom
 * properties. In every other case it is an enemy. The chosen layer is then applied to each
 * assigned shield object and all of its descendants, or to this object's own hierarchy when none
 * are assigned.
 */
using UnityEngine;
using Photon.Pun;

// Requires a PhotonView component to check ownership.
[RequireComponent(typeof(PhotonView))]
public class ShieldLayerController : MonoBehaviour
{
    private PhotonView photonView;

    // Define the layer names exactly as they are in your Project Settings
    private const string FRIENDLY_LAYER = "FriendlyShield";
    private const string ENEMY_LAYER = "EnemyShield";

    [Tooltip("The actual shield object(s) to change the layer of. If empty, will just change this object.")]
    [SerializeField] private GameObject[] shieldObjectsToSet;

    void Start()
    {
        photonView = GetComponent<PhotonView>();

        // When there is no owner or no local player, teams cannot be compared, so the shield falls
        // back to the enemy layer.
        if (photonView.Owner == null || PhotonNetwork.LocalPlayer == null)
        {
            SetLayerRecursive(ENEMY_LAYER);
            return;
        }

        bool shieldHasTeam = photonView.Owner.CustomProperties.TryGetValue("team", out object shieldTeamVal);
        bool localHasTeam = PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("team", out object localTeamVal);

        // The team check uses Equals on the boxed values, so both sides must hold the same type
        // and value. A team missing on either side leaves the shield an enemy.
        bool isFriendly = false;

        if (photonView.Owner == PhotonNetwork.LocalPlayer)
        {
            isFriendly = true;
        }
        else if (shieldHasTeam && localHasTeam && shieldTeamVal.Equals(localTeamVal))
        {
            isFriendly = true;
        }

        if (isFriendly)
        {
            SetLayerRecursive(FRIENDLY_LAYER);
        }
        else
        {
            SetLayerRecursive(ENEMY_LAYER);
        }
    }

    private void SetLayerRecursive(string layerName)
    {
        int layerIndex = LayerMask.NameToLayer(layerName);

        // NameToLayer returns -1 for an undefined name, and in that case no object's layer is
        // changed.
        if (layerIndex == -1)
        {
            Debug.LogError("Layer '" + layerName + "' does not exist in Project Settings!");
            return;
        }

        // If specific objects are assigned, set their layers. Otherwise, set the root object.
        if (shieldObjectsToSet != null && shieldObjectsToSet.Length > 0)
        {
            foreach (GameObject obj in shieldObjectsToSet)
            {
                if (obj != null) SetLayerOnAllChildren(obj.transform, layerIndex);
            }
        }
        else
        {
            SetLayerOnAllChildren(transform, layerIndex);
        }
    }

    /// <summary>
    /// Sets the layer depth-first on this node and every descendant, including inactive children,
    /// because Transform enumeration covers them too.
    /// </summary>
    private void SetLayerOnAllChildren(Transform parent, int layer)
    {
        parent.gameObject.layer = layer;
        foreach (Transform child in parent)
        {
            SetLayerOnAllChildren(child, layer);
        }
    }
}
