/*
 * Configures the 3D display mode. Each instance owns one of each geometry, brush and node viewer
 * it uses, and offers five named view mode items. Each item's callback adds viewers to the mode's
 * NodeViewers, GeometryViewers and BrushViewers lists and narrows their IsSuitable filters. The
 * nested Activator rebuilds an instance during deserialization through the protected constructor,
 * then restores the illumination range that Serialize writes. That range lives only inside the two
 * IlluminatedMeshViewer brushes, so CreateViewers must run before the property setters,
 * ReCreateViewMode or ClearSuitabilities touch any viewer.
 */
using System;

using AstraSW.Common;
using AstraSW.Common.XML;
using AstraSW.Common.Events;
using AstraSW.Common.Collections;

using AstraSW.Math;
using AstraSW.Math.LinearAlgebra;

using AstraSW.Physics;

using AstraSW.Data;
using AstraSW.Data.XML;

using AstraSW.Modelling.Geometry;
using AstraSW.Modelling.Geometry.D3;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Views;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Sharpdx.Views;
using AstraSW.Modelling.Sharpdx.Scene.D3.Viewers;
using AstraSW.Modelling.Sharpdx.Scene.Views;

using BuildingDesign.Project;
using AstraSW.Lighting.Sharpdx.Scene.Viewers;
using BuildingDesign.Viewers;

namespace BuildingDesign.Project.ViewMode
{
	public class ViewMode3D : ViewMode<Vector3>
	{
		#region public class Activator : ViewMode<Vector3>.Activator
		/// <summary>
		/// Deserialization factory: CreateObject makes a bare instance, and FillProperties then
		/// restores its state from the stored data.
		/// </summary>
		public class Activator : ViewMode<Vector3>.Activator
		{
			#region Methods
			/// <summary>
			/// The item must be a ViewMode3D; otherwise the as-cast yields null and the first
			/// property assignment throws NullReferenceException.
			/// </summary>
			public override void FillProperties(IDeserializationData data, object item)
			{
				base.FillProperties(data, item);

				ViewMode3D viewMode = item as ViewMode3D;

				// The property names match those written by Serialize, and the unboxing cast
				// requires each stored value to be a boxed double.
				viewMode.MinIllumination = (double)data.GetPropertyValue("MinIllumination");
				viewMode.MaxIllumination = (double)data.GetPropertyValue("MaxIllumination");

				// The filters and shaders are rebuilt only after the range is restored, mirroring
				// the order used in the public constructor.
				viewMode.ReCreateViewMode();
				Helper.UseCompiledShaders(viewMode);
			}

			/// <summary>
			/// Uses the protected constructor, which creates the viewers but leaves the
			/// illumination range and view mode setup to FillProperties.
			/// </summary>
			public override object CreateObject(IDeserializationData data)
			{
				return new ViewMode3D();
			}
			#endregion
		}
		#endregion

		/// <summary>
		/// Shared by every instance: the filled geometry viewer's vertex layout carries positions
		/// and normals only.
		/// </summary>
		private static readonly VertexDeclaration _filledGeometryVertexDeclaration = new VertexDeclaration(AstraSW.Modelling.Sharpdx.Helper.PositionsElement, AstraSW.Modelling.Sharpdx.Helper.NormalsElement);

		#region Constructors
		/// <summary>
		/// The public constructor gives the base the default material and null for its two other
		/// arguments.
		/// </summary>
		public ViewMode3D(NotifyChangeList<ViewModeItem<Vector3>> viewModeItems) :
			base(viewModeItems, Helper.DefaultMaterial, null, null)
		{
			// Must come first because the MinIllumination and MaxIllumination setters write into
			// brush viewers created here.
			CreateViewers();
			// The default range of 0 to 1000 applies only to modes built here; deserialized modes
			// take their range from the stored data instead.
			MinIllumination = 0;
			MaxIllumination = 1000;

			_colorStrokeBrushViewer = CreateColorStrokeViewer();
			ReCreateViewMode();

			Helper.UseCompiledShaders(this);
		}

		/// <summary>
		/// Used by Activator.CreateObject; it leaves the illumination range at whatever the freshly
		/// created brush viewers hold.
		/// </summary>
		protected ViewMode3D()
		{
			CreateViewers();
		}

		/// <summary>
		/// Every viewer field is assigned here, so any property getter or AddView callback can rely
		/// on a non-null viewer.
		/// </summary>
		private void CreateViewers()
		{
			_illuminatedGeometryViewer = new IlluminatedGeometryViewer();
			_filledGeometryViewer = new FilledGeometryViewer(_filledGeometryVertexDeclaration);
			_wireGeometryViewer = new WireGeometryViewer();
			_simpleWireGeometryViewer = new SimpleWireGeometryViewer();
			_pointGeometryViewer = new EvaluationPointGeometryViewer();
			_textGeometryViewer = new AstraSW.Modelling.Sharpdx.Scene.Viewers.TextSpriteViewer<Vector3>();
			// The three isoline viewers differ only in which band of evaluated values they
			// display: below, good and above.
			_belowIsolinesGeometryViewer = new EvaluationPointIsolinesViewer(EvaluationPointIsolinesViewer.DisplayedValues.Below);
			_desiredIsolinesGeometryViewer = new EvaluationPointIsolinesViewer(EvaluationPointIsolinesViewer.DisplayedValues.Good);
			_aboveIsolinesGeometryViewer = new EvaluationPointIsolinesViewer(EvaluationPointIsolinesViewer.DisplayedValues.Above);
			_isolinesValueViewer = new IsolinesValueViewer();
			_lightBrushViewer = new LightBrushViewer();
			// The intensity and illumination brushes are both IlluminatedMeshViewer, built with
			// different constructor arguments, and always receive the same Min and Max values.
			_intensityBrushViewer = new IlluminatedMeshViewer(2, false);
			_illuminationBrushViewer = new IlluminatedMeshViewer(0, true);
			_colorSimpleStrokeBrushViewer = new ColorSimpleStrokeViewer();
			_textureBrushViewer = new AstraSW.Modelling.Sharpdx.Scene.Viewers.TextureBrushViewer<Vector3>();
			_textSpriteBrushViewer = new AstraSW.Modelling.Sharpdx.Scene.Viewers.TextSpriteBrushViewer<Vector3>();
			_pointSpriteBrushViewer = new PointSpriteViewer();

			_groupNodeViewer = new AstraSW.Modelling.Scene.Viewers.GroupNodeViewer<Vector3>();
			_sceneNodeViewer = new AstraSW.Modelling.Scene.Viewers.SceneNodeViewer<Vector3>();
			_illuminatedNodeViewer = new AstraSW.Lighting.Sharpdx.Scene.Viewers.IlluminatedNodeViewer();
			_geometryNodeViewer = new AstraSW.Modelling.Sharpdx.Scene.Viewers.GeometryNodeViewer<Vector3>();
			_textNodeViewer = new AstraSW.Modelling.Sharpdx.Scene.Viewers.TextNodeViewer<Vector3>();
			_evaluatedValueViewer = new EvaluationPointValueViewer();
			_evaluatedPointViewer = new EvaluationPointViewer();
			_nodePropertyViewer = new EvaluationPointNameViewer();
			_roomNodeOpeningViewer = new RoomNodeOpeningViewer();
			_roomGeometryOpeningViewer = new RoomGeometryOpeningViewer();

			// Goes through the virtual factory, so a derived mode can substitute its own stroke
			// viewer.
			_colorStrokeBrushViewer = CreateColorStrokeViewer();
		}
		#endregion
		#region Properties
		/// <summary>
		/// The setter writes the same value into both mesh brushes, while the getter reads
		/// component X1 from the illumination brush alone.
		/// </summary>
		public double MinIllumination
		{
			get { return _illuminationBrushViewer.MinValue.X1; }
			set
			{
				// For example, MinIllumination = 0 gives both brushes a MinValue of new
				// Vector3(0).
				_intensityBrushViewer.MinValue = new Vector3(value);
				_illuminationBrushViewer.MinValue = new Vector3(value);
			}
		}

		public double MaxIllumination
		{
			get { return _illuminationBrushViewer.MaxValue.X1; }
			set
			{
				_intensityBrushViewer.MaxValue = new Vector3(value);
				_illuminationBrushViewer.MaxValue = new Vector3(value);
			}
		}

		public IlluminatedGeometryViewer IlluminatedGeometryViewer
		{
			get { return _illuminatedGeometryViewer; }
		}

		public FilledGeometryViewer FilledGeometryViewer
		{
			get { return _filledGeometryViewer; }
		}

		public WireGeometryViewer WireGeometryViewer
		{
			get { return _wireGeometryViewer; }
		}

		public SimpleWireGeometryViewer SimpleWireGeometryViewer
		{
			get { return _simpleWireGeometryViewer; }
		}

		public EvaluationPointGeometryViewer PointGeometryViewer
		{
			get { return _pointGeometryViewer; }
		}

		public AstraSW.Modelling.Sharpdx.Scene.Viewers.TextSpriteViewer<Vector3> TextGeometryViewer
		{
			get { return _textGeometryViewer; }
		}

		public EvaluationPointIsolinesViewer BelowIsolinesGeometryViewer
		{
			get { return _belowIsolinesGeometryViewer; }
		}

		public EvaluationPointIsolinesViewer DesiredIsolinesGeometryViewer
		{
			get { return _desiredIsolinesGeometryViewer; }
		}

		public EvaluationPointIsolinesViewer AboveIsolinesGeometryViewer
		{
			get { return _aboveIsolinesGeometryViewer; }
		}

		public IsolinesValueViewer IsolinesValueViewer
		{
			get { return _isolinesValueViewer; }
		}

		public LightBrushViewer LightBrushViewer
		{
			get { return _lightBrushViewer; }
		}

		public IlluminatedMeshViewer IlluminationBrushViewer
		{
			get { return _illuminationBrushViewer; }
		}

		public IlluminatedMeshViewer IntensityBrushViewer
		{
			get { return _intensityBrushViewer; }
		}

		public ColorStrokeViewer ColorStrokeBrushViewer
		{
			get { return _colorStrokeBrushViewer; }
		}

		public ColorSimpleStrokeViewer ColorSimpleStrokeBrushViewer
		{
			get { return _colorSimpleStrokeBrushViewer; }
		}

		public AstraSW.Modelling.Sharpdx.Scene.Viewers.TextureBrushViewer<Vector3> TextureBrushViewer
		{
			get { return _textureBrushViewer; }
		}

		public AstraSW.Modelling.Sharpdx.Scene.Viewers.TextSpriteBrushViewer<Vector3> TextSpriteBrushViewer
		{
			get { return _textSpriteBrushViewer; }
		}

		public PointSpriteViewer PointSpriteBrushViewer
		{
			get { return _pointSpriteBrushViewer; }
		}

		public AstraSW.Modelling.Scene.Viewers.GroupNodeViewer<Vector3> GroupNodeViewer
		{
			get { return _groupNodeViewer; }
		}

		public AstraSW.Modelling.Scene.Viewers.SceneNodeViewer<Vector3> SceneNodeViewer
		{
			get { return _sceneNodeViewer; }
		}

		public AstraSW.Lighting.Sharpdx.Scene.Viewers.IlluminatedNodeViewer IlluminatedNodeViewer
		{
			get { return _illuminatedNodeViewer; }
		}

		public AstraSW.Modelling.Sharpdx.Scene.Viewers.GeometryNodeViewer<Vector3> GeometryNodeViewer
		{
			get { return _geometryNodeViewer; }
		}

		public AstraSW.Modelling.Sharpdx.Scene.Viewers.TextNodeViewer<Vector3> TextNodeViewer
		{
			get { return _textNodeViewer; }
		}

		public EvaluationPointValueViewer EvaluatedValueViewer
		{
			get { return _evaluatedValueViewer; }
		}

		public EvaluationPointViewer EvaluatedPointViewer
		{
			get { return _evaluatedPointViewer; }
		}

		public EvaluationPointNameViewer NodePropertyViewer
		{
			get { return _nodePropertyViewer; }
		}

		public RoomNodeOpeningViewer RoomNodeOpeningViewer
		{
			get { return _roomNodeOpeningViewer; }
		}

		public RoomGeometryOpeningViewer RoomGeometryOpeningViewer
		{
			get { return _roomGeometryOpeningViewer; }
		}
		#endregion
		#region Methods
		/// <summary>
		/// Hides the base method and registers five items; each key string is what
		/// SetEnableModeItems and IsEnabled later look up, so renaming a key here breaks those
		/// calls.
		/// </summary>
		new public static void AddDefaultViewModeItems(INotifyChangeList<ViewModeItem<Vector3>> viewModeItems)
		{
			// Notifications are suppressed inside the using block, so listeners are not notified
			// for each of the five individual Add calls.
			using (viewModeItems.SuppressChangeNotifications())
			{
				viewModeItems.Add(new ViewModeItem<Vector3>("ViewFilledGeometry", Properties.Resources.DisplayFilledGeometry, ViewMode3D.AddViewFilledGeometry));
				viewModeItems.Add(new ViewModeItem<Vector3>("ViewWireGeometry", Properties.Resources.DisplayWireGeometry, ViewMode3D.AddViewWireGeometry));
				viewModeItems.Add(new ViewModeItem<Vector3>("ViewEvaluationPoints", Properties.Resources.DisplayEvaluationPoints, ViewMode3D.AddViewEvaluationPoints));
				viewModeItems.Add(new ViewModeItem<Vector3>("ViewIllumination", Properties.Resources.DisplayIllumination, ViewMode3D.AddViewIllumination));
				viewModeItems.Add(new ViewModeItem<Vector3>("ViewIntensity", Properties.Resources.DisplayIntensity, ViewMode3D.AddViewIntensity));
			}
		}

		/// <summary>
		/// Fills the shared static AvailableViewModeItems list of ViewMode&lt;Vector3&gt;.
		/// </summary>
		new public static void FillAvailableModeItems()
		{
			AddDefaultViewModeItems(ViewMode<Vector3>.AvailableViewModeItems);
		}

		/// <summary>
		/// Enables filled geometry, wire geometry and evaluation points.
		/// </summary>
		public void SetViewGeometry()
		{
			SetEnableModeItems("ViewFilledGeometry", "ViewWireGeometry", "ViewEvaluationPoints");
		}

		/// <summary>
		/// Enables the same items as SetViewGeometry plus ViewIllumination; ViewIntensity is
		/// enabled by neither method.
		/// </summary>
		public void SetViewIllumination()
		{
			SetEnableModeItems("ViewFilledGeometry", "ViewWireGeometry", "ViewIllumination", "ViewEvaluationPoints");
		}

		/// <summary>
		/// Writes the range under the names FillProperties reads back.
		/// </summary>
		public override void Serialize(ISerializationData data)
		{
			base.Serialize(data);

			data.AddValueType(MinIllumination, "MinIllumination");
			data.AddValueType(MaxIllumination, "MaxIllumination");
		}

		/// <summary>
		/// Surface materials get a highlighted wire fill; every other material falls through to the
		/// base implementation.
		/// </summary>
		public override IMaterial<Vector3> SelectingMaterial(IMaterial<Vector3> material)
		{
			if (material is SurfaceMaterial<Vector3>)
			{
				// The Wire.Fill change is made on the result of Clone rather than on the material
				// that was passed in.
				SurfaceMaterial<Vector3> createdMaterial = (material as SurfaceMaterial<Vector3>).Clone() as SurfaceMaterial<Vector3>;

				createdMaterial.Wire.Fill = Helper.SelectingStroke;
				return createdMaterial;
			}

			return base.SelectingMaterial(material);
		}

		/// <summary>
		/// Each filter is appended after base.ReCreateViewMode, so it is combined with whatever
		/// IsSuitable holds once that call returns.
		/// </summary>
		protected override void ReCreateViewMode()
		{
			base.ReCreateViewMode();

			// The three filled and wire viewers all reject working plane geometry. Their lambdas
			// treat obj as a GeometryNodeView<Vector3> and read its Geometry.
			WireGeometryViewer.IsSuitable = WireGeometryViewer.IsSuitable.AppendAnd((obj) =>
				{
					var sceneNodeView = obj as GeometryNodeView<Vector3>;
					var geometry = sceneNodeView.Geometry;

					return !(geometry is AstraSW.Modelling.Geometry.D3.WorkingPlane.Plane);
				});

			SimpleWireGeometryViewer.IsSuitable = SimpleWireGeometryViewer.IsSuitable.AppendAnd((obj) =>
				{
					var sceneNodeView = obj as GeometryNodeView<Vector3>;
					var geometry = sceneNodeView.Geometry;

					return !(geometry is AstraSW.Modelling.Geometry.D3.WorkingPlane.Plane);
				});

			FilledGeometryViewer.IsSuitable = FilledGeometryViewer.IsSuitable.AppendAnd((obj) =>
				{
					var sceneNodeView = obj as GeometryNodeView<Vector3>;
					var geometry = sceneNodeView.Geometry;

					return !(geometry is AstraSW.Modelling.Geometry.D3.WorkingPlane.Plane);
				});
		}
		
		/// <summary>
		/// Replaces the filters rather than appending to them. This drops anything the AddView
		/// callbacks or ReCreateViewMode stacked on these viewers earlier.
		/// </summary>
		protected override void ClearSuitabilities()
		{
			GeometryNodeViewer.IsSuitable = null;				
			FilledGeometryViewer.IsSuitable = null;				
			IlluminatedGeometryViewer.IsSuitable = null;				
			// The two wire filters are exact complements on IsThickWire(obj, 1), so each wire goes
			// to exactly one of WireGeometryViewer and SimpleWireGeometryViewer.
			WireGeometryViewer.IsSuitable = (obj) => AstraSW.Modelling.Sharpdx.Helper.IsThickWire(obj, 1);
			SimpleWireGeometryViewer.IsSuitable = (obj) => !AstraSW.Modelling.Sharpdx.Helper.IsThickWire(obj, 1);
			PointGeometryViewer.IsSuitable = null;
			TextGeometryViewer.IsSuitable = null;
			BelowIsolinesGeometryViewer.IsSuitable = null;
			DesiredIsolinesGeometryViewer.IsSuitable = null;
			AboveIsolinesGeometryViewer.IsSuitable = null;
			IsolinesValueViewer.IsSuitable = null;
		}

		/// <summary>
		/// Called from CreateViewers during construction, so an override runs before the derived
		/// class's constructor body and must not rely on its fields.
		/// </summary>
		protected virtual ColorStrokeViewer CreateColorStrokeViewer()
		{
			return new ColorStrokeViewer();
		}

		/// <summary>
		/// Callback for the ViewFilledGeometry item. AddNotContained keeps the shared group, scene
		/// and geometry node viewers from being listed twice when several items are enabled.
		/// </summary>
		private static void AddViewFilledGeometry(ViewMode<Vector3> mode)
		{
			var viewMode = mode as ViewMode3D;

			//NodeViewers.
			viewMode.NodeViewers.AddNotContained(viewMode.GroupNodeViewer);
			viewMode.NodeViewers.AddNotContained(viewMode.SceneNodeViewer);
			viewMode.NodeViewers.AddNotContained(viewMode.GeometryNodeViewer);
			viewMode.NodeViewers.AddNotContained(viewMode.RoomNodeOpeningViewer);
			// Walls and their views go to the opening viewers alone, as in AddViewIllumination:
			// otherwise the uncut wall would be drawn over the cut one.
			viewMode.GeometryNodeViewer.IsSuitable = viewMode.GeometryNodeViewer.IsSuitable.AppendAnd(
				(obj) => !viewMode.RoomNodeOpeningViewer.IsCompatible(obj));

			//GeometryViewers
			viewMode.GeometryViewers.AddNotContained(viewMode.FilledGeometryViewer);
			viewMode.GeometryViewers.AddNotContained(viewMode.RoomGeometryOpeningViewer);
			// Mirrors the node-level filter above: geometry accepted by the opening viewer is kept
			// out of the plain filled viewer.
			viewMode.FilledGeometryViewer.IsSuitable = viewMode.FilledGeometryViewer.IsSuitable.AppendAnd(
				(obj) => !viewMode.RoomGeometryOpeningViewer.IsCompatible(obj));

			//BrushViewers
			viewMode.BrushViewers.AddNotContained(viewMode.LightBrushViewer);
		}

		/// <summary>
		/// Callback for the ViewWireGeometry item: it adds the thick and thin wire viewers together
		/// with their matching stroke brushes.
		/// </summary>
		private static void AddViewWireGeometry(ViewMode<Vector3> mode)
		{
			var viewMode = mode as ViewMode3D;

			//NodeViewers.
			viewMode.NodeViewers.AddNotContained(viewMode.GroupNodeViewer);
			viewMode.NodeViewers.AddNotContained(viewMode.SceneNodeViewer);
			viewMode.NodeViewers.AddNotContained(viewMode.GeometryNodeViewer);

			//GeometryViewers
			viewMode.GeometryViewers.AddNotContained(viewMode.WireGeometryViewer);
			viewMode.GeometryViewers.AddNotContained(viewMode.SimpleWireGeometryViewer);

			//BrushViewers
			viewMode.BrushViewers.AddNotContained(viewMode.ColorStrokeBrushViewer);
			// Both stroke brushes are added, matching the thick and thin split set up in
			// ClearSuitabilities.
			viewMode.BrushViewers.AddNotContained(viewMode.ColorSimpleStrokeBrushViewer);
		}

		/// <summary>
		/// Callback for the ViewEvaluationPoints item. It adds point, value, name and isoline node
		/// viewers, and it also adds the wire viewers, so outlines show even when ViewWireGeometry
		/// is off.
		/// </summary>
		private static void AddViewEvaluationPoints(ViewMode<Vector3> mode)
		{
			var viewMode = mode as ViewMode3D;

			//NodeViewers.
			viewMode.NodeViewers.AddNotContained(viewMode.GroupNodeViewer);
			viewMode.NodeViewers.AddNotContained(viewMode.SceneNodeViewer);
			// The three isoline viewers go into NodeViewers here, not GeometryViewers.
			viewMode.NodeViewers.AddNotContained(viewMode.EvaluatedPointViewer);
			viewMode.NodeViewers.AddNotContained(viewMode.EvaluatedValueViewer);
            viewMode.NodeViewers.AddNotContained(viewMode.BelowIsolinesGeometryViewer);
			viewMode.NodeViewers.AddNotContained(viewMode.DesiredIsolinesGeometryViewer);
			viewMode.NodeViewers.AddNotContained(viewMode.AboveIsolinesGeometryViewer);
			viewMode.NodeViewers.AddNotContained(viewMode.NodePropertyViewer);

			//GeometryViewers
			viewMode.GeometryViewers.AddNotContained(viewMode.PointGeometryViewer);
            viewMode.GeometryViewers.AddNotContained(viewMode.WireGeometryViewer);
			viewMode.GeometryViewers.AddNotContained(viewMode.SimpleWireGeometryViewer);
			viewMode.GeometryViewers.AddNotContained(viewMode.IsolinesValueViewer);
			viewMode.GeometryViewers.AddNotContained(viewMode.TextGeometryViewer);

			//BrushViewers
			viewMode.BrushViewers.AddNotContained(viewMode.PointSpriteBrushViewer);
			viewMode.BrushViewers.AddNotContained(viewMode.ColorStrokeBrushViewer);
			viewMode.BrushViewers.AddNotContained(viewMode.TextSpriteBrushViewer);
		}

		/// <summary>
		/// Callback for the ViewIllumination item. The filters it appends depend on which items are
		/// enabled when it runs, and they stack on top of any filters already present.
		/// </summary>
		private static void AddViewIllumination(ViewMode<Vector3> mode)
		{
			var viewMode = mode as ViewMode3D;

			// When plain geometry is also shown, nodes that the illuminated node viewer accepts
			// are withheld from GeometryNodeViewer, so only the illuminated version is drawn.
			if ((mode.IsEnabled("ViewWireGeometry")) ||
				(mode.IsEnabled("ViewFilledGeometry")))
				viewMode.GeometryNodeViewer.IsSuitable = viewMode.GeometryNodeViewer.IsSuitable.AppendAnd(
					(obj) => !viewMode.IlluminatedNodeViewer.IsCompatible(obj));

			if (mode.IsEnabled("ViewIllumination"))
			{
				// A selected object passes even if it is illuminated-compatible. For example, a
				// selected lit surface still gets its wire outline, while an unselected one is
				// left to IlluminatedGeometryViewer.
				viewMode.WireGeometryViewer.IsSuitable = viewMode.WireGeometryViewer.IsSuitable.AppendAnd(
					(obj) => ((obj.IsSelected) || (!viewMode.IlluminatedGeometryViewer.IsCompatible(obj))));

				viewMode.SimpleWireGeometryViewer.IsSuitable = viewMode.SimpleWireGeometryViewer.IsSuitable.AppendAnd(
					(obj) => ((obj.IsSelected) || (!viewMode.IlluminatedGeometryViewer.IsCompatible(obj))));
			}

			// Filled rendering excludes any geometry the illuminated viewer accepts, so the two
			// are never drawn for the same object.
			if (mode.IsEnabled("ViewFilledGeometry"))
				viewMode.FilledGeometryViewer.IsSuitable = viewMode.FilledGeometryViewer.IsSuitable.AppendAnd(
					(obj) => !viewMode.IlluminatedGeometryViewer.IsCompatible(obj));

			// NodeViewers.
			viewMode.NodeViewers.AddNotContained(viewMode.GroupNodeViewer);
			viewMode.NodeViewers.AddNotContained(viewMode.SceneNodeViewer);
			viewMode.NodeViewers.AddNotContained(viewMode.IlluminatedNodeViewer);

			// GeometryViewers
			viewMode.GeometryViewers.AddNotContained(viewMode.IlluminatedGeometryViewer);

			//BrushViewers
			viewMode.BrushViewers.AddNotContained(viewMode.IlluminationBrushViewer);
		}

		/// <summary>
		/// Same filter logic as AddViewIllumination, keyed on ViewIntensity, but it ends by adding
		/// the intensity brush instead of the illumination brush.
		/// </summary>
		private static void AddViewIntensity(ViewMode<Vector3> mode)
		{
			var viewMode = mode as ViewMode3D;

			if ((mode.IsEnabled("ViewWireGeometry")) ||
				(mode.IsEnabled("ViewFilledGeometry")))
				viewMode.GeometryNodeViewer.IsSuitable = viewMode.GeometryNodeViewer.IsSuitable.AppendAnd(
					(obj) => !viewMode.IlluminatedNodeViewer.IsCompatible(obj));

			// Selected objects keep their wire outline; unselected illuminated-compatible ones are
			// drawn only by IlluminatedGeometryViewer.
			if (mode.IsEnabled("ViewIntensity"))
			{
				viewMode.WireGeometryViewer.IsSuitable = viewMode.WireGeometryViewer.IsSuitable.AppendAnd(
					(obj) => ((obj.IsSelected) || (!viewMode.IlluminatedGeometryViewer.IsCompatible(obj))));

				viewMode.SimpleWireGeometryViewer.IsSuitable = viewMode.SimpleWireGeometryViewer.IsSuitable.AppendAnd(
					(obj) => ((obj.IsSelected) || (!viewMode.IlluminatedGeometryViewer.IsCompatible(obj))));
			}

			if (mode.IsEnabled("ViewFilledGeometry"))
				viewMode.FilledGeometryViewer.IsSuitable = viewMode.FilledGeometryViewer.IsSuitable.AppendAnd(
					(obj) => !viewMode.IlluminatedGeometryViewer.IsCompatible(obj));

			// NodeViewers.
			viewMode.NodeViewers.AddNotContained(viewMode.GroupNodeViewer);
			viewMode.NodeViewers.AddNotContained(viewMode.SceneNodeViewer);
			viewMode.NodeViewers.AddNotContained(viewMode.IlluminatedNodeViewer);

			// GeometryViewers
			viewMode.GeometryViewers.AddNotContained(viewMode.IlluminatedGeometryViewer);

			//BrushViewers
			viewMode.BrushViewers.AddNotContained(viewMode.IntensityBrushViewer);
		}
		#endregion

		#region Fields
		private IlluminatedGeometryViewer _illuminatedGeometryViewer;
		private FilledGeometryViewer _filledGeometryViewer;
		private WireGeometryViewer _wireGeometryViewer;
		private SimpleWireGeometryViewer _simpleWireGeometryViewer;
		private EvaluationPointGeometryViewer _pointGeometryViewer;
		private AstraSW.Modelling.Sharpdx.Scene.Viewers.TextSpriteViewer<Vector3> _textGeometryViewer;
        /// <summary>
        /// Below, good and above bands of the evaluated values, each drawn by its own isoline
        /// viewer.
        /// </summary>
        private EvaluationPointIsolinesViewer _belowIsolinesGeometryViewer;
        private EvaluationPointIsolinesViewer _desiredIsolinesGeometryViewer;
        private EvaluationPointIsolinesViewer _aboveIsolinesGeometryViewer;
		private IsolinesValueViewer _isolinesValueViewer;

		private LightBrushViewer _lightBrushViewer;
		/// <summary>
		/// Both mesh brushes hold the illumination range set through MinIllumination and
		/// MaxIllumination.
		/// </summary>
		private IlluminatedMeshViewer _intensityBrushViewer;
		private IlluminatedMeshViewer _illuminationBrushViewer;
		private ColorStrokeViewer _colorStrokeBrushViewer;
		private ColorSimpleStrokeViewer _colorSimpleStrokeBrushViewer;
		private AstraSW.Modelling.Sharpdx.Scene.Viewers.TextureBrushViewer<Vector3> _textureBrushViewer;
		private AstraSW.Modelling.Sharpdx.Scene.Viewers.TextSpriteBrushViewer<Vector3> _textSpriteBrushViewer;
		private PointSpriteViewer _pointSpriteBrushViewer;

		private AstraSW.Modelling.Scene.Viewers.GroupNodeViewer<Vector3> _groupNodeViewer;
		private AstraSW.Modelling.Scene.Viewers.SceneNodeViewer<Vector3> _sceneNodeViewer;
		private AstraSW.Lighting.Sharpdx.Scene.Viewers.IlluminatedNodeViewer _illuminatedNodeViewer;
		private AstraSW.Modelling.Sharpdx.Scene.Viewers.GeometryNodeViewer<Vector3> _geometryNodeViewer;
		private AstraSW.Modelling.Sharpdx.Scene.Viewers.TextNodeViewer<Vector3> _textNodeViewer;
		private EvaluationPointValueViewer _evaluatedValueViewer;
		private EvaluationPointViewer _evaluatedPointViewer;
		private EvaluationPointNameViewer _nodePropertyViewer;
		private RoomNodeOpeningViewer _roomNodeOpeningViewer;
		private RoomGeometryOpeningViewer _roomGeometryOpeningViewer;
		#endregion
	}
}
