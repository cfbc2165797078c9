/*
 * In LateUpdate, after other updates, copies the camera's rotation so this object faces the same
 * way.
 */
using UnityEngine;

public class VictorySceneManager : MonoBehaviour
{
    public Camera mainCamera; 

    void LateUpdate()
    {
        if (mainCamera != null)
        {
            transform.rotation = mainCamera.transform.rotation;
        }
    }
}
