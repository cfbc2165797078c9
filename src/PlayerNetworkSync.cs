/*
 * Smooths a networked player's movement on remote clients. The owner sends position, rotation and
 * CharacterController velocity on each serialization, and receivers queue the positions in a short
 * buffer. On non-owners, Update takes one buffered position per frame, pushes it ahead by the
 * received velocity and eases toward it, snapping when far off. Owners only write the stream and
 * skip Update's work.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class PlayerNetworkSync : MonoBehaviour, IPunObservable
{
    private PhotonView photonView;
    private CharacterController controller;

    [Header("Network Settings")]
    [SerializeField] private float positionLerpSpeed = 20f;
    [SerializeField] private float rotationLerpSpeed = 10f;
    [SerializeField] private float positionThreshold = 0.1f;
    [SerializeField] private float rotationThreshold = 5f;
    [SerializeField] private float extrapolationTime = 0.05f;
    [SerializeField] private float snapDistance = 5f;
    [SerializeField] private int bufferSize = 5;
    
    private Queue<Vector3> positionBuffer = new Queue<Vector3>();

    private Vector3 targetPosition;
    private Quaternion targetRotation;
    private Vector3 networkVelocity;
    private float lastSerializeTime;

    void Awake()
    {
        photonView = GetComponent<PhotonView>();
        controller = GetComponent<CharacterController>();
        if (controller != null)
        {
            // Only enable collider for local player
            controller.enabled = photonView.IsMine;
        }

        targetPosition = transform.position;
        targetRotation = transform.rotation;
    }

    void Update()
    {
        if (!photonView.IsMine)
        {
            // Process buffered positions
            if (positionBuffer.Count > 0)
            {
                // Only one buffered position is used per frame, so when several packets pile up
                // the target steps through them in order, and the oldest are dropped past
                // bufferSize.
                targetPosition = positionBuffer.Dequeue();
            }

            // Extrapolate
            Vector3 extrapolatedPosition = targetPosition + (networkVelocity * extrapolationTime);
            
            // Adaptive smoothing based on distance
            float distanceToTarget = Vector3.Distance(transform.position, extrapolatedPosition);
            // Mathf.Lerp clamps the ratio to 0 to 1, so the speed ranges from positionLerpSpeed to
            // twice that; at 2.5 units off with the defaults it is 30.
            float adaptiveLerpSpeed = Mathf.Lerp(positionLerpSpeed, positionLerpSpeed * 2, distanceToTarget / snapDistance);
            
            transform.position = Vector3.Lerp(transform.position, extrapolatedPosition, Time.deltaTime * adaptiveLerpSpeed);
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.deltaTime * rotationLerpSpeed);

            // Snap if too far
            if (distanceToTarget > snapDistance)
            {
                transform.position = targetPosition;
                transform.rotation = targetRotation;
            }
        }
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            stream.SendNext(transform.position);
            stream.SendNext(transform.rotation);
            // Readers take the three values in this exact order; an object without a
            // CharacterController sends zero velocity, so its copies don't extrapolate.
            stream.SendNext(controller != null ? controller.velocity : Vector3.zero);
        }
        else
        {
            Vector3 receivedPosition = (Vector3)stream.ReceiveNext();
            Quaternion receivedRotation = (Quaternion)stream.ReceiveNext();
            networkVelocity = (Vector3)stream.ReceiveNext();

            positionBuffer.Enqueue(receivedPosition);
            while (positionBuffer.Count > bufferSize)
            {
                positionBuffer.Dequeue();
            }
            
            targetRotation = receivedRotation;
        }
    }
}
