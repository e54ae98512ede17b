// Stand-in for LibNoise for Unity's Perlin generator: octaves of gradient noise, each at
// lacunarity times the frequency and persistence times the weight of the one before.
namespace LibNoise.Unity.Generator
{
    public class Perlin : ModuleBase
    {
        readonly double frequency;
        readonly double lacunarity;
        readonly double persistence;
        readonly int octaves;
        readonly int seed;
        readonly QualityMode quality;

        public Perlin(double _frequency, double _lacunarity, double _persistence, int _octaves, int _seed, QualityMode _quality)
        {
            frequency = _frequency;
            lacunarity = _lacunarity;
            persistence = _persistence;
            octaves = _octaves;
            seed = _seed;
            quality = _quality;
        }

        public override double GetValue(double _x, double _y, double _z)
        {
            double value = 0.0;
            double weight = 1.0;
            _x *= frequency;
            _y *= frequency;
            _z *= frequency;
            for (int i = 0; i < octaves; i++)
            {
                value += GradientCoherentNoise(_x, _y, _z, unchecked(seed + i), quality) * weight;
                _x *= lacunarity;
                _y *= lacunarity;
                _z *= lacunarity;
                weight *= persistence;
            }
            return value;
        }
    }
}
