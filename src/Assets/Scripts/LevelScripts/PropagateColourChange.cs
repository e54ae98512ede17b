/*
 * Each frame, when this object's sprite colour differs from the last recorded one, copies it to
 * every renderer in targets and records it as the new baseline.
 */
using UnityEngine;

public class PropagateColourChange : MonoBehaviour
{
    public SpriteRenderer[] targets = null;

    Color startColour;
    SpriteRenderer myRenderer = null;

    void Start()
    {
        myRenderer = GetComponent<SpriteRenderer>();
        startColour = myRenderer.color;
    }

    void Update()
    {
        if (myRenderer.color != startColour)
        {
            for (int i = 0; i < targets.Length; i++)
            {
                targets[i].color = myRenderer.color;
            }

            startColour = myRenderer.color;
        }
    }
}
