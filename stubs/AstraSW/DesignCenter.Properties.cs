// Stand-in for the absent vendor framework: display strings of the design center.
namespace AstraSW.DesignCenter.Properties
{
    public static class Resources
    {
        public static string NewProject { get { return "New project"; } }
    }
}
