/*
 * Builds rectangular openings as a single 3D cuboid sized from two editable properties. The static
 * constructor creates the Width and Height property descriptors and their display names.
 * AvailableProperties adds them after whatever the base factory offers. Both setters route every
 * change through SetValue.
 */
namespace BuildingDesign.Opening.Wizard.Factories
{
	using System.Collections.Generic;

	using AstraSW.Common;
	using AstraSW.Common.PropertyDefinitions;
	using AstraSW.Math.LinearAlgebra;
	using AstraSW.Modelling.Scene.Nodes;
	using AstraSW.Modelling.Scene.Nodes.D3;
	using AstraSW.Modelling.Geometry.D3;

	public class RectangleOpeningFactory : OpeningFactory
	{
		public static readonly IProperty WidthProperty;
		public static readonly IProperty HeightProperty;

		/// <summary>
		/// Runs once before the type is first used, so both descriptors exist before
		/// AvailableProperties yields them.
		/// </summary>
		static RectangleOpeningFactory()
		{
			WidthProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<RectangleOpeningFactory>("Width");
			AstraSW.Common.Metadata.Name[WidthProperty.Metadata] = AstraSW.Common.Properties.Resources.Width;

			HeightProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<RectangleOpeningFactory>("Height");
			AstraSW.Common.Metadata.Name[HeightProperty.Metadata] = AstraSW.Common.Properties.Resources.Height;
		}


		public RectangleOpeningFactory()
			: this(BuildingDesign.Properties.Resources.RectangleOpening)
		{
		}

		public RectangleOpeningFactory(string name, string description = null)
			: base(name, description)
		{
		}


		public override IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				foreach (IProperty property in base.AvailableProperties)
				{
					yield return property;
				}
				yield return WidthProperty;
				yield return HeightProperty;
			}
		}


		private double _width;
		public double Width
		{
			get
			{
				return _width;
			}
			set
			{
				// The name passed here must match the name given to PropertyOf in the static
				// constructor. The lambda is the only place _width is assigned.
				SetValue(
					"Width",
					value != _width,
					value,
					_width,
					() =>
					{
						_width = value;
					});
			}
		}


		private double _height;
		public double Height
		{
			get
			{
				return _height;
			}
			set
			{
				SetValue(
					"Height",
					value != _height,
					value,
					_height,
					() =>
					{
						_height = value;
					});
			}
		}


		protected override IEnumerable<ISceneNode<Vector3>> CreateOpeningNodes()
		{
			// Depth is fixed at 0.2 whatever width and height are set. A new factory has width and
			// height 0, so it yields a zero-size cuboid until they are set.
			Cuboid cuboid = new Cuboid(Width, Height, 0.2);
			GeometryNode<Cuboid> node = AstraSW.Modelling.Scene.Nodes.Helper.Node3D(cuboid);

			yield return node;
		}
	}
}
