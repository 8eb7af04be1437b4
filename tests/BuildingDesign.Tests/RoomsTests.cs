/*
 * Checks the geometry the room and area wizard factories build: default rooms of three shapes,
 * rooms and areas from picked corners or points, rectangle areas, a grid above a floor, and the
 * wall viewers that cut openings. Rooms are reached through RoomGeometry, which calls the
 * factory's non-public CreateRoomGeometry by reflection. It then places the local bounding box
 * with the transformation that call returns through its single argument. Where the wizard reacts
 * to change notices, the tests subscribe to PropertyChanged in the same way.
 */
using System.Linq;
using System.Reflection;
using AstraSW.Common.Collections;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Math.LinearAlgebra.Geometry.D3;
using AstraSW.Modelling.Sharpdx.Scene.D3.Viewers;
using BuildingDesign.Area.Wizard.Factories;
using BuildingDesign.Project;
using BuildingDesign.Project.ViewMode;
using BuildingDesign.Viewers;
using BuildingDesign.Room.Wizard.Factories;
using Xunit;
using ExtrudedGeometryVector = AstraSW.Modelling.Geometry.D3.ExtrudedGeometryVector;
using Polygon = AstraSW.Modelling.Geometry.D3.Polygon;
using Cuboid = AstraSW.Modelling.Geometry.D3.Cuboid;

namespace BuildingDesign.Tests
{
    /// <summary>
    /// RoomFactory.CreateObject wraps the geometry in a Room, whose surface nodes read BuildingDesign.Helper;
    /// that class holds WPF resource keys, so rooms are checked at the factory's geometry, which the wizard
    /// turns into the room unchanged.
    /// </summary>
    public class RoomsTests
    {
        private static ExtrudedGeometryVector RoomGeometry(RoomFactory factory, out IBoundingBox<Vector3> placed)
        {
            // Holds the method's one out argument; after Invoke, args[0] carries the
            // transformation that places the room.
            var args = new object[1];
            var geometry = (ExtrudedGeometryVector)typeof(RoomFactory)
                .GetMethod("CreateRoomGeometry", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(factory, args);
            // The geometry stays in its own coordinates and only a transformed copy of its box is
            // returned. A null geometry, as before any points are picked, gives a null box.
            placed = geometry == null ? null : AstraSW.Math.LinearAlgebra.Geometry.Helper.TransformClone<IBoundingBox<Vector3>, Vector3>(geometry.BoundingBox, (ITransformation<Vector3, double>)args[0]);
            return geometry;
        }

        // The box's Position is its centre; corner is its lower corner.
        private static void AssertBox(Vector3 corner, Vector3 size, IBoundingBox<Vector3> box)
        {
            // For the default cuboid room, Position (4, 1.4, 2.5) minus HalfSize (4, 1.4, 2.5)
            // gives the corner (0, 0, 0).
            Assert.Equal(corner.X1, box.Position.X1 - box.HalfSize.X1, 9);
            Assert.Equal(corner.X2, box.Position.X2 - box.HalfSize.X2, 9);
            Assert.Equal(corner.X3, box.Position.X3 - box.HalfSize.X3, 9);
            Assert.Equal(size.X1, box.Size.X1, 9);
            Assert.Equal(size.X2, box.Size.X2, 9);
            Assert.Equal(size.X3, box.Size.X3, 9);
        }

        /// <summary>
        /// All three boxes are 8 by 5, so the cuboid's floor is 40 while the L-shape lacks 6 and
        /// the slanted corner lacks 3. The faces are ceiling, floor and 4, 6 or 5 walls, and the
        /// last two shapes reach from X3 -5 to 0.
        /// </summary>
        [Theory]
        [InlineData(typeof(CuboidRoomFactory), 6, 40.0, 0.0)]
        [InlineData(typeof(LShapedRoomFactory), 8, 34.0, -5.0)]
        [InlineData(typeof(SlantCornerRoomFactory), 7, 37.0, -5.0)]
        public void DefaultRoomStandsOnTheFloorWithCeilingFirstAndFloorLast(System.Type type, int faces, double floorArea, double cornerDepth)
        {
            var factory = (RoomFactory)System.Activator.CreateInstance(type);
            factory.SetDefaultValues();

            var geometry = RoomGeometry(factory, out var box);

            AssertBox(new Vector3(0, 0, cornerDepth), new Vector3(8, 2.8, 5), box);
            // Room names the first surface Ceiling and the last Floor; both face into the room.
            var border = geometry.Border.Cast<Polygon>().ToList();
            Assert.Equal(faces, border.Count);
            // Facing into the room means the ceiling at 2.8 has an X2 normal of -1 and the floor
            // at 0 has +1.
            Assert.Equal(-1, border.First().Plane.Normal.X2, 9);
            Assert.Equal(2.8, border.First().Plane.Position.X2, 9);
            Assert.Equal(1, border.Last().Plane.Normal.X2, 9);
            Assert.Equal(0, border.Last().Plane.Position.X2, 9);
            Assert.Equal(floorArea, border.Last().Area, 9);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CADPolygonRoomStandsOnThePickedOutlineWhateverItsWinding(bool clockwise)
        {
            var factory = new CADPolygonRoomFactory();
            factory.SetDefaultValues();
            Assert.Null(RoomGeometry(factory, out _));

            // Seen from above these run clockwise, so the outline faces down until the factory turns it;
            // reversed, it faces up and stays as picked.
            var points = new[] { new Vector3(1, 0, 1), new Vector3(5, 0, 1), new Vector3(5, 0, 4), new Vector3(1, 0, 4) };
            // The points span X1 1 to 5 and X3 1 to 4 at height 0. Either order gives corner (1,
            // 0, 1) and size 4 by 2.8 by 3, with 2.8 being the height the default rooms have.
            factory.Points = new NotifyChangeList<Vector3>(clockwise ? points : points.Reverse());
            RoomGeometry(factory, out var box);

            AssertBox(new Vector3(1, 0, 1), new Vector3(4, 2.8, 3), box);
        }

        [Fact]
        public void CADCornersOtherThanTwoResetTheSize()
        {
            var room = new CADCuboidRoomFactory();
            room.SetDefaultValues();
            // A two-corner pick sets a 2 by 1 size, and a single corner then puts the room back to
            // 8 by 5; the area given null drops to 0 by 0 instead.
            room.Corners = new[] { new Vector3(0, 0, 0), new Vector3(2, 0, 1) };
            room.Corners = new[] { new Vector3(0, 0, 0) };
            Assert.Equal(new[] { 8.0, 5.0 }, new[] { room.RoomWidth, room.RoomDepth });

            var area = new CADRectangleAreaFactory();
            area.SetDefaultValues();
            area.Corners = new[] { new Vector3(0, 0, 0), new Vector3(2, 0, 1) };
            area.Corners = null;
            Assert.Equal(new[] { 0.0, 0.0 }, new[] { area.AreaWidth, area.AreaDepth });
        }

        [Fact]
        public void CADRePickOfTheSameSizeRebuildsInTheNewPlace()
        {
            // The wizard rebuilds the room or area on every change its factory announces.
            var room = new CADCuboidRoomFactory();
            room.SetDefaultValues();
            // The first pick is 8 by 5 at the origin, and the handler is attached only afterwards.
            // The second pick keeps that size but moves it by (2, 0, 1), so the box is set only if
            // a change is still announced; otherwise it stays null and AssertBox throws.
            room.Corners = new[] { new Vector3(0, 0, 0), new Vector3(8, 0, 5) };
            IBoundingBox<Vector3> roomBox = null;
            room.PropertyChanged += (s, e) => RoomGeometry(room, out roomBox);
            room.Corners = new[] { new Vector3(2, 0, 1), new Vector3(10, 0, 6) };
            AssertBox(new Vector3(2, 0, 1), new Vector3(8, 2.8, 5), roomBox);

            var area = new CADRectangleAreaFactory();
            area.SetDefaultValues();
            area.Corners = new[] { new Vector3(0, 0, 0), new Vector3(5, 0, 2) };
            IBoundingBox<Vector3> areaBox = null;
            // Areas are flat, so their box has no height in X2.
            area.PropertyChanged += (s, e) => areaBox = area.CreateObject().GlobalBoundingBox;
            area.Corners = new[] { new Vector3(2, 0, 1), new Vector3(7, 0, 3) };
            AssertBox(new Vector3(2, 0, 1), new Vector3(5, 0, 2), areaBox);
        }

        [Fact]
        public void RectangleAreaIsAFloorCentredOnTheOrigin()
        {
            var factory = new RectangleAreaFactory();
            factory.SetDefaultValues();

            var area = factory.CreateObject();

            Assert.Equal("Area", Project.Helper.Semantic(area));
            Assert.Equal(1, ((IPlanarGeometry)area.Geometry).Plane.Normal.X2, 9);
            // A default 25 by 15 rectangle centred on the origin gives corner (-12.5, 0, -7.5).
            AssertBox(new Vector3(-12.5, 0, -7.5), new Vector3(25, 0, 15), area.GlobalBoundingBox);
        }

        [Fact]
        public void CADPolygonAreaLiesOnThePickedPointsFacingUp()
        {
            var factory = new CADPolygonAreaFactory();
            factory.SetDefaultValues();
            Assert.Null(factory.CreateObject());

            // The points lie at X2 = 2 and span X1 1 to 6 and X3 1 to 3, giving corner (1, 2, 1)
            // and size 5 by 0 by 2.
            factory.Points = new NotifyChangeList<Vector3> { new Vector3(1, 2, 1), new Vector3(6, 2, 1), new Vector3(6, 2, 3), new Vector3(1, 2, 3) };
            var area = factory.CreateObject();

            Assert.Equal(1, ((IPlanarGeometry)area.Geometry).Plane.Normal.X2, 9);
            AssertBox(new Vector3(1, 2, 1), new Vector3(5, 0, 2), area.GlobalBoundingBox);
        }

        [Fact]
        public void CADPolygonFactoriesBuildNothingBeforePointsArePicked()
        {
            // A new factory holds an empty point list.
            Assert.Null(new CADPolygonAreaFactory().CreateObject());
            Assert.Null(RoomGeometry(new CADPolygonRoomFactory(), out _));
        }

        [Fact]
        public void GridKeepsItsHeightAboveTheFloorWhenReopenedAndWhenItsSurfaceIsCleared()
        {
            var floor = new AstraSW.Modelling.Scene.Nodes.D3.GeometryNode<AstraSW.Modelling.Geometry.D3.Rectangle>(
                new AstraSW.Modelling.Geometry.D3.Rectangle(new Size2(10, 6), OriginLocation.Center));
            // The floor is a 10 by 6 rectangle centred on the origin, and the grid's origin must
            // sit 0.85 from its plane on the normal side.
            var grid = new GridNodeOnSurfaceFactory { SurfaceNode = floor, Height = 0.85 };
            var placed = grid.Transformation.TransformPoint(Vector3.Zero);
            Assert.Equal(0.85, ((IPlanarGeometry)floor.Geometry).Plane.SignedDistance(placed), 9);

            var reopened = ProjectTests.Reopen(grid);
            Assert.Equal(placed, reopened.Transformation.TransformPoint(Vector3.Zero));

            // Clearing the surface is expected to keep the last placement rather than move the
            // grid.
            grid.SurfaceNode = null;
            Assert.Equal(placed, grid.Transformation.TransformPoint(Vector3.Zero));
        }

        // The room as Room explodes it (ceiling, walls, floor) and two 1 m by 1 m openings, one through the
        // middle of each of the first two walls; Room and the opening factory read WPF, so both are laid by hand.
        [Fact]
        public void EachWallShowsTheOpeningsThroughIt()
        {
            var factory = new CuboidRoomFactory();
            factory.SetDefaultValues();
            var border = RoomGeometry(factory, out _).Border.Cast<AstraSW.Math.LinearAlgebra.Geometry.D3.IGeometry>().ToList();
            var room = new AstraSW.Modelling.Scene.Nodes.SceneNode<Vector3>();
            room.SetSemantic("Room");
            foreach (var surface in border)
            {
                // The first border surface becomes Ceiling, the last becomes Floor and the rest
                // become Wall, in the order the default room test checks.
                var semantic = surface == border[0] ? "Ceiling" : surface == border.Last() ? "Floor" : "Wall";
                room.Children.Add(new AstraSW.Modelling.Scene.Nodes.D3.GeometryNode<AstraSW.Math.LinearAlgebra.Geometry.D3.IGeometry>(surface, Project.Helper.DefaultMaterial));
                room.Children.Last().SetSemantic(semantic);
            }
            // The first wall lies along X1, the second along X3.
            var holes = new[] { new Cuboid(1, 1, 0.2), new Cuboid(0.2, 1, 1) };
            for (int i = 0; i < holes.Length; i++)
            {
                // Opening i sits at the centre of surface i + 1, skipping the ceiling at index 0.
                var opening = new Opening.Opening { Transformation = MatrixD3.Translation(border[i + 1].BoundingBox.Center) };
                opening.Children.Add(new AstraSW.Modelling.Scene.Nodes.D3.GeometryNode<Cuboid>(holes[i]));
                opening.SetSemantic("Opening");
                room.Children.Add(opening);
            }
            var items = new NotifyChangeList<ViewModeItem<Vector3>>();
            ViewMode3D.AddDefaultViewModeItems(items);
            var viewMode = new ViewMode3D(items);
            viewMode.SetEnableModeItems("ViewFilledGeometry");
            // Single fails the test unless filled geometry brings exactly one viewer of each kind.
            var nodeViewer = viewMode.NodeViewers.OfType<RoomNodeOpeningViewer>().Single();
            var geometryViewer = viewMode.GeometryViewers.OfType<RoomGeometryOpeningViewer>().Single();

            // Only the four walls are expected to pass IsCompatible; each wall's mesh area is the
            // sum of its triangles.
            var areas = room.Children.Where(nodeViewer.IsCompatible).Select(wall => nodeViewer.CreateView(wall, new SceneViewer(viewMode)))
                .Select(view => ((TriangleMesh)geometryViewer.Create(view).Geometry).Triangles.Sum(t => t.Area));

            // The walls are 8 by 2.8 = 22.4 and 5 by 2.8 = 14, and the first two each lose a 1 m²
            // opening, giving 21.4 and 13.
            Assert.Equal(new[] { 21.4, 13, 22.4, 14 }, areas.Select(a => System.Math.Round(a, 9)));

            // A disposed wall view no longer follows the room's children.
            var disposed = (Views.RoomNodeOpeningView)nodeViewer.CreateView(room.Children.ElementAt(1), new SceneViewer(viewMode));
            var openings = disposed.Openings;
            disposed.Dispose();
            room.Children.Remove(room.Children.Last());
            Assert.Same(openings, disposed.Openings);
        }
    }
}
