// Stand-in for LibNoise for Unity's Noise2D: a width by height map of a module's values,
// sampled over a rectangle of the plane y = 0.
namespace LibNoise.Unity
{
    public class Noise2D
    {
        readonly int width;
        readonly int height;
        readonly ModuleBase generator;
        readonly float[,] data;

        public Noise2D(int _width, int _height, ModuleBase _generator)
        {
            width = _width;
            height = _height;
            generator = _generator;
            data = new float[_width, _height];
        }

        /// <summary>Samples x from left to right across the width and z from top to bottom down the height.</summary>
        public void GeneratePlanar(double _left, double _right, double _top, double _bottom)
        {
            double xStep = (_right - _left) / width;
            double zStep = (_bottom - _top) / height;
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    data[x, y] = (float)generator.GetValue(_left + x * xStep, 0.0, _top + y * zStep);
                }
            }
        }

        /// <summary>The values, indexed [x, y], as generated (not normalized).</summary>
        public float[,] GetData()
        {
            return (float[,])data.Clone();
        }
    }
}
