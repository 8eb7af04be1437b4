// Stand-in for the absent vendor framework: toolkit display strings and user settings (report page margin and size).
using System.Printing;
using System.Windows;
using AstraSW.UI.WPF.Reports;

namespace AstraSW.UI.WPF.Properties
{
    public static class Resources
    {
        public static string File { get { return "File"; } }
        public static string Edit { get { return "Edit"; } }
        public static string Orientation_Landscape { get { return "Landscape"; } }
        public static string Orientation_Portrait { get { return "Portrait"; } }
        public static string UIDocumentsRecentMenuItem_Header { get { return "Recent"; } }
        public static string ReportPrint_PrintCommand { get { return "Print"; } }
        public static string UIDocuments_SaveChanges { get { return "Save changes to the document?"; } }
    }

    public sealed class Settings
    {
        private static readonly Settings _default = new Settings();
        private Thickness _reportPageMargin = new Thickness(48);
        private PageSize _reportPageSize;

        public static Settings Default { get { return _default; } }

        public Thickness Report_PageMargin
        {
            get { return _reportPageMargin; }
            set { _reportPageMargin = value; }
        }

        public PageSize Report_PageSize
        {
            get { return _reportPageSize ?? (_reportPageSize = new PageSize(PageMediaSizeName.ISOA4)); }
            set { _reportPageSize = value; }
        }
    }
}
