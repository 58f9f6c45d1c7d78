// Stand-in for namespaces of Silverlight for Windows Phone that the app only names in `using` directives (nothing in them is used): one type each so the directives resolve.
namespace System.Windows.Ink
{
    public sealed class Stroke
    {
    }
}

namespace System.Windows.Media.Effects
{
    public abstract class Effect : System.Windows.DependencyObject
    {
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
    }
}

namespace Microsoft.Phone.UserData
{
    public sealed class Contacts
    {
    }
}

namespace Microsoft.Phone.Storage
{
    public static class ExternalStorage
    {
    }
}

namespace Microsoft.Phone.BackgroundAudio
{
    public sealed class BackgroundAudioPlayer
    {
    }
}
