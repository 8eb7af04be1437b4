// Stand-in for the absent vendor framework: display texts of the modelling library (groups, camera views) and a resource manager over them.
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace AstraSW.Modelling.Properties
{
    public static class Resources
    {
        private static readonly ResourceManager _resourceManager = new PropertyResourceManager();

        public static ResourceManager ResourceManager { get { return _resourceManager; } }

        public static string Material { get { return "Material"; } }
        public static string Surface { get { return "Surface"; } }
        public static string Camera { get { return "Camera"; } }
        public static string CameraView_Front { get { return "Front"; } }
        public static string CameraView_Back { get { return "Back"; } }
        public static string CameraView_Left { get { return "Left"; } }
        public static string CameraView_Right { get { return "Right"; } }
        public static string CameraView_Top { get { return "Top"; } }
        public static string CameraView_Bottom { get { return "Bottom"; } }
        public static string Group_GridNodeFactoryProperties { get { return "Grid"; } }
        public static string Group_GridNodeFactoryCountProperties { get { return "Grid count"; } }
        public static string Group_GridNodeFactoryStepProperties { get { return "Grid step"; } }

        // Looks a name up among the static texts above.
        private sealed class PropertyResourceManager : ResourceManager
        {
            public override string GetString(string name)
            {
                return GetString(name, null);
            }

            /// <summary>
            /// The culture argument is ignored here, so every culture gets the same fixed texts,
            /// unlike System.Resources.ResourceManager, which looks the name up in the resources
            /// for that culture.
            /// </summary>
            public override string GetString(string name, CultureInfo culture)
            {
                var property = typeof(Resources).GetProperty(name, BindingFlags.Public | BindingFlags.Static);
                return property == null || property.PropertyType != typeof(string) ? null : (string)property.GetValue(null);
            }

            public override object GetObject(string name)
            {
                return GetString(name, null);
            }

            public override object GetObject(string name, CultureInfo culture)
            {
                return GetString(name, culture);
            }
        }
    }
}
