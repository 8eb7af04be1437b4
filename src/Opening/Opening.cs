/*
 * Defines the 3D scene node type for openings, which adds no members of its own. Its nested
 * Activator rebuilds a saved opening by returning a new, empty Opening, without reading anything
 * from the deserialization data.
 */
namespace BuildingDesign.Opening
{
	using AstraSW.Common;
	using AstraSW.Common.Events;
	using AstraSW.Common.Exceptions;
	using AstraSW.Common.Collections;
	using AstraSW.Common.Collections.Generic;
	using AstraSW.Common.PropertyDefinitions;
	using AstraSW.Math.LinearAlgebra;
	using AstraSW.Math.LinearAlgebra.Geometry;
	using AstraSW.Modelling.Geometry;
	using AstraSW.Modelling.Scene.Nodes;
	using AstraSW.Modelling.Scene.Materials;

	public class Opening : SceneNode<Vector3>, IOpening
	{
		public Opening() { }

		/// <summary>
		/// Brings a saved opening back as an Opening.
		/// </summary>
		new public class Activator : SceneNode<Vector3>.Activator
		{
			public override object CreateObject(AstraSW.Common.XML.IDeserializationData data)
			{
				return new Opening();
			}
		}
	}
}
