/*
 * Represents a method supplied by a plugin, identified by a string Id that drives both equality
 * and persistence. Serialization writes only the Id. The nested Activator restores an object by
 * looking that Id up among PluginHost.Instance.Methods, so deserialization returns the instance
 * the plugin host already holds rather than building a new one.
 */
using System;
using AstraSW.Common;
using AstraSW.Common.XML;
using AstraSW.Common.PropertyDefinitions;
using BuildingDesign.Plugin;
using System.Collections.Generic;
using System.Linq;

namespace BuildingDesign
{
    public class Method : NameDescription, IId<string>
    {
        public static readonly IProperty IdProperty;

        private string _id;
        private IPlugin _plugin;

        static Method()
        {
            // Registers the Id property descriptor once per type; the "Id" string must match the
            // name passed to SetValue in the setter.
            IProperty property = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Method>("Id");
            IdProperty = property;
            AstraSW.Common.Metadata.Name[property.Metadata] = "Id";
        }

        public Method(IPlugin plugin)
            : base()
        {
            ValidationHelper.ValidateNonNullArgument(plugin, "plugin");
            _plugin = plugin;
        }

        public string Id
        {
            get { return _id; }
            set
            {
                SetValue("Id", value != _id, value, _id, () => { _id = value; });
            }
        }

        public IPlugin Plugin { get { return _plugin; } }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return AstraSW.Common.Collections.Helper.Concat(base.AvailableProperties, IdProperty); }
        }

        public bool Equals(IId<string> other)
        {
            // Compares Ids ordinally and case-sensitively; a null other gives false, while two
            // null Ids compare equal.
            return !TypeHelper.IsNull(other) && string.Equals(other.Id, Id);
        }

        public override void Serialize(ISerializationData data)
        {
            data.AddReferenceType(_id, "Id");
        }

        public class Activator : IObjectActivator
        {
            public bool CanFillProperties
            {
                get { return false; }
            }

            public object CreateObject(IDeserializationData data)
            {
                string id = data.GetPropertyValue<string>("Id", null);
                // First throws InvalidOperationException when no registered method matches the
                // stored Id. This includes a missing Id, which defaults to null, when no method
                // has a null Id.
                return PluginHost.Instance.Methods.First(m => string.Equals(m.Id, id));
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
        }
    }
}
