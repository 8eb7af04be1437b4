// Stand-in for the absent vendor framework: 3D scene nodes (geometry, group, grid, cameras, working plane).
using System;
using AstraSW.Common;
using AstraSW.Common.XML;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Modelling.Geometry;
using AstraSW.Modelling.Scene.Materials;
using M3 = AstraSW.Math.LinearAlgebra.Geometry.D3;

namespace AstraSW.Modelling.Scene.Nodes.D3
{
    public interface IGeometryNode : IGeometryNode<Vector3>
    {
    }

    public class GeometryNode<G> : GeometryNode<G, Vector3>, IGeometryNode where G : class, AstraSW.Math.LinearAlgebra.Geometry.IGeometry<Vector3>
    {
        public GeometryNode(G geometry, IMaterial<Vector3> material = null) : base(geometry, material)
        {
        }

        protected GeometryNode()
        {
        }

        public new class Activator : GeometryNode<G, Vector3>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new GeometryNode<G>();
            }
        }
    }

    public class GroupNode : GroupNode<Vector3>
    {
        public new class Activator : GroupNode<Vector3>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new GroupNode();
            }
        }
    }

    public class TextNode : TextNode<Vector3>
    {
        public new class Activator : SceneNode<Vector3>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new TextNode();
            }
        }
    }

    public class Grid : GroupNode
    {
        public new class Activator : GroupNode.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new Grid();
            }
        }
    }

    public class PerspectiveCameraNode : ProjectionCameraNode
    {
        private double _fieldOfView;

        public PerspectiveCameraNode(Vector3 position, Vector3 direction, Vector3 up, double fieldOfView, double nearPlaneDistance, double farPlaneDistance)
            : base(position, direction, up, nearPlaneDistance, farPlaneDistance)
        {
            _fieldOfView = fieldOfView;
        }

        protected PerspectiveCameraNode()
        {
        }

        protected override double DistanceToFit(double radius, double aspectRatio)
        {
            var half = AstraSW.Math.AngleHelper.DegreeToRadian(_fieldOfView) / 2.0;
            if (aspectRatio > 0 && aspectRatio < 1)
            {
                half = System.Math.Atan(System.Math.Tan(half) * aspectRatio);
            }
            return radius / System.Math.Sin(half);
        }

        // The field of view spans the view's height, as DistanceToFit takes it.
        protected override M3.Line ViewRay(double u, double v, double aspectRatio)
        {
            var tan = System.Math.Tan(AstraSW.Math.AngleHelper.DegreeToRadian(_fieldOfView) / 2.0);
            return new M3.Line(Vector3.Zero, new Vector3(u * tan * aspectRatio, v * tan, -1));
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddValueType(_fieldOfView, "FieldOfView");
        }

        public new class Activator : SceneNode<Vector3>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new PerspectiveCameraNode();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                ((PerspectiveCameraNode)item)._fieldOfView = data.GetPropertyValue<double>("FieldOfView", 45.0);
            }
        }
    }

    public class OrthographicCameraNode : ProjectionCameraNode
    {
        private double _width;

        public OrthographicCameraNode(Vector3 position, Vector3 direction, Vector3 up, double width, double nearPlaneDistance, double farPlaneDistance)
            : base(position, direction, up, nearPlaneDistance, farPlaneDistance)
        {
            _width = width;
        }

        protected OrthographicCameraNode()
        {
        }

        public double Width
        {
            get { return _width; }
            set { SetValue("Width", value != _width, value, _width, () => _width = value); }
        }

        protected override double DistanceToFit(double radius, double aspectRatio)
        {
            Width = aspectRatio > 1 ? 2 * radius * aspectRatio : 2 * radius;
            return radius + NearPlaneDistance;
        }

        // The width spans the view's width; its height is the width over the aspect ratio.
        protected override M3.Line ViewRay(double u, double v, double aspectRatio)
        {
            return new M3.Line(new Vector3(u * _width / 2, v * _width / 2 / aspectRatio, 0), Vector3.E3.Negated);
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddValueType(_width, "Width");
        }

        public new class Activator : SceneNode<Vector3>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new OrthographicCameraNode();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                ((OrthographicCameraNode)item)._width = data.GetPropertyValue<double>("Width", 1.0);
            }
        }
    }

    public class WorkingPlane<V> : SceneNode<V> where V : struct, IVector<V, double>
    {
        private IWorkingPlaneGeometry<V> _geometry;

        public WorkingPlane(IWorkingPlaneGeometry<V> geometry)
        {
            _geometry = geometry;
            RegisterSubChange(true, _geometry, "Geometry");
        }

        protected WorkingPlane()
        {
        }

        public IWorkingPlaneGeometry<V> Geometry
        {
            get { return _geometry; }
            set { SetValue("Geometry", !ReferenceEquals(value, _geometry), value, _geometry, () => _geometry = value, true); }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(_geometry, "Geometry", SerializationType.Reference);
        }

        public new class Activator : SceneNode<V>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new WorkingPlane<V>();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                var plane = (WorkingPlane<V>)item;
                plane._geometry = data.GetPropertyValue("Geometry") as IWorkingPlaneGeometry<V>;
                plane.RegisterSubChange(true, plane._geometry, "Geometry");
            }
        }
    }

    public class WorkingPlane : WorkingPlane<Vector3>
    {
        public WorkingPlane(IWorkingPlaneGeometry<Vector3> geometry) : base(geometry)
        {
        }

        protected WorkingPlane()
        {
        }

        public new class Activator : WorkingPlane<Vector3>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new WorkingPlane();
            }
        }
    }
}
