// Stand-in for the absent vendor framework: the scene graph (items, nodes, children, layers, geometry/camera/text nodes, helpers).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.XML;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Modelling.Scene.Materials;
using M3 = AstraSW.Math.LinearAlgebra.Geometry.D3;

namespace AstraSW.Modelling.Scene.Nodes
{
    public interface ISceneItem : INotifyPropertyChanged
    {
        string Name { get; set; }
        string Description { get; set; }
    }

    public interface IVisibleWritable
    {
        bool IsVisible { get; set; }
    }

    public interface ISceneNodeLayer : INotifyPropertyChanged
    {
        Guid Id { get; }
        bool IsVisible { get; set; }
    }

    public interface ISceneNode : ISceneItem, IHaveDynamicProperties, IEnableableWritable
    {
        object Tag { get; set; }
        ISceneNodeLayer Layer { get; set; }
    }

    public interface ISceneNode<V> : ISceneNode, ICloneable, ITransformable<V>, IHaveBoundingRegion<V>, IParentWritable<ISceneNode<V>>,
        IVisibleWritable, IHaveAvailableProperties
        where V : struct, IVector<V, double>
    {
        SceneNodeChildren<V> Children { get; }
        bool HasChildren { get; }
        bool HasTransformation { get; }
        string DefaultName { get; }
        IGeometry<V> Geometry { get; }
        ITransformation<V, double> Transformation { get; set; }
        ITransformation<V, double> GlobalTransformation { get; }
        ITransformation<V, double> InverseGlobalTransformation { get; }
        IBoundingBox<V> GlobalBoundingBox { get; }
        IBoundingSphere<V> GlobalBoundingSphere { get; }
    }

    public interface IGeometryNode<V> : ISceneNode<V> where V : struct, IVector<V, double>
    {
        new IGeometry<V> Geometry { get; }
        IMaterial<V> Material { get; set; }
    }

    public interface ICameraNode<V> : ISceneNode<V> where V : struct, IVector<V, double>
    {
        ITransformation<V, double> View { get; }
    }

    // Children of a scene node: keeps each child's Parent and raises collection changes.
    public class SceneNodeChildren<V> : ObservableCollection<ISceneNode<V>> where V : struct, IVector<V, double>
    {
        private readonly ISceneNode<V> _owner;

        public SceneNodeChildren(ISceneNode<V> owner)
        {
            _owner = owner;
        }

        public void Remove(IEnumerable<ISceneNode<V>> items)
        {
            foreach (var item in items.ToArray())
            {
                Remove(item);
            }
        }

        protected override void InsertItem(int index, ISceneNode<V> item)
        {
            int current = IndexOf(item);
            if (current >= 0 && current < index)
            {
                index--;
            }
            Detach(item);
            base.InsertItem(index, item);
            item.Parent = _owner;
        }

        protected override void SetItem(int index, ISceneNode<V> item)
        {
            var old = this[index];
            if (ReferenceEquals(old, item))
            {
                return;
            }
            Detach(item);
            index = IndexOf(old);
            base.SetItem(index, item);
            if (ReferenceEquals(old.Parent, _owner) && !Contains(old))
            {
                old.Parent = null;
            }
            item.Parent = _owner;
        }

        protected override void RemoveItem(int index)
        {
            var old = this[index];
            base.RemoveItem(index);
            if (ReferenceEquals(old.Parent, _owner))
            {
                old.Parent = null;
            }
        }

        protected override void ClearItems()
        {
            var old = this.ToArray();
            base.ClearItems();
            foreach (var item in old)
            {
                if (ReferenceEquals(item.Parent, _owner))
                {
                    item.Parent = null;
                }
            }
        }

        private void Detach(ISceneNode<V> item)
        {
            var parent = item.Parent;
            if (parent != null && !ReferenceEquals(parent, _owner))
            {
                parent.Children.Remove(item);
            }
            else if (parent != null && Contains(item))
            {
                base.RemoveItem(IndexOf(item));
            }
        }
    }

    public class SceneNodeLayer : NotifyPropertyChange, ISceneNodeLayer, ISerializable
    {
        private readonly Guid _id;
        private string _name;
        private bool _isVisible = true;

        public SceneNodeLayer(Guid id)
        {
            _id = id;
        }

        public SceneNodeLayer() : this(Guid.NewGuid())
        {
        }

        public Guid Id
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _name; }
            set { SetValue("Name", value != _name, value, _name, () => _name = value); }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetValue("IsVisible", value != _isVisible, value, _isVisible, () => _isVisible = value); }
        }

        public override bool Equals(object obj)
        {
            return obj is ISceneNodeLayer layer && layer.Id == _id;
        }

        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }

        public override string ToString()
        {
            return _name;
        }

        public virtual void Serialize(ISerializationData data)
        {
            data.AddValueType(_id, "Id");
            data.AddValueType(_isVisible, "IsVisible");
            data.Add(_name, "Name");
        }

        public class Activator : IObjectActivator
        {
            public bool CanFillProperties
            {
                get { return true; }
            }

            public virtual object CreateObject(IDeserializationData data)
            {
                return new SceneNodeLayer((Guid)data.GetPropertyValue("Id"));
            }

            public virtual void FillProperties(IDeserializationData data, object item)
            {
                var layer = (SceneNodeLayer)item;
                layer._name = data.GetPropertyValue("Name") as string;
                layer._isVisible = data.GetPropertyValue<bool>("IsVisible", true);
            }
        }
    }

    public abstract class SceneItem : DynamicProperties, ISceneItem
    {
        public static readonly IProperty NameProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<SceneItem>("Name");
        public static readonly IProperty DescriptionProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<SceneItem>("Description");

        private string _name;
        private string _description;

        public string Name
        {
            get { return _name; }
            set { SetValue(NameProperty.Name, value != _name, value, _name, () => _name = value); }
        }

        public string Description
        {
            get { return _description; }
            set { SetValue(DescriptionProperty.Name, value != _description, value, _description, () => _description = value); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return NameProperty;
                yield return DescriptionProperty;
                foreach (var p in base.AvailableProperties)
                {
                    yield return p;
                }
            }
        }

        public override string ToString()
        {
            return _name ?? base.ToString();
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(_name, "Name");
            data.Add(_description, "Description");
        }

        public new class Activator : DynamicProperties.Activator
        {
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                var sceneItem = (SceneItem)item;
                sceneItem._name = data.GetPropertyValue("Name") as string;
                sceneItem._description = data.GetPropertyValue("Description") as string;
            }
        }
    }

    public class SceneNode<V> : SceneItem, ISceneNode<V>, IVisibleWritable, ISuppressChangeNotifications
        where V : struct, IVector<V, double>
    {
        public static readonly IProperty TransformationProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<SceneNode<V>>("Transformation");
        public static readonly IProperty LayerProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<SceneNode<V>>("Layer");
        public static readonly IProperty IsEnabledProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<SceneNode<V>>("IsEnabled");
        public static readonly IProperty IsVisibleProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<SceneNode<V>>("IsVisible");
        public static readonly IProperty ParentProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<SceneNode<V>>("Parent");
        public static readonly DynamicProperty IsGeneratedProperty = DynamicProperty.Register<bool>("IsGenerated", typeof(SceneNode<V>), false);

        private SceneNodeChildren<V> _children;
        private ITransformation<V, double> _transformation;
        private ISceneNodeLayer _layer;
        private ISceneNode<V> _parent;
        private bool _isEnabled = true;
        private bool _isVisible = true;
        private object _tag;

        public SceneNode()
        {
            CreateChildren();
        }

        private void CreateChildren()
        {
            _children = new SceneNodeChildren<V>(this);
            _children.CollectionChanged += OnChildrenChanged;
        }

        public SceneNodeChildren<V> Children
        {
            get { return _children; }
        }

        public bool HasChildren
        {
            get { return _children.Count > 0; }
        }

        public bool HasTransformation
        {
            get { return _transformation != null && !_transformation.IsIdentity; }
        }

        public virtual string DefaultName
        {
            get { return GetType().Name; }
        }

        IGeometry<V> ISceneNode<V>.Geometry
        {
            get { return (this as IGeometryNode<V>)?.Geometry; }
        }

        public ISceneNode<V> Parent
        {
            get { return _parent; }
            set
            {
                if (ReferenceEquals(value, _parent))
                {
                    return;
                }
                var old = _parent;
                if (old != null)
                {
                    old.PropertyChanged -= OnParentPropertyChanged;
                    // A child's changes reach its parent's listeners as sub-changes of "Children".
                    (old as NotifyPropertyChange)?.RegisterSubChange(false, this, "Children");
                }
                _parent = value;
                if (value != null)
                {
                    value.PropertyChanged += OnParentPropertyChanged;
                    (value as NotifyPropertyChange)?.RegisterSubChange(true, this, "Children");
                }
                OnPropertyChanged(ParentProperty.Name, value, old);
                // Between parents without transformations the global transformation stays as it was.
                if ((old != null && old.GlobalTransformation != null) || (value != null && value.GlobalTransformation != null))
                {
                    OnGlobalTransformationChanged();
                }
            }
        }

        public object Tag
        {
            get { return _tag; }
            set { SetValue("Tag", !ReferenceEquals(value, _tag), value, _tag, () => _tag = value); }
        }

        public ISceneNodeLayer Layer
        {
            get { return _layer; }
            set { SetValue(LayerProperty.Name, !Equals(value, _layer), value, _layer, () => _layer = value); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetValue(IsEnabledProperty.Name, value != _isEnabled, value, _isEnabled, () => _isEnabled = value); }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetValue(IsVisibleProperty.Name, value != _isVisible, value, _isVisible, () => _isVisible = value); }
        }

        public ITransformation<V, double> Transformation
        {
            get { return _transformation; }
            set
            {
                if (ReferenceEquals(value, _transformation))
                {
                    return;
                }
                SetValue(TransformationProperty.Name, true, value, _transformation, () => _transformation = value);
                OnGlobalTransformationChanged();
            }
        }

        public ITransformation<V, double> InverseTransformation
        {
            get { return _transformation == null ? null : _transformation.Inverse; }
        }

        public ITransformation<V, double> GlobalTransformation
        {
            get
            {
                var parentGlobal = _parent == null ? null : _parent.GlobalTransformation;
                if (parentGlobal == null)
                {
                    return _transformation;
                }
                if (_transformation == null)
                {
                    return parentGlobal;
                }
                return _transformation.Append(parentGlobal);
            }
        }

        public ITransformation<V, double> InverseGlobalTransformation
        {
            get
            {
                var global = GlobalTransformation;
                return global == null ? null : global.Inverse;
            }
        }

        public IBoundingBox<V> BoundingBox
        {
            get
            {
                IBoundingBox<V> result = GetBoundingBoxOfThisNode();
                if (result != null && result.IsEmpty)
                {
                    result = null;
                }
                foreach (var child in _children)
                {
                    var box = child.BoundingBox;
                    if (box == null || box.IsEmpty)
                    {
                        continue;
                    }
                    box = AstraSW.Math.LinearAlgebra.Geometry.Helper.TransformClone<IBoundingBox<V>, V>(box, child.Transformation);
                    result = result == null ? box : result.Merge(box);
                }
                return result;
            }
        }

        IBoundingSphere<V> IHaveBoundingRegion<V>.BoundingSphere
        {
            get
            {
                var own = GetBoundingSphereOfThisNode();
                if (_children.Count == 0)
                {
                    return own;
                }
                var box = BoundingBox;
                return box == null ? own : box.BoundingSphere;
            }
        }

        IBoundingRegion<V> IHaveBoundingRegion<V>.BoundingRegion
        {
            get
            {
                if (_children.Count == 0)
                {
                    return GetBoundingRegionOfThisNode();
                }
                return BoundingBox;
            }
        }

        public IBoundingBox<V> GlobalBoundingBox
        {
            get
            {
                return AstraSW.Math.LinearAlgebra.Geometry.Helper.TransformClone<IBoundingBox<V>, V>(BoundingBox, GlobalTransformation);
            }
        }

        public IBoundingSphere<V> GlobalBoundingSphere
        {
            get
            {
                var box = GlobalBoundingBox;
                return box == null ? null : box.BoundingSphere;
            }
        }

        public virtual void Transform(ITransformation<V, double> transformation)
        {
            Transformation = _transformation == null ? transformation : _transformation.Append(transformation);
        }

        protected virtual IBoundingBox<V> GetBoundingBoxOfThisNode()
        {
            return null;
        }

        protected virtual IBoundingSphere<V> GetBoundingSphereOfThisNode()
        {
            var box = GetBoundingBoxOfThisNode();
            return box == null ? null : box.BoundingSphere;
        }

        protected virtual IBoundingRegion<V> GetBoundingRegionOfThisNode()
        {
            return GetBoundingBoxOfThisNode();
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                foreach (var p in base.AvailableProperties)
                {
                    yield return p;
                }
                yield return TransformationProperty;
                yield return LayerProperty;
                yield return IsEnabledProperty;
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(_transformation, "Transformation");
            data.Add(_layer, "Layer");
            data.AddValueType(_isEnabled, "IsEnabled");
            data.AddValueType(_isVisible, "IsVisible");
            data.AddArray(_children.ToArray(), "Children", false);
        }

        protected override object DoClone()
        {
            var clone = (SceneNode<V>)base.DoClone();
            clone._parent = null;
            clone._transformation = _transformation is ICloneable cloneable ? (ITransformation<V, double>)cloneable.Clone() : _transformation;
            clone._tag = null;
            clone.CreateChildren();
            foreach (var child in _children)
            {
                clone._children.Add((ISceneNode<V>)child.Clone());
            }
            return clone;
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("Children");
        }

        private void OnParentPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "GlobalTransformation")
            {
                OnGlobalTransformationChanged();
            }
        }

        private void OnGlobalTransformationChanged()
        {
            OnPropertyChanged("GlobalTransformation");
        }

        public new class Activator : SceneItem.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new SceneNode<V>();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                var node = (SceneNode<V>)item;
                node._transformation = data.GetPropertyValue("Transformation") as ITransformation<V, double>;
                node._layer = data.GetPropertyValue("Layer") as ISceneNodeLayer;
                node._isEnabled = data.GetPropertyValue<bool>("IsEnabled", true);
                node._isVisible = data.GetPropertyValue<bool>("IsVisible", true);
                if (data.GetPropertyValue("Children") is System.Collections.IEnumerable children)
                {
                    foreach (var child in children.OfType<ISceneNode<V>>())
                    {
                        node._children.Add(child);
                    }
                }
            }
        }
    }

    public class GroupNode<V> : SceneNode<V> where V : struct, IVector<V, double>
    {
        public new class Activator : SceneNode<V>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new GroupNode<V>();
            }
        }
    }

    public class GeometryNode<G, V> : SceneNode<V>, IGeometryNode<V>
        where G : IGeometry<V>
        where V : struct, IVector<V, double>
    {
        public static readonly IProperty GeometryProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<GeometryNode<G, V>>("Geometry");
        public static readonly IProperty MaterialProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<GeometryNode<G, V>>("Material");

        private G _geometry;
        private IMaterial<V> _material;

        public GeometryNode(G geometry, IMaterial<V> material = null)
        {
            _geometry = geometry;
            _material = material;
            RegisterSubChange(true, _geometry, "Geometry");
            RegisterSubChange(true, _material, "Material");
        }

        protected GeometryNode()
        {
        }

        public G Geometry
        {
            get { return _geometry; }
            set { SetValue(GeometryProperty.Name, !ReferenceEquals(value, _geometry), value, _geometry, () => _geometry = value, true); }
        }

        IGeometry<V> IGeometryNode<V>.Geometry
        {
            get { return _geometry; }
        }

        public IMaterial<V> Material
        {
            get { return _material; }
            set { SetValue(MaterialProperty.Name, !ReferenceEquals(value, _material), value, _material, () => _material = value, true); }
        }

        public override string DefaultName
        {
            get { return _geometry == null ? base.DefaultName : _geometry.GetType().Name; }
        }

        protected override IBoundingBox<V> GetBoundingBoxOfThisNode()
        {
            return _geometry == null ? null : _geometry.BoundingBox;
        }

        protected override IBoundingSphere<V> GetBoundingSphereOfThisNode()
        {
            return _geometry == null ? null : _geometry.BoundingSphere;
        }

        protected override IBoundingRegion<V> GetBoundingRegionOfThisNode()
        {
            return _geometry == null ? null : _geometry.BoundingRegion;
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                foreach (var p in base.AvailableProperties)
                {
                    yield return p;
                }
                yield return GeometryProperty;
                yield return MaterialProperty;
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(_geometry, "Geometry", SerializationType.Reference);
            data.Add(_material, "Material", SerializationType.Reference);
        }

        protected override object DoClone()
        {
            var clone = (GeometryNode<G, V>)base.DoClone();
            clone._geometry = _geometry == null ? default : (G)_geometry.Clone();
            clone._material = _material == null ? null : (IMaterial<V>)_material.Clone();
            clone.RegisterSubChange(true, clone._geometry, "Geometry");
            clone.RegisterSubChange(true, clone._material, "Material");
            return clone;
        }

        public new class Activator : SceneNode<V>.Activator
        {
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                var node = (GeometryNode<G, V>)item;
                node._geometry = data.GetPropertyValue("Geometry") is G geometry ? geometry : default;
                node._material = data.GetPropertyValue("Material") as IMaterial<V>;
                node.RegisterSubChange(true, node._geometry, "Geometry");
                node.RegisterSubChange(true, node._material, "Material");
            }
        }
    }

    public abstract class CameraNode<V> : SceneNode<V>, ICameraNode<V> where V : struct, IVector<V, double>
    {
        public ITransformation<V, double> View
        {
            get { return InverseGlobalTransformation; }
        }
    }

    public abstract class ProjectionCameraNode : CameraNode<Vector3>
    {
        private double _nearPlaneDistance;

        protected ProjectionCameraNode(Vector3 position, Vector3 direction, Vector3 up, double nearPlaneDistance, double farPlaneDistance)
        {
            _nearPlaneDistance = nearPlaneDistance;
            SetView(position, direction, up);
        }

        protected ProjectionCameraNode()
        {
        }

        public double NearPlaneDistance
        {
            get { return _nearPlaneDistance; }
            set { SetValue("NearPlaneDistance", value != _nearPlaneDistance, value, _nearPlaneDistance, () => _nearPlaneDistance = value); }
        }

        public Vector3 Position
        {
            get { return Transformation == null ? Vector3.Zero : Transformation.TransformPoint(Vector3.Zero); }
        }

        public Vector3 Direction
        {
            get { return Transformation == null ? Vector3.E3.Negated : Transformation.TransformVector(Vector3.E3.Negated); }
        }

        public Vector3 Up
        {
            get { return Transformation == null ? Vector3.E2 : Transformation.TransformVector(Vector3.E2); }
        }

        // The camera looks along its local -X3 with local X2 up; the transformation maps camera space to the parent's space.
        public void SetView(Vector3 position, Vector3 direction, Vector3 up)
        {
            var back = direction.Negated.Normalized;
            var right = up.CrossProduct(back).Normalized;
            var realUp = back.CrossProduct(right);
            Transformation = new MatrixD3(right.X1, realUp.X1, back.X1, position.X1, right.X2, realUp.X2, back.X2, position.X2, right.X3, realUp.X3, back.X3, position.X3);
        }

        // Keeps the camera's direction, aims it at the target and moves it back until the box's sizes the modes name
        // (Size0, Size1, Size2 for X1, X2, X3) fit the view; Point names no size and leaves the camera where it is.
        public void Zoom(IBoundingBox<Vector3> box, Vector3 target, SizeModes3D sizeMode, double aspectRatio)
        {
            if (box == null || sizeMode == SizeModes3D.Point)
            {
                return;
            }
            var half = box.HalfSize;
            var fitted = new Vector3(sizeMode.HasFlag(SizeModes3D.Size0) ? half.X1 : 0, sizeMode.HasFlag(SizeModes3D.Size1) ? half.X2 : 0, sizeMode.HasFlag(SizeModes3D.Size2) ? half.X3 : 0);
            var distance = DistanceToFit(fitted.Length, aspectRatio);
            SetView(target - Direction.Normalized * distance, Direction, Up);
        }

        protected abstract double DistanceToFit(double radius, double aspectRatio);

        // The line in the world from the camera through the point (x, y) of a view width wide and height high, y downwards.
        public M3.Line Ray(double x, double y, double width, double height)
        {
            var ray = ViewRay(2 * x / width - 1, 1 - 2 * y / height, width / height);
            ray.Transform(GlobalTransformation);
            return ray;
        }

        // The line in camera space through the view point (u, v), each running from -1 to 1 across the view, v upwards.
        protected abstract M3.Line ViewRay(double u, double v, double aspectRatio);
    }

    public class TextNode<V> : SceneNode<V> where V : struct, IVector<V, double>
    {
        public static readonly IProperty MaterialProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<TextNode<V>>("Material");

        public static object TextMeasurement { get; set; }

        private TextMaterial<V> _material;

        public TextMaterial<V> Material
        {
            get { return _material; }
            set { SetValue(MaterialProperty.Name, !ReferenceEquals(value, _material), value, _material, () => _material = value, true); }
        }
    }

    public static class Helper
    {
        public static IEnumerable<ISceneNode<V>> ThisAndAllChildren<V>(this ISceneNode<V> node) where V : struct, IVector<V, double>
        {
            yield return node;
            foreach (var child in node.AllChildren())
            {
                yield return child;
            }
        }

        public static IEnumerable<T> ThisAndAllChildren<T>(this ISceneNode<Vector3> node)
        {
            return node.ThisAndAllChildren<Vector3>().OfType<T>();
        }

        public static IEnumerable<ISceneNode<V>> AllChildren<V>(this ISceneNode<V> node) where V : struct, IVector<V, double>
        {
            foreach (var child in node.Children.ToArray())
            {
                yield return child;
                foreach (var descendant in child.AllChildren())
                {
                    yield return descendant;
                }
            }
        }

        public static IEnumerable<T> ThisAndAllChildren<T>(this T item) where T : IChildren<T>
        {
            yield return item;
            if (item.Children == null)
            {
                yield break;
            }
            foreach (var child in item.Children.ToArray())
            {
                foreach (var descendant in child.ThisAndAllChildren())
                {
                    yield return descendant;
                }
            }
        }

        public static T Root<T>(this T item) where T : class, IParent<T>
        {
            while (item.Parent != null)
            {
                item = item.Parent;
            }
            return item;
        }

        // True when the line (in global coordinates) meets the node's geometry.
        public static bool Intersect(this IGeometryNode<Vector3> node, AstraSW.Math.LinearAlgebra.Geometry.D3.Line line)
        {
            if (node.Geometry == null || line == null)
            {
                return false;
            }
            var local = (AstraSW.Math.LinearAlgebra.Geometry.D3.Line)line.Clone();
            if (node.InverseGlobalTransformation != null)
            {
                local.Transform(node.InverseGlobalTransformation);
            }
            return AstraSW.Math.LinearAlgebra.Geometry.D3.Helper.IntersectionPoints(node.Geometry, local, 1e-9).Any();
        }

        public static bool IsGenerated<V>(this ISceneNode<V> node) where V : struct, IVector<V, double>
        {
            return node.DP.Value<bool>(SceneNode<V>.IsGeneratedProperty);
        }

        public static void SetIsGenerated<V>(this ISceneNode<V> node, bool value) where V : struct, IVector<V, double>
        {
            node.DP[SceneNode<V>.IsGeneratedProperty] = value;
        }

        public static D3.GeometryNode<G> Node3D<G>(this G geometry, IMaterial<Vector3> material = null) where G : class, IGeometry<Vector3>
        {
            return new D3.GeometryNode<G>(geometry, material);
        }
    }
}
