using UnityEngine;

/// <summary>
/// Turns this object to face the main camera every frame.
/// </summary>
public class canvas : MonoBehaviour
{
    // Start is called before the first frame update
private Camera mainCamera;
    void Start()
    {
       // Camera.main is read once, so a camera replaced later is not followed.
       mainCamera = Camera.main; 
    }

    // Update is called once per frame
    void Update()
    {
        // The forward axis points away from the camera, so the canvas's readable side faces it.
        transform.rotation = Quaternion.LookRotation(transform.position - mainCamera.transform.position);
    }
}
