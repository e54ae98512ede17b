// Stand-in for Unity's Camera: the main camera by tag, and real orthographic or perspective
// projection between world points, screen points and rays.
namespace UnityEngine
{
    /// <summary>
    /// Both projections use the whole screen, with no viewport rect or clip planes; the half height
    /// of the view is orthographicSize, or depth × tan(fieldOfView / 2) in perspective.
    /// </summary>
    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.AllObjects())
                {
                    if (go.tag == "MainCamera" && go.activeInHierarchy)
                    {
                        Camera camera = go.GetComponent<Camera>();
                        if (camera != null)
                        {
                            return camera;
                        }
                    }
                }
                return null;
            }
        }

        public float aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        float HalfHeightAt(float _depth)
        {
            return orthographic ? orthographicSize : _depth * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 WorldToScreenPoint(Vector3 _position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (_position - transform.position);
            float halfHeight = HalfHeightAt(local.z);
            if (halfHeight == 0f)
            {
                return new Vector3(Screen.width / 2f, Screen.height / 2f, local.z);
            }
            float x = (local.x / (halfHeight * aspect) + 1f) * 0.5f * Screen.width;
            float y = (local.y / halfHeight + 1f) * 0.5f * Screen.height;
            return new Vector3(x, y, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 _position)
        {
            float halfHeight = HalfHeightAt(_position.z);
            float lx = (_position.x / Screen.width * 2f - 1f) * halfHeight * aspect;
            float ly = (_position.y / Screen.height * 2f - 1f) * halfHeight;
            return transform.position + transform.rotation * new Vector3(lx, ly, _position.z);
        }

        public Ray ScreenPointToRay(Vector3 _position)
        {
            // Rays start on the camera's own plane or at its position, where Unity starts them on
            // the near clip plane.
            if (orthographic)
            {
                Vector3 origin = ScreenToWorldPoint(new Vector3(_position.x, _position.y, 0f));
                return new Ray(origin, transform.forward);
            }
            Vector3 far = ScreenToWorldPoint(new Vector3(_position.x, _position.y, 1f));
            return new Ray(transform.position, far - transform.position);
        }
    }
}
