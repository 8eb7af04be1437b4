/*
 * Document tabs that take their template's "HeaderPanel" out of the visual tree once the template
 * is applied and ignore key presses.
 */
using System.Collections.Generic;
using AstraSW.UI.WPF.Documents;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace BuildingDesign
{
    public class DocumentsTabs : UIDocumentsTabs
    {
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A missing panel is tolerated; a found one is removed on the assumption that its
            // parent is a Grid.
            TabPanel headerPanel = AstraSW.UI.WPF.Helper.FindChild(this, "HeaderPanel") as TabPanel;
            // A hack for the (not so) strict WPF. (Need to be referenced)
            if (headerPanel != null)
            {
                (headerPanel.Parent as Grid).Children.Remove(headerPanel);
            }
        }

        /// <summary>
        /// Empty override with no base call, so the base class's key handling never runs.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
        }
    }
}
