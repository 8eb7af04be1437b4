/*
 * Wraps a geometry and a material, and keeps one generated child geometry node for each border
 * surface of the solid, rebuilding them whenever the geometry's mesh changes. The public
 * constructor sets the geometry, which subscribes to its MeshChanged event, then checks the
 * material and builds the first set of surfaces. On a rebuild, each surface keeps the material of
 * the old surface at the same position. The node's editable properties include the geometry's own
 * properties, and the Activator restores geometry and material after deserialization.
 */
using System.Collections.Generic;
using System.Linq;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.XML;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Modelling;
using AstraSW.Modelling.Geometry.D3;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Nodes.D3;

namespace BuildingDesign
{
	public class ExplodedSolidNode : SceneNode<Vector3>
	{
		// Properties
		public static readonly AstraSW.Common.PropertyDefinitions.IProperty GeometryProperty =
			AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<ExplodedSolidNode>(nameof(Geometry), false, true, new AstraSW.Math.ResourceValue<string>("Geometry"));
		public static readonly AstraSW.Common.PropertyDefinitions.IProperty MaterialProperty =
			AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<ExplodedSolidNode>(nameof(Material), false, true, new AstraSW.Modelling.ResourceValue<string>("Material"));

		// Fields
		private IGeometry _geometry;
		private IMaterial<Vector3> _material;

		/// <summary>
		/// The geometry is set first so the mesh subscription exists and ExplodeToSurfaces has a
		/// solid to read; the material is checked before the first build, which clones it for every
		/// surface.
		/// </summary>
		public ExplodedSolidNode(ExtrudedGeometryVector geometry, IMaterial<Vector3> material)
			: base()
		{
			Geometry = geometry;

			material.ValidateNonNullArgument(nameof(material));
			_material = material;

			ExplodeToSurfaces();
		}
		/// <summary>
		/// Used by the Activator, which fills in geometry and material after construction; no
		/// surfaces are generated here.
		/// </summary>
		protected ExplodedSolidNode() : base()
		{
		}
		
		/// <summary>
		/// Any mesh change of the current geometry rebuilds all generated surface children.
		/// </summary>
		private void OnGeometryMeshChanged(object sender, System.EventArgs e)
		{
			ExplodeToSurfaces();
		}
		
		public IGeometry Geometry
		{
			get { return _geometry; }
			private set
			{
				// Null is rejected, and the same instance returns early so the handler is never
				// subscribed twice to one geometry.
				value.ValidateNonNullArgument(nameof(Geometry));
				if (value == _geometry)
				{
					return;
				}

				// Unsubscribe from old geometry if existing
				if (_geometry != null)
				{
					(_geometry as IMeshable).MeshChanged -= OnGeometryMeshChanged;
				}

				// Moving the handler from the old geometry to the new one means only the current
				// geometry triggers rebuilds.
				_geometry = value;
				(_geometry as IMeshable).MeshChanged += OnGeometryMeshChanged;
			}
		}

		public IMaterial<Vector3> Material
		{
			get { return _material; }
		}
		
		/// <summary>
		/// Only children flagged as generated count, so children added by other code are not
		/// touched by rebuilds.
		/// </summary>
		public IEnumerable<IGeometryNode<Vector3>> ExplodedNodes => Children.Where(n => n.IsGenerated()).OfType<IGeometryNode<Vector3>>();

		public override IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				foreach (IProperty p in base.AvailableProperties)
				{
					yield return p;
				}
				// Each geometry property is wrapped as a sub-property of GeometryProperty and
				// grouped under the Geometry heading in its metadata.
				foreach (var p in (Geometry as IHaveAvailableProperties).AvailableProperties)
				{
					var sp = AstraSW.Common.PropertyDefinitions.Helper.SubProperty(GeometryProperty, p);
					Metadata.Group[sp.Metadata] = AstraSW.Math.Properties.Resources.Geometry;
					yield return sp;
				}
			}
		}

		public override void Serialize(ISerializationData data)
		{
			base.Serialize(data);
			data.Add(_geometry, nameof(Geometry), SerializationType.Reference);
			data.Add(_material, nameof(Material), SerializationType.Reference);
		}

		/// <summary>
		/// A copy gets its own solid, so editing one room's geometry leaves the other as it is.
		/// </summary>
		protected override object DoClone()
		{
			var clone = (ExplodedSolidNode)base.DoClone();
			// Clearing the field first makes the setter treat the copied solid as a new value and
			// subscribe the clone to its mesh changes.
			clone._geometry = null;
			clone.Geometry = _geometry.CloneOrDefault();
			return clone;
		}

		protected override IBoundingRegion<Vector3> GetBoundingRegionOfThisNode()
		{
			return Geometry.BoundingRegion;
		}

		protected override IBoundingSphere<Vector3> GetBoundingSphereOfThisNode()
		{
			return Geometry.BoundingSphere;
		}

		protected override IBoundingBox<Vector3> GetBoundingBoxOfThisNode()
		{
			return Geometry.BoundingBox;
		}

		/// <summary>
		/// Marking the node as generated lets ExplodedNodes find it on the next rebuild; its
		/// position in the border is stored under ExplodedNodeIndexProperty.
		/// </summary>
		protected virtual ISceneNode<Vector3> CreateSurfaceNode(AstraSW.Math.LinearAlgebra.Geometry.D3.IGeometry geometry, IMaterial<Vector3> material, int index, int count)
		{
			var node = new GeometryNode<AstraSW.Math.LinearAlgebra.Geometry.D3.IGeometry>(geometry, material);
			node.SetIsGenerated(true);
			node.SetValue(Helper.ExplodedNodeIndexProperty, index);
			return node;
		}
		
		private void ExplodeToSurfaces()
		{
			// ExplodedNodes is evaluated lazily over Children, so the old surfaces are copied to
			// an array before removal, keeping their materials available below.
			var previousExplodedNodes = ExplodedNodes.ToArray();
			Children.Remove(previousExplodedNodes);
			
			// A geometry that is not a solid, or a solid without a border, leaves the node with no
			// generated children.
			if (!(Geometry is ISolid<Vector3> solid) || solid.Border == null)
			{
				Children.Remove(previousExplodedNodes);
				return;
			}

			// With 6 old surfaces and 8 new ones, surfaces 0 to 5 reuse the old materials and
			// surfaces 6 and 7 each get a clone of surface 5's material.
			if (!previousExplodedNodes.IsNullOrEmpty())
			{
				int index = 0;
				var count = solid.Border.Count();
				foreach (var s in solid.Border)
				{
					var geometry = (AstraSW.Math.LinearAlgebra.Geometry.D3.IGeometry)s;

					IMaterial<Vector3> material;
					if (index < previousExplodedNodes.Length)
					{
						material = previousExplodedNodes[index].Material;
					}
					else
					{
						material = previousExplodedNodes.Last().Material.CloneOrDefault();
					}

					// Inserting at the running index places the generated surfaces first among the
					// children, in border order.
					Children.Insert(index, CreateSurfaceNode(geometry, material, index, count));
					index++;
				}
			}
			else
			{
				int index = 0;
				var count = solid.Border.Count();
				foreach (var s in solid.Border)
				{
					var geometry = (AstraSW.Math.LinearAlgebra.Geometry.D3.IGeometry)s;
					// On the first build each surface gets its own clone of the node material, so
					// a change to one face leaves the others as they are.
					Children.Insert(index, CreateSurfaceNode(geometry, Material.CloneOrDefault(), index, count));
					index++;
				}
			}
		}

		#region Activator

		/// <summary>
		/// FillProperties sets the geometry through the setter, which subscribes to its mesh
		/// changes, and writes the material straight into the field.
		/// </summary>
		new public class Activator : SceneNode<Vector3>.Activator
		{
			public override object CreateObject(IDeserializationData data)
			{
				return new ExplodedSolidNode();
			}

			public override void FillProperties(IDeserializationData data, object item)
			{
				base.FillProperties(data, item);
				var node = item as ExplodedSolidNode;
				node.Geometry = data.GetPropertyValue(nameof(Geometry)) as IGeometry;
				node._material = data.GetPropertyValue(nameof(Material)) as IMaterial<Vector3>;
			}
		}

		#endregion
	}
}
