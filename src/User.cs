/*
 * Extends the company record with an optional delivery address that appears among the listed
 * properties only while UseDeliveryAddress is set. Property definitions and metadata are
 * registered once in the static constructor, and both properties are disabled for the LoginDialog
 * and ProjectPropertiesControl names. Setting UseDeliveryAddress triggers an available-properties
 * notification so views can add or remove the address field.
 */
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.MultiCulture;
using AstraSW.Common.Prices;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.WPF;
using AstraSW.Common.WPF.Converters;
using AstraSW.Data;
using AstraSW.UI.WPF;
using AstraSW.UI.WPF.PropertyDefinitions;
using BuildingDesign.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BuildingDesign
{
    public class User : Company
    {
        public static readonly IProperty DeliveryAddressProperty;
        public static readonly IProperty UseDeliveryAddressProperty;

        static User()
        {
            DeliveryAddressProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<User>("DeliveryAddress", true);
            AstraSW.Common.Metadata.Name[DeliveryAddressProperty.Metadata] = Resources.DeliveryAddress;
            // IsEnabled is turned off separately for each of the two named contexts, LoginDialog
            // and ProjectPropertiesControl.
            AstraSW.Common.Metadata.IsEnabled.SetValue(DeliveryAddressProperty.Metadata, false, null, "LoginDialog");
            AstraSW.Common.Metadata.IsEnabled.SetValue(DeliveryAddressProperty.Metadata, false, null, "ProjectPropertiesControl");
            UseDeliveryAddressProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<User>("UseDeliveryAddress", true);
            AstraSW.Common.Metadata.Name[UseDeliveryAddressProperty.Metadata] = Resources.UseDeliveryAddress;
            // Uses the same read-only flag combination as the Update property of
            // UpdateControl.Item.
            AstraSW.Common.Metadata.IsReadOnly[UseDeliveryAddressProperty.Metadata] = false;
            AstraSW.Common.Metadata.IsReadOnlyValue[UseDeliveryAddressProperty.Metadata] = true;
            AstraSW.Common.Metadata.IsReadOnlyValueAccess[UseDeliveryAddressProperty.Metadata] = false;
            AstraSW.Common.Metadata.IsEnabled.SetValue(UseDeliveryAddressProperty.Metadata, false, null, "LoginDialog");
            AstraSW.Common.Metadata.IsEnabled.SetValue(UseDeliveryAddressProperty.Metadata, false, null, "ProjectPropertiesControl");
        }

        private Address _deliveryAddress;
        private bool _useDeliveryAddress;

        public Address DeliveryAddress
        {
            get { return _deliveryAddress; }
            // The check compares references, so assigning an equal but distinct Address object
            // still counts as a change.
            set { SetValue("DeliveryAddress", !ReferenceEquals(_deliveryAddress, value), value, _deliveryAddress, () => _deliveryAddress = value, true); }
        }

        public bool UseDeliveryAddress
        {
            get { return _useDeliveryAddress; }
            set { SetValue("UseDeliveryAddress", _useDeliveryAddress != value, value, _useDeliveryAddress, () => _useDeliveryAddress = value, true); }
        }
        
        /// <summary>
        /// The base properties come first, then the toggle; the address follows only while the
        /// toggle is on.
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                if (UseDeliveryAddress)
                    return base.AvailableProperties.Concat(new IProperty[] { UseDeliveryAddressProperty, DeliveryAddressProperty });
                else
                    return base.AvailableProperties.Concat(new IProperty[] { UseDeliveryAddressProperty });
            }
        }

        /// <summary>
        /// The base handling runs first; only then does a change of UseDeliveryAddress announce
        /// that AvailableProperties has changed.
        /// </summary>
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if(propertyName == "UseDeliveryAddress")
                NotifyAvailablePropertiesChanged();
        }

        /// <summary>
        /// Hides Company.Activator so deserialization creates a User. The deserialization data is
        /// not read here, so the new User starts with its defaults.
        /// </summary>
        public new class Activator : Company.Activator
        {
            public override object CreateObject(AstraSW.Common.XML.IDeserializationData data)
            {
                return new User();
            }
        }
    }
}
