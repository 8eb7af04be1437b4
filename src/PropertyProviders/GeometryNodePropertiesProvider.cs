/*
 * Exposes the editable properties of a geometry node's geometry and material as sub-properties of
 * the node itself, so they can be edited on the node. The constructor captures the node's Geometry
 * and Material properties once. DoPropertiesOf then wraps each property that the geometry or
 * material advertises under the matching parent and tags it with a display group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AstraSW.Common;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Math;
using AstraSW.Modelling;
using AstraSW.Modelling.Geometry;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.Modelling.Properties;
using AstraSW.Math.LinearAlgebra;
using Helper = AstraSW.Common.PropertyDefinitions.Helper;


namespace BuildingDesign.PropertyProviders
{
    public class GeometryNodePropertiesProvider : PropertyProvider
    {

        #region constructors

        public GeometryNodePropertiesProvider()
        {
            // Built once and reused as the parent of every wrapped sub-property, so all of them
            // hang off the same Geometry or Material property of IGeometryNode.
            _geometryProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<IGeometryNode>("Geometry");
            _materialProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<IGeometryNode>("Material");
        }

        #endregion 
        #region member functions 

        protected override bool DoIsValid(object item)
        {
            return item is IGeometryNode;
        }

        /// <summary>
        /// Runs lazily as an iterator, so nothing is read or grouped until the caller enumerates.
        /// Item must be an IGeometryNode, as checked by DoIsValid. Geometry properties come first,
        /// then material ones.
        /// </summary>
        protected override IEnumerable<IProperty> DoPropertiesOf(object item)
        {
            var geometryNode = item as IGeometryNode;
            var geometryProperties = geometryNode.Geometry as IHaveAvailableProperties;
            // Geometry properties are left out when the node is marked as generated or the
            // geometry advertises no properties. Material properties are still offered in either
            // case.
            if (geometryProperties != null && !AstraSW.Modelling.Scene.Nodes.Helper.IsGenerated<Vector3>(geometryNode)) {
                var geometryPropertyList = from p in geometryProperties.AvailableProperties
                                           select GeometrySubProperty(p);

                foreach (var p in geometryPropertyList) {
                    // The group is recorded in the shared metadata as each property is yielded, so
                    // only properties the caller actually enumerates get a group.
                    Metadata.Group[p.Metadata] = AstraSW.Math.Properties.Resources.Geometry;
                    yield return p;
                }
            }
            var materialProperties = geometryNode.Material as IHaveAvailableProperties;
            if (materialProperties != null) {
                var materialPropertyList = from p in materialProperties.AvailableProperties
                                           select MaterialSubProperty(p);
                
                foreach (var p in materialPropertyList) {
                    Metadata.Group[p.Metadata] = AstraSW.Modelling.Properties.Resources.Material;
                    yield return p;
                }
            }
        }


        /// <summary>
        /// Wraps p so that it is reached through the node's Geometry property rather than on the
        /// geometry object directly.
        /// </summary>
        private SubProperty GeometrySubProperty(IProperty p)
        {
            return AstraSW.Common.PropertyDefinitions.Helper.SubProperty(_geometryProperty, p);
        }
        private SubProperty MaterialSubProperty(IProperty p)
        {
            return AstraSW.Common.PropertyDefinitions.Helper.SubProperty(_materialProperty,p);
        }

        #endregion

        #region member fields

        IProperty _geometryProperty;
        IProperty _materialProperty;

        #endregion

    }


}
