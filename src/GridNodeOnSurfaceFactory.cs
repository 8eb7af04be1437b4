/*
 * Fits a grid of child nodes onto a planar surface node and keeps that grid in step with the
 * surface. The surface geometry is rotated by a cached normal transformation, and the X1 and X3
 * extents of the rotated bounding box give a cached width-by-depth usable rectangle. For each
 * axis, count, step and padding are linked: the public helpers derive one of them from the others,
 * and CreateTransformation offsets each grid cell by the paddings. UpdateTransformation places the
 * factory on the surface and then lifts it by Height along its local Y axis. Changes to the
 * surface, its geometry or the paddings clear both caches and regenerate the children.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.XML;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Math.LinearAlgebra.Geometry.D3;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Nodes.Factories;
using static AstraSW.Physics.Qualities.SI;
using BuildingDesign.Properties;
using ModelResources = AstraSW.Modelling.Properties.Resources;
using PropertyHelper = AstraSW.Common.PropertyDefinitions.Helper;
using GeometryHelper = AstraSW.Math.LinearAlgebra.Geometry.Helper;

namespace BuildingDesign
{
    /// <summary>
    /// Grid factory whose cells lie in the plane of SurfaceNode, with a usable rectangle measured
    /// in the local frame where the surface normal is Y.
    /// </summary>
    public class GridNodeOnSurfaceFactory : GridNodeFactory, IDeserializable
    {
        #region fields

        /// <summary>
        /// Descriptor for the offset from the rectangle's width edge to the first column; values go
        /// through LeftPadding and its change handling regenerates the grid.
        /// </summary>
        public static readonly IProperty LeftPaddingProperty;


        /// <summary>
        /// Descriptor for the offset from the rectangle's depth edge to the first row; it is
        /// handled the same way as LeftPaddingProperty.
        /// </summary>
        public static readonly IProperty FrontPaddingProperty;


        /// <summary>
        /// Read-only descriptor whose value is Children.Count; DoRegenerate raises its change with
        /// the count from before regeneration.
        /// </summary>
        public static readonly IProperty ChildrenCountProperty;


        /// <summary>
        /// Descriptor for the surface the grid sits on; assigning it clears the cached rectangle
        /// and transformation and rebuilds the layout.
        /// </summary>
        public static readonly IProperty SurfaceNodeProperty;


        /// <summary>
        /// Descriptor for the lift above the surface along local Y, tagged with the metre quality.
        /// </summary>
        public static readonly IProperty HeightProperty;

        #endregion

        #region construction

        /// <summary>
        /// Registers the display-name resource key and group for each property, sets the metre unit
        /// on Height and makes ChildrenCount read-only.
        /// </summary>
        static GridNodeOnSurfaceFactory()
        {
            LeftPaddingProperty = PropertyHelper.PropertyOf<GridNodeOnSurfaceFactory>("LeftPadding", true);
            Metadata.Name.SetValue(LeftPaddingProperty.Metadata, new ResourceValue<string>("Group_GridNodeFactoryPaddingLeft"));
            Metadata.Group[LeftPaddingProperty.Metadata] = Resources.Group_GridNodeFactoryPadding;

            FrontPaddingProperty = PropertyHelper.PropertyOf<GridNodeOnSurfaceFactory>("FrontPadding", true);
            Metadata.Name.SetValue(FrontPaddingProperty.Metadata, new ResourceValue<string>("Group_GridNodeFactoryPaddingFront"));
            Metadata.Group[FrontPaddingProperty.Metadata] = Resources.Group_GridNodeFactoryPadding;

            SurfaceNodeProperty = PropertyHelper.PropertyOf<GridNodeOnSurfaceFactory>("SurfaceNode", true);
            Metadata.Name.SetValue(SurfaceNodeProperty.Metadata, new AstraSW.Modelling.ResourceValue<string>("Surface"));
            Metadata.Group[SurfaceNodeProperty.Metadata] = ModelResources.Group_GridNodeFactoryProperties;

            HeightProperty = PropertyHelper.PropertyOf<GridNodeOnSurfaceFactory>("Height", true);
            Metadata.Name.SetValue(HeightProperty.Metadata, new AstraSW.Common.Collections.ResourceValue<string>("Height"));
            Metadata.Group[HeightProperty.Metadata] = Resources.Group_GridNodeFactoryPadding;
            Metadata.Quality[HeightProperty.Metadata] = Base.Meter;
            
            // The read-only registration and the IsReadOnly metadata flag together keep the count
            // non-editable.
            ChildrenCountProperty = PropertyHelper.PropertyOfReadOnly<GridNodeOnSurfaceFactory>("ChildrenCount", new ResourceValue<string>("Count"));
            Metadata.IsReadOnly[ChildrenCountProperty.Metadata] = true;
            Metadata.Group[ChildrenCountProperty.Metadata] = Resources.Group_Design;

            // Changes the display name of the inherited Transformation property only when the
            // owner type is this factory.
            Metadata.Name.SetValue(TransformationProperty.Metadata, new ResourceValue<string>("NodeFactoryRotation"), typeof(GridNodeOnSurfaceFactory));
        }

        #endregion

        #region methods

        /// <summary>
        /// Gives outside callers a direct way to run Regenerate without changing any property.
        /// </summary>
        public void ForceRegenerate()
        {
            Regenerate();
        }

        /// <summary>
        /// The keys written here must match those read back in Activator.FillProperties; the
        /// surface is stored as a reference, not as a copy.
        /// </summary>
        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);

            data.AddValueType(_height, "Height");
            data.AddValueType(_leftPadding, "LeftPadding");
            data.AddValueType(_frontPadding, "FrontPadding");
            data.AddReferenceType(_surfaceNode, "SurfaceNode");
        }

        /// <summary>
        /// Lays out count items with DoDeploy over the usable rectangle, then sets each padding to
        /// the larger of half the item footprint and the centred padding. Example: width 10,
        /// WidthCount 3, WidthStep 3 gives a centred padding of (10 - 6) / 2 = 2; for an item 5
        /// wide the left padding becomes max(2.5, 2) = 2.5.
        /// </summary>
        public void Deploy(int count)
        {
            // A missing surface rectangle, a null template or a negative count leaves the grid
            // unchanged.
            if (UsableRectangle.IsNaN)
            {
                return;
            }
            if (Template == null)
            {
                return;
            }

            if (count < 0)
            {
                return;
            }

            var bb = Template.BoundingBox;
            // The footprint is taken after ItemRotation, so a rotated item reserves its rotated
            // width and depth.
            if (ItemRotation != null)
            {
                bb = GeometryHelper.TransformClone<IBoundingBox<Vector3>, Vector3>(bb, ItemRotation);
            }

            var itemSize = bb.Size;
            // Width comes from X1 and depth from X3, the two in-plane axes, because Y is the
            // surface normal.
            var sizes = new Size2(itemSize.X1, bb.BoundingBox.Size.X3);
            DoDeploy(count, UsableRectangle, sizes, true);

            double leftPadding = Math.Max(sizes.Width / 2.0, ComputePadding(WidthCount, WidthStep, UsableRectangle.Width));
            double frontPadding = Math.Max(sizes.Height / 2.0, ComputePadding(DepthCount, DepthStep, UsableRectangle.Height));

            // Each padding setter leads to Regenerate through DoOnPropertyChanged; the flag is set
            // around both assignments and a single Regenerate follows.
            SkipRegeneration = true;
            LeftPadding = leftPadding;
            FrontPadding = frontPadding;
            SkipRegeneration = false;

            Regenerate();
        }

        /// <summary>
        /// Sets one padding so that the space left over by the grid is split evenly on both sides.
        /// Example: depth 8, DepthCount 3, DepthStep 2 gives FrontPadding = (8 - 4) / 2 = 2. The
        /// result goes negative when the grid is longer than the rectangle.
        /// </summary>
        public void CenterPadding(bool frontPadding)
        {
            if (UsableRectangle.IsNaN)
            {
                return;
            }

            if (frontPadding)
            {
                FrontPadding = ComputePadding(DepthCount, DepthStep, UsableRectangle.Height);
            }
            else
            {
                LeftPadding = ComputePadding(WidthCount, WidthStep, UsableRectangle.Width);
            }
        }

        /// <summary>
        /// Sets one padding to half the template's unrotated bounding-box size on that axis (X3 for
        /// front, X1 for left), or to zero when there is no template or bounding box.
        /// </summary>
        public void MinimizePadding(bool frontPadding)
        {
            var itemSize = Vector3.Zero;
            if (Template != null && Template.BoundingBox != null)
            {
                itemSize = Template.BoundingBox.Size;
            }

            if (frontPadding)
            {
                FrontPadding = itemSize.X3 / 2.0;
            }
            else
            {
                LeftPadding = itemSize.X1 / 2.0;
            }
        }

        /// <summary>
        /// Derives the item count on one axis from its step; a step that is zero or negative
        /// changes nothing.
        /// </summary>
        public void ComputeCountFromStep(bool depth, bool paddingCalculate)
        {
            if (UsableRectangle.IsNaN)
            {
                return;
            }

            if (depth)
            {
                var depthStep = DepthStep;
                if (depthStep > 0)
                {
                    // With paddingCalculate, as many steps as fit in the full length become the
                    // count, and the padding is then centred. Example: width 10, step 3 gives
                    // count 3 and padding (10 - 6) / 2 = 2.
                    if (paddingCalculate)
                    {
                        DepthCount = Math.Max(1, (int)(UsableRectangle.Height / depthStep));
                        FrontPadding = (UsableRectangle.Height - depthStep * (DepthCount - 1)) / 2.0;
                    }
                    else
                    {
                        // The padding is kept and items are counted from it. Example: width 10,
                        // padding 1, step 3 gives floor(9 / 3) + 1 = 4 items, at 1, 4, 7 and 10.
                        var haveToFit = UsableRectangle.Height - FrontPadding;
                        DepthCount = Math.Max(1, (int)(haveToFit / depthStep) + 1);
                    }
                }
            }
            else
            {
                var widthStep = WidthStep;
                if (widthStep > 0)
                {
                    if (paddingCalculate)
                    {
                        WidthCount = Math.Max(1, (int)(UsableRectangle.Width / widthStep));
                        LeftPadding = (UsableRectangle.Width - widthStep * (WidthCount - 1)) / 2.0;
                    }
                    else
                    {
                        var haveToFit = UsableRectangle.Width - LeftPadding;
                        WidthCount = Math.Max(1, (int)(haveToFit / widthStep) + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Derives the step on one axis from its count, either keeping the padding or recomputing
        /// it.
        /// </summary>
        public void ComputeStepFromCount(bool depth, bool calculatePadding)
        {
            if (UsableRectangle.IsNaN)
            {
                return;
            }

            if (depth)
            {
                // With a fixed padding, the space between both paddings is divided into count - 1
                // gaps. Example: depth 10, padding 1, count 5 gives (10 - 2) / 4 = 2.
                if (DepthCount > 1 && !calculatePadding)
                {
                    var depthStep = RoundValue((UsableRectangle.Height - FrontPadding * 2) / (DepthCount - 1));

                    if (depthStep > 0)
                    {
                        DepthStep = depthStep;
                        return;
                    }
                }

                // Fallback used for a count of 1, when calculatePadding is set, or when the
                // fixed-padding step is not positive. Example: depth 10, count 5 gives step 2 and
                // padding (10 - 8) / 2 = 1.
                DepthStep = RoundValue(UsableRectangle.Height / DepthCount);
                FrontPadding = (UsableRectangle.Height - DepthStep * (DepthCount - 1)) / 2.0;
            }
            else
            {
                if (WidthCount > 1 && !calculatePadding)
                {
                    var widthStep = RoundValue((UsableRectangle.Width - LeftPadding * 2) / (WidthCount - 1));

                    if (widthStep > 0)
                    {
                        WidthStep = widthStep;
                        return;
                    }
                }

                WidthStep = RoundValue(UsableRectangle.Width / WidthCount); ;
                LeftPadding = (UsableRectangle.Width - WidthStep * (WidthCount - 1)) / 2.0;
            }
        }

        #endregion

        #region virtual methods

        /// <summary>
        /// Data read with a reader version below 7 gets its surface placement and child
        /// transformations rebuilt by UpdateLayout after loading.
        /// </summary>
        public virtual void OnActivated(IReader reader)
        {
            if (reader.Version < 7)
            {
                UpdateLayout();
            }
        }

        #endregion

        //--------------------------------------------------------------------------------

        #region properties

        public double LeftPadding
        {
            get { return _leftPadding; }
            set
            {
                // SetValue receives whether the value changed, together with the new and old
                // values, and the field is written only through the lambda.
                SetValue(LeftPaddingProperty.Name, value != _leftPadding, value, _leftPadding, () => _leftPadding = value);
            }
        }


        public double FrontPadding
        {
            get { return _frontPadding; }
            set
            {
                SetValue(FrontPaddingProperty.Name, value != _frontPadding, value, _frontPadding, () => _frontPadding = value);
            }
        }

        /// <summary>
        /// Height skips SetValue and raises no property change; instead, the factory is moved by
        /// the difference before the field is stored. Example: going from 0 to 2.5 translates by
        /// (0, 2.5, 0) mapped through Transformation.
        /// </summary>
        public double Height
        {
            get { return _height; }
            set
            {
                OnHeightChanged(_height, value);

                _height = value;
            }
        }

        public IGeometryNode<Vector3> SurfaceNode
        {
            get { return _surfaceNode; }
            set
            {
                SetValue(SurfaceNodeProperty.Name, value != _surfaceNode, value, _surfaceNode, () => _surfaceNode = value, true);
            }
        }

        public int ChildrenCount
        {
            // The count is read live, so PrepareRegeneration and DoRegenerate can compare it
            // before and after regeneration.
            get { return Children.Count; }
        }

        /// <summary>
        /// Yields the base properties first and then the padding, height and count descriptors.
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                {
                    foreach(var current in base.AvailableProperties)
                    {
                        yield return current;
                    }
                }
                yield return LeftPaddingProperty;
                yield return FrontPaddingProperty;

                yield return HeightProperty;
                yield return ChildrenCountProperty;
            }
        }

        /// <summary>
        /// Computed lazily and cached until InvalidateUsableRectangle runs. It stays NaN when there
        /// is no surface, the surface is invalid or no normal transformation exists, and in that
        /// case the layout methods return early.
        /// </summary>
        public Size2 UsableRectangle
        {
            get
            {
                if (_usableRectangle.IsNaN && SurfaceNode != null)
                {
                    var surface = SurfaceNode.Geometry as ISurface<Vector3>;
                    if (surface != null && surface.IsValid && SurfaceNormalTransformation != null)
                    {
                        // The geometry is cloned before it is transformed, so the surface node's
                        // own geometry is not rotated.
                        var usableSurface = SurfaceNode.Geometry.Clone() as IGeometry<Vector3>;
                        usableSurface.Transform(SurfaceNormalTransformation);
                        var bbox = usableSurface.BoundingBox;
                        _usableRectangle = new Size2(bbox.Size.X1, bbox.Size.X3);
                    }
                }
                return _usableRectangle;
            }
        }
        /// <summary>
        /// Cached rotation of the surface's local geometry about the origin: a rotation from the
        /// plane normal to E3, followed by one from E3 to E2. It stays null for geometry that is
        /// not planar, and the surface's global transformation is not included.
        /// </summary>
        public ITransformation<Vector3, double> SurfaceNormalTransformation
        {
            get
            {
                if (_surfaceNormalTransformation == null && SurfaceNode != null)
                {
                    var planarGeometry = SurfaceNode.Geometry as IPlanarGeometry;
                    if (planarGeometry != null)
                    {
                        Vector3 surfaceNormal = planarGeometry.Plane.Normal;
                        _surfaceNormalTransformation = MatrixD3.Rotation(surfaceNormal, Vector3.E3, Vector3.Zero);
                        _surfaceNormalTransformation = _surfaceNormalTransformation.Append(MatrixD3.Rotation(Vector3.E3, Vector3.E2, Vector3.Zero));
                    }
                }

                return _surfaceNormalTransformation;
            }
        }
        #endregion

        #region stuff

        /// <summary>
        /// A count of n leaves n - 1 gaps, so the padding is half of what remains. Example: length
        /// 10, count 3, step 3 gives (10 - 6) / 2 = 2.
        /// </summary>
        protected static double ComputePadding(int count, double step, double length)
        {
            return (length - (count - 1) * step) / 2.0;
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Rebuilds the placement and regenerates. When the number of children has not changed, the
        /// original node instances are put back by index with the new transformations, so existing
        /// nodes keep their identity; otherwise the new children are kept.
        /// </summary>
        protected virtual void UpdateLayout()
        {
            InvalidateUsableRectangle();
            UpdateTransformation();

            var originalNodes = Children.ToArray();
            Regenerate();

            if (originalNodes.Length != Children.Count)
            {
                return;
            }
            for (int i = 0; i < Children.Count; i++)
            {
                originalNodes[i].Transformation = Children[i].Transformation;
                Children[i] = originalNodes[i];
            }
        }

        /// <summary>
        /// Records the count before regeneration, and resets it to 0 when the base declines to
        /// regenerate.
        /// </summary>
        protected override bool PrepareRegeneration()
        {
            _previousChildrenCount = ChildrenCount;
            if (base.PrepareRegeneration())
            {
                return true;
            }

            _previousChildrenCount = 0;
            return false;
        }

        /// <summary>
        /// Raises the ChildrenCount change with the recorded old value only if regeneration changed
        /// the count.
        /// </summary>
        protected override void DoRegenerate()
        {
            base.DoRegenerate();
            if (_previousChildrenCount != ChildrenCount)
            {
                OnPropertyChanged(ChildrenCountProperty.Name, ChildrenCount, _previousChildrenCount);
            }
        }

        /// <summary>
        /// Handles change names forwarded from SurfaceNode with a dotted prefix.
        /// </summary>
        protected override void DoOnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.DoOnPropertyChanged(e);
            switch (e.PropertyName)
            {
                // A moved surface keeps its size, so only the factory's placement is rebuilt and
                // the children are not regenerated.
                case "SurfaceNode.GlobalTransformation":
                    InvalidateUsableRectangle();
                    UpdateTransformation();
                    break;
                default:
                    // Any geometry sub-change may alter the rectangle, so the children are
                    // regenerated as well.
                    if (e.PropertyName != null && e.PropertyName.StartsWith("SurfaceNode.Geometry"))
                    {
                        InvalidateUsableRectangle();
                        UpdateTransformation();
                        Regenerate();
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles changes to this factory's own properties by name.
        /// </summary>
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            switch (propertyName)
            {
                case "LeftPadding":
                case "FrontPadding":
                    Regenerate();
                    break;
                case "SurfaceNode":
                    InvalidateUsableRectangle();
                    UpdateTransformation();
                    Regenerate();
                    break;
            }
        }

        /// <summary>
        /// A node is valid when a line through each corner of its global bounding box, running
        /// along the surface normal, intersects the surface. With no surface, no geometry or no
        /// rectangle, every node passes.
        /// </summary>
        protected override bool IsNodeValid(ISceneNode<Vector3> node)
        {
            if (SurfaceNode == null || SurfaceNode.Geometry == null || UsableRectangle.IsNaN)
            {
                return true;
            }
            var bbox = node.GlobalBoundingBox;
            IEnumerable<Vector3> corners;
            // A node without a bounding box is tested at its global origin alone.
            if (bbox == null)
            {
                var globalPosition = Vector3.Zero;
                if (node.GlobalTransformation != null)
                {
                    node.GlobalTransformation.TransformPoint(ref globalPosition);
                }
                corners =  globalPosition.ToEnumerable();
            }
            else
            {
                // A zero-size box has identical corners, so testing one corner is enough.
                if (bbox.HalfSize.IsZero)
                {
                    corners = bbox.Corners.First().ToEnumerable();
                }
                else
                {
                    corners = bbox.Corners;
                }
            }

            // Local E2 is the surface normal, because Transformation starts from the inverse of
            // the normal rotation that maps the normal to E2.
            var surfaceNormal = Vector3.E2;
            if (GlobalTransformation != null)
            {
                GlobalTransformation.TransformVector(ref surfaceNormal);
            }

            foreach (var corner in corners)
            {
                var line = new Line(corner, surfaceNormal);
                var intersects = SurfaceNode.Intersect(line);
                if (!intersects)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Grid coordinates measured from the rectangle's edges are shifted so that 0 lies at
        /// mid-rectangle. Example: width 10, LeftPadding 2, x 3 gives -5 + 2 + 3 = 0.
        /// </summary>
        protected override ITransformation<Vector3, double> CreateTransformation(double x, double y)
        {
            x = -UsableRectangle.Width/2 + LeftPadding + x;
            y = -UsableRectangle.Height/2 + FrontPadding + y;
            return base.CreateTransformation(x, y);
        }

        /// <summary>
        /// Clears the clone's caches so it recomputes them from its own surface.
        /// </summary>
        protected override object DoClone()
        {
            var clone = base.DoClone() as GridNodeOnSurfaceFactory;
            clone._surfaceNormalTransformation = null;
            clone._usableRectangle = Size2.NaN;
            return clone;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Builds Transformation in this order: undo the normal rotation, translate to the
        /// surface's bounding-box position, apply the surface's global transformation, then the
        /// parent's inverse so the result is relative to the parent. Nothing changes for a surface
        /// that is not planar or not valid.
        /// </summary>
        private void UpdateTransformation()
        {
            var surfaceNode = SurfaceNode as ISceneNode<Vector3>;
            if (surfaceNode != null && surfaceNode.Geometry is IPlanarGeometry && (surfaceNode.Geometry as ISurface<Vector3>).IsValid && SurfaceNormalTransformation != null)
            {
                var planarGeometry = surfaceNode.Geometry as IPlanarGeometry;
                Vector3 surfaceNormal = planarGeometry.Plane.Normal;
                Vector3 point = planarGeometry.BoundingBox.Position;
                ITransformation<Vector3, double> transformation = SurfaceNormalTransformation.Inverse;

                transformation = transformation.Append(MatrixD3.Translation(point));

                if (surfaceNode.GlobalTransformation != null)
                {
                    transformation = transformation.Append(surfaceNode.GlobalTransformation);
                }
                if (Parent != null && Parent.GlobalTransformation != null)
                {
                    transformation = transformation.Append(Parent.InverseGlobalTransformation);
                }
                Transformation = transformation;
                // Replacing Transformation drops the earlier lift, so the full Height is applied
                // again from 0.
                OnHeightChanged(0, Height);
            }
        }

        /// <summary>
        /// Converts the height difference along local Y into a vector through Transformation, then
        /// moves the factory by it.
        /// </summary>
        private void OnHeightChanged(double oldHeight, double newHeight)
        {
            var direction = new Vector3(0, newHeight - oldHeight, 0);
            if (Transformation != null)
            {
                Transformation.TransformVector(ref direction);
            }

            var translation = MatrixD3.Translation(direction);
            Transform(translation);
        }

        /// <summary>
        /// Clears both caches; the next UsableRectangle or SurfaceNormalTransformation read
        /// recomputes them.
        /// </summary>
        private void InvalidateUsableRectangle()
        {
            _surfaceNormalTransformation = null;
            _usableRectangle = Size2.NaN;
        }

        #endregion

        #region fields

        private double _height;
        private double _leftPadding;
        private double _frontPadding;

        private IGeometryNode<Vector3> _surfaceNode;

        /// <summary>
        /// NaN marks the rectangle as not yet computed or not computable.
        /// </summary>
        private Size2 _usableRectangle = Size2.NaN;
        private ITransformation<Vector3, double> _surfaceNormalTransformation;

        /// <summary>
        /// Child count captured in PrepareRegeneration for the change notification raised in
        /// DoRegenerate.
        /// </summary>
        private int _previousChildrenCount;

        #endregion

        #region nested types

        /// <summary>
        /// Recreates a factory during deserialization from the values written by Serialize.
        /// </summary>
        public class Activator : GridNodeFactory.Activator
        {
            #region methods
            /// <summary>
            /// Returns a blank instance; FillProperties supplies its state afterwards.
            /// </summary>
            public override object CreateObject(IDeserializationData data)
            {
                return new GridNodeOnSurfaceFactory();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                // The base fills the inherited grid values first, so the surface assignment below
                // runs with them already in place.
                base.FillProperties(data, item);

                var factory = item as GridNodeOnSurfaceFactory;
                // Paddings and height go straight into the fields to avoid regeneration and the
                // height offset. SurfaceNode uses its setter, so its change handling runs and
                // places the factory at the stored height.
                factory._leftPadding = (double)data.GetPropertyValue("LeftPadding");
                factory._frontPadding = (double)data.GetPropertyValue("FrontPadding");
                factory._height = (double)data.GetPropertyValue("Height");

                factory.SurfaceNode = (IGeometryNode<Vector3>)data.GetPropertyValue("SurfaceNode");

            }

            #endregion
        }

        #endregion
    }
}
