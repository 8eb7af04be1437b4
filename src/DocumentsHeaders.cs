/*
 * Tab control whose static constructor makes WPF look up a default style keyed to this type rather
 * than TabControl's.
 */
using System.Windows.Controls.Primitives;
using AstraSW.UI.WPF.Documents;
using System.Windows.Controls;
using System.Windows;

namespace BuildingDesign
{
    public class DocumentsHeaders : TabControl
    {
        static DocumentsHeaders()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DocumentsHeaders), new FrameworkPropertyMetadata(typeof(DocumentsHeaders)));
        }
    }
}
