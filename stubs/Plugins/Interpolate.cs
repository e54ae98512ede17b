// Stand-in for the Interpolate script of the Unify community wiki: Catmull-Rom splines
// through a list of points.
using System.Collections.Generic;
using UnityEngine;

public static class Interpolate
{
    /// <summary>The first node, then for each segment `_slices` + 1 points ending on its end node.</summary>
    public static IEnumerable<Vector3> NewCatmullRom(Vector3[] _nodes, int _slices, bool _loop)
    {
        if (_nodes.Length < 2)
        {
            yield break;
        }
        yield return _nodes[0];
        int last = _nodes.Length - 1;
        for (int current = 0; _loop || current < last; current++)
        {
            if (_loop && current > last)
            {
                current = 0;
            }
            int previous = current == 0 ? (_loop ? last : current) : current - 1;
            int end = current == last ? (_loop ? 0 : current) : current + 1;
            int next = end == last ? (_loop ? 0 : end) : end + 1;
            int stepCount = _slices + 1;
            for (int step = 1; step <= stepCount; step++)
            {
                yield return CatmullRom(_nodes[previous], _nodes[current], _nodes[end], _nodes[next], step / (float)stepCount);
            }
        }
    }

    static Vector3 CatmullRom(Vector3 _previous, Vector3 _start, Vector3 _end, Vector3 _next, float _t)
    {
        float t2 = _t * _t;
        float t3 = t2 * _t;
        return _previous * (-0.5f * t3 + t2 - 0.5f * _t)
            + _start * (1.5f * t3 - 2.5f * t2 + 1.0f)
            + _end * (-1.5f * t3 + 2.0f * t2 + 0.5f * _t)
            + _next * (0.5f * t3 - 0.5f * t2);
    }
}
