// Stand-in for the absent vendor framework: identified contexts (e.g. physical quantities keyed by Guid).
namespace AstraSW.Common.Contexts
{
    public interface IContext<T>
    {
    }
}
