// Stand-in for the absent vendor framework: ribbon resource holder named by the program's aliases.
namespace AstraSW.UI.WPF.Resources
{
    public static class RibbonResources
    {
    }
}
