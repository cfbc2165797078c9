/*
 * Widens a four-part crosshair with the local player's horizontal speed and switches between the
 * regular crosshair and a beam crosshair. Each Update it fetches the player's CharacterController,
 * PlayerThrowing and AttackManager once the local player exists. It then eases the top, bottom,
 * left and right pieces toward the center, offset by margin plus spread. Both graphics are hidden
 * while throwing, and the beam image shows only for beam weapons.
 */
using UnityEngine;
using UnityEngine.UI;

public class Crosshair : MonoBehaviour
{
    [Header("Player Movement References")]
    public float maxPlayerSpeed = 7f;
    public float spreadMultiplier = 8f;

    [Header("Crosshair Settings")]
    [Range(0, 100)]
    public float value = 0;
    public float speed;
    public float margin;
    public GameObject[] crosshair;

    [Header("UI Elements")]
    public RectTransform top;
    public RectTransform bott;
    public RectTransform left;
    public RectTransform right;
    public RectTransform center;
    public GameObject centerPoint;

    private CharacterController playerController;
    private PlayerThrowing playerThrowing;
    [SerializeField]
    private Image crosshairBeam;
    private AttackManager attackManager;
    
    [SerializeField]
    private GameObject GunDown;
    // Update is called once per frame
    void Update()
    {
        // Retried each frame until the local player spawns; the other two references are only
        // fetched together with this one.
        if (playerController == null)
        {
            if(P_Movement.LocalPlayerInstance != null)
            {
                playerController = P_Movement.LocalPlayerInstance.GetComponent<CharacterController>();
                playerThrowing = P_Movement.LocalPlayerInstance.GetComponent<PlayerThrowing>();
                attackManager = P_Movement.LocalPlayerInstance.GetComponent<AttackManager>();
            }
        }

        if (playerController != null)
        {
            Vector3 horizontalVelocity = playerController.velocity;
            horizontalVelocity.y = 0;
            
            float currentSpeed = horizontalVelocity.magnitude;
            // Speed is measured flat and clamped: with a max of 7 and a multiplier of 8, moving at
            // 3.5 gives 0.5 and a spread of 4, and any speed at or above 7 caps the spread at 8.
            float normalizedSpeed = Mathf.Clamp01(currentSpeed / maxPlayerSpeed);
            value = normalizedSpeed * spreadMultiplier;
        }
        else
        {
            value = 0f;
        }

        // Lerping from the current position by speed times deltaTime eases each piece toward its
        // target instead of snapping it there; a speed of 0 freezes the pieces.
        float targetTopY = Mathf.Lerp(top.position.y, center.position.y + margin + value, speed * Time.deltaTime);
        float targetBottomY = Mathf.Lerp(bott.position.y, center.position.y - margin - value, speed * Time.deltaTime);
        float targetLeftX = Mathf.Lerp(left.position.x, center.position.x - margin - value, speed * Time.deltaTime);
        float targetRightX = Mathf.Lerp(right.position.x, center.position.x + margin + value, speed * Time.deltaTime);

        top.position = new Vector3(top.position.x, targetTopY);
        bott.position = new Vector3(bott.position.x, targetBottomY);
        left.position = new Vector3(targetLeftX, left.position.y);
        right.position = new Vector3(targetRightX, right.position.y);

        bool isThrowing = false;
        if (playerThrowing != null)
        {
            isThrowing = playerThrowing.IsCurrentlyThrowing;
        }

        bool isBeamWeapon = false;
        if (attackManager != null)
        {
            isBeamWeapon = attackManager.IsBeamWeapon;            
        }

        if (crosshair != null)
        {
            bool targetCrosshairsActive = !isThrowing && !isBeamWeapon;
            
            // Only the first element's state is checked, so the loop runs only when that element
            // differs from the target.
            if (crosshair.Length > 0 && crosshair[0] != null && crosshair[0].activeSelf != targetCrosshairsActive)
            {
                foreach (GameObject crosshairElement in crosshair)
                {
                    if (crosshairElement != null)
                    {
                        crosshairElement.SetActive(targetCrosshairsActive);
                    }
                }
            }
        }

        if (crosshairBeam != null)
        {
            bool targetBeamActive = !isThrowing && isBeamWeapon;
            
            if (crosshairBeam.gameObject.activeSelf != targetBeamActive)
            {
                crosshairBeam.gameObject.SetActive(targetBeamActive);
            }
        }
    }
}
