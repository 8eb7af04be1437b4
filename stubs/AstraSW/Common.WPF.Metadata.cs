// Stand-in for the absent vendor framework: WPF metadata keys (editor/viewer templates, validation rule, value converter), as class AstraSW.Common.WPF.Metadata because callers index them.
using System.Windows;
using System.Windows.Data;

namespace AstraSW.Common.WPF
{
    public static class Metadata
    {
        public static readonly MetadataKey<DataTemplate> AssigningEditorTemplate = new MetadataKey<DataTemplate>("AssigningEditorTemplate");
        public static readonly MetadataKey<DataTemplate> ViewerTemplate = new MetadataKey<DataTemplate>("ViewerTemplate");
        public static readonly MetadataKey<System.Windows.Controls.ValidationRule> ValidationRule = new MetadataKey<System.Windows.Controls.ValidationRule>("ValidationRule");
        public static readonly MetadataKey<IValueConverter> ValueConverter = new MetadataKey<IValueConverter>("ValueConverter");
    }
}
