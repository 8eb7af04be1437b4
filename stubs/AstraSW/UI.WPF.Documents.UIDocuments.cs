// Stand-in for the absent vendor framework: the selection flags of the document commands and the close command.
using System;
using System.Windows.Input;

namespace AstraSW.UI.WPF.Documents
{
    public static class UIDocuments
    {
        [Flags]
        public enum Commands
        {
            None = 0,
            New = 1,
            Open = 2,
            Save = 4,
            SaveAs = 8,
            Close = 16,
            CloseAll = 32,
            All = New | Open | Save | SaveAs | Close | CloseAll,
        }

        public static RoutedUICommand CloseCommand
        {
            get { return UIDocumentsManager.CloseCommand; }
        }
    }
}
