/*
 * Checks the factors that InteriorSurfacesPollution gives for dirt on a room's surfaces. Each test
 * builds bare scene nodes tagged with a semantic and a few maintenance settings, then compares the
 * factors with closed-form values to twelve decimal places.
 */
using System;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene.Nodes;
using BuildingDesign.Project;
using BuildingDesign.Room;
using Xunit;

namespace BuildingDesign.Tests
{
    public class MaintenanceTests
    {
        /// <summary>
        /// One shared instance serves every test.
        /// </summary>
        private static readonly InteriorSurfacesPollution Pollution = InteriorSurfacesPollution.Instance;

        private static SceneNode<Vector3> Node(string semantic)
        {
            var node = new SceneNode<Vector3>();
            node.SetSemantic(semantic);
            return node;
        }

        [Theory]
        [InlineData("Floor", 0.30)]
        [InlineData("Ceiling", 0.70)]
        [InlineData("Wall", 0.45)]
        public void SurfaceOfMaintainedRoomTakesTheTableOfItsSemantic(string semantic, double dirtyValue)
        {
            var room = Node("Room");
            room.SetIsMaintenanceCalculated(true);
            room.SetCleanness(Cleanness.Dirty);
            room.SetMaintenanceInterval(3);

            // With a dirty room and an interval of 3, the expected factor is the table value plus
            // the rest times e⁻¹. For a floor, that is 0.30 + 0.70·e⁻¹.
            double factor = Pollution.GetReflectanceFactor(Node(semantic), room);

            Assert.Equal(dirtyValue + (1 - dirtyValue) * Math.Exp(-1), factor, 12);
        }

        [Fact]
        public void OnlyRoomsAndAreasGiveFactorsAndUnmaintainedOnesLoseNothing()
        {
            var level = Node("Level");
            // Only nodes tagged Room or Area are accepted; a Level throws in each of the four
            // calls.
            Assert.Throws<ArgumentException>(() => Pollution.GetCeilingFactor(level));
            Assert.Throws<ArgumentException>(() => Pollution.GetWallFactor(level));
            Assert.Throws<ArgumentException>(() => Pollution.GetFloorFactor(level));
            Assert.Throws<ArgumentException>(() => Pollution.GetReflectanceFactor(Node("Floor"), level));

            var area = Node("Area");
            area.SetMaintenanceInterval(4);
            // An area whose maintenance is not calculated leaves surfaces unchanged at 1.0.
            Assert.Equal(1.0, Pollution.GetCeilingFactor(area));
            Assert.Equal(1.0, Pollution.GetReflectanceFactor(Node("Floor"), area));

            // A room whose cleanness was never set counts as Standard.
            area.SetIsMaintenanceCalculated(true);
            // The Standard table gives 0.83 for ceilings, 0.70 for walls and 0.50 for floors.
            Assert.Equal(0.83 + 0.17 * Math.Exp(-1), Pollution.GetCeilingFactor(area), 12);
            Assert.Equal(0.70 + 0.30 * Math.Exp(-1), Pollution.GetWallFactor(area), 12);
            Assert.Equal(0.50 + 0.50 * Math.Exp(-1), Pollution.GetFloorFactor(area), 12);
        }
    }
}
