/*
 * Holds three GUID strings, each written in braces, that name the sample pictures, saved pictures
 * and camera roll folders; as compile-time constants their values are embedded in every caller.
 */
using Microsoft.Phone.Storage;
using Microsoft.Phone.InteropServices;
using Microsoft.Phone.UserData;
using System.Windows;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using System.Security.Cryptography;
using MediaSharing;
using Microsoft.Xna.Framework.Media;


namespace DlnaApplication.Utils
{
    static class Constants
    {
        public const string SamplePicturesGuid = "{4915925E-FB2A-11DE-AE1C-DD6355D89593}";

        public const string SavedPicturesGuid = "{1e544589-04c4-492f-87ca-294a52149279}";

        public const string CameraRollGuid = "{9ae241c6-e6cc-4080-a2ba-245e0f7c47c5}";
    }
}
