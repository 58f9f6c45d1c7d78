// Stand-in for the enums of comediashare.dll's type library. Values are fixed where the app casts or
// compares numbers (see the notes); the rest follow the order of their members.
using System;

namespace MediaSharing
{
    /// <summary>
    /// Playlist media type. Music..IntegratedPhoto equal the app's MediaItemBase.MediaExtendedType (it casts
    /// between them). PlaylistAudio is the music playlist type: the app turns music auto-advance on when the
    /// type it plays is PlaylistAudio and it plays songs as Music, so both are 0. Image is what a video is
    /// stored as in a slideshow (VideoSharingViewModel.AddToSlideShow), read back as the app's MediaClass
    /// (Video = 2), so it is 2.
    /// </summary>
    public enum MediaType
    {
        Music = 0,
        Photo = 1,
        Video = 2,
        IntegratedPhoto = 3,
        PlaylistAudio = Music,
        Image = Video
    }

    public enum ArtSize
    {
        Normal = 0,
        Thumbnail = 1,
        TinyThumbnail = 2
    }

    /// <summary>Video kinds, also the 16-bit codes GetZVideos returns in its attributes. All includes Personal.</summary>
    public enum VideoType
    {
        All = 0,
        Movie = 1,
        TVEpisode = 2,
        MusicVideo = 3,
        Personal = 4,
        Other = 5
    }

    /// <summary>Renderer transport states (UPnP order, 1-based; 0 = unknown). NEXT_TRACK is made up by the app.</summary>
    public enum RenderState : uint
    {
        STOPPED = 1,
        PLAYING = 2,
        TRANSITIONING = 3,
        PAUSED = 4,
        NEXT_TRACK = 5
    }

    public enum MediaCommand
    {
        Play = 0,
        Pause = 1,
        Stop = 2,
        Seek = 3
    }
}
