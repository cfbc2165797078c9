/*
 * Eases a Cinemachine camera between a normal view and a zoomed-in view while the zoom key is
 * held. Awake finds the camera and stores its normal distance and field of view in statics shared
 * by every instance. Update then moves distance and field of view a fraction of the way toward the
 * zoomed or normal values each frame, only for the locally owned PhotonView.
 */
using UnityEngine;
using Cinemachine;
using Photon.Pun;

public class PlayerCameraController : MonoBehaviour
{
    // --- INSPECTOR VARIABLES ---
    [Header("Camera Control")]
    [Tooltip("The Cinemachine Virtual Camera to control.")]
    [SerializeField] private CinemachineVirtualCamera virtualCamera;

    [Header("Zoom-In Settings")]
    [Tooltip("The camera distance when fully zoomed in.")]
    [SerializeField] private float zoomedDistance = 2f;
    [Tooltip("The camera Field of View when fully zoomed in.")]
    [SerializeField] private float zoomedFOV = 35f;
    [Header("Zoom Speed")]
    [SerializeField] private float zoomSpeed = 8f;

    // --- PRIVATE VARIABLES ---
    private Cinemachine3rdPersonFollow thirdPersonFollow;
    // Shared by every hero: a respawned hero must not take the dying hero's zoom as its normal.
    private static CinemachineVirtualCamera normalsCamera;
    private static float defaultDistance;
    private static float normalFOV;
    private PhotonView photonView;

    void Awake()
    {
        if (virtualCamera == null)
        {
            virtualCamera = FindObjectOfType<CinemachineVirtualCamera>();
        }

        if (virtualCamera == null)
        {
            Debug.LogError("No CinemachineVirtualCamera could be found in the scene!", this);
            return;
        }

        thirdPersonFollow = virtualCamera.GetCinemachineComponent<Cinemachine3rdPersonFollow>();
        // A later hero on the same camera stops here and keeps the normals already read; a
        // different camera replaces them.
        if (virtualCamera == normalsCamera) return;
        normalsCamera = virtualCamera;
        if (thirdPersonFollow != null)
        {
            // Normal values are read once per camera, before any zoom, so releasing the key eases
            // back to them.
            defaultDistance = thirdPersonFollow.CameraDistance;
        }

        normalFOV = virtualCamera.m_Lens.FieldOfView;
    }
    void Start()
    {
        photonView = GetComponent<PhotonView>();
    }
    void Update()
    {
        
        ZoomIn();
    }

    private void ZoomIn()
    {
        // Remote copies of a hero, and an object without a PhotonView, leave the shared camera
        // alone.
        if (photonView == null || !photonView.IsMine)
        {
            return;
        }

        if (virtualCamera == null)
        {
            return;
        }

        bool isZoomed = Input.GetKey(MenuSetting.zoomKey);

        float targetDistance = isZoomed ? zoomedDistance : defaultDistance;
        float targetFOV = isZoomed ? zoomedFOV : normalFOV;

        if (thirdPersonFollow != null)
        {
            // At 60 fps with zoomSpeed 8, each frame closes about 13% of the remaining gap; frames
            // longer than 0.125 s make the factor reach 1, so the value jumps straight to the
            // target.
            thirdPersonFollow.CameraDistance = Mathf.Lerp(thirdPersonFollow.CameraDistance, targetDistance, Time.deltaTime * zoomSpeed);
        }

        // The lens is edited as a local and assigned back to m_Lens so the new field of view
        // applies.
        LensSettings lens = virtualCamera.m_Lens;
        lens.FieldOfView = Mathf.Lerp(lens.FieldOfView, targetFOV, Time.deltaTime * zoomSpeed);
        virtualCamera.m_Lens = lens;
    }
}
