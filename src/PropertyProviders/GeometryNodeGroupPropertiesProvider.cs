/*
 * Exposes the editable properties of a grid node factory whose template is a geometry node. Each
 * property that the template's geometry or material advertises is wrapped as a nested sub-property
 * path, which starts at the factory's template property. DoIsValid decides which items qualify.
 * DoPropertiesOf then yields the geometry properties first and the material properties second, and
 * tags each one with a display group as it is produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Modelling.Scene.Nodes.Factories.D3;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.Math.Properties;
using AstraSW.Common;
using AstraSW.Modelling.Properties;

namespace BuildingDesign.PropertyProviders
{
    public class GeometryNodeGroupPropertiesProvider : PropertyProvider
    {
        /// <summary>
        /// These are the two base paths, Template then Geometry and Template then Material. Each
        /// yielded property is nested one level below one of them.
        /// </summary>
        private static IProperty _geometryProperty = AstraSW.Common.PropertyDefinitions.Helper.SubProperty(GridNodeFactory.TemplateProperty, (IProperty)AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<IGeometryNode>("Geometry"));
        private static IProperty _materialProperty = AstraSW.Common.PropertyDefinitions.Helper.SubProperty(GridNodeFactory.TemplateProperty, (IProperty)AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<IGeometryNode>("Material"));
        
        protected override bool DoIsValid(object item)
        {
            // DoPropertiesOf casts with as and dereferences without null checks, so it expects an
            // item that has passed this test.
            return (item is GridNodeFactory group) && group.Template is IGeometryNode;
        }

        protected override IEnumerable<IProperty> DoPropertiesOf(object item)
        {
            var group = item as GridNodeFactory;
            var geometryNode = group.Template as IGeometryNode;
            var geometry = geometryNode.Geometry;
            // A geometry that does not implement IHaveAvailableProperties contributes nothing, and
            // neither does a null one, because `is` fails on null.
            if (geometry is IHaveAvailableProperties)
            {
                foreach (var property in ((IHaveAvailableProperties)geometry).AvailableProperties.Select(p => AstraSW.Common.PropertyDefinitions.Helper.SubProperty(_geometryProperty, p)))
                {
                    // The iterator is lazy, so the group is only assigned while a consumer
                    // enumerates the result.
                    Metadata.Group[property.Metadata] = AstraSW.Math.Properties.Resources.Geometry;
                    yield return property;
                }
            }
            var material = geometryNode.Material;
            if (material is IHaveAvailableProperties)
            {
                foreach (var property in ((IHaveAvailableProperties)material).AvailableProperties.Select(p => AstraSW.Common.PropertyDefinitions.Helper.SubProperty(_materialProperty, p)))
                {
                    Metadata.Group[property.Metadata] = AstraSW.Modelling.Properties.Resources.Material;
                    yield return property;
                }
            }
        }
    }
}
