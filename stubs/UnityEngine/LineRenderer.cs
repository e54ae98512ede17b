// Stand-in for Unity's LineRenderer: keeps the line's points.
namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, Mathf.Max(0, value)); }
        }

        public void SetVertexCount(int _count)
        {
            positionCount = _count;
        }

        public void SetPosition(int _index, Vector3 _position)
        {
            positions[_index] = _position;
        }

        /// <summary>Sets as many points as the line has and the array holds, as Unity does.</summary>
        public void SetPositions(Vector3[] _positions)
        {
            System.Array.Copy(_positions, positions, Mathf.Min(_positions.Length, positions.Length));
        }
    }
}
