// Stand-in for the absent vendor framework: mesh data channels (declarations, sets, common channels).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AstraSW.Math.LinearAlgebra.Geometry.Channels
{
    public enum ChannelBind { Vertex, Polygon, Child }

    public abstract class ChannelDeclaration
    {
        protected ChannelDeclaration(string name, ChannelBind bind)
        {
            Name = name;
            Bind = bind;
        }

        public string Name { get; }
        public ChannelBind Bind { get; }
        public abstract Type ValueType { get; }
        public override string ToString() => Name;
    }

    public class ChannelDeclaration<V, T> : ChannelDeclaration
    {
        private readonly Func<object, T> _defaultValue;
        private readonly Func<T, T, double, T> _interpolate;

        public ChannelDeclaration(string name, ChannelBind bind, Func<object, T> defaultValue, Func<T, T, double, T> interpolate)
            : base(name, bind)
        {
            _defaultValue = defaultValue;
            _interpolate = interpolate;
        }

        public override Type ValueType => typeof(T);

        public T GetDefaultValue(object item) => _defaultValue == null ? default(T) : _defaultValue(item);

        public bool CanInterpolate => _interpolate != null;

        public T Interpolate(T a, T b, double t) => _interpolate != null ? _interpolate(a, b, t) : (t < 0.5 ? a : b);
    }

    public class ChannelSetDeclaration<V> : IEnumerable<ChannelDeclaration>
    {
        private readonly List<ChannelDeclaration> _channels;

        public ChannelSetDeclaration(params ChannelDeclaration[] channels)
        {
            _channels = channels.Where(c => c != null).Distinct().ToList();
        }

        public int Count => _channels.Count;
        public bool Contains(ChannelDeclaration channel) => _channels.Contains(channel);
        public ChannelDeclaration this[string name] => _channels.FirstOrDefault(c => c.Name == name);
        public IEnumerator<ChannelDeclaration> GetEnumerator() => _channels.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class CommonChannels<V> where V : struct, IVector<V, double>
    {
        public static readonly ChannelDeclaration<V, V> Position =
            new ChannelDeclaration<V, V>("Position", ChannelBind.Vertex, null, (a, b, t) => a.Add(b.Subtract(a).Multiply(t)));

        public static readonly ChannelDeclaration<V, Vector2> TextureCoordinate =
            new ChannelDeclaration<V, Vector2>("TextureCoordinate", ChannelBind.Vertex, null, (a, b, t) => a + (b - a) * t);
    }

    public static class CommonChannels
    {
        public static readonly ChannelDeclaration<Vector3, Vector3> Normal =
            new ChannelDeclaration<Vector3, Vector3>("Normal", ChannelBind.Vertex, null, (a, b, t) => (a + (b - a) * t).Normalized);

        public static readonly ChannelDeclaration<Vector3, Vector3> PolygonNormal =
            new ChannelDeclaration<Vector3, Vector3>("PolygonNormal", ChannelBind.Polygon, null, null);
    }
}
