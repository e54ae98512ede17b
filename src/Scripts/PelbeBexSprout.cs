using UnityEngine;

public class PelbeBexSprout : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        SeedAnalytics.GetInstance().StartSession();
    }

    /// <summary>
    /// Focus gained starts a session and focus lost stops it; Start opens the first one.
    /// </summary>
    private void OnApplicationFocus(bool _focusStatus)
    {
        if (_focusStatus)
        {
            SeedAnalytics.GetInstance().StartSession();
        }
        else
        {
            SeedAnalytics.GetInstance().StopSession();
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
