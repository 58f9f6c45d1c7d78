// Stand-in for the XNA namespaces the app only names in `using` directives (Microsoft.Xna.Framework and its
// Audio, GamerServices, Graphics and Input.Touch parts): nothing of them is used, so each holds only a marker.
namespace Microsoft.Xna.Framework
{
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.Xna.Framework.GamerServices
{
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.Xna.Framework.Graphics
{
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.Xna.Framework.Input.Touch
{
    internal static class NamespaceMarker
    {
    }
}
