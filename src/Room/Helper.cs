/*
 * Registers three maintenance dynamic properties on 3D scene nodes: whether maintenance is
 * calculated, the cleanness and the maintenance interval. It exposes typed extension getters and
 * setters for them, plus a test for room or area nodes by semantic. The static constructor gives
 * each property a resource-backed display name and the maintenance group. It runs before any
 * extension method can touch the static fields, so every property is registered before it is read
 * or written.
 */
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.MultiNamed;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Physics.Qualities;
using BuildingDesign.Project;

namespace BuildingDesign.Room
{
	public static class Helper
	{
		public static readonly DynamicProperty IsMaintenanceCalculatedProperty;
		public static readonly DynamicProperty MaintenanceIntervalProperty;
		public static readonly DynamicProperty CleannessProperty;

		static Helper()
		{
			DynamicProperty p;
			// The last argument of each Register call is a value of the property's own type: false
			// here, Cleanness.Standard and 0 below.
			IsMaintenanceCalculatedProperty = p = DynamicProperty.Register<bool>("IsMaintenanceCalculated", typeof(SceneNode<Vector3>), false);
			Metadata.Name.SetValue(p.Metadata, new ResourceValue<string>("IsMaintenanceCalculated"));
			Metadata.Group[p.Metadata] = Properties.Resources.Group_Maintenance;

			CleannessProperty = p = DynamicProperty.Register<Cleanness>("Cleanness", typeof(SceneNode<Vector3>), global::BuildingDesign.Room.Cleanness.Standard);
			Metadata.Name.SetValue(p.Metadata, new ResourceValue<string>("Cleanness"));
			Metadata.Group[p.Metadata] = Properties.Resources.Group_Maintenance;

			// Only the interval carries a quality, Units.Month, so its number is read as months.
			MaintenanceIntervalProperty = p = DynamicProperty.Register<double>("MaintenanceInterval", typeof(SceneNode<Vector3>), 0);
			Metadata.Name.SetValue(p.Metadata, new ResourceValue<string>("MaintenanceInterval"));
			Metadata.Group[p.Metadata] = Properties.Resources.Group_Maintenance;
			Metadata.Quality[p.Metadata] = Units.Month;
		}

		/// <summary>
		/// These getters and setters accept any ISceneNode&lt;Vector3&gt;, not only room nodes.
		/// </summary>
		public static bool IsMaintenanceCalculated(this ISceneNode<Vector3> room)
		{
			return room.Value<bool>(IsMaintenanceCalculatedProperty);
		}

		public static void SetIsMaintenanceCalculated(this ISceneNode<Vector3> room, bool value)
		{
			room.SetValue(IsMaintenanceCalculatedProperty, value);
		}

		public static double MaintenanceInterval(this ISceneNode<Vector3> room)
		{
			return room.Value<double>(MaintenanceIntervalProperty);
		}

		public static void SetMaintenanceInterval(this ISceneNode<Vector3> room, double value)
		{
			room.SetValue(MaintenanceIntervalProperty, value);
		}

		public static Cleanness Cleanness(this ISceneNode<Vector3> room)
		{
			return room.Value<Cleanness>(CleannessProperty);
		}

		public static void SetCleanness(this ISceneNode<Vector3> room, Cleanness value)
		{
			room.SetValue(CleannessProperty, value);
		}

		/// <summary>
		/// The comparison is exact and case-sensitive, so a semantic of "room", "ROOM" or null
		/// returns false.
		/// </summary>
		public static bool IsRoomOrArea(this ISceneNode<Vector3> sceneNode)
		{
			string semantic = sceneNode.Semantic();
			return string.Equals(semantic, "Room") || string.Equals(semantic, "Area");
		}
	}

}
