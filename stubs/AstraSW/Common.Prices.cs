// Stand-in for the absent vendor framework: currencies, prices and price lists keyed by item.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AstraSW.Common.XML;

namespace AstraSW.Common.Prices
{
    public interface ICurrency
    {
        string Shortcut { get; }
    }

    public interface IPrice
    {
        decimal Value { get; }
        ICurrency Currency { get; }
    }

    public class Currency : ICurrency, ISerializable
    {
        public Currency(string code, string shortcut)
        {
            Code = code;
            Shortcut = shortcut;
        }

        public string Code { get; private set; }
        public string Shortcut { get; private set; }

        public override string ToString()
        {
            return Shortcut ?? Code;
        }

        public void Serialize(ISerializationData data)
        {
            data.AddReferenceType(Code, "Code");
            data.AddReferenceType(Shortcut, "Shortcut");
        }

        public class Activator : IObjectActivator
        {
            public bool CanFillProperties { get { return false; } }

            public object CreateObject(IDeserializationData data)
            {
                return new Currency(data.GetPropertyValue<string>("Code", null), data.GetPropertyValue<string>("Shortcut", null));
            }

            public void FillProperties(IDeserializationData data, object item)
            {
            }
        }
    }

    public class Price : IPrice, ISerializable
    {
        public Price(decimal value)
        {
            Value = value;
        }

        public decimal Value { get; set; }
        public ICurrency Currency { get; set; }

        public override string ToString()
        {
            var value = Value.ToString("0.00", CultureInfo.CurrentCulture);
            return Currency == null ? value : value + " " + Currency.Shortcut;
        }

        public void Serialize(ISerializationData data)
        {
            data.AddValueType(Value, "Value");
            data.Add(Currency, "Currency");
        }

        public class Activator : IObjectActivator
        {
            public bool CanFillProperties { get { return false; } }

            public object CreateObject(IDeserializationData data)
            {
                return new Price(data.GetPropertyValue<decimal>("Value", 0m)) { Currency = data.GetPropertyValue<ICurrency>("Currency", null) };
            }

            public void FillProperties(IDeserializationData data, object item)
            {
            }
        }
    }

    public class PriceList<T> : ISerializable
    {
        private readonly Dictionary<T, decimal> _values = new Dictionary<T, decimal>();

        public IDictionary<T, decimal> Values { get { return _values; } }
        public ICurrency Currency { get; set; }

        public void Serialize(ISerializationData data)
        {
            data.Add(Currency, "Currency");
            data.AddArray(_values.Keys.ToArray(), "Keys");
            data.AddArray(_values.Values.ToArray(), "Values", true);
        }

        public class Activator : IObjectActivator
        {
            public bool CanFillProperties { get { return true; } }

            public object CreateObject(IDeserializationData data)
            {
                return new PriceList<T>();
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                var list = (PriceList<T>)item;
                list.Currency = data.GetPropertyValue<ICurrency>("Currency", null);
                var keys = (data.GetPropertyValue<IEnumerable<T>>("Keys", null) ?? new T[0]).ToArray();
                var values = (data.GetPropertyValue<IEnumerable<decimal>>("Values", null) ?? new decimal[0]).ToArray();
                for (int i = 0; i < keys.Length && i < values.Length; i++)
                {
                    list._values[keys[i]] = values[i];
                }
            }
        }
    }
}
