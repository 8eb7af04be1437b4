/*
 * Exposes the CAD bridge's texts as static properties. Each one is read by its key from the
 * BuildingDesign.CAD.Properties.Resources resource set of this assembly, for the current UI
 * culture. A key that is not found gives null.
 */
using System.Resources;

namespace BuildingDesign.CAD.Properties
{
    /// <summary>
    /// Texts of the CAD bridge, looked up for the current UI culture.
    /// </summary>
    public static class Resources
    {
        public static readonly ResourceManager ResourceManager = new ResourceManager("BuildingDesign.CAD.Properties.Resources", typeof(Resources).Assembly);

        public static string GetPointsFromCAD { get { return ResourceManager.GetString("GetPointsFromCAD"); } }
        public static string GetCornersFromCAD { get { return ResourceManager.GetString("GetCornersFromCAD"); } }
        public static string CADGroup { get { return ResourceManager.GetString("CADGroup"); } }
        public static string CADObject { get { return ResourceManager.GetString("CADObject"); } }
    }
}
