// Stand-in for the Welleno.Events library namespace, which five HUD files import but use nothing from.
namespace Welleno.Events
{
    internal static class WellenoEventsNamespace
    {
    }
}
