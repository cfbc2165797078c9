/*
 * Builds a fixed pool of indicator copies at startup and lends one out per ShowIndicator call, so
 * up to maxIndicators hits can point at their sources at once. Initialize must supply the local
 * player's transform first, or every call is rejected. Each shown indicator runs its own coroutine
 * that turns its container about the Z axis every frame toward the attacker's position relative to
 * the player. After displayTime seconds the coroutine deactivates the container, which returns it
 * to the pool. When all containers are busy, further hits show nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controls the radial hit indicator UI that shows which direction damage came from.
/// Uses an object pool to support multiple simultaneous indicators.
/// </summary>
public class HitIndicatorUI : MonoBehaviour
{
    [Header("UI References")]
    [Tooltip("The GameObject with Animator component for triggering animations.")]
    [SerializeField] private GameObject indicator;

    [Header("Indicator Settings")]
    [Tooltip("How long the indicator stays active before deactivating.")]
    [SerializeField] private float displayTime = 1.5f;

    [Header("Pool Settings")]
    [Tooltip("Maximum number of simultaneous indicators.")]
    [SerializeField] private int maxIndicators = 5;

    private List<GameObject> indicatorPool = new List<GameObject>();
    private List<Coroutine> activeCoroutines = new List<Coroutine>();
    /// <summary>
    /// Null until Initialize is called; ShowIndicator refuses to run without it, and running
    /// indicators stop early if it is destroyed.
    /// </summary>
    private Transform playerTransform;

    #region Unity Callbacks
    private void Awake()
    {
        if (indicator == null)
        {
            Debug.LogError("Indicator GameObject is not assigned in the inspector!", this);
            enabled = false;
            return;
        }

        // The template is hidden before copying, so it never shows itself and each copy starts
        // inactive too.
        indicator.SetActive(false);
        InitializePool();
    }

    private void InitializePool()
    {
        for (int i = 0; i < maxIndicators; i++)
        {
            GameObject indicatorContainer = new GameObject($"IndicatorContainer_{i}");
            // Containers are siblings of this object at its local position, so they overlay where
            // it sits; staying inactive marks them as free.
            indicatorContainer.transform.SetParent(transform.parent);
            indicatorContainer.transform.localPosition = transform.localPosition;
            indicatorContainer.transform.localScale = Vector3.one;
            indicatorContainer.SetActive(false);

            GameObject pooledIndicator = Instantiate(indicator, indicatorContainer.transform);
            pooledIndicator.transform.localPosition = indicator.transform.localPosition;
            pooledIndicator.transform.localRotation = indicator.transform.localRotation;
            pooledIndicator.transform.localScale = indicator.transform.localScale;
            // The copy inherits the template's inactive state, so it is switched on here and
            // visibility is governed by the container alone.
            pooledIndicator.SetActive(true);

            indicatorPool.Add(indicatorContainer);
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Initialize the indicator with the local player's transform.
    /// </summary>
    public void Initialize(Transform localPlayerTransform)
    {
        playerTransform = localPlayerTransform;
    }

    /// <summary>
    /// Show a hit indicator pointing toward the attacker.
    /// </summary>
    public void ShowIndicator(Transform attackerTransform)
    {
        Debug.Log("ShowIndicator called");

        if (playerTransform == null)
        {
            Debug.LogError("Player Transform is null!");
            return;
        }

        if (attackerTransform == null)
        {
            Debug.LogError("Attacker Transform is null!");
            return;
        }

        // A full pool drops the hit rather than reusing a running indicator.
        GameObject pooledIndicator = GetAvailableIndicator();
        if (pooledIndicator == null)
        {
            Debug.LogWarning("No available indicator in pool!");
            return;
        }

        Debug.Log($"Activating indicator: {pooledIndicator.name}");

        // Trigger hit animation; an Animator ignores parameters while its object is inactive.
        pooledIndicator.SetActive(true);
        Animator indicatorAnimator = pooledIndicator.GetComponentInChildren<Animator>();
        if (indicatorAnimator != null)
        {
            Debug.Log("Setting Hit trigger on animator");
            indicatorAnimator.SetTrigger("Hit");
        }
        else
        {
            Debug.LogWarning("No Animator found in indicator!");
        }

        activeCoroutines.Add(StartCoroutine(ManageIndicator(pooledIndicator, attackerTransform)));
    }
    #endregion

    #region Private Methods
    private GameObject GetAvailableIndicator()
    {
        foreach (GameObject indicatorContainer in indicatorPool)
        {
            // A container in use is active, so the first inactive one in pool order is taken.
            if (!indicatorContainer.activeInHierarchy)
            {
                return indicatorContainer;
            }
        }

        return null;
    }

    private IEnumerator ManageIndicator(GameObject indicatorContainer, Transform attackerTransform)
    {
        indicatorContainer.SetActive(true);
        GameObject childIndicator = indicatorContainer.transform.GetChild(0).gameObject;
        childIndicator.SetActive(true);

        Debug.Log($"Indicator active: {indicatorContainer.activeInHierarchy}, Child active: {childIndicator.activeInHierarchy}");

        float timer = 0f;

        while (timer < displayTime)
        {
            // If either end has been destroyed the loop ends early and the container is still
            // returned to the pool below.
            if (attackerTransform == null || playerTransform == null)
            {
                break;
            }

            // Calculate direction from player to attacker
            Vector3 directionToAttacker = attackerTransform.position - playerTransform.position;
            // Height is dropped so only the horizontal bearing counts. Example: an attacker
            // straight to the player's right gives local (1,0,0), Atan2(1,0) = 90°, so the
            // container turns to Z = -90°; one straight behind gives 180°.
            directionToAttacker.y = 0;

            // Convert to player's local space
            Vector3 localDirection = playerTransform.InverseTransformDirection(directionToAttacker);
            
            // Calculate angle for 2D rotation (Z-axis only)
            float angle = Mathf.Atan2(localDirection.x, localDirection.z) * Mathf.Rad2Deg;

            // Apply rotation
            indicatorContainer.transform.rotation = Quaternion.Euler(0f, 0f, -angle);

            // Time is added after the rotation, so any positive displayTime turns the indicator at
            // least once, while a displayTime of zero skips the loop entirely.
            timer += Time.deltaTime;
            yield return null;
        }

        indicatorContainer.SetActive(false);
        // Each indicator that ends drops one handle, so the list holds as many handles as
        // indicators still showing.
        if (activeCoroutines.Count > 0) activeCoroutines.RemoveAt(0);
    }
    #endregion

    #region Cleanup
    private void OnDestroy()
    {
        // Stops any indicator still turning when this object goes away.
        foreach (Coroutine coroutine in activeCoroutines)
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
        }

        activeCoroutines.Clear();

        // The containers are siblings of this object, so they do not go with it.
        foreach (GameObject indicatorContainer in indicatorPool)
        {
            if (indicatorContainer != null) Destroy(indicatorContainer);
        }
    }
    #endregion
}
