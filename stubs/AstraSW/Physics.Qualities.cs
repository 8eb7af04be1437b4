// Stand-in for the absent vendor framework: physical quantities (the contexts of qualities), SI units and prefixes, and non-SI units.
using System;
using AstraSW.Common;
using AstraSW.Common.Contexts;
using AstraSW.Common.Qualities;

namespace AstraSW.Physics.Qualities
{
    public sealed class Quantity : IContext<Guid>
    {
        public Quantity(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public static class Quantities
    {
        public static readonly Quantity Length = new Quantity("Length");
        public static readonly Quantity Mass = new Quantity("Mass");
        public static readonly Quantity Time = new Quantity("Time");
        public static readonly Quantity ElectricCurrent = new Quantity("ElectricCurrent");
        public static readonly Quantity PlaneAngle = new Quantity("PlaneAngle");
        public static readonly Quantity Frequency = new Quantity("Frequency");
        public static readonly Quantity Voltage = new Quantity("Voltage");
        public static readonly Quantity Power = new Quantity("Power");
    }

    public static class Units
    {
        public static readonly Quality<double> ArcDegree = new Quality<double>(Quantities.PlaneAngle, "°", new MultiCulture<string>("degree"), System.Math.PI / 180.0);
        // The mean Gregorian month: 365.2425 / 12 days, in seconds.
        public static readonly Quality<double> Month = new Quality<double>(Quantities.Time, "month", new MultiCulture<string>("month"), 365.2425 / 12.0 * 86400.0);
    }

    public static class SI
    {
        public static class Base
        {
            public static readonly Quality<double> Meter = new Quality<double>(Quantities.Length, "m", new MultiCulture<string>("metre"));
            public static readonly Quality<double> Kilogram = new Quality<double>(Quantities.Mass, "kg", new MultiCulture<string>("kilogram"));
            public static readonly Quality<double> Gram = new Quality<double>(Quantities.Mass, "g", new MultiCulture<string>("gram"), 0.001);
            public static readonly Quality<double> Ampere = new Quality<double>(Quantities.ElectricCurrent, "A", new MultiCulture<string>("ampere"));
        }

        public static class Derived
        {
            public static readonly Quality<double> Radian = new Quality<double>(Quantities.PlaneAngle, "rad", new MultiCulture<string>("radian"));
            public static readonly Quality<double> Hertz = new Quality<double>(Quantities.Frequency, "Hz", new MultiCulture<string>("hertz"));
            public static readonly Quality<double> Volt = new Quality<double>(Quantities.Voltage, "V", new MultiCulture<string>("volt"));
            public static readonly Quality<double> Watt = new Quality<double>(Quantities.Power, "W", new MultiCulture<string>("watt"));
        }

        public static class Prefixes
        {
            public static readonly MultiCultureValueContext<double> Kilo = new MultiCultureValueContext<double>(1000.0, "k", new MultiCulture<string>("kilo"));
            public static readonly MultiCultureValueContext<double> Milli = new MultiCultureValueContext<double>(0.001, "m", new MultiCulture<string>("milli"));
        }
    }
}
