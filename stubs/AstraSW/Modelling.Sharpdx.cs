// Stand-in for the absent vendor framework: the Direct3D host control, effects, shader locations, mesh cache and rendering helpers (no device is created).
using System;
using System.Collections.Generic;
using AstraSW.Common.Colors;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.Scene.Views;
using AstraSW.Modelling.Sharpdx.Scene.Views;

namespace AstraSW.Modelling.Sharpdx
{
    public class SharpDXControl : ISceneViewerHost, IDisposable
    {
        public SharpDXControl()
        {
            DPI = 96d;
        }

        public event EventHandler DeviceCreated;

        public ColorSRGB BackgroundColor { get; set; }
        public double DPI { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public SharpDX.Direct3D9.Device Device { get; private set; }
        public SharpDX.Direct3D9.Direct3D Direct3D { get; private set; }
        public bool IsDisposed { get; private set; }

        public double AspectRatio
        {
            get { return Width > 0 && Height > 0 ? Width / Height : 1d; }
        }

        public void Dispose()
        {
            Device = null;
            Direct3D = null;
            IsDisposed = true;
        }
    }

    public class Effect
    {
    }

    public static class StaticBaseAndDefaultUriContainer<T>
    {
        public static Uri StaticBaseUri { get; set; }
    }

    public class MeshCache<V> where V : struct, IVector<V, double>
    {
        private readonly Dictionary<Tuple<object, object, Type>, object> _meshes = new Dictionary<Tuple<object, object, Type>, object>();

        public static readonly MeshCache<V> Instance = new MeshCache<V>();

        public void CacheMesh(object geometry, object meshParameters, Type meshType, object mesh)
        {
            lock (_meshes)
                _meshes[Tuple.Create(geometry, meshParameters, meshType)] = mesh;
        }
    }

    public static class Helper
    {
        public const string PositionsElement = "POSITION";
        public const string NormalsElement = "NORMAL";

        public static bool IsThickWire<V>(ISceneNodeView<V> view, double thickness) where V : struct, IVector<V, double>
        {
            var geometryView = view as GeometryNodeView<V>;
            if (geometryView == null)
                return false;
            var material = geometryView.ActualMaterial;
            var curve = material as CurveMaterial<V>;
            if (curve == null && material is SurfaceMaterial<V>)
                curve = (material as SurfaceMaterial<V>).Wire;
            return curve != null && curve.Thickness > thickness;
        }
    }
}
