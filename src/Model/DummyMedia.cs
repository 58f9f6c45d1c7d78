using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
using System.Windows.Media.Imaging;

/// <summary>
/// DummyMedia handles dummy music and pictures using XNA library for execution
/// </summary>
namespace DlnaApplication.Model
{
    static class DummyMedia
    {
        /// <summary>
        /// Schedules bitmapimage intialization in delegate with dispatcher cross thread method
        /// </summary>
        private static BitmapImage CreateMe()
        {
            // The image cannot be built here, so creation is queued on the UI dispatcher and null
            // is returned. The field stays null until that queued call runs.
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(new CreateBitmapDelegate(CreateBitmap));
            return null;
        }

        /// <summary>
        /// Virtual create bitmap in delegate
        /// </summary>
        private static void CreateBitmap()
        {
            // This runs later on the UI thread. dummyUri is already set because its initializer
            // comes first in the file.
            dummyImage = new BitmapImage(dummyUri);
        }


        /// <summary>
        /// This must stay declared above dummyImage so that it is assigned before CreateMe runs.
        /// </summary>
        private static Uri dummyUri = new Uri("Icons/album_156x156.png", UriKind.RelativeOrAbsolute);
        private static BitmapImage dummyImage = CreateMe();

        /// <summary>
        /// Dummy image buffer
        /// </summary>
        public static ImageSource DummyImage
        {
            get
            {
                // This can be null if the dispatcher has not yet run CreateBitmap.
                return dummyImage;
            }
        }

        /// <summary>
        /// Dummy image source
        /// </summary>
        public static Uri DummyUri
        {
            get { return dummyUri; }
        }

        private delegate void CreateBitmapDelegate();
    }
}
