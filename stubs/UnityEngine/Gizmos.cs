// Stand-in for Unity's Gizmos: editor-only drawing; there is no editor view, so nothing is drawn.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color = Color.white;

        public static void DrawCube(Vector3 _center, Vector3 _size) { }
    }
}
