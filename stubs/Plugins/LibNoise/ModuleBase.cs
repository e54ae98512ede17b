// Stand-in for the LibNoise for Unity library (namespace LibNoise.Unity): the base of the
// noise modules and the gradient coherent noise that the generators sum.
using System;

namespace LibNoise.Unity
{
    public enum QualityMode
    {
        Low,
        Medium,
        High
    }

    public abstract class ModuleBase
    {
        public abstract double GetValue(double _x, double _y, double _z);

        // The twelve edge directions of a cube, the gradients of improved Perlin noise.
        static readonly int[,] gradients =
        {
            { 1, 1, 0 }, { -1, 1, 0 }, { 1, -1, 0 }, { -1, -1, 0 },
            { 1, 0, 1 }, { -1, 0, 1 }, { 1, 0, -1 }, { -1, 0, -1 },
            { 0, 1, 1 }, { 0, -1, 1 }, { 0, 1, -1 }, { 0, -1, -1 }
        };

        /// <summary>Gradient noise at a point, about -1 to 1, the same for the same point and seed.</summary>
        internal static double GradientCoherentNoise(double _x, double _y, double _z, int _seed, QualityMode _quality)
        {
            int x0 = (int)Math.Floor(_x);
            int y0 = (int)Math.Floor(_y);
            int z0 = (int)Math.Floor(_z);
            double xs = Curve(_x - x0, _quality);
            double ys = Curve(_y - y0, _quality);
            double zs = Curve(_z - z0, _quality);
            double[] corners = new double[8];
            for (int i = 0; i < 8; i++)
            {
                int ix = x0 + (i & 1);
                int iy = y0 + ((i >> 1) & 1);
                int iz = z0 + ((i >> 2) & 1);
                corners[i] = Gradient(ix, iy, iz, _seed, _x - ix, _y - iy, _z - iz);
            }
            double y00 = Lerp(Lerp(corners[0], corners[1], xs), Lerp(corners[2], corners[3], xs), ys);
            double y01 = Lerp(Lerp(corners[4], corners[5], xs), Lerp(corners[6], corners[7], xs), ys);
            return Lerp(y00, y01, zs);
        }

        /// <summary>
        /// In this stub, each corner's gradient is one of twelve cube-edge directions chosen by an
        /// integer hash, whereas LibNoise reads it from a table of random vectors.
        /// </summary>
        static double Gradient(int _ix, int _iy, int _iz, int _seed, double _dx, double _dy, double _dz)
        {
            unchecked
            {
                int hash = 1619 * _ix + 31337 * _iy + 6971 * _iz + 1013 * _seed;
                hash ^= hash >> 8;
                hash = (hash * hash * 60493 + hash) ^ (hash >> 13);
                int g = (int)((uint)hash % 12);
                return gradients[g, 0] * _dx + gradients[g, 1] * _dy + gradients[g, 2] * _dz;
            }
        }

        static double Curve(double _t, QualityMode _quality)
        {
            switch (_quality)
            {
                case QualityMode.Low:
                    return _t;
                case QualityMode.Medium:
                    return _t * _t * (3 - 2 * _t);
                default:
                    return _t * _t * _t * (_t * (_t * 6 - 15) + 10);
            }
        }

        static double Lerp(double _a, double _b, double _t)
        {
            return _a + (_b - _a) * _t;
        }
    }
}
