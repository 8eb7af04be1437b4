/*
 * Holds shared static resources for report rendering. These are component resource keys for styles
 * defined elsewhere, code-built styles for the items-properties table and its cells, an
 * address-to-text converter and a room-cleanness converter. Everything is assigned once in the
 * static constructor, which runs before any member is first used. The fields have no initializers,
 * so it does not matter that they are declared after the constructor.
 */
using System.Linq;
using AstraSW.Common.Collections;
using AstraSW.UI.WPF.Reports;
using AstraSW.Modelling.Reports;
using System.Windows.Documents;
using AstraSW.Data;
using AstraSW.Common.WPF.Converters;
using System.Windows.Data;
using AstraSW.Common.Serialization;
using AstraSW.Common.WPF;
using System.Windows;
using System.IO;
using AstraSW.Modelling.Circulation;

namespace BuildingDesign.Report
{
    public static class Helper
    {
        /// <summary>
        /// Turns Room.Cleanness values into the resource texts supplied at construction.
        /// </summary>
        public static EnumToTextConverter RoomCleanessToTextConverter;
        public static Style ItemsPropertiesTableStyle;
        public static Style ItemsPropertiesHeaderCellStyle;
        public static Style ItemsPropertiesCellStyle;

        static Helper()
        {
            // The keys are scoped to typeof(Helper). A resource dictionary must define each style
            // under a ComponentResourceKey that uses this type and the same string to be found.
            HeaderStyleKey = new ComponentResourceKey(typeof(Helper), "HeaderStyleKey");
            ItemPropertiesTableStyleKey = new ComponentResourceKey(typeof(Helper), "ItemPropertiesTableStyle");
            ItemsPropertiesTableStyleKey = new ComponentResourceKey(typeof(Helper), "ItemsPropertiesTableStyle");
            TableCellStyleKey = new ComponentResourceKey(typeof(Helper), "TableCellStyle");
            ItemPropertiesCellStyleKey = new ComponentResourceKey(typeof(Helper), "ItemPropertiesCellStyle");
            ItemPropertiesHeaderCellStyleKey = new ComponentResourceKey(typeof(Helper), "ItemPropertiesHeaderCellStyle");
            ItemsPropertiesHeaderCellStyleKey = new ComponentResourceKey(typeof(Helper), "ItemsPropertiesHeaderCellStyle");
            // Any value that is not an Address, including null, passes through unchanged. For an
            // Address, the current values of City and Street are put in an array with ZipCode and
            // combined by Concat.
            AddressConverter = new DelegateConverter(o => 
                {
                    var address = o as Address;
                    if (address == null)
                        return o;
                    return new[]{address.City.CurrentOrDefault(), address.Street.CurrentOrDefault(), address.ZipCode}.Concat();
                });

            // This style has no setters. It only targets ItemsPropertiesTable.
            ItemsPropertiesTableStyle = new Style
            {
                TargetType = typeof(ItemsPropertiesTable),
            };

            // Header cells get a padding of 10 on the left, 2 on the right and 1 at the top and
            // bottom, and use bold text.
            ItemsPropertiesHeaderCellStyle = new Style
                {
                    TargetType = typeof(TableCell),
                    Setters =
                        {
                            new Setter{Property = TableCell.PaddingProperty, Value=new Thickness(10d, 1d, 2d, 1d)},
                            new Setter{Property = TextElement.FontWeightProperty, Value=FontWeights.Bold}
                        }
                };

            // Data cells get a uniform padding of 1.
            ItemsPropertiesCellStyle = new Style
                {
                    TargetType = typeof(TableCell),
                    Setters =
                        {
                            new Setter{Property = TableCell.PaddingProperty, Value=new Thickness(1d, 1d, 1d, 1d)},
                        }
                };

            // Each cleanness level has one resource string, and they are passed to Create as an
            // ordered array.
            RoomCleanessToTextConverter = EnumToTextConverter.Create<Room.Cleanness>(new[]
                {
                    Properties.Resources.VeryClean,
                    Properties.Resources.Clean,
                    Properties.Resources.Standard,
                    Properties.Resources.Dirty
                });
        }

        /// <summary>
        /// All of these are assigned in the static constructor.
        /// </summary>
        public static ComponentResourceKey HeaderStyleKey;
        public static ComponentResourceKey ItemPropertiesTableStyleKey;
        public static ComponentResourceKey ItemsPropertiesTableStyleKey;
        public static ComponentResourceKey TableCellStyleKey;
        public static ComponentResourceKey ItemPropertiesCellStyleKey;
        public static ComponentResourceKey ItemPropertiesHeaderCellStyleKey;
        public static ComponentResourceKey ItemsPropertiesHeaderCellStyleKey;

        /// <summary>
        /// An IValueConverter, so it can be used directly in WPF bindings.
        /// </summary>
        public static IValueConverter AddressConverter;
    }
}
