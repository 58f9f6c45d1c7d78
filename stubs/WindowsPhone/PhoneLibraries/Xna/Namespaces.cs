// Stand-in for the XNA namespaces the app only names in `using` directives (Audio, GamerServices, Graphics and
// Input.Touch of Microsoft.Xna.Framework): nothing of them is used, so each holds only a marker.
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
