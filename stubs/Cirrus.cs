// Stand-in for the Cirrus library namespace, which the game imports but uses nothing from (it must not declare Random).
namespace Cirrus
{
    internal static class CirrusNamespace
    {
    }
}
