// Stand-in for the absent vendor framework: lighting colour interface and the registration of lighting types for XML reading.
using AstraSW.Common.XML;
using AstraSW.Lighting.Materials;

namespace AstraSW.Lighting
{
    public interface IColor : AstraSW.Common.Colors.IColor
    {
    }

    public static class Helper
    {
        public static void AddXMLActivators(IReader reader)
        {
            AstraSW.Modelling.Scene.Materials.Helper.AddActivator<IlluminationMaterial>(reader);
        }
    }
}
