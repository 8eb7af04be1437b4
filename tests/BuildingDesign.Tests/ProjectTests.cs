/*
 * Round-trips projects, view modes and view mode items through Reopen and checks what the reader
 * rebuilds. It also checks scene helpers: default level names, where AddAndMoveByOthers puts a
 * pasted node, camera views, view mode switching and report item enabling. PluginTests and
 * RoomsTests call Reopen too, and that call runs the static constructor first, so the available
 * view mode items are filled before anything is read.
 */
using System.IO;
using System.Linq;
using AstraSW.Common.Collections;
using AstraSW.Common.XML;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.UI.WPF.Documents;
using BuildingDesign.Project;
using BuildingDesign.Project.ViewMode;
using BuildingDesign.Report;
using Xunit;

namespace BuildingDesign.Tests
{
    using Project = BuildingDesign.Project.Project;
    using ProjectHelper = BuildingDesign.Project.Helper;

    /// <summary>
    /// Projects are saved and opened through the program's XML writer and reader. The program's own registration,
    /// BuildingDesign.Helper.AddXMLSerializators and AddXMLActivators (which DocumentFactory's writer and reader call),
    /// cannot run here: Helper's static fields are WPF resource keys, and DocumentFactory also reads the desktop
    /// settings. So Reopen gives the writer the two list serializators Helper.AddXMLSerializators adds, and the reader
    /// finds each class's own nested Activator, the ones Helper.AddXMLActivators registers.
    /// </summary>
    public class ProjectTests
    {
        /// <summary>
        /// Runs once, before the class's first use, including another class's call to Reopen; the
        /// reopened view mode item test compares against the list this fills.
        /// </summary>
        static ProjectTests()
        {
            // As at the program's start, before any document is opened.
            ViewMode3D.FillAvailableModeItems();
        }

        /// <summary>
        /// Writes the item as the only element of the document, then rewinds the stream so the
        /// reader starts at its beginning. It casts the first object read back to T, so a reader
        /// yielding another type makes the cast throw.
        /// </summary>
        internal static T Reopen<T>(T item)
        {
            var writer = new XmlDataWriter();
            writer.Serializators[typeof(MethodList)] = new MethodList.Serializator();
            writer.Serializators[typeof(PluginList)] = new PluginList.Serializator();
            AstraSW.Math.Helper.AddXMLSerializators(writer);
            var reader = new XmlDataReader();
            AstraSW.Math.Helper.AddXMLActivators(reader);
            using (var stream = new MemoryStream())
            {
                writer.Write(stream, new object[] { item });
                stream.Position = 0;
                return (T)reader.Read(stream)[0];
            }
        }

        private static ViewMode3D NewViewMode()
        {
            var items = new NotifyChangeList<ViewModeItem<Vector3>>();
            ViewMode3D.AddDefaultViewModeItems(items);
            return new ViewMode3D(items);
        }

        /// <summary>
        /// The cuboid is 1 by 1 in X2 and X3, and the tests read its X1 span as centerX ± width/2,
        /// so Box(..., 5, 4) covers 3 to 7.
        /// </summary>
        private static ISceneNode<Vector3> Box(string semantic, double centerX, double width)
        {
            var node = new GeometryNode<AstraSW.Modelling.Geometry.D3.Cuboid>(new AstraSW.Modelling.Geometry.D3.Cuboid(width, 1, 1));
            node.Transformation = MatrixD3.Translation(centerX, 0, 0);
            node.SetSemantic(semantic);
            return node;
        }

        [Fact]
        public void SavedProjectReopensWithReportSettingsListsAndViewMode()
        {
            var project = new Project { ReportSettings = new ReportSettings { Header = "Hall A" } };
            project.SetValue(ProjectHelper.ActivePluginsProperty, new PluginList(project), false);
            project.SetValue(ProjectHelper.ActiveMethodsProperty, new MethodList(project), false);
            var viewMode = NewViewMode();
            viewMode.SetViewIllumination();
            project.SetViewMode3D(viewMode);

            var opened = Reopen(new UIDocument<Project>(project)).Data;

            Assert.Equal("Hall A", opened.ReportSettings.Header);
            // Each list is expected to point at the reopened project instance, not the one that
            // was saved.
            Assert.Same(opened, opened.Value<PluginList>(ProjectHelper.ActivePluginsProperty).Project);
            Assert.Same(opened, opened.Value<MethodList>(ProjectHelper.ActiveMethodsProperty).Project);
            // After SetViewIllumination, the five default items are expected to read back enabled
            // except the last.
            Assert.Equal(new[] { true, true, true, true, false }, opened.ViewMode3D().ViewModeItems.Select(i => i.IsEnabled));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SwitchingViewModeRebuildsTheViewers(bool reopened)
        {
            var viewMode = NewViewMode();
            viewMode.SetViewIllumination();
            // Both rows must give the same viewers, so a view mode read back switches modes just
            // as a new one does.
            if (reopened)
            {
                viewMode = Reopen(viewMode);
            }

            // Illumination was enabled before, so switching to filled geometry with intensity must
            // add the intensity brush viewer and drop the illumination one.
            viewMode.SetEnableModeItems("ViewFilledGeometry", "ViewIntensity");

            Assert.Contains(viewMode.IntensityBrushViewer, viewMode.BrushViewers);
            Assert.DoesNotContain(viewMode.IlluminationBrushViewer, viewMode.BrushViewers);
        }

        [Fact]
        public void ReopenedViewModeItemIsACopyOfTheAvailableOne()
        {
            var available = ViewMode<Vector3>.AvailableViewModeItems.First(i => i.Id == "ViewIntensity");

            // Only the Id and IsEnabled are set here. The reader is expected to take Name and
            // OnEnabled from the available item with the same Id but return a separate object, so
            // the shared item stays disabled.
            var opened = Reopen(new ViewModeItem<Vector3>("ViewIntensity", null, null) { IsEnabled = true });

            Assert.NotSame(available, opened);
            Assert.Equal(available.Name, opened.Name);
            Assert.Equal(available.OnEnabled, opened.OnEnabled);
            Assert.True(opened.IsEnabled);
            Assert.False(available.IsEnabled);
        }

        [Fact]
        public void MethodListWithoutItsProjectOpens()
        {
            var reader = new XmlDataReader();
            // Hand-written XML naming a MethodList with no project; with no activators registered,
            // the reader must still open it, empty and with a null Project.
            using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<Data Version=\"7\"><V t=\"BuildingDesign.Project.MethodList\" id=\"1\" /></Data>")))
            {
                var opened = (MethodList)reader.Read(stream)[0];

                Assert.Null(opened.Project);
                Assert.Empty(opened);
            }
        }

        [Fact]
        public void LeftViewKeepsTheUpOfTheRightView()
        {
            var left = new OrthographicCameraNode(Vector3.Zero, Vector3.E1, Vector3.E2, 1, 0.1, 100);
            var right = new OrthographicCameraNode(Vector3.Zero, Vector3.E1, Vector3.E2, 1, 0.1, 100);

            // Both cameras start at the origin looking along E1 with E2 up. The left view is
            // expected to look along -X2 and to share the right view's X3 component of Up, to nine
            // places.
            left.SetCameraView(AstraSW.Modelling.Scene.CameraView.Left);
            right.SetCameraView(AstraSW.Modelling.Scene.CameraView.Right);

            Assert.Equal(-1, left.Direction.X2, 9);
            Assert.Equal(right.Up.X3, left.Up.X3, 9);
        }

        [Fact]
        public void NewLevelIsNumberedAfterTheLevelsOfItsBuilding()
        {
            var building = ProjectHelper.CreateBuildingNode();
            var level = ProjectHelper.CreateLevelNode();
            // Two levels sit directly under the building, along with one room, and a third level
            // is nested in the first. Only the two direct levels are expected to count, so the
            // next name is 2 + 1, Level 3.
            building.Children.Add(level);
            building.Children.Add(ProjectHelper.CreateLevelNode());
            building.Children.Add(Box(ProjectHelper.RoomSemantic, 0, 1));
            level.Children.Add(ProjectHelper.CreateLevelNode());

            Assert.Equal("Level 3", ProjectHelper.GetDefaultName(building, ProjectHelper.LevelSemantic, "Level"));
        }

        /// <summary>
        /// The peers are the building at 0 to 2 and the DXF box at 3 to 7. With both semantics the
        /// pasted box starts 0.2 past 7, at 7.2; with Level no child matches, so the box keeps its
        /// place with its left edge at -1.
        /// </summary>
        [Theory]
        [InlineData(7.2, "Building", "Dxf")]
        [InlineData(-1.0, "Level")]
        public void PastedNodeGoesRightOfItsPeers(double expectedLeft, params string[] semantics)
        {
            var scene = new SceneNode<Vector3>();
            scene.Children.Add(Box(ProjectHelper.BuildingSemantic, 1, 2));
            scene.Children.Add(Box(ProjectHelper.DxfSemantic, 5, 4));
            var pasted = Box(ProjectHelper.BuildingSemantic, 0, 2);

            pasted.AddAndMoveByOthers(scene, scene, 0.2, semantics);

            Assert.Contains(pasted, scene.Children);
            Assert.Equal(expectedLeft, pasted.GlobalBoundingBox.Corners.Min(v => v.X1), 9);
        }

        [Fact]
        public void PastedLevelLinesUpAfterTheLevelsOfEveryBuilding()
        {
            var scene = new SceneNode<Vector3>();
            var first = ProjectHelper.CreateBuildingNode();
            var second = ProjectHelper.CreateBuildingNode();
            scene.Children.Add(first);
            scene.Children.Add(second);
            first.Children.Add(Box(ProjectHelper.LevelSemantic, 1, 2));
            second.Children.Add(Box(ProjectHelper.LevelSemantic, 5, 4));
            var pasted = Box(ProjectHelper.LevelSemantic, 0, 2);

            // Peers are sought under scene, through both buildings, but the box is added to first.
            // Its level spans 0 to 2 and the second building's spans 3 to 7, so the box starts at
            // 7.2.
            pasted.AddAndMoveByOthers(scene, first, 0.2, ProjectHelper.LevelSemantic);

            Assert.Same(first, pasted.Parent);
            Assert.Equal(7.2, pasted.GlobalBoundingBox.Corners.Min(v => v.X1), 9);
        }

        [Fact]
        public void DisablingAReportSectionDisablesItsSubsections()
        {
            var project = new Project();
            var section = new Item(project, "Rooms", "RoomsTemplate");
            var room = new Item(project, "Room", "RoomTemplate");
            var table = new Item(project, "Table", "TableTemplate");
            section.Children.Add(room);
            room.Children.Add(table);

            // Disabling is expected to reach the child and the grandchild alike.
            section.IsEnabled = false;

            Assert.False(room.IsEnabled);
            Assert.False(table.IsEnabled);
        }
    }
}
