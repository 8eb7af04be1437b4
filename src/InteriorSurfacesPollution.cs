/*
 * Computes maintenance factors for interior surface reflectance from a cleanness class and a
 * maintenance period. It uses a fixed table row per class for ceilings, walls and floors, plus a
 * time constant shared by all three. Each surface has two overloads: one evaluates the decay
 * formula directly, and the other reads cleanness and interval from a room or area node. That
 * second overload returns 1.0 when the node is not marked for maintenance calculation.
 * GetReflectanceFactor picks the surface table from a node's semantic tag and then follows the
 * same path.
 */
using System;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Math.LinearAlgebra;
using BuildingDesign.Room;
using BuildingDesign.Project;

namespace BuildingDesign
{
    /// <summary>
    /// Class for predefined hardcoded reflectance factors as a function of time and the cleanness.
    /// </summary>
    public class InteriorSurfacesPollution
    {
        /// <summary>
        /// Each table holds four entries indexed by the cleanness value cast to byte, so an enum
        /// value above 3 throws IndexOutOfRangeException. An entry is the limit the factor
        /// approaches as the period grows.
        /// </summary>
        private readonly double[] CeilingData = { 0.96, 0.92, 0.83, 0.70 };
        private readonly double[] WallData = { 0.85, 0.84, 0.7, 0.45 };
        private readonly double[] FloorData = { 0.85, 0.70, 0.50, 0.30 };
        /// <summary>
        /// Time constants shared by the ceiling, wall and floor tables, indexed the same way by
        /// cleanness.
        /// </summary>
        private readonly double[] TauData = { 6.0, 5.0, 4.0, 3.0 };

        /// <summary>
        /// Shared instance; the tables are never written after construction, so results depend only
        /// on the arguments.
        /// </summary>
        public static InteriorSurfacesPollution Instance = new InteriorSurfacesPollution();

        #region Public

        public double GetCeilingFactor(BuildingDesign.Room.Cleanness cleanness, double period)
        {
            byte c = (byte)cleanness;
            double pMinus = CeilingData[c];
            double tau = TauData[c];
            // Decays exponentially from 1.0 at period 0 toward the table value. Example: cleanness
            // index 0 and period 6 give 0.96 + 0.04 * e^-1 ≈ 0.9747. A negative period yields a
            // value above 1.0.
            return pMinus + (1.0 - pMinus) * System.Math.Exp(-period / tau);
        }
        public double GetCeilingFactor(SceneNode<Vector3> areaNode)
        {
            if (!Room.Helper.IsRoomOrArea(areaNode))
            {
                throw new ArgumentException("CeilingFactor can not be get", "Room or Aera");
            }
            // Nodes without maintenance calculation get the neutral factor 1.0 instead of a table
            // value.
            if (Room.Helper.IsMaintenanceCalculated(areaNode))
            {
                return GetCeilingFactor(Room.Helper.Cleanness(areaNode), Room.Helper.MaintenanceInterval(areaNode));
            }
            else
            {
                return 1.0;
            }
        }

        public double GetWallFactor(Room.Cleanness cleanness, double period)
        {
            byte c = (byte)cleanness;
            double pMinus = WallData[c];
            double tau = TauData[c];
            return pMinus + (1.0 - pMinus) * System.Math.Exp(-period / tau);
        }
        public double GetWallFactor(SceneNode<Vector3> areaNode)
        {
            if (!Room.Helper.IsRoomOrArea(areaNode))
            {
                throw new ArgumentException("WallFactor can not be get", "Room or Aera");
            }
            if (Room.Helper.IsMaintenanceCalculated(areaNode))
            {
                return GetWallFactor(Room.Helper.Cleanness(areaNode), Room.Helper.MaintenanceInterval(areaNode));
            }
            else
            {
                return 1.0;
            }
        }


        public double GetFloorFactor(Room.Cleanness cleanness, double period)
        {
            byte c = (byte)cleanness;
            double pMinus = FloorData[c];
            double tau = TauData[c];
            return pMinus + (1.0 - pMinus) * System.Math.Exp(-period / tau);
        }

        public double GetFloorFactor(SceneNode<Vector3> areaNode)
        {
            if (!Room.Helper.IsRoomOrArea(areaNode))
            {
                throw new ArgumentException("FloorFactor can not be get", "Room or Aera");
            }
            if (Room.Helper.IsMaintenanceCalculated(areaNode))
            {
                return GetFloorFactor(Room.Helper.Cleanness(areaNode), Room.Helper.MaintenanceInterval(areaNode));
            }
            else
            {
                return 1.0;
            }
        }

        public double GetReflectanceFactor(ISceneNode<Vector3> node, Cleanness cleanness, double period)
        {
            string semantic = Project.Helper.Semantic(node);
            // Only the exact strings "Floor" and "Ceiling" are special-cased; any other semantic,
            // including null, uses the wall table.
            if (semantic == "Floor")
            {
                return GetFloorFactor(cleanness, period);
            }
            else if (semantic == "Ceiling")
            {
                return GetCeilingFactor(cleanness, period);
            }
            else
            {
                return GetWallFactor(cleanness, period);
            }
        }
        public double GetReflectanceFactor(ISceneNode<Vector3> node, ISceneNode<Vector3> areaNode)
        {
            // The area node is validated before the surface node's semantic is read, so an invalid
            // area throws even for a valid surface.
            if (!Room.Helper.IsRoomOrArea(areaNode))
            {
                throw new ArgumentException("ReflectanceFactor can not be get", "Room or Aera");
            }
            if (Room.Helper.IsMaintenanceCalculated(areaNode))
            {
                return GetReflectanceFactor(node, Room.Helper.Cleanness(areaNode), Room.Helper.MaintenanceInterval(areaNode));
            }
            else
            {
                return 1.0;
            }
        }

        #endregion
    }
}
