using System;
using System.Collections.Generic;
using AstraSW.Common;
using AstraSW.Common.Factories;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Lighting.Materials;
using AstraSW.Math;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Geometry.D3;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.Modelling.WPF.Scene;
using AstraSW.Modelling.WPF.Scene.D3;
using BuildingDesign.Project;
using AstraSW.Modelling.WPF.Scene.Factories;

namespace BuildingDesign.Area.Wizard.Factories
{
    /// <summary>
    /// Object factory of <see cref="Area{TGeometry}"/>.
    /// </summary>
    public abstract class AreaFactory : Factory<IGeometryNode<Vector3>>
    {
        /// <summary>
        /// Gets the properties of the Area.
        /// </summary>
        /// <value>
        /// The area properties.
        /// </value>
        public abstract IEnumerable<IProperty> AreaGeometryProperties { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is interactive.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is interactive; otherwise, <c>false</c>.
        /// </value>
        public abstract bool IsInteractive { get; }


        /// <summary>
        /// Initializes a new instance of the <see cref="AreaFactory"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        public AreaFactory(string name, string description = null)
            : base(name, description)
        { }

        /// <summary>
        /// Gets a value indicating whether [move by others].
        /// </summary>
        /// <value><c>true</c> if [move by others]; otherwise, <c>false</c>.</value>
        public virtual bool MoveByOthers
        { get { return !IsInteractive; } }

        /// <summary>
        /// Creates an instance.
        /// </summary>
        /// <returns></returns>
        public override IGeometryNode<Vector3> CreateObject()
        {
            // Validity checks
            ITransformation<Vector3, double> transform;
            // A null geometry means nothing could be built (no points, or no drawn node found), so
            // no node is created and the caller receives null.
            IGeometry geometry = CreateAreaGeometry(out transform);
            if (geometry == null)
                return null;

            GeometryNode<IGeometry> areaGeometryNode = new GeometryNode<IGeometry>(geometry);
            // The default material is cloned, not shared, so editing this area's material cannot
            // alter the project default or other areas.
            areaGeometryNode.Material = AstraSW.Common.Helper.CloneOrDefault(BuildingDesign.Project.Helper.DefaultMaterial, (IlluminationMaterial)null);
            areaGeometryNode.Name = BuildingDesign.Properties.Resources.Area;
            // Subclasses may leave the transform null, which keeps the geometry at its own
            // coordinates.
            areaGeometryNode.Transformation = transform;
            // The "Area" semantic tag is set last, on the fully configured node, so it is
            // recognised as an area.
            BuildingDesign.Project.Helper.SetSemantic(areaGeometryNode, "Area");
            return areaGeometryNode;
        }

        /// <summary>
        /// Sets the default values.
        /// </summary>
        public virtual void SetDefaultValues()
        { }

        /// <summary>
        /// Creates the area geometry.
        /// </summary>
        /// <param name="areaTransformation">The area transformation.</param>
        /// <returns></returns>
        protected abstract IGeometry CreateAreaGeometry(out ITransformation<Vector3, double> areaTransformation);
    }
}
