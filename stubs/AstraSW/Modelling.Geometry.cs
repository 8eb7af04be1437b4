// Stand-in for the absent vendor framework: the modelling geometry base (transformation as an editable property) and the working-plane geometry interface.
using System.Collections.Generic;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;

namespace AstraSW.Modelling.Geometry
{
    public interface IGeometry<V> : AstraSW.Math.LinearAlgebra.Geometry.IGeometry<V> where V : struct, IVector<V, double>
    {
    }

    public interface IWorkingPlaneGeometry<V> : AstraSW.Math.LinearAlgebra.Geometry.IGeometry<V>, IHaveAvailableProperties where V : struct, IVector<V, double>
    {
        V Position { get; }
        V Normal { get; }
    }

    // T names the kind of shape; each kind has its own TransformationProperty (and so its own metadata).
    public abstract class GeometryWithTransformation<T, V> : AstraSW.Math.LinearAlgebra.Geometry.GeometryWithTransformation<V>, IGeometry<V>, IHaveAvailableProperties
        where T : AstraSW.Math.LinearAlgebra.Geometry.IGeometry<V>
        where V : struct, IVector<V, double>
    {
        public static readonly IProperty TransformationProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<GeometryWithTransformation<T, V>>("Transformation");

        public virtual IEnumerable<IProperty> AvailableProperties
        {
            get { yield return TransformationProperty; }
        }
    }
}
