using UnityEngine;

/// <summary>
/// Moves this object around its starting position by the mouse offset from screen centre.
/// </summary>
public class MouseParallax : MonoBehaviour
{
    [Header("Settings")]
    [Tooltip("How much the background moves. Start with 15 or 20.")]
    public float movementAmount = 20f;

    [Tooltip("How fast the background catches up to the mouse. Higher = Snappier, Lower = Smoother.")]
    public float smoothness = 5f;

    [Tooltip("If true, background moves opposite to mouse (Window effect). If false, it follows mouse.")]
    public bool invertDirection = true;

    private Vector3 _startPosition;

    void Start()
    {
        // 1. Remember exactly where the background is currently sitting. 
        // We don't care where your Canvas Camera is, just where the UI is.
        _startPosition = transform.position;
    }

    void Update()
    {
        // 2. Get Mouse Position (0 to 1 format)
        // (0,0) is bottom-left. (1,1) is top-right. (0.5, 0.5) is center.
        float mouseX = Input.mousePosition.x / Screen.width;
        float mouseY = Input.mousePosition.y / Screen.height;

        // 3. Center the numbers (-0.5 to 0.5)
        // Now (0,0) is the exact center of the screen.
        mouseX -= 0.5f;
        // After centring, the mouse at the right edge gives 0.5, so offsetX is 0.5 * 20 = 10
        // units, or -10 when inverted.
        float mouseY_Centered = mouseY - 0.5f;

        // 4. Calculate the Offset
        float offsetX = mouseX * movementAmount;
        float offsetY = mouseY_Centered * movementAmount;

        // 5. Apply Invert Logic
        if (invertDirection)
        {
            offsetX = -offsetX; // If mouse goes Right, background goes Left
            offsetY = -offsetY; // If mouse goes Up, background goes Down
        }

        // 6. Calculate Final Position
        Vector3 targetPosition = new Vector3(
            _startPosition.x + offsetX,
            _startPosition.y + offsetY,
            _startPosition.z
        );

        // 7. Apply Movement with smoothing
        transform.position = Vector3.Lerp(transform.position, targetPosition, Time.deltaTime * smoothness);
    }
}
