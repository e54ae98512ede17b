// Stand-in for LibNoise for Unity's Add operator: the sum of two noise modules.
namespace LibNoise.Unity.Operator
{
    public class Add : ModuleBase
    {
        readonly ModuleBase left;
        readonly ModuleBase right;

        public Add(ModuleBase _left, ModuleBase _right)
        {
            left = _left;
            right = _right;
        }

        public override double GetValue(double _x, double _y, double _z)
        {
            return left.GetValue(_x, _y, _z) + right.GetValue(_x, _y, _z);
        }
    }
}
