// Stand-in for the absent vendor framework: the display strings of the math library.
using System.Collections.Generic;
using System.Resources;
using AstraSW.Common.Properties;

namespace AstraSW.Math.Properties
{
    public static class Resources
    {
        private static readonly Dictionary<string, string> _strings = new Dictionary<string, string>
        {
            { "Geometry", "Geometry" },
            { "Location", "Location" },
            { "Location_Center", "Center" },
            { "Location_LeftBottom", "Left bottom" },
            { "Location_RightBottom", "Right bottom" },
            { "Location_RightTop", "Right top" },
            { "Location_LeftTop", "Left top" },
        };

        public static ResourceManager ResourceManager { get; } = new DictionaryResourceManager(_strings);

        public static string Geometry => _strings["Geometry"];
        public static string Location_Center => _strings["Location_Center"];
        public static string Location_LeftBottom => _strings["Location_LeftBottom"];
        public static string Location_RightBottom => _strings["Location_RightBottom"];
        public static string Location_RightTop => _strings["Location_RightTop"];
        public static string Location_LeftTop => _strings["Location_LeftTop"];
    }
}
