// Stands in for the Unity engine: namespaces the project imports but uses nothing from
// (UnityEngine.Advertisements, UnityEngine.Networking, UnityEngine.Animations).

namespace UnityEngine.Advertisements
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.Networking
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.Animations
{
    internal static class NamespaceMarker
    {
    }
}
