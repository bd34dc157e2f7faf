// Stand-in for the Mirror networking library (see README.md): its add-on components namespace,
// which the plug-in names in a using directive and uses nothing from.
namespace Mirror.Components
{
    internal static class Namespace { }
}
