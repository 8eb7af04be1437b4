// Stand-in for the absent vendor framework: geometric tolerances.
namespace AstraSW.Math.Geometry
{
    public class Tolerances<T>
    {
        public static Tolerances<T> Default { get; set; } = CreateDefault();

        private static Tolerances<T> CreateDefault()
        {
            var result = new Tolerances<T>();
            if (typeof(T) == typeof(double))
            {
                result.Distance = (T)(object)1e-6;
                result.DistanceRounding = (T)(object)1e-3;
                result.Angle = (T)(object)1e-6;
            }
            return result;
        }

        public T Distance { get; set; }
        public T DistanceRounding { get; set; }
        public T Angle { get; set; }
    }
}
