// Stand-in for the engine's UI namespace (UnityEngine.UI): the scripts import it but use none of
// its types; this file only makes the namespace exist.
namespace UnityEngine.UI
{
    internal static class NamespaceMarker { }
}
