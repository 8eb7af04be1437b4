// Stand-in for the absent vendor framework: WPF value-type XML registration and a property provider that refreshes on weak property-change events.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.XML;

namespace AstraSW.Common.WPF
{
    public static class Helper
    {
        private static readonly Type[] ValueTypes = { typeof(Thickness), typeof(Color), typeof(Point), typeof(Size), typeof(Vector), typeof(Rect), typeof(CornerRadius) };

        public static void AddXMLActivators(IReader reader)
        {
            foreach (var type in ValueTypes)
            {
                var converter = TypeDescriptor.GetConverter(type);
                reader.XmlParsers[type.ToString()] = new DelegateXmlParser((r, xml) => converter.ConvertFromInvariantString(xml.ReadElementContentAsString()));
            }
        }

        public static void AddXMLSerializators(IWriter writer)
        {
            foreach (var type in ValueTypes)
            {
                var converter = TypeDescriptor.GetConverter(type);
                writer.XmlWriters[type] = new DelegateXmlValueWriter((w, xml, value) => xml.WriteString(converter.ConvertToInvariantString(value)));
            }
        }
    }

    public class WeakEventAvailablePropertiesProvider : PropertyProvider, IWeakEventListener
    {
        private readonly ConditionalWeakTable<INotifyPropertyChanged, object> _registered = new ConditionalWeakTable<INotifyPropertyChanged, object>();

        public event EventHandler PropertiesOfChanged;

        public virtual void RegisterWeakEvent(INotifyPropertyChanged item)
        {
            PropertyChangedEventManager.AddListener(item, this, string.Empty);
        }

        public virtual void UnRegisterWeakEvent(INotifyPropertyChanged item)
        {
            PropertyChangedEventManager.RemoveListener(item, this, string.Empty);
        }

        protected override IEnumerable<IProperty> DoPropertiesOf(object item)
        {
            var notifying = item as INotifyPropertyChanged;
            object marker;
            if (notifying != null && !_registered.TryGetValue(notifying, out marker))
            {
                _registered.Add(notifying, this);
                RegisterWeakEvent(notifying);
            }
            var available = item as IHaveAvailableProperties;
            return available != null && available.AvailableProperties != null ? available.AvailableProperties : Enumerable.Empty<IProperty>();
        }

        protected virtual bool FireNeedDoPropertiesOf(object sender, EventArgs e)
        {
            return true;
        }

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (FireNeedDoPropertiesOf(sender, e))
            {
                var handler = PropertiesOfChanged;
                if (handler != null)
                    handler(sender, EventArgs.Empty);
            }
            return true;
        }
    }
}
