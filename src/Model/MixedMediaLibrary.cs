/*
 * Declares the mixed-media library kind by handing LibType.Mixed to the MediaShareMediaLibrary
 * base constructor; each of its four overridden loading and item-building members throws
 * NotImplementedException when called.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace DlnaApplication.Model
{
    public class MixedMediaLibrary : MediaShareMediaLibrary
    {
        /// <summary>
        /// Takes no arguments, because the library type is fixed here.
        /// </summary>
        public MixedMediaLibrary() : base(LibType.Mixed)
        {
        }

        public override void LoadMediaIds()
        {
            throw new NotImplementedException();
        }

        public override void GetAlbumMetaInformation()
        {
            throw new NotImplementedException();
        }

        protected override void GenerateMediaItems()
        {
            throw new NotImplementedException();
        }
        public override MediaShareMediaItem AddItemWithThumbnailFromMediaId(int index, bool load = false)
        {
            throw new NotImplementedException();
        }
    }
}
