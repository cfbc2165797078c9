/*
 * Single scene-wide hit and kill feedback reached through Instance. ShowHitMarker shows the four
 * crosshair arms and pushes each outward from the centre over hitMarkerDuration before hiding
 * them; ShowKillMarker shows a separate image for killMarkerDuration. Each kind has at most one
 * running coroutine, and a new call stops it and starts over.
 */
using UnityEngine;
using System.Collections;
using ChocDino.UIFX;
using Kamgam.UGUIParticles;

public class HitMarkerUI : MonoBehaviour
{
    [Header("UI Elements")]
    [Tooltip("The top part of the hit marker.")]
    [SerializeField] private RectTransform top;
    [Tooltip("The bottom part of the hit marker.")]
    [SerializeField] private RectTransform bott;
    [Tooltip("The left part of the hit marker.")]
    [SerializeField] private RectTransform left;
    [Tooltip("The right part of the hit marker.")]
    [SerializeField] private RectTransform right;

    [Tooltip("The sprite/image to show on a kill.")]
    [SerializeField] private GameObject killMarkerImage;

    [Header("Animation Settings")]
    [Tooltip("How long the hit marker stays visible in seconds.")]
    [SerializeField] private float hitMarkerDuration = 0.2f;
    [Tooltip("How long the kill marker stays visible in seconds.")]
    [SerializeField] private float killMarkerDuration = 1.0f;
    [Tooltip("The starting distance from the center for the hit marker parts.")]
    [SerializeField] private float spreadStart = 20f;
    [Tooltip("The ending distance from the center for the hit marker parts.")]
    [SerializeField] private float spreadEnd = 40f;

    private Coroutine activeHitMarkerCoroutine;
    private Coroutine activeKillMarkerCoroutine;

    public static HitMarkerUI Instance { get; private set; }

    #region Unity Callbacks
    private void Awake()
    {
        // A second copy destroys its whole GameObject, so the first one to wake stays as Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    private void Start()
    {
        // Arms and kill image start hidden; only the coroutines show them.
        SetHitMarkerActive(false);
        
        if (killMarkerImage != null)
        {
            killMarkerImage.gameObject.SetActive(false);
        }
    }
    #endregion

    #region Public Methods
    public void ShowHitMarker()
    {
        if (activeHitMarkerCoroutine != null)
        {
            // A hit during a running animation restarts it from spreadStart; the arms stay active
            // across the switch.
            StopCoroutine(activeHitMarkerCoroutine);
        }

        activeHitMarkerCoroutine = StartCoroutine(AnimateHitMarker());
    }

    public void ShowKillMarker()
    {
        if (killMarkerImage == null)
        {
            return;
        }

        if (activeKillMarkerCoroutine != null)
        {
            // Restarting the wait means the kill image stays up for a full killMarkerDuration
            // after the latest kill.
            StopCoroutine(activeKillMarkerCoroutine);
        }

        activeKillMarkerCoroutine = StartCoroutine(AnimateKillMarker());
    }
    #endregion

    #region Private Methods
    private IEnumerator AnimateHitMarker()
    {
        SetHitMarkerActive(true);

        float timer = 0f;

        // With a zero duration the loop never runs, so the arms are shown and hidden in the same
        // frame.
        while (timer < hitMarkerDuration)
        {
            float progress = timer / hitMarkerDuration;
            // Example with the defaults: at 0.1 s of a 0.2 s run progress is 0.5 and the arms sit
            // 30 units out; the last frame stays short of spreadEnd because the loop stops once
            // timer reaches the duration.
            float currentSpread = Mathf.Lerp(spreadStart, spreadEnd, progress);

            top.anchoredPosition = new Vector2(0, currentSpread);
            bott.anchoredPosition = new Vector2(0, -currentSpread);
            left.anchoredPosition = new Vector2(-currentSpread, 0);
            right.anchoredPosition = new Vector2(currentSpread, 0);

            timer += Time.deltaTime;
            yield return null;
        }

        SetHitMarkerActive(false);
    }

    private IEnumerator AnimateKillMarker()
    {
        killMarkerImage.gameObject.SetActive(true);
        yield return new WaitForSeconds(killMarkerDuration);
        killMarkerImage.gameObject.SetActive(false);
    }

    private void SetHitMarkerActive(bool isActive)
    {
        // If any arm is missing, none is toggled.
        if (top == null || bott == null || left == null || right == null)
        {
            return;
        }

        top.gameObject.SetActive(isActive);
        bott.gameObject.SetActive(isActive);
        left.gameObject.SetActive(isActive);
        right.gameObject.SetActive(isActive);
    }
    #endregion
}
