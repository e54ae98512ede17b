/*
 * Moves the renderer material's alpha toward a target a little each frame; FadeIn and FadeOut only
 * change the target, and while the object is locked they change nothing.
 */
using UnityEngine;

/// <summary>
/// Fades its object's renderer in and out; while locked it keeps the look it has.
/// </summary>
public class ObjectFadeController : MonoBehaviour
{
    public float fadeDuration = 0.5f;
    public float shownAlpha = 1f;

    // MISC DATA ===============================================================================================
    private Renderer myRenderer;
    private float targetAlpha;
    private bool isLocked;



    void Awake()
    {
        myRenderer = GetComponent<Renderer>();
        // Starting at the current alpha means nothing fades until FadeIn or FadeOut is called.
        targetAlpha = myRenderer.material.color.a;
    }

    void Update()
    {
        Color colour = myRenderer.material.color;

        if (colour.a != targetAlpha)
        {
            // The step is sized so that a full fade takes fadeDuration: with shownAlpha 1, a
            // duration of 0.5 and a 0.02-second frame, alpha moves 0.04 per frame; a duration of
            // zero or less jumps to the target at once.
            float step = (fadeDuration > 0f) ? (shownAlpha * Time.deltaTime / fadeDuration) : shownAlpha;
            colour.a = Mathf.MoveTowards(colour.a, targetAlpha, step);
            myRenderer.material.color = colour;
        }
    }



    // MISC METHODS ============================================================================================
    public void FadeIn()
    {
        if (!isLocked)
        {
            targetAlpha = shownAlpha;
        }
    }

    public void FadeOut()
    {
        if (!isLocked)
        {
            targetAlpha = 0f;
        }
    }

    /// <summary>
    /// Locking does not stop a fade already under way, because Update does not check the lock.
    /// </summary>
    public void SetIsLocked(bool _isLocked)
    {
        isLocked = _isLocked;
    }
}
