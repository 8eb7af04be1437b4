/*
 * Tests how the evaluated-points grid lays out its points, the standard largest spacing between
 * points, how point values read back from a saved project, and how a group with no observed value
 * behaves. Most grid tests build a factory over a floor with GridOnFloor, change the step, count
 * or padding, call one compute method and check the results to nine decimal places. The read-back
 * test saves a small LightValue and reopens it through ProjectTests.Reopen. The group tests build
 * a group through its activator with no data.
 */
using System.Linq;
using AstraSW.Common.Collections;
using AstraSW.Common.XML;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Modelling.Geometry.D3;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.Modelling.Sharpdx.Scene.Viewers;
using BuildingDesign.EvaluatedPoints;
using BuildingDesign.Viewers;
using Xunit;

namespace BuildingDesign.Tests
{
    public class EvaluatedPointsTests
    {
        // A 10 m by 6 m floor; the grid lies over it with the width along X1 and the depth along X3.
        static GridNodeOnSurfaceFactory GridOnFloor(int widthCount = 1, double widthStep = 1, int depthCount = 1, double depthStep = 1)
        {
            // The origin sits at the floor's centre, but every expected padding below is measured
            // from the floor's edge.
            var floor = new GeometryNode<Rectangle>(new Rectangle(new Size2(10, 6), OriginLocation.Center));
            return new GridNodeOnSurfaceFactory
            {
                SurfaceNode = floor,
                WidthCount = widthCount,
                WidthStep = widthStep,
                DepthCount = depthCount,
                DepthStep = depthStep,
            };
        }

        [Theory]
        [InlineData(12, 4, 0.6)]
        [InlineData(4, 6, 1.0)]
        [InlineData(0.4, 0.3, 0.15)]
        [InlineData(1.0000001, 1, 0.2)]
        [InlineData(60, 40, 5.0)]
        public void StandardMaxPointsDistanceFollowsTheDecisiveSide(double x, double y, double expected)
        {
            // The cases pair two side lengths with the expected largest spacing, from small sides
            // under half a metre through a side just over 1 m to large ones.
            Assert.Equal(expected, EvaluatedPoints.Helper.GetStandardMaxPointsDistance(x, y));
        }

        [Theory]
        [InlineData(true, 2, 1.75)]
        [InlineData(false, 3, 2.0)]
        public void CountFromStepFitsCellsAndCentresThem(bool depth, int expectedCount, double expectedPadding)
        {
            // With centring on, two whole 2.5 m cells fit in the 6 m depth and leave 1 m. Half of
            // that plus half a step gives 1.75. Along the 10 m width, three 3 m cells leave 1 m,
            // so 0.5 + 1.5 = 2.0.
            var grid = GridOnFloor(widthStep: 3, depthStep: 2.5);
            grid.ComputeCountFromStep(depth, true);
            Assert.Equal(expectedCount, depth ? grid.DepthCount : grid.WidthCount);
            Assert.Equal(expectedPadding, depth ? grid.FrontPadding : grid.LeftPadding, 9);
        }

        [Fact]
        public void CountFromStepKeepsThePadding()
        {
            var grid = GridOnFloor(widthStep: 3);
            grid.LeftPadding = 1;
            // With centring off, the 1 m padding set above stays and only the count is worked out,
            // giving four points.
            grid.ComputeCountFromStep(false, false);
            Assert.Equal(4, grid.WidthCount);
            Assert.Equal(1, grid.LeftPadding);
        }

        [Theory]
        [InlineData(2, 1.5, 2)]
        [InlineData(6, 2, 1)]
        public void StepFromCountSpreadsBetweenThePaddingsOrCentres(double padding, double expectedStep, double expectedPadding)
        {
            // With a 2 m padding, 10 − 2·2 = 6 m is left, and 6 / (5 − 1) gives a 1.5 m step. With
            // 6 m, the two paddings alone exceed 10 m, so the test expects centring instead: 10 /
            // 5 = 2 m, and the padding becomes half a step.
            var grid = GridOnFloor(widthCount: 5);
            grid.LeftPadding = padding;
            grid.ComputeStepFromCount(false, false);
            Assert.Equal(expectedStep, grid.WidthStep, 9);
            Assert.Equal(expectedPadding, grid.LeftPadding, 9);
        }

        [Fact]
        public void StepFromCountDividesTheSideAndCentres()
        {
            var grid = GridOnFloor(depthCount: 4);
            // 6 m divided into four cells gives 1.5 m, and the padding is half of that.
            grid.ComputeStepFromCount(true, true);
            Assert.Equal(1.5, grid.DepthStep, 9);
            Assert.Equal(0.75, grid.FrontPadding, 9);
        }

        [Fact]
        public void GridOnTheDefaultAreaKeepsEveryPoint()
        {
            var areaFactory = new BuildingDesign.Area.Wizard.Factories.RectangleAreaFactory();
            areaFactory.SetDefaultValues();
            var area = areaFactory.CreateObject();
            // 5 points across by 3 deep are expected to give 15 children.
            var grid = new GridNodeOnSurfaceFactory { SurfaceNode = area, WidthCount = 5, WidthStep = 5, DepthCount = 3, DepthStep = 5 };
            area.Children.Add(grid);

            // The count is checked only after a template is set.
            grid.Template = new AstraSW.Modelling.Scene.Nodes.GroupNode<Vector3>();

            Assert.Equal(15, grid.Children.Count);
        }

        [Fact]
        public void CenterPaddingCentresTheGrid()
        {
            var grid = GridOnFloor(widthCount: 3, widthStep: 4);
            // Three points at a 4 m step span 8 m, so (10 − 8) / 2 leaves 1 m on the left.
            grid.CenterPadding(false);
            Assert.Equal(1, grid.LeftPadding, 9);
        }

        [Fact]
        public void MinimizePaddingLeavesHalfAnItem()
        {
            var grid = GridOnFloor();
            grid.Template = new GeometryNode<Cuboid>(new Cuboid(1, 1, 0.5));
            // The padding comes out as half of the template's 0.5 extent.
            grid.MinimizePadding(true);
            Assert.Equal(0.25, grid.FrontPadding, 9);
        }

        [Theory]
        [InlineData(new double[] { 3, 1, 3, 2 }, new double[] { 1, 2, 3 })]
        [InlineData(new double[0], new double[0])]
        public void PointValueReadsBackWithIsoValuesDistinctAndSorted(double[] isoValues, double[] expected)
        {
            var value = new LightValue("Illuminance") { Material = new EvaluatedPointValueMaterial() };
            // The values contain a repeated 3 and are out of order. Reading back must drop the
            // repeat and sort them, and an empty list must stay empty.
            value.IsoValues.Add(isoValues);

            var copy = ProjectTests.Reopen(value);

            Assert.Equal("Illuminance", copy.Id);
            Assert.NotNull(copy.Material);
            Assert.Equal(expected, copy.IsoValues.ToArray());
        }

        // A group as it reads back from a file whose observed value did not load.
        static CustomEvaluatedPointsGroup GroupWithoutObservedValue()
        {
            // The activator gets null data, so the group has no observed value.
            var group = (CustomEvaluatedPointsGroup)new CustomEvaluatedPointsGroup.Activator().CreateObject(null);
            BuildingDesign.Project.Helper.SetSemantic(group, "EvaluatedPointsGroup");
            return group;
        }

        [Fact]
        public void GroupWithoutObservedValueTakesAutoUpdate()
        {
            var group = GroupWithoutObservedValue();
            group.AutoUpdate = true;
            Assert.True(group.AutoUpdate);
        }

        [Fact]
        public void PointViewsOfAGroupWithoutObservedValueAreOff()
        {
            var group = GroupWithoutObservedValue();
            var point = EvaluatedPoint.CreateInitialized();
            group.Children.Add(point);
            var sceneViewer = new SceneViewer<Vector3>(null);

            // Both the value view and the point view must come out disabled for a point in such a
            // group.
            Assert.False(new EvaluationPointValueViewer().CreateView(point, sceneViewer).IsEnabled);
            Assert.False(new EvaluationPointViewer().CreateView(point, sceneViewer).IsEnabled);
        }

        // The smallest value a plugin gives: an id, and no computation.
        class LightValue : EvaluatedPointValue
        {
            public LightValue(string id) : base(id) { }
            /// <summary>
            /// Every hook returns null, zero or nothing, so the value does no computation.
            /// </summary>
            public override double[] DefaultIsoValues => new double[0];
            public override string Name => "Illuminance";
            public override DynamicProperty Property => null;
            public override double GetDefaultDesiredValue(IEvaluatedPointsGroup group) => 0;
            protected override DynamicProperty DesiredValueProperty => null;
            protected override DynamicProperty MinValueProperty => null;
            protected override DynamicProperty MidValueProperty => null;
            protected override DynamicProperty MaxValueProperty => null;
            protected override void DoUpdate(IEvaluatedPointsGroup group, bool async) { }

            public new class Activator : EvaluatedPointValue.Activator
            {
                /// <summary>
                /// The value is created with a null id, so an id on a value read back through this
                /// activator must come from the stored data.
                /// </summary>
                public override object CreateObject(IDeserializationData data) => new LightValue(null);
            }
        }
    }
}
