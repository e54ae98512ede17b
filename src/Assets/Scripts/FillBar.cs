/*
 * Drives an Image fill from a float. Callers either push values through SetFill or register a
 * GetFillValue getter that Update polls every frame; lastWidth caches the last applied value so
 * fillAmount is written only on change.
 */
using UnityEngine;
using UnityEngine.UI;

public class FillBar : MonoBehaviour
{
    // OVERLAY DISPLAYS ========================================================================================
    public Image fill;

    // MISC DATA ===============================================================================================
    private float lastWidth;
    private GetFillValue getFillValue;



    /// <summary>
    /// Use this for initialization
    /// </summary>
    void Start()
    {
        // Starting at 1.0 means a first SetFill(1.0) writes nothing, and the fill keeps its scene
        // value.
        lastWidth = 1.0f;
    }



    /// <summary>
    /// Update is called once per frame
    /// </summary>
    void Update()
    {
        if (getFillValue != null)
        {
            SetFill(getFillValue());
        }    
    }



	// METHODS =================================================================================================
    public void SetGetFillValueMethod(GetFillValue _getter)
    {
        getFillValue = _getter;
    }
    
    public void SetFill(float _percent)
    {
        // Exact comparison: 0.5 followed by 0.5 skips the second write.
        if (_percent != lastWidth)
        {
            fill.fillAmount = _percent;
            lastWidth = _percent;
        }
    }
}
