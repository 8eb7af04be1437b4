// Stand-in for the absent vendor framework: attribute text constants for property categories and editor names.
namespace AstraSW.Common.Properties.System
{
    public static class PropertyCategory
    {
        public const string Common = "Common";
        public const string UniquePath = "Unique path";
    }

    public static class PropertyEditorText
    {
        public const string Print = "Print";
        public const string SceneViewer_Camera = "Camera";
    }
}
