/*
 * Combines four property providers into one composite, in a fixed order: the shared
 * building-design provider, then new geometry node, text node and geometry node group providers.
 */
using System.Windows.Markup;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.WPF;
using BuildingDesign.PropertyProviders;

namespace BuildingDesign
{
    public class BaseAndHostPropertiesProvider : RegisterWeakEventGroupPropertiesProvider
    {
        /// <summary>
        /// Shared instance; the public constructor still lets callers build separate composites,
        /// each with its own new child providers.
        /// </summary>
        public static readonly BaseAndHostPropertiesProvider Instance = new BaseAndHostPropertiesProvider();

        public BaseAndHostPropertiesProvider()
        {
            PropertyProviders.Add(BuildingDesignPropertyProvider.Instance);
            PropertyProviders.Add(new GeometryNodePropertiesProvider());
            PropertyProviders.Add(new TextNodePropertiesProvider());
            PropertyProviders.Add(new GeometryNodeGroupPropertiesProvider());
        }
    }
}
