using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry.D3;

namespace BuildingDesign.CAD
{
    /// <summary>
    /// This class represents wizard data, which wreates a cuboid model based on information from CAD (any supported CAD application).
    /// </summary>
    public class CADObjectWizardData : AstraSW.UI.WPF.Wizard.OnePageWizardDataBase, AstraSW.Common.PropertyDefinitions.IHaveAvailableProperties
    {
        #region public static Properties

        /// <summary>
        /// Gets property definition for <see cref="Height" /> property.
        /// </summary>
        public static readonly AstraSW.Common.PropertyDefinitions.IProperty HeightProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<CADObjectWizardData>(
            "Height",
            true,
            false).AgregateMetadata(
                (AstraSW.Common.Metadata.Name.Set)AstraSW.Common.Properties.Resources.Height,
                (AstraSW.Common.Metadata.Group.Set)AstraSW.Math.Properties.Resources.Geometry,
                (AstraSW.Common.Metadata.Quality.Set)AstraSW.Physics.Qualities.SI.Base.Meter);

        /// <summary>
        /// Gets property definition for <see cref="Points" /> property.
        /// </summary>
        public static readonly AstraSW.Common.PropertyDefinitions.IProperty PointsProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<CADObjectWizardData>(
            "Points",
            true,
            false).AgregateMetadata(
                (AstraSW.Common.Metadata.Name.Set)BuildingDesign.CAD.Properties.Resources.GetPointsFromCAD,
                (AstraSW.Common.Metadata.Group.Set)BuildingDesign.CAD.Properties.Resources.CADGroup);

        /// <summary>
        /// Gets property definition for <see cref="Corners" /> property.
        /// </summary>
        public static readonly AstraSW.Common.PropertyDefinitions.IProperty CornersProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<CADObjectWizardData>(
            "Corners",
            true,
            false).AgregateMetadata(
                (AstraSW.Common.Metadata.Name.Set)BuildingDesign.CAD.Properties.Resources.GetCornersFromCAD,
                (AstraSW.Common.Metadata.Group.Set)BuildingDesign.CAD.Properties.Resources.CADGroup);
        #endregion
        #region public Properties

        #region Parent

        /// <summary>
        /// Gets <see cref="AstraSW.Modelling.Scene.Nodes.ISceneNode{AstraSW.Math.LinearAlgebra.Vector3}">ISceneNode</see> as a parent of the object being inserted.
        /// </summary>
        /// <value>
        /// A <see cref="AstraSW.Modelling.Scene.Nodes.ISceneNode{AstraSW.Math.LinearAlgebra.Vector3}">ISceneNode</see>, which will be parent for the object being inserted.
        /// </value>
        public AstraSW.Modelling.Scene.Nodes.ISceneNode<AstraSW.Math.LinearAlgebra.Vector3> Parent
        {
            get
            {
                return _parent;
            }
        }
        private AstraSW.Modelling.Scene.Nodes.ISceneNode<AstraSW.Math.LinearAlgebra.Vector3> _parent;
        #endregion
        #region Object

        /// <summary>
        /// Gets the <see cref="AstraSW.Modelling.Scene.Nodes.ISceneNode{AstraSW.Math.LinearAlgebra.Vector3}">ISceneNode</see> that represents newly created object.
        /// </summary>
        /// <value>
        /// A <see cref="AstraSW.Modelling.Scene.Nodes.ISceneNode{AstraSW.Math.LinearAlgebra.Vector3}">ISceneNode</see> that represents newly created object.
        /// </value>
        public AstraSW.Modelling.Scene.Nodes.ISceneNode<AstraSW.Math.LinearAlgebra.Vector3> Object
        {
            get
            {
                return _object;
            }
            set
            {
                // Raises the change through SetValue only when the reference differs; CanFinish
                // depends on this value, so it must be set after the node has been built.
                SetValue("Object", _object != value, value, _object, () => _object = value);
            }
        }
        private AstraSW.Modelling.Scene.Nodes.ISceneNode<AstraSW.Math.LinearAlgebra.Vector3> _object;
        #endregion
        #region Height

        /// <summary>
        /// Gets or sets the height of the <see cref="Object" />.
        /// </summary>
        /// <value>
        /// A value in meters, which represent the height of the object being created. Default value is 1 meter.
        /// </value>
        public double Height
        {
            get
            {
                return _height;
            }
            set
            {
                // Setting a new height reaches DoOnPropertyChanged, which rebuilds the object from
                // the current points. A height of 0 leaves a flat polygon instead of an extrusion.
                SetValue("Height", value != _height, value, _height, () => _height = value);
            }
        }
        private double _height;
        #endregion
        #region Points

        /// <summary>
        /// Gets or sets the base layout <see cref="AstraSW.Math.LinearAlgebra.Geometry.D3.Polygon" /> for the <see cref="Object" />.
        /// </summary>
        /// <value>
        /// An <see cref="AstraSW.Math.LinearAlgebra.Geometry.D3.Polygon" />, which represent the base layout polygon. Default value is <see langword="null" />.
        /// </value>
        public AstraSW.Common.Collections.INotifyChangeList<AstraSW.Math.LinearAlgebra.Vector3> Points
        {
            get
            {
                return _points;
            }
            set
            {
                // The comparison is by reference, so changing items inside the same list raises
                // nothing and leaves the object unchanged until a new list is assigned.
                SetValue("Points", _points != value, value, _points, () => _points = value);
            }
        }
        private AstraSW.Common.Collections.INotifyChangeList<AstraSW.Math.LinearAlgebra.Vector3> _points;
        #endregion
        #region Corners

        /// <summary>
        /// Gets or sets two <see cref="AstraSW.Math.LinearAlgebra.Vector3">Points</see> that represent opposite corners of the object to be inserted.
        /// </summary>
        /// <value>
        /// An <see cref="System.Collections.Generic.IList{T}">IList</see> of <see cref="AstraSW.Math.LinearAlgebra.Vector3">Points</see> that represent opposite corners of the object to be inserted.
        /// </value>
        public System.Collections.Generic.IList<AstraSW.Math.LinearAlgebra.Vector3> Corners
        {
            get
            {
                return _corners;
            }
            set
            {
                // Only a new list reference rebuilds the outline; changing items in the current
                // list does nothing here.
                if (_corners == value)
                {
                    return;
                }
                _corners = value;
                OnCornersChanged();
            }
        }
        private System.Collections.Generic.IList<AstraSW.Math.LinearAlgebra.Vector3> _corners;
        #endregion

        #region AvailableProperties

        /// <summary>
		/// Holds the collection of the available properties.
		/// </summary>
        /// <value>
        /// An <see cref="System.Collections.Generic.IEnumerable{T}">IEnumerable</see> of all available properties.
        /// </value>
        public System.Collections.Generic.IEnumerable<AstraSW.Common.PropertyDefinitions.IProperty> AvailableProperties
		{
			get
			{
                // The order of the yields sets the order in which properties are offered, with
                // height first and then the two ways of picking the outline.
                yield return HeightProperty;
                yield return CornersProperty;
                yield return PointsProperty;
			}
        }
		#endregion

        #region CanFinish

        /// <summary>
        /// Gets a value indicating whether the wizard can finish (whether it has enough data). The wizzard can finish only when the <see cref="Object" /> exists.
        /// </summary>
        /// <value>
        /// <see langword="true" />, if the <see cref="Object" /> exist (not <see langword="null" />); otherwise <see langword="false" />;
        /// </value>
        public override bool CanFinish
        {
            get
            {
                return this.Object != null;
            }
        }
        #endregion

        #region Result

        /// <summary>
        /// Gets the result of the wizard. This wizard does not provide any result.
        /// </summary>
        /// <value>
        /// Nothing.
        /// </value>
        /// <exception cref="System.InvalidOperationException">This wizzard does not supply any result.</exception>
        public override object Result
        {
            get
            {
                // Callers must use Object, which is also added to Parent.Children, rather than
                // reading a result.
                throw new System.InvalidOperationException("This wizzard does not supply any result.");
            }
        }
        #endregion
        #endregion
        #region Methods

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CADObjectWizardData" /> class.
        /// </summary>
        /// <param name="parent">The <see cref="AstraSW.Modelling.Scene.Nodes.ISceneNode{AstraSW.Math.LinearAlgebra.Vector3}">ISceneNode</see> that will be parent of the <see cref="Object" />.</param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="parent" /> is <see langword="null" />.
        /// </exception>
        public CADObjectWizardData(AstraSW.Modelling.Scene.Nodes.ISceneNode<AstraSW.Math.LinearAlgebra.Vector3> parent)
        {
            AstraSW.Common.ValidationHelper.ValidateNonNullArgument(parent, "parent");
            _parent = parent;
            // The default height of 1 meter means the first outline is extruded without the user
            // entering anything.
            _height = 1;
        }
        #endregion

        #region Clear

        /// <summary>
        /// Releases any references that this instance holds.
        /// </summary>
        public override void Clear()
        {
        }
        #endregion
        #region DoOnPropertyChanged

        /// <summary>
        /// Raises the <see cref="AstraSW.Common.DynamicObject.PropertyChanged" />, <see cref="AstraSW.Common.DynamicObject.PropertyChangedEx" /> events and <see cref="AstraSW.Common.DynamicObject.OnPropertyChanged" />.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="newValue">The new value.</param>
        /// <param name="oldValue">The old value.</param>
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            switch (propertyName)
            {
                case "Points":
                {
                    // The earlier node is detached before anything else, so an outline that is
                    // rejected below leaves the parent with no object from this wizard, and
                    // Object is cleared.
                    if (oldValue != null && Object != null)
                    {
                        Parent.Children.Remove(Object);
                        Object = null;
                    }
                    // At least three points are needed to span a plane; with fewer the old node
                    // stays removed and no new one is built.
                    if (_points == null || _points.Count <= 2)
                    {
                        break;
                    }
                    Vector3 min;
                    Vector3 max;
                    _points.MinMaxCoordinates(out min, out max);
                    // The anchor is the outline point nearest the corner with the smallest X1 and
                    // X2 and the largest X3. The geometry is built around it and the node
                    // transformation moves it back into place.
                    Vector3 center = _points.ClosestTo(new Vector3(min.X1, min.X2, max.X3));
                    MatrixD3 trans = MatrixD3.Translation(center);
                    // A clone is shifted so the list held in Points keeps the coordinates that
                    // were picked.
                    AstraSW.Common.Collections.INotifyChangeList<Vector3> points = AstraSW.Common.Collections.Helper.Clone(_points) as AstraSW.Common.Collections.INotifyChangeList<Vector3>;
                    points.TransformPoints(trans.Inverse);
                    AstraSW.Modelling.Geometry.D3.Polygon polygon = new AstraSW.Modelling.Geometry.D3.Polygon(points);
                    Plane plane = polygon.Plane;
                    Vector3 normal = plane.Normal;
                    // Collinear or repeated points give no defined normal, so no object is built.
                    if (normal.IsNaN())
                    {
                        break;
                    }
                    // The outline is flipped when its normal points against E2, so the extrusion
                    // always runs toward positive E2.
                    if (polygon.Plane.Normal.DotProduct(Vector3.E2) < 0)
                    {
                        polygon.Flip();
                    }
                    AstraSW.Modelling.Geometry.D3.IGeometry geometry = Height != 0 ? new AstraSW.Modelling.Geometry.D3.ExtrudedGeometryVector(polygon, Height, false) : polygon;
                    AstraSW.Modelling.Scene.Nodes.D3.GeometryNode<AstraSW.Modelling.Geometry.D3.IGeometry> node = AstraSW.Modelling.Scene.Nodes.Helper.Node3D(geometry, AstraSW.Common.Helper.CloneOrDefault(BuildingDesign.Project.Helper.DefaultMaterial));
                    node.Name = BuildingDesign.CAD.Properties.Resources.CADObject;
                    BuildingDesign.Project.Helper.SetSemantic(node, "Object");
                    if (Parent.HasTransformation)
                    {
                        // Appending the parent's inverse transformation cancels the parent's
                        // placement, so the node sits at the picked coordinates in world space.
                        node.Transformation = trans.Append(Parent.Transformation.Inverse);
                    }
                    else
                    {
                        node.Transformation = trans;
                    }
                    // Object is set before the node is added to Parent, so CanFinish becomes true
                    // as soon as a valid outline exists.
                    Object = node;
                    Parent.Children.Add(node);
                    break;
                }
                case "Height":
                {
                    if (!AstraSW.Common.Collections.Helper.IsNullOrEmpty(_points))
                    {
                        // Old and new values are both the current list, so the Points branch
                        // rebuilds with the new height. Because oldValue is not null, the previous
                        // node is removed first.
                        OnPropertyChanged(PointsProperty.Name, _points, _points);
                    }
                    break;
                }
            }
        }
        private void OnCornersChanged()
        {
            System.Collections.Generic.IList<Vector3> corners = Corners;
            // Exactly two opposite corners are required; any other count leaves the current object
            // as it is.
            if (AstraSW.Common.Collections.Helper.IsNullOrEmpty(corners) || corners.Count != 2)
            {
                return;
            }
            AstraSW.Common.Collections.NotifyChangeList<Vector3> polyLine = new AstraSW.Common.Collections.NotifyChangeList<Vector3>();
            polyLine.Add(corners[0]);
            // The four points make a rectangle in the plane of constant X2 taken from the first
            // corner. For example, corners (0,0,0) and (4,5,3) give (0,0,0), (4,0,0), (4,0,3),
            // (0,0,3), so the second corner's X2 is not used.
            polyLine.Add(new Vector3(corners[1].X1, corners[0].X2, corners[0].X3));
            polyLine.Add(new Vector3(corners[1].X1, corners[0].X2, corners[1].X3));
            polyLine.Add(new Vector3(corners[0].X1, corners[0].X2, corners[1].X3));
            // Assigning Points goes through the Points rebuild, so a pair of corners builds the
            // object the same way a picked polyline does.
            Points = polyLine;
        }
        #endregion
        #endregion
    }
}
