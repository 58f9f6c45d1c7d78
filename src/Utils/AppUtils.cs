/*
 * Shared static helpers for pages and view models. Most cross-page values, such as image, media,
 * music and album data, the current video item, the sharing switch and the now-playing flag, live
 * in Application.Current.Resources under the string keys below. The Get/Set pairs read and replace
 * those entries, and the getters fall back to null or a default when a key is absent. The sharing
 * switch is also mirrored in a static field so it can be read off the UI thread. Slide show
 * selections are kept in a lazily created static list of id/type pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Media;
using System.Windows;
using System.Xml;
using System.Windows.Controls;
using DlnaApplication.Model;


namespace DlnaApplication.Utils
{
    public class AppUtils
    {
        public static int ERROR_FILE_NOT_FOUND = 0x2;
        public static int MediaAddedCount = 0;
        public static string SlideShowName = "";
        public static Uri SettingsUri = new Uri("/Settings.xaml", UriKind.Relative);
        public static Uri DeviceListUri = new Uri("/Device_list.xaml", UriKind.Relative);
        public static Uri VideoSharingUri = new Uri("/VideoSharingScreen.xaml", UriKind.Relative);
        public static Uri PictureSharingUri = new Uri("/SharePicture.xaml", UriKind.Relative);
        public static Uri AlbumPicturesUri = new Uri("/AlbumPictures.xaml", UriKind.Relative);
        public static Uri MusicSharingUri = new Uri("/MusicSharingScreen.xaml", UriKind.Relative);
        public static Uri SlideShowInfoUri = new Uri("/View/Pages/Slideshow/SlideShowInfoPage.xaml", UriKind.Relative);
        public static String ImageDataProperty = "ImageData";
        public static String Media2DataProperty = "Media2Data";
        public static String Music2DataProperty = "Music2Data";
        public static String Media2AlbumProperty = "Media2Album";
        public static String AllowSharingProperty = "AllowSharing";
        public static String VideoItemData = "VideoItemData";
        public static String OpenNowPlayingProperty = "OpenNowPlaying";
        public static String NowPlayingMediaIdProperty = "NowPlayingMediaIdProperty";
        public static String NowPlayingMediaLibraryProperty = "NowPlayingMediaLibraryProperty";
        /// <summary>
        /// Static copy of the sharing switch, starting as true; GetAllowSharing returns it off the
        /// UI thread, so there it is only as fresh as the last UI-thread Get or the last
        /// SetAllowSharing.
        /// </summary>
        public static Boolean AllowSharing = true;
        /// <summary>
        /// Null until the first AddSlideShowMediaId call.
        /// </summary>
        public static List<SlideShowPair> SlideShowMediaIds;
        public static string SharingTargetProperty = "ShareTarget";

        static public string GetAppAttribute(string attributeName)
        {
            // XmlXapResolver makes this relative path resolve inside the application package.
            String manifestPath = "WMAppManifest.xml";
            string tagName = "App";
            XmlReaderSettings settings = new XmlReaderSettings();

            settings.XmlResolver = new XmlXapResolver();
            using (XmlReader r = XmlReader.Create(manifestPath, settings))
            {
                // ReadToDescendant moves to the first App element; if there is none the reader is
                // left at the end, IsStartElement is false and a FormatException is thrown.
                // GetAttribute gives null when App lacks the attribute.
                r.ReadToDescendant(tagName);
                if (!r.IsStartElement())
                {
                    throw new FormatException(manifestPath + " is missing " + tagName);
                }

                return r.GetAttribute(attributeName);
            }
        }

        /// <summary>
        /// Keeps the low 16 bits, where Win32 codes sit, and drops the severity and facility bits;
        /// an HRESULT with bits 0x80070002 yields 2, equal to ERROR_FILE_NOT_FOUND.
        /// </summary>
        static public int GetWindowsErrorCodeFromHResult(int hResult)
        {
            return (hResult & 0xffff);    // Removes system facility from code
        }
        
        /// <summary>
        /// Returns the stored object uncast, or null when the key was never stored; the three
        /// getters below work the same way for their own keys.
        /// </summary>
        static public Object GetAppImageData()
        {
            Object a = null;
            if (Application.Current.Resources.Contains(ImageDataProperty))
            {
                a = Application.Current.Resources[ImageDataProperty];
            }
            return a;
        }
        
        static public Object GetAppMedia2Data()
        {
            Object a = null;
            if (Application.Current.Resources.Contains(Media2DataProperty))
            {
                a = Application.Current.Resources[Media2DataProperty];
            }
            return a;
        }

        static public Object GetAppMedia2Album()
        {
            Object a = null;
            if (Application.Current.Resources.Contains(Media2AlbumProperty))
            {
                a = Application.Current.Resources[Media2AlbumProperty];
            }
            return a;
        }

        static public Object GetAppMusic2Data()
        {
            Object a = null;
            if (Application.Current.Resources.Contains(Music2DataProperty))
            {
                a = Application.Current.Resources[Music2DataProperty];
            }
            return a;
        }
        
        /// <summary>
        /// Retrieves whether or not sharing is allowed globally
        /// </summary>
        /// <returns>True indicates that sharing is allowed globally, false otherwise</returns>
        static public Boolean GetAllowSharing()
        {
            // Default for a missing entry; on the UI thread it is also stored, so the first call
            // seeds the resource with true.
            Boolean allowSharing = true;

            // Resources is only read or seeded on the UI thread; any other thread gets the static
            // mirror instead.
            if (System.Windows.Deployment.Current.Dispatcher.CheckAccess() == true)
            {
                if (Application.Current.Resources.Contains(AllowSharingProperty))
                {
                    allowSharing = (Boolean)Application.Current.Resources[AllowSharingProperty];
                }
                else
                {
                    Application.Current.Resources.Add(AllowSharingProperty, allowSharing);
                }

                // Keeps the mirror in step for later background-thread calls.
                AllowSharing = allowSharing;
            }
            else
            {
                allowSharing = AllowSharing;
            }
            return allowSharing;
        }

        /// <summary>
        /// Sets or clears whether or not global sharing is allowed.  Setting this value to false 
        /// will disallow sharing of any media globally.
        /// </summary>
        /// <param name="allowSharing">True indicates that sharing should occur,
        /// false indicates that sharing should not occur.
        /// </param>
        static public void SetAllowSharing(Boolean allowSharing)
        {
            // Unlike GetAllowSharing, this touches Resources without a dispatcher check.
            AllowSharing = allowSharing;

            // The old entry is removed first because Add does not replace an existing key; the
            // video item and now-playing setters follow the same pattern.
            if(Application.Current.Resources.Contains(AllowSharingProperty))
            {
                Application.Current.Resources.Remove(AllowSharingProperty);
            }
            Application.Current.Resources.Add(AllowSharingProperty, allowSharing);
        }

        /// <summary>
        /// Sets/clears the current video item being viewed
        /// </summary>
        /// <param name="vid"></param>
        static public void SetVideoItemData(VideoItem vid)
        {
            if (Application.Current.Resources.Contains(VideoItemData))
            {
                Application.Current.Resources.Remove(VideoItemData);
            }
            // A null vid is stored as a null entry, which GetVideoItemData returns as null, the
            // same as when nothing was stored.
            Application.Current.Resources.Add(VideoItemData, vid);
        }

        static public VideoItem GetVideoItemData()
        {
            if(Application.Current.Resources.Contains(VideoItemData))
            {
                return (VideoItem)Application.Current.Resources[VideoItemData];
            }
            return null;
        }

        static public Boolean GetOpenNowPlaying()
        {
            // A missing entry is seeded with false, but there is no thread check or static mirror
            // here.
            Boolean openNowPlaying = false;

            if (Application.Current.Resources.Contains(OpenNowPlayingProperty))
            {
                openNowPlaying = (Boolean)Application.Current.Resources[OpenNowPlayingProperty];
            }
            else
            {
                Application.Current.Resources.Add(OpenNowPlayingProperty, openNowPlaying);
            }
            return openNowPlaying;
        }

        static public void SetOpenNowPlaying(Boolean openNowPlaying)
        {
            if (Application.Current.Resources.Contains(OpenNowPlayingProperty))
            {
                Application.Current.Resources.Remove(OpenNowPlayingProperty);
            }
            Application.Current.Resources.Add(OpenNowPlayingProperty, openNowPlaying);
        }

        public static bool IsWiFiEnabled
        {
            get { return Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.IsWiFiEnabled; }
        }

        static public void AddSlideShowMediaId(uint mediaId, MediaSharing.MediaType type)
        {
            // Duplicates are not checked, so adding the same id twice stores two pairs.
            if(AppUtils.SlideShowMediaIds == null)
            {
                AppUtils.SlideShowMediaIds = new List<SlideShowPair>();
            }
            AppUtils.SlideShowMediaIds.Add(new SlideShowPair(mediaId, type));
        }

        static public void RemoveSlideShowMediaId(uint mediaId)
        {
            if (AppUtils.SlideShowMediaIds != null)
            {
                // Removes every pair with this id, whatever its media type. After RemoveAt the
                // next pair shifts into slot i, so i steps back to test it again: ids [5, 5, 7]
                // with mediaId 5 leave [7].
                for (int i=0; i< AppUtils.SlideShowMediaIds.Count; i++)
                {
                    if(AppUtils.SlideShowMediaIds[i].mediaId == mediaId)
                    {
                        AppUtils.SlideShowMediaIds.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        public class SlideShowPair
        {
            public uint mediaId;
            public MediaSharing.MediaType mediaType;

            public SlideShowPair(uint mediaid, MediaSharing.MediaType type)
            {
                mediaId = mediaid;
                mediaType = type;
            }
        }
    }
}
