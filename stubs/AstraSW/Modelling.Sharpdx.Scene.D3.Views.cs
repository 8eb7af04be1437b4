// Stand-in for the absent vendor framework: the 3D isoline view of a node group (keeps iso values and inputs; builds no geometry).
using System;
using System.Collections.Generic;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Math.LinearAlgebra.Geometry.D3;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.Sharpdx.Scene.Views;

namespace AstraSW.Modelling.Sharpdx.Scene.D3.Views
{
    public class NodesToIsolinesView : GeometryNodeView<Vector3>
    {
        private double[] _isoValues;
        private IGeometry<Vector3> _isolines;

        public NodesToIsolinesView(ISceneNode<Vector3> group, IMaterial<Vector3> material, Func<ISceneNode<Vector3>, double> valueGetter, Predicate<ISceneNode<Vector3>> childPredicate, double[] isoValues, ISceneNodeViewer<Vector3> sceneNodeViewer, ISceneViewer<Vector3> sceneViewer)
            : base(group, sceneNodeViewer, sceneViewer)
        {
            ActualMaterial = material;
            ValueGetter = valueGetter;
            ChildPredicate = childPredicate;
            _isoValues = isoValues;
        }

        public Func<ISceneNode<Vector3>, double> ValueGetter { get; private set; }
        public Predicate<ISceneNode<Vector3>> ChildPredicate { get; private set; }
        public bool IsGeometryValid { get; private set; }

        public double[] IsoValues
        {
            get { return _isoValues; }
            set
            {
                _isoValues = value;
                InvalidateGeometry();
            }
        }

        public override IGeometry<Vector3> Geometry
        {
            get { return _isolines; }
        }

        public void InvalidateGeometry()
        {
            IsGeometryValid = false;
            _isolines = null;
            InvalidateGeometryViews(false);
        }

        protected virtual TriangleMesh CreateTriangleMesh(List<Vector3> points)
        {
            return null;
        }
    }
}
