// Stand-in for the later LibNoise package, which names the same modules in the namespaces
// LibNoise.Generator and LibNoise.Operator (TerrainGenerator imports them and calls nothing).
namespace LibNoise.Generator
{
    public class Perlin : Unity.Generator.Perlin
    {
        public Perlin(double _frequency, double _lacunarity, double _persistence, int _octaves, int _seed, Unity.QualityMode _quality)
            : base(_frequency, _lacunarity, _persistence, _octaves, _seed, _quality) { }
    }
}

namespace LibNoise.Operator
{
    public class Add : Unity.Operator.Add
    {
        public Add(Unity.ModuleBase _left, Unity.ModuleBase _right) : base(_left, _right) { }
    }
}
