/*
 * Plays a hit effect by firing the Animator's "Hit" trigger and then, half a second later,
 * clearing it if the Animator has not yet consumed it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BloodSplatterUI : MonoBehaviour
{
    // Reference to the running fade coroutine
    private Coroutine activeFadeCoroutine;

    private Animator Animator;

    void Awake()
    {
        Animator = GetComponent<Animator>();
    }

    public void ShowSplatter()
    {

        activeFadeCoroutine = StartCoroutine(FadeEffect());
    }


    private IEnumerator FadeEffect()
    {
        Animator.SetTrigger("Hit");
        yield return new WaitForSeconds(0.5f);
        Animator.ResetTrigger("Hit");
    }
}
