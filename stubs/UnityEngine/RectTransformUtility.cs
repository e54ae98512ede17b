// Stand-in for Unity's RectTransformUtility: where a world point shows on the screen.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera _camera, Vector3 _worldPoint)
        {
            if (_camera == null)
            {
                return new Vector2(_worldPoint.x, _worldPoint.y);
            }
            Vector3 screen = _camera.WorldToScreenPoint(_worldPoint);
            return new Vector2(screen.x, screen.y);
        }
    }
}
