using System.Collections;
using UnityEngine;

/// <summary>
/// Sits on a pooled hit-effect prefab. The pool hands out inactive copies, so the effect turns
/// itself off when its time is up.
/// </summary>
public class HitEffect : MonoBehaviour
{
    [Tooltip("Seconds the effect stays visible")]
    [SerializeField] private float lifetime = 1f;

    /// <summary>
    /// Places the effect at the hit, facing out along the surface normal, and starts its lifetime
    /// again. The callers activate the object first.
    /// </summary>
    public void SetHitData(Vector3 position, Vector3 normal)
    {
        transform.position = position;
        transform.rotation = Quaternion.LookRotation(normal);

        StopAllCoroutines();
        StartCoroutine(DeactivateAfterLifetime());
    }

    private IEnumerator DeactivateAfterLifetime()
    {
        yield return new WaitForSeconds(lifetime);
        gameObject.SetActive(false);
    }
}
