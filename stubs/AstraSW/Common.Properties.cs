// Stand-in for the absent vendor framework: the common display strings and the resource manager that serves them.
using global::System.Collections.Generic;
using global::System.Globalization;
using global::System.Resources;

namespace AstraSW.Common.Properties
{
    public static class Resources
    {
        private static readonly Dictionary<string, string> _strings = new Dictionary<string, string>
        {
            { "ApplicationVersionChanges", "Changes" },
            { "Clone", "Clone" },
            { "Color", "Color" },
            { "DateOfPublication", "Date of publication" },
            { "Default", "Default" },
            { "Description", "Description" },
            { "Documents_OpenFailed", "The document could not be opened." },
            { "Group_Dimensions", "Dimensions" },
            { "Group_General", "General" },
            { "Group_Technical", "Technical" },
            { "Height", "Height" },
            { "Id", "Id" },
            { "Length", "Length" },
            { "Name", "Name" },
            { "PriceWithoutVAT", "Price without VAT" },
            { "Width", "Width" },
        };

        public static ResourceManager ResourceManager { get; } = new DictionaryResourceManager(_strings);

        public static string ApplicationVersionChanges => _strings["ApplicationVersionChanges"];
        public static string Clone => _strings["Clone"];
        public static string DateOfPublication => _strings["DateOfPublication"];
        public static string Default => _strings["Default"];
        public static string Documents_OpenFailed => _strings["Documents_OpenFailed"];
        public static string Group_Dimensions => _strings["Group_Dimensions"];
        public static string Group_General => _strings["Group_General"];
        public static string Group_Technical => _strings["Group_Technical"];
        public static string Height => _strings["Height"];
        public static string Length => _strings["Length"];
        public static string PriceWithoutVAT => _strings["PriceWithoutVAT"];
        public static string Width => _strings["Width"];
    }

    public class DictionaryResourceManager : ResourceManager
    {
        private readonly IDictionary<string, string> _strings;

        public DictionaryResourceManager(IDictionary<string, string> strings)
        {
            _strings = strings;
        }

        public override string GetString(string name)
        {
            return GetString(name, null);
        }

        /// <summary>
        /// The culture is ignored, and a null or unknown name gives null. ResourceManager.GetString
        /// instead throws ArgumentNullException for a null name and looks for culture-specific
        /// resources first.
        /// </summary>
        public override string GetString(string name, CultureInfo culture)
        {
            return name != null && _strings.TryGetValue(name, out var value) ? value : null;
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
