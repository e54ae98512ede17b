// Stand-in for LibNoise for Unity's RiggedMultifractal generator: octaves of folded gradient
// noise, each weighted by the octave before, giving ridges.
using System;

namespace LibNoise.Unity.Generator
{
    /// <summary>
    /// GetValue scales the point by frequency, then for each octave adds the squared, weighted
    /// ridge signal divided by that octave's frequency multiple, and maps the sum through value *
    /// 1.25 - 1.
    /// </summary>
    public class RiggedMultifractal : ModuleBase
    {
        readonly double frequency;
        readonly double lacunarity;
        readonly int octaves;
        readonly int seed;
        readonly QualityMode quality;

        public RiggedMultifractal(double _frequency, double _lacunarity, int _octaves, int _seed, QualityMode _quality)
        {
            frequency = _frequency;
            lacunarity = _lacunarity;
            octaves = _octaves;
            seed = _seed;
            quality = _quality;
        }

        public override double GetValue(double _x, double _y, double _z)
        {
            const double offset = 1.0;
            const double gain = 2.0;
            double value = 0.0;
            double weight = 1.0;
            double octaveFrequency = 1.0;
            _x *= frequency;
            _y *= frequency;
            _z *= frequency;
            for (int i = 0; i < octaves; i++)
            {
                double signal = offset - Math.Abs(GradientCoherentNoise(_x, _y, _z, unchecked(seed + i), quality));
                signal *= signal * weight;
                weight = Math.Clamp(signal * gain, 0.0, 1.0);
                value += signal / octaveFrequency;
                _x *= lacunarity;
                _y *= lacunarity;
                _z *= lacunarity;
                octaveFrequency *= lacunarity;
            }
            return value * 1.25 - 1.0;
        }
    }
}
