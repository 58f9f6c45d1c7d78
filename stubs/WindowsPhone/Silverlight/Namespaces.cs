// Stand-in for namespaces of Silverlight for Windows Phone that the app only names in `using` directives (nothing in them is used): one type each so the directives resolve.
namespace System.Windows.Ink
{
    /// <summary>Not used by the app; present so `using System.Windows.Ink;` resolves.</summary>
    public sealed class Stroke
    {
    }
}

namespace System.Windows.Media.Effects
{
    /// <summary>Not used by the app; present so `using System.Windows.Media.Effects;` resolves.</summary>
    public abstract class Effect : System.Windows.DependencyObject
    {
    }
}

namespace Microsoft.Phone.Info
{
    /// <summary>Not used by the app; present so `using Microsoft.Phone.Info;` resolves.</summary>
    public static class DeviceStatus
    {
    }
}

namespace Microsoft.Phone.UserData
{
    /// <summary>Not used by the app; present so `using Microsoft.Phone.UserData;` resolves.</summary>
    public sealed class Contacts
    {
    }
}

namespace Microsoft.Phone.Storage
{
    /// <summary>Not used by the app; present so `using Microsoft.Phone.Storage;` resolves.</summary>
    public static class ExternalStorage
    {
    }
}

namespace Microsoft.Phone.BackgroundAudio
{
    /// <summary>Not used by the app; present so `using Microsoft.Phone.BackgroundAudio;` resolves.</summary>
    public sealed class BackgroundAudioPlayer
    {
    }
}
