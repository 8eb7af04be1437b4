/*
 * Lists the plugin host's methods grouped by each method's Plugin property, with the group and
 * item styles looked up from application resources under keys owned by ProjectEditor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BuildingDesign.Plugin;

namespace BuildingDesign.Project
{
	public class MethodsSelector : ListView
	{
		GroupStyle PluginGroupingStyle = Application.Current.FindResource(new ComponentResourceKey(typeof(ProjectEditor), "PluginGroupKey")) as GroupStyle;
		Style ItemStyle = Application.Current.FindResource(new ComponentResourceKey(typeof(ProjectEditor), "ListViewItemStyleKey")) as Style;

		public MethodsSelector()
		{
			Items.GroupDescriptions.Add(new PropertyGroupDescription("Plugin"));
			GroupStyle.Add(PluginGroupingStyle);
			ItemsSource = PluginHost.Instance.Methods;
			ItemContainerStyle = ItemStyle;
		}
	}
}
