/*
 * On the owning client only, points the scene's PlayerCam virtual camera at the player and makes a
 * cube the single source of an aim constraint. Each LateUpdate then keeps that cube at the screen
 * center, a fixed depth in front of the main camera, so the rig aims wherever the view points.
 */
using Cinemachine;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Animations.Rigging;

public class CameraManagement : MonoBehaviourPunCallbacks
{
    private Camera mainCamera;
    public Transform cube;
    public GameObject Player;
    public float depthFromCamera = 5f;
    public float moveSpeed = 5f;

    [Header("Camera Settings")]
    private GameObject CamObject;
    private CinemachineVirtualCamera cam;

    [SerializeField]
    private GameObject LoockAt;

    private bool isLocalPlayer;

    public MultiAimConstraint aimConstraint;

    private void Start()
    {
        PhotonView view = Player.GetComponent<PhotonView>();
        // Remote copies return before isLocalPlayer is set, so their LateUpdate does nothing.
        if (!view.IsMine)
        {
            return;
        }

        isLocalPlayer = true;
        mainCamera = Camera.main;
        CamObject = GameObject.Find("PlayerCam");
        
        if(CamObject != null)
        {
            cam = CamObject.GetComponent<CinemachineVirtualCamera>();
            if (cam != null)
            {
                cam.Follow = LoockAt.transform;
                cam.LookAt = Player.transform;
            }
        }

        if (aimConstraint != null && cube != null)
        {
            var sources = new WeightedTransformArray(1);
            sources[0] = new WeightedTransform(cube, 1f);
            // A single source with weight 1 makes the constraint aim fully at the cube.
            aimConstraint.data.sourceObjects = sources;
            // Sources changed at runtime are bound only when the rig is rebuilt.
            RigBuilder rigBuilder = aimConstraint.GetComponentInParent<RigBuilder>();
            if (rigBuilder != null) rigBuilder.Build();
        }
        
        SetCubeInitialPosition();
    }

    void LateUpdate()
    {
        if (!isLocalPlayer || mainCamera == null || cube == null)
        {
            return;
        }

        // The z of a ScreenToWorldPoint input is the distance from the camera, so with the default
        // of 5 the cube sits 5 units ahead along the center of the view.
        Vector3 screenCenter = new Vector3(Screen.width / 2f, Screen.height / 2f, depthFromCamera);
        cube.position = mainCamera.ScreenToWorldPoint(screenCenter);
    }

    private void SetCubeInitialPosition()
    {
        if (mainCamera == null || cube == null)
        {
            return;
        }
        
        Vector3 screenCenter = new Vector3(Screen.width / 2f, Screen.height / 2f, depthFromCamera);
        cube.position = mainCamera.ScreenToWorldPoint(screenCenter);
    }
}
