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
        public override string ToString() => Name;
    }

    public class ChannelDeclaration<V, T> : ChannelDeclaration
    {
        public ChannelDeclaration(string name, ChannelBind bind, Func<object, T> defaultValue, Func<T, T, double, T> interpolate)
            : base(name, bind)
        {
        }
    }

    public class ChannelSetDeclaration<V> : IEnumerable<ChannelDeclaration>
    {
        private readonly List<ChannelDeclaration> _channels;

        public ChannelSetDeclaration(params ChannelDeclaration[] channels)
        {
            _channels = channels.Where(c => c != null).Distinct().ToList();
        }
        public IEnumerator<ChannelDeclaration> GetEnumerator() => _channels.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class CommonChannels<V> where V : struct, IVector<V, double>
    {
        public static readonly ChannelDeclaration<V, V> Position =
            new ChannelDeclaration<V, V>("Position", ChannelBind.Vertex, null, null);

        public static readonly ChannelDeclaration<V, Vector2> TextureCoordinate =
            new ChannelDeclaration<V, Vector2>("TextureCoordinate", ChannelBind.Vertex, null, null);
    }

    public static class CommonChannels
    {
        public static readonly ChannelDeclaration<Vector3, Vector3> Normal =
            new ChannelDeclaration<Vector3, Vector3>("Normal", ChannelBind.Vertex, null, null);

        public static readonly ChannelDeclaration<Vector3, Vector3> PolygonNormal =
            new ChannelDeclaration<Vector3, Vector3>("PolygonNormal", ChannelBind.Polygon, null, null);
    }
}
