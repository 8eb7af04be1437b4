/*
 * Supplies the editable properties of a text node. Each of its material's available properties is
 * wrapped as a sub-property of the node's material property and tagged with the Material group.
 */
using System.Collections.Generic;
using System.Linq;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.Common;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Properties;
using AstraSW.Modelling.Scene.Nodes;

namespace BuildingDesign.PropertyProviders
{
    public class TextNodePropertiesProvider : PropertyProvider
    {
        protected override bool DoIsValid(object item)
        {
            return item is TextNode;
        }

        protected override IEnumerable<IProperty> DoPropertiesOf(object item)
        {
            var txtNode = item as TextNode;
            // A node without a material yields no properties at all.
            if (txtNode.Material != null)
            {
                foreach (var p in txtNode.Material.AvailableProperties.Select(
                    p => TextNode<Vector3>.MaterialProperty.SubProperty(p)))
                {
                    Metadata.Group[p.Metadata] = Resources.Material;
                    yield return p;
                }
            }
        }
    }
}
