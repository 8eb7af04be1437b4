using System;
using AstraSW.Common;
using AstraSW.Common.XML;
using static AstraSW.Common.Metadata;
using AstraSW.Common.Units;
using AstraSW.Math;
using static AstraSW.Physics.Qualities.SI.Base;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene.Nodes.Factories.D3;
using BuildingDesign.Properties;
using Grid = AstraSW.Modelling.Scene.Nodes.D3.Grid;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.Modelling.Scene.Nodes;
using BuildingDesign.Project;
using AstraSW.Common.IO;
using static AstraSW.Modelling.Scene.Helper;
using AstraSW.Common.Collections;
using Helper = AstraSW.Modelling.Scene.Nodes.Helper;

namespace BuildingDesign
{
	/// <summary>
	/// Creates <see cref="Grid" /> node with the Y axis position inverted.
	/// </summary>
	public class GridNodeFactory : AstraSW.Modelling.Scene.Nodes.Factories.D3.GridNodeFactory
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
		public class Activator : AstraSW.Modelling.Scene.Nodes.Factories.D3.GridNodeFactory.Activator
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
