/*
 * Abstract base for wizard factories that build an opening on one segment of a wall. Assigning
 * Wall splits the wall's border into WallSegments and resets the selected index. The static
 * constructor registers the editable properties and gives the segment index a combo box editor fed
 * by AvailableWallSegments. CreateObject takes child nodes from the subclass, positions the result
 * at the selected segment, and orients it to the segment normal when the segment is parametric.
 */
using System.Collections.Generic;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.UI.WPF;
using AstraSW.UI.WPF.PropertyDefinitions;
using AstraSW.Common.Factories;
using System.Linq;
using AstraSW.Common.PropertyDefinitions;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using AstraSW.Common;

namespace BuildingDesign.Opening.Wizard.Factories
{
    public abstract class OpeningFactory : Factory<IOpening>, IHaveAvailableProperties
    {
        public static readonly IProperty WallSegmentProperty;
        public static readonly IProperty OffsetProperty;

        private IGeometry<Vector3> _wall;
        private int _wallSegment;
        private double _offset;

        static OpeningFactory()
        {
            OffsetProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<OpeningFactory>("Offset");
            AstraSW.Common.Metadata.Name[OffsetProperty.Metadata] = Properties.Resources.Offset;

            WallSegmentProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<OpeningFactory>("WallSegmentIndex");
            AstraSW.Common.Metadata.Name[WallSegmentProperty.Metadata] = Properties.Resources.WallSegment;

            // The combo box's selected item is bound to the property value, and its items are
            // bound by name to AvailableWallSegments on the same factory, so the choices follow
            // the current wall.
            DataTemplate segmentTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<ComboBox>(Selector.SelectedItemProperty, ValueControl.AssigningEditorBinding);
            segmentTemplate.VisualTree.SetBinding(ItemsControl.ItemsSourceProperty, PropertyControl.CreateOtherItemPropertyBinding("OpeningFactory.AvailableWallSegments", null));
            AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[WallSegmentProperty.Metadata] = segmentTemplate;
        }

        public OpeningFactory(IGeometry<Vector3> wall)
            : this(Properties.Resources.Opening)
        {
        }

        public OpeningFactory(string name, string description = null)
            : base(name, description)
        {
        }

        public IEnumerable<int> AvailableWallSegments
        {
            get
            {
                if (WallSegments != null)
                {
                    // Yields segment positions 0..n-1 rather than geometries; for example, a
                    // border of four segments offers 0, 1, 2 and 3.
                    return WallSegments.Select((g, i) => i);
                }
                else
                {
                    return Enumerable.Empty<int>();
                }
            }
        }

        public virtual IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return WallSegmentProperty;
                yield return OffsetProperty;
            }
        }

        public int WallSegmentIndex
        {
            get { return _wallSegment; }
            set
            {
                SetValue("WallSegmentIndex", value != _wallSegment, value, _wallSegment, () => { _wallSegment = value; });
            }
        }

        public double Offset
        {
            get { return _offset; }
            set
            {
                SetValue("Offset", value != _offset, value, _offset, () => { _offset = value; });
            }
        }

        public IList<IGeometry<Vector3>> WallSegments
        {
            get;
            private set;
        }

        public IGeometry<Vector3> Wall
        {
            get { return _wall; }
            set
            {
                // Assigning a new wall goes through OnSetWall, which rebuilds WallSegments and
                // resets WallSegmentIndex to the first segment.
                SetValue("Wall", !ReferenceEquals(value, _wall), value, _wall, () => { OnSetWall(value); });
            }
        }

        protected abstract IEnumerable<ISceneNode<Vector3>> CreateOpeningNodes();

        public override IOpening CreateObject()
        {
            Opening result = new Opening();

            var nodes = CreateOpeningNodes();
            AstraSW.Common.Collections.Helper.Add(result.Children, nodes);

            // Throws NullReferenceException when no bordered wall has been set, and
            // ArgumentOutOfRangeException when the index is past the last segment.
            IGeometry<Vector3> segmentWall = WallSegments[WallSegmentIndex];
            result.Transformation = MatrixD3.Translation(segmentWall.BoundingBox.Position);
            if (segmentWall is IParametricSurface<Vector3>)
            {
                IParametricSurface<Vector3> segmentSurface = segmentWall as IParametricSurface<Vector3>;
                // The normal is sampled only at parameter (0, 0). The rotation that maps the local
                // z axis (E3) onto it is prepended to the translation.
                Vector3 normal = segmentSurface.Normal(true, new Vector2(0, 0));
                result.Transformation = result.Transformation.Prepend(MatrixD3.Rotation(Vector3.E3, normal, Vector3.Zero));
            }

            result.Name = Name;
            BuildingDesign.Project.Helper.SetSemantic(result, "Opening");
            return result;
        }

        private void OnSetWall(IGeometry<Vector3> value)
        {
            _wall = value;
            // The index is reset through its setter before WallSegments is replaced, so a listener
            // notified of that change still sees the previous segment list.
            WallSegmentIndex = 0;
            if (Wall != null && Wall is IGeometryWithBorder<ISurface<Vector3>, Vector3>)
            {
                // Each border element is cast with as, so a non-IGeometry element becomes a null
                // entry that fails later in CreateObject. A wall without a border leaves
                // WallSegments null and AvailableWallSegments empty.
                WallSegments = (Wall as IGeometryWithBorder<ISurface<Vector3>, Vector3>).Border.Select(g => g as IGeometry<Vector3>).ToList();
            }
            else
            {
                WallSegments = null;
            }
        }
    }
}
