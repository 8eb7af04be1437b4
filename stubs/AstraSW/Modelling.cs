// Stand-in for the absent vendor framework: modelling enums (CSG operation, line types), modelling resource values and XML registration of modelling types.
using System.Resources;
using AstraSW.Common.Collections;
using AstraSW.Common.XML;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Materials;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Geometry.D3;

namespace AstraSW.Modelling
{

    // Segment: between start and end; Ray: from start through end; Line: infinite through both.

    public class ResourceValue<T> : ResourceValueBase<T>
    {
        public ResourceValue(string name)
            : base(name)
        {
        }

        protected override ResourceManager ResourceManager
        {
            get { return AstraSW.Modelling.Properties.Resources.ResourceManager; }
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
        public static void AddXMLSerializators(IWriter writer)
        {
            writer.AddEnumXmlWriter<CSGOperation>();
            writer.AddEnumXmlWriter<LineTypes>();
            writer.AddEnumXmlWriter<SurfaceModes>();
        }

        public static void AddXMLActivators(IReader reader)
        {
            reader.AddEnumParser<CSGOperation>();
            reader.AddEnumParser<LineTypes>();
            reader.AddEnumParser<SurfaceModes>();
            reader.Activators[typeof(ResourceValue<string>).ToString()] = new ResourceValue<string>.Activator();
            reader.Activators[typeof(ColorBrush).ToString()] = new DelegateActivator(d => new ColorBrush(), (d, item) => ((ColorBrush)item).ReadFrom(d));
            AstraSW.Modelling.Scene.Materials.Helper.AddActivator<CurveMaterial<Vector3>>(reader);
            AstraSW.Modelling.Scene.Materials.Helper.AddActivator<CurveMaterial>(reader);
            AstraSW.Modelling.Scene.Materials.Helper.AddActivator<SurfaceMaterial<Vector3>>(reader);
            AstraSW.Modelling.Scene.Materials.Helper.AddActivator<SurfaceMaterial>(reader);
            AstraSW.Modelling.Scene.Materials.Helper.AddActivator<PointMaterial<Vector3>>(reader);
            AstraSW.Modelling.Scene.Materials.Helper.AddActivator<TextMaterial<Vector3>>(reader);
            AstraSW.Modelling.Scene.Materials.Helper.AddActivator<TextMaterial>(reader);
            AstraSW.Modelling.Scene.Materials.Helper.AddActivator2D<AstraSW.Modelling.Scene.Materials.D2.SurfaceMaterial>(reader);
            AstraSW.Modelling.Scene.Materials.Helper.AddActivator2D<AstraSW.Modelling.Scene.Materials.D2.CurveMaterial>(reader);
            AstraSW.Modelling.Scene.Materials.Helper.AddActivator2D<AstraSW.Modelling.Scene.Materials.D2.TextMaterial>(reader);
        }
    }
}
