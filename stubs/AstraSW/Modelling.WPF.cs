// Stand-in for the absent vendor framework: registration of the XML activators for the modelling editor's serializable types.
using AstraSW.Common.XML;

namespace AstraSW.Modelling.WPF
{
    public static class Helper
    {
        public static void AddXMLActivators(IReader reader)
        {
            reader.Activators[typeof(AstraSW.Modelling.WPF.Scene.D3.SnapperSettings).ToString()] = new AstraSW.Modelling.WPF.Scene.D3.SnapperSettings.Activator();
        }
    }
}
