// Stand-in for Unity's AnimationCurve: an inspector field type; the game declares one and reads nothing from it.
namespace UnityEngine
{
    [System.Serializable]
    public class AnimationCurve { }
}
