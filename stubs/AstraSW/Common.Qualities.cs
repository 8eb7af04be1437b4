// Stand-in for the absent vendor framework: measurement qualities (units) with real scale/offset conversion.
using System;
using System.Collections.Generic;
using System.Linq;
using AstraSW.Common.Collections;
using AstraSW.Common.Contexts;

namespace AstraSW.Common.Qualities
{
    public interface IQuality
    {
        IContext<Guid> Context { get; }

        string Shortcut { get; }

        double ToBase(double value);

        double FromBase(double value);
    }

    public interface IQuality<T> : IQuality
    {
    }

    public static class QualityHelper
    {
        // The quality a value kept in the given quality is shown in: the display quality set for its quantity, else its own.
        public static IQuality DisplayQuality(IQuality quality, IDictionary<IContext<Guid>, IQuality> contextToDisplayQuality)
        {
            IQuality display;
            return quality != null && quality.Context != null && contextToDisplayQuality != null && contextToDisplayQuality.TryGetValue(quality.Context, out display) ? display : quality;
        }

        // The qualities a value may be entered in: those set for its quantity, the one of the display unit being the display quality itself.
        public static IList<IQuality> InputQualities(IQuality display, IDictionary<IContext<Guid>, IEnumerable<IQuality>> contextToQualities)
        {
            var qualities = new List<IQuality>();
            IEnumerable<IQuality> set;
            if (display != null && display.Context != null && contextToQualities != null && contextToQualities.TryGetValue(display.Context, out set))
                qualities.AddRange(set.Select(q => q.Shortcut == display.Shortcut ? display : q));
            if (display != null && !qualities.Contains(display))
                qualities.Insert(0, display);
            return qualities;
        }
    }

    public class Quality<T> : IQuality<T>
    {
        public Quality(IContext<Guid> context, string shortcut, MultiCulture<string> name = null, double factor = 1.0, double offset = 0.0)
        {
            Context = context;
            Shortcut = shortcut;
            Name = name ?? new MultiCulture<string>(shortcut);
            Factor = factor;
            Offset = offset;
        }

        public Quality<T> Instance
        {
            get { return this; }
        }

        public IContext<Guid> Context { get; }

        public string Shortcut { get; }

        public IMultiCulture<string> Name { get; }

        public double Factor { get; }

        public double Offset { get; }

        public double ToBase(double value)
        {
            return value * Factor + Offset;
        }

        public double FromBase(double value)
        {
            return (value - Offset) / Factor;
        }

        public Quality<T> Multiply(IValueContext<T> prefix)
        {
            var name = new MultiCulture<string>((prefix.Shortcut ?? "") + Name.CurrentOrDefault());
            return new Quality<T>(Context, (prefix.Shortcut ?? "") + Shortcut, name, Factor * global::System.Convert.ToDouble(prefix.Value), Offset);
        }

        public IEnumerable<Quality<T>> Multiply(IEnumerable<IValueContext<T>> prefixes)
        {
            return new[] { this }.Concat(prefixes.Select(p => Multiply(p))).ToArray();
        }

        public override string ToString()
        {
            return Shortcut;
        }
    }
}
