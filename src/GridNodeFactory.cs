using System;
using LorsaRa.Common;
using LorsaRa.Common.XML;
using LorsaRa.Common.Metadata;
using LorsaRa.Common.Units;
using LorsaRa.Math;
using LorsaRa.Physics.Qualities.SI.Base;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes.Factories.D3;
using BuildingDesign.Properties;
using Grid = LorsaRa.Modelling.Scene.Nodes.D3.Grid;
using LorsaRa.Modelling.Scene.Nodes.D3;
using LorsaRa.Modelling.Scene.Nodes;
using BuildingDesign.Project;
using LorsaRa.Common.IO;
using LorsaRa.Modelling.Scene.Helper;
using LorsaRa.Common.Collections;
using Helper = LorsaRa.Modelling.Scene.Nodes.Helper;

namespace BuildingDesign
{
	/// <summary>
	/// Creates <see cref="Grid" /> node with the Y axis position inverted.
	/// </summary>
	public class GridNodeFactory : LorsaRa.Modelling.Scene.Nodes.Factories.D3.GridNodeFactory
	{
		/// <summary>
		/// Creates the transformation for the grid.
		/// </summary>
		/// <param name="x">The position of the node in X axis.</param>
		/// <param name="y">The position of the node in Y axiys.</param>
		/// <returns>The transformation of the grid with the inverted Y position.</returns>
		protected override ITransformation<Vector3, double> CreateTransformation(double x, double y)
		{
			// Negating y inverts the grid's position along the Y axis: a grid requested at y = 5
			// is placed at -5.
			return base.CreateTransformation(x, -y);
		}

		/// <summary>
		/// A factory class for creating factory instances.
		/// </summary>
		public class Activator : LorsaRa.Modelling.Scene.Nodes.Factories.D3.GridNodeFactory.Activator
		{
			/// <summary>
			/// Creates an instance of <see cref="GridNodeFactory" /> class and initializes it using <paramref name="data" />.
			/// </summary>
			/// <param name="data">The data set in the factory.</param>
			/// <returns>
			/// A new instance of <see cref="GridNodeFactory" />.
			/// </returns>
			public override System.Object CreateObject(IDeserializationData data)
			{
				// Returns the derived factory so grids loaded from saved data also get the
				// inverted Y position.
				return new GridNodeFactory();
			}
		}
	}
}
