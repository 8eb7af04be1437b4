// Stand-in for the absent vendor framework: device-side view objects (meshes, text meshes, vertex declarations) that only keep what is set.
using System.Collections.Generic;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.Scene.Views;

namespace AstraSW.Modelling.Sharpdx.Views
{
    public class VertexDeclaration
    {
        public VertexDeclaration(params string[] elements)
        {
            Elements = elements ?? new string[0];
        }

        public IList<string> Elements { get; private set; }
    }

    public class Mesh<V> where V : struct, IVector<V, double>
    {
        public Mesh(IMaterial<V> material, ISceneNodeView<V> view, object viewer, ISceneViewer<V> sceneViewer, VertexDeclaration vertexDeclaration)
        {
            Material = material;
            View = view;
            Viewer = viewer;
            SceneViewer = sceneViewer;
            VertexDeclaration = vertexDeclaration;
        }

        public IMaterial<V> Material { get; set; }
        public ISceneNodeView<V> View { get; private set; }
        public object Viewer { get; private set; }
        public ISceneViewer<V> SceneViewer { get; private set; }
        public VertexDeclaration VertexDeclaration { get; private set; }
        public object Geometry { get; set; }
    }

    public abstract class TextItemsHost<V> where V : struct, IVector<V, double>
    {
        public class TextItem
        {
            public TextItem(string text, V position, TextMaterial<V> material, double dpi)
            {
                Text = text;
                Position = position;
                Material = material;
                DPI = dpi;
            }

            public string Text { get; set; }
            public V Position { get; set; }
            public TextMaterial<V> Material { get; set; }
            public double DPI { get; set; }
        }
    }

    public class TextsMesh<V> : TextItemsHost<V> where V : struct, IVector<V, double>
    {
        public TextsMesh(IEnumerable<TextItem> items)
        {
            Items = new List<TextItem>(items ?? new TextItem[0]);
        }

        public IList<TextItem> Items { get; private set; }
    }
}
