/*
 * A list view that shows every BindingType enum value as an item, styled from an application
 * resource.
 */
using BuildingDesign.PropertyProviders;
using System.Windows;
using System.Windows.Controls;
using System;
using BuildingDesign.Project;

namespace BuildingDesign
{
    public class BindingTypesSelector : ListView
    {
        /// <summary>
        /// The lookup runs on each construction; if the resource found is not a Style, the as-cast
        /// leaves this null.
        /// </summary>
        private Style ItemStyle = Application.Current.FindResource(new ComponentResourceKey(typeof(ProjectEditor), "ListViewItemStyleKey")) as Style;

        public BindingTypesSelector()
        {
            ItemsSource = Enum.GetValues(typeof(BindingType));
            ItemContainerStyle = ItemStyle;
        }
    }
}
