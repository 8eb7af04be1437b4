/*
 * A flow-document list item whose body is built from a DataTemplate. Whenever ContentTemplate
 * changes, the existing blocks are cleared. Unless the data context is a disabled report Item, the
 * template is then loaded against the data context and the result added if it is a Block. The body
 * is rebuilt only on a template change, not when DataContext changes.
 */
using System.Windows;
using System.Windows.Documents;
namespace BuildingDesign.Report
{
    public class ListItem : System.Windows.Documents.ListItem
    {
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ListItem), new PropertyMetadata(OnContentTemplateChanged));
        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }
        private static void OnContentTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var listItem = d as ListItem;
            // The blocks are cleared first, so a disabled item or a null template leaves the list
            // item empty.
            listItem.Blocks.Clear();
            if (listItem.DataContext is Item && !(listItem.DataContext as Item).IsEnabled)
                return;
            var template = e.NewValue as DataTemplate;
            if (template != null)
            {
                var data = listItem.DataContext;
                var content = AstraSW.UI.WPF.Helper.LoadTemplatedContentWithBindings(template, data, true);
                // Content that is not a Block is dropped.
                var block = content as Block;
                if (block != null)
                {
                    listItem.Blocks.Add(block);
                }
            }
        }
    }
}
