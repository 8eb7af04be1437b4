/*
 * Lets XAML markup get a properties provider; each ProvideValue call builds a new composite rather
 * than using the shared Instance.
 */
using System;
using System.Windows.Markup;

namespace BuildingDesign
{
    public class XamlBaseAndHostPropertiesProvider : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new BaseAndHostPropertiesProvider();
        }
    }
}
