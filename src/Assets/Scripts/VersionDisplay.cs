using UnityEngine;
using UnityEngine.UI;

public class VersionDisplay : MonoBehaviour
{
    public Text label;

    // Use this for initialization
    void Start()
    {
        label.text = CurrentBundleVersion.version;
    }

    // Update is called once per frame
    void Update()
    {
    }
}
