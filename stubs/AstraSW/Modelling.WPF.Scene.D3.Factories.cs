// Stand-in for the absent vendor framework: interactive 3D geometry node factories that build nodes from picked points.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Modelling.Geometry.D3;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.WPF.Scene.Factories;
using Resources = AstraSW.Modelling.WPF.Properties.Resources;

namespace AstraSW.Modelling.WPF.Scene.D3.Factories
{
    public class GeometryNodeFactory<T> : SceneNodeFactory<Vector3> where T : AstraSW.Modelling.Geometry.D3.IGeometry
    {
        public GeometryNodeFactory(ICommand applyCommand, ICommand undoCommand, string name, string description, int pointsCount)
            : base(applyCommand, undoCommand)
        {
            FactoryModes.Add(new FactoryMode(name, description, pointsCount));
        }

        public Func<IMaterial<Vector3>> CreateMaterial { get; set; }

        protected virtual T CreateGeometry(IList<Vector3> points, out ITransformation<Vector3, double> transformation)
        {
            transformation = null;
            return default(T);
        }

        protected override ISceneNode<Vector3> CreateNode(IList<Vector3> points)
        {
            ITransformation<Vector3, double> transformation;
            var geometry = CreateGeometry(points, out transformation);
            if (geometry == null)
                return null;
            var node = CreateGeometryNode(geometry, CreateMaterial == null ? null : CreateMaterial());
            if (node != null && transformation != null)
                node.Transform(transformation);
            return node;
        }

        protected virtual ISceneNode<Vector3> CreateGeometryNode(T geometry, IMaterial<Vector3> material)
        {
            return null;
        }

        protected static Vector3 Middle(Vector3 a, Vector3 b)
        {
            return a + (b - a) * 0.5;
        }

        // The picked points lie on the working plane, the floor with normal X2, and the cursor stays on it:
        // a height is how far the height point lies from the point picked before it.
        protected static double Height(Vector3 from, Vector3 heightPoint)
        {
            return (heightPoint - from).Length;
        }

        // Flat shapes are built in the X1-X2 plane; this lays them on the floor around center.
        protected static ITransformation<Vector3, double> OnFloor(Vector3 center)
        {
            ITransformation<Vector3, double> flat = MatrixD3.Rotation(Vector3.E1, -AstraSW.Math.AngleHelper.PIHalf);
            return flat.Append(MatrixD3.Translation(center));
        }
    }

    public class CuboidNodeFactory : GeometryNodeFactory<Cuboid>
    {
        protected override ISceneNode<Vector3> CreateGeometryNode(Cuboid geometry, IMaterial<Vector3> material)
        {
            return geometry.Node3D(material);
        }

        public CuboidNodeFactory(ICommand applyCommand, ICommand undoCommand)
            : base(applyCommand, undoCommand, AstraSW.Modelling.WPF.Properties.Resources.Cuboid, AstraSW.Modelling.WPF.Properties.Resources.CuboidDescription, 3) { }

        protected override Cuboid CreateGeometry(IList<Vector3> points, out ITransformation<Vector3, double> transformation)
        {
            transformation = null;
            if (points.Count < 3)
                return null;
            var size = points[1] - points[0];
            var height = Height(points[1], points[2]);
            var center = Middle(points[0], points[1]) + Vector3.E2 * (height * 0.5);
            transformation = MatrixD3.Translation(center);
            return new Cuboid(System.Math.Abs(size.X1), height, System.Math.Abs(size.X3));
        }
    }

    public class RectangleNodeFactory : GeometryNodeFactory<Rectangle>
    {
        protected override ISceneNode<Vector3> CreateGeometryNode(Rectangle geometry, IMaterial<Vector3> material)
        {
            return geometry.Node3D(material);
        }

        public RectangleNodeFactory(ICommand applyCommand, ICommand undoCommand)
            : base(applyCommand, undoCommand, AstraSW.Modelling.WPF.Properties.Resources.Rectangle, AstraSW.Modelling.WPF.Properties.Resources.RectangleDescription, 2) { }

        protected override Rectangle CreateGeometry(IList<Vector3> points, out ITransformation<Vector3, double> transformation)
        {
            transformation = null;
            if (points.Count < 2)
                return null;
            var size = points[1] - points[0];
            transformation = OnFloor(Middle(points[0], points[1]));
            return new Rectangle(new Size2(System.Math.Abs(size.X1), System.Math.Abs(size.X3)), OriginLocation.Center);
        }
    }

    public class PolygonNodeFactory : GeometryNodeFactory<Polygon>
    {
        protected override ISceneNode<Vector3> CreateGeometryNode(Polygon geometry, IMaterial<Vector3> material)
        {
            return geometry.Node3D(material);
        }

        public PolygonNodeFactory(ICommand applyCommand, ICommand undoCommand)
            : base(applyCommand, undoCommand, AstraSW.Modelling.WPF.Properties.Resources.Polygon, AstraSW.Modelling.WPF.Properties.Resources.PolygonDescription, 0) { }

        protected override Polygon CreateGeometry(IList<Vector3> points, out ITransformation<Vector3, double> transformation)
        {
            transformation = null;
            return points.Count < 3 ? null : new Polygon(points.ToArray());
        }
    }

    public class LineNodeFactory : GeometryNodeFactory<Line>
    {
        protected override ISceneNode<Vector3> CreateGeometryNode(Line geometry, IMaterial<Vector3> material)
        {
            return geometry.Node3D(material);
        }

        public LineNodeFactory(ICommand applyCommand, ICommand undoCommand)
            : base(applyCommand, undoCommand, AstraSW.Modelling.WPF.Properties.Resources.Line, AstraSW.Modelling.WPF.Properties.Resources.LineDescription, 2) { }

        protected override Line CreateGeometry(IList<Vector3> points, out ITransformation<Vector3, double> transformation)
        {
            transformation = null;
            if (points.Count < 2)
                return null;
            var line = new Line();
            line.Start = points[0];
            line.End = points[points.Count - 1];
            return line;
        }
    }

    public class PrismNodeFactory : GeometryNodeFactory<ExtrudedGeometryVector>
    {
        protected override ISceneNode<Vector3> CreateGeometryNode(ExtrudedGeometryVector geometry, IMaterial<Vector3> material)
        {
            return geometry.Node3D(material);
        }

        public PrismNodeFactory(ICommand applyCommand, ICommand undoCommand)
            : base(applyCommand, undoCommand, AstraSW.Modelling.WPF.Properties.Resources.Prism, AstraSW.Modelling.WPF.Properties.Resources.PrismDescription, 0) { }

        // The last point picked gives the height; the points before it are the base outline.
        protected override ExtrudedGeometryVector CreateGeometry(IList<Vector3> points, out ITransformation<Vector3, double> transformation)
        {
            transformation = null;
            if (points.Count < 4)
                return null;
            var outline = new Polygon(points.Take(points.Count - 1).ToArray());
            if (outline.Plane.Normal.DotProduct(Vector3.E2) < 0)
                outline.Flip();
            return new ExtrudedGeometryVector(outline, Height(points[points.Count - 2], points[points.Count - 1]));
        }
    }

    public class EllipsoidNodeFactory : GeometryNodeFactory<Ellipsoid>
    {
        protected override ISceneNode<Vector3> CreateGeometryNode(Ellipsoid geometry, IMaterial<Vector3> material)
        {
            return geometry.Node3D(material);
        }

        public EllipsoidNodeFactory(ICommand applyCommand, ICommand undoCommand)
            : base(applyCommand, undoCommand, AstraSW.Modelling.WPF.Properties.Resources.Ellipsoid, AstraSW.Modelling.WPF.Properties.Resources.EllipsoidDescription, 3) { }

        protected override Ellipsoid CreateGeometry(IList<Vector3> points, out ITransformation<Vector3, double> transformation)
        {
            transformation = null;
            if (points.Count < 3)
                return null;
            var radii = points[1] - points[0];
            var height = Height(points[1], points[2]);
            transformation = MatrixD3.Translation(points[0] + Vector3.E2 * (height * 0.5));
            return new Ellipsoid(new Vector3(System.Math.Abs(radii.X1), height * 0.5, System.Math.Abs(radii.X3)));
        }
    }

    public class CylinderNodeFactory : GeometryNodeFactory<Cylinder>
    {
        protected override ISceneNode<Vector3> CreateGeometryNode(Cylinder geometry, IMaterial<Vector3> material)
        {
            return geometry.Node3D(material);
        }

        public CylinderNodeFactory(ICommand applyCommand, ICommand undoCommand)
            : base(applyCommand, undoCommand, AstraSW.Modelling.WPF.Properties.Resources.Cylinder, AstraSW.Modelling.WPF.Properties.Resources.CylinderDescription, 3) { }

        protected override Cylinder CreateGeometry(IList<Vector3> points, out ITransformation<Vector3, double> transformation)
        {
            transformation = null;
            if (points.Count < 3)
                return null;
            var radius = points[1] - points[0];
            radius.X2 = 0;
            var height = Height(points[1], points[2]);
            transformation = MatrixD3.Translation(points[0] + Vector3.E2 * (height * 0.5));
            return new Cylinder(System.Math.Sqrt(radius.DotProduct(radius)), height);
        }
    }

    public class TriangleNodeFactory : GeometryNodeFactory<Triangle>
    {
        protected override ISceneNode<Vector3> CreateGeometryNode(Triangle geometry, IMaterial<Vector3> material)
        {
            return geometry.Node3D(material);
        }

        public TriangleNodeFactory(ICommand applyCommand, ICommand undoCommand)
            : base(applyCommand, undoCommand, AstraSW.Modelling.WPF.Properties.Resources.Triangle, AstraSW.Modelling.WPF.Properties.Resources.TriangleDescription, 3) { }

        protected override Triangle CreateGeometry(IList<Vector3> points, out ITransformation<Vector3, double> transformation)
        {
            transformation = null;
            return points.Count < 3 ? null : new Triangle(points[0], points[1], points[2]);
        }
    }

    public class PolylineNodeFactory : GeometryNodeFactory<Polyline>
    {
        protected override ISceneNode<Vector3> CreateGeometryNode(Polyline geometry, IMaterial<Vector3> material)
        {
            return geometry.Node3D(material);
        }

        public PolylineNodeFactory(ICommand applyCommand, ICommand undoCommand)
            : base(applyCommand, undoCommand, AstraSW.Modelling.WPF.Properties.Resources.Polyline, AstraSW.Modelling.WPF.Properties.Resources.PolylineDescription, 0) { }

        protected override Polyline CreateGeometry(IList<Vector3> points, out ITransformation<Vector3, double> transformation)
        {
            transformation = null;
            return points.Count < 2 ? null : new Polyline(points.ToArray());
        }
    }

    public class EllipseNodeFactory : GeometryNodeFactory<Ellipse>
    {
        protected override ISceneNode<Vector3> CreateGeometryNode(Ellipse geometry, IMaterial<Vector3> material)
        {
            return geometry.Node3D(material);
        }

        public EllipseNodeFactory(ICommand applyCommand, ICommand undoCommand)
            : base(applyCommand, undoCommand, AstraSW.Modelling.WPF.Properties.Resources.Ellipse, AstraSW.Modelling.WPF.Properties.Resources.EllipseDescription, 2) { }

        protected override Ellipse CreateGeometry(IList<Vector3> points, out ITransformation<Vector3, double> transformation)
        {
            transformation = null;
            if (points.Count < 2)
                return null;
            var radii = points[1] - points[0];
            transformation = OnFloor(points[0]);
            return new Ellipse(new Size2(System.Math.Abs(radii.X1), System.Math.Abs(radii.X3)));
        }
    }
}
