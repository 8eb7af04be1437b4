// Stand-in for the absent vendor framework: electrical products (lamps, luminaires) and their luminous-size dynamic properties.
using System.Collections.Generic;
using System.Linq;
using AstraSW.Common.Collections;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.XML;

namespace AstraSW.Products.Electrical
{
    public class Lamp : Product
    {
        public new class Activator : Product.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new Lamp();
            }
        }
    }

    public class Luminaire : Product
    {
        public static readonly IProperty LuminousCharacteristicProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Luminaire>("LuminousCharacteristic");
        public static readonly IProperty HasElectronicBallastProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Luminaire>("HasElectronicBallast");

        private object _luminousCharacteristic;
        private bool _hasElectronicBallast;

        public object LuminousCharacteristic
        {
            get { return _luminousCharacteristic; }
            set { SetValue("LuminousCharacteristic", !ReferenceEquals(_luminousCharacteristic, value), value, _luminousCharacteristic, () => _luminousCharacteristic = value); }
        }

        public bool HasElectronicBallast
        {
            get { return _hasElectronicBallast; }
            set { SetValue("HasElectronicBallast", _hasElectronicBallast != value, value, _hasElectronicBallast, () => _hasElectronicBallast = value); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return base.AvailableProperties.Concat(new[] { LuminousCharacteristicProperty, HasElectronicBallastProperty }); }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(_luminousCharacteristic, "LuminousCharacteristic");
            data.AddValueType(_hasElectronicBallast, "HasElectronicBallast");
        }

        public new class Activator : Product.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new Luminaire();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                var luminaire = (Luminaire)item;
                luminaire._luminousCharacteristic = data.GetPropertyValue("LuminousCharacteristic");
                luminaire._hasElectronicBallast = data.GetPropertyValue<bool>("HasElectronicBallast", false);
            }
        }
    }

    public class ResourceValue<T> : ResourceValueBase<T>
    {
        public ResourceValue(string name)
            : base(name)
        {
        }

        public new class Activator : ResourceValueBase<T>.Activator
        {
            protected override ResourceValueBase<T> DoCreateObject(string name)
            {
                return new ResourceValue<T>(name);
            }
        }
    }

    public static class Helper
    {
        public static readonly DynamicProperty LuminousWidthProperty = DynamicProperty.Register<double>("LuminousWidth", typeof(Luminaire), 0.0);
        public static readonly DynamicProperty LuminousDepthProperty = DynamicProperty.Register<double>("LuminousDepth", typeof(Luminaire), 0.0);

        public static void AddXMLActivators(IReader reader)
        {
            reader.Activators[typeof(Lamp).ToString()] = new Lamp.Activator();
            reader.Activators[typeof(Luminaire).ToString()] = new Luminaire.Activator();
            reader.Activators[typeof(ResourceValue<string>).ToString()] = new ResourceValue<string>.Activator();
        }

        public static void AddXMLSerializators(IWriter writer)
        {
        }
    }
}
