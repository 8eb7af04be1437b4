/*
 * Extends the base report settings with a header text and a list of report items. Both are
 * published as property descriptors carrying display metadata and are appended after the base's
 * available properties. The Activator and Serialize each add only the header on top of what the
 * base class reads and writes.
 */
using System.Collections.Generic;
using System.Linq;
using AstraSW.Common.Collections;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.Undo;
using AstraSW.Common.XML;
using AstraSW.UI.WPF.Reports;
using AstraSW.Common;
using Metadata = AstraSW.Common.Metadata;
using AstraSW.Common.Tasks;
using BuildingDesign.Properties;

namespace BuildingDesign.Report
{
    public class ReportSettings : ReportSettingsData
    {
        public class Activator : ReportSettingsData.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new ReportSettings();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                var element = (ReportSettings)item;

                // The stored key is ReportHeader, not the property name Header, and it matches
                // Serialize.
                element._header = data.GetPropertyValue<string>("ReportHeader", null);
            }
        }

        public static readonly IProperty HeaderProperty;
        private string _header;

        public static readonly IProperty ItemsProperty;
        private NotifyChangeList<Item> _items;

        /// <summary>
        /// The descriptors and their metadata are built once per type, and both are placed under
        /// the report settings group.
        /// </summary>
        static ReportSettings()
        {
            HeaderProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<ReportSettings>("Header");
            Metadata.Group[HeaderProperty.Metadata] = Resources.Group_ReportSettings;
            Metadata.Name[HeaderProperty.Metadata] = Resources.Report_Header;
            Metadata.IsReadOnly[HeaderProperty.Metadata] = false;
            Metadata.IsReadOnlyValue[HeaderProperty.Metadata] = true;
            Metadata.IsReadOnlyValueAccess[HeaderProperty.Metadata] = false;

            ItemsProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<ReportSettings>("Items");
            Metadata.Group[ItemsProperty.Metadata] = Resources.Group_ReportSettings;
            Metadata.Name[ItemsProperty.Metadata] = Resources.Report_Items;
            Metadata.IsEnabled[ItemsProperty.Metadata] = false;
        }

        public ReportSettings()
        {
            // The list is created once and registered under the name Items. Items has no setter,
            // so this instance is never replaced.
            _items = new NotifyChangeList<Item>(true);
            RegisterSubChange(true, _items, "Items");
        }

        public string Header
        {
            get { return _header; }
            set
            {
                SetValue("Header", _header != value, value, _header, () => _header = value);
            }
        }

        public IList<Item> Items
        {
            // Returns the live list, so callers add and remove items in place.
            get { return _items;  }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            // The base properties come first, followed by Header and then Items.
            get { return AstraSW.Common.Collections.Helper.Concat(base.AvailableProperties, new[] { HeaderProperty, ItemsProperty }); }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            // Written under ReportHeader so that the Activator reads it back.
            data.Add(_header, "ReportHeader");
        }
    }
}
