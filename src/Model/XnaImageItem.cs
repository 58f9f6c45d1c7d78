/*
 * Wraps either an XNA Picture or a ready ImageSource in the shared data field and turns it into
 * images for display. A flag records which kind data holds. With a Picture, every read of Source
 * or AdjustableSource decodes a fresh BitmapImage, choosing the thumbnail or the full image by
 * requested pixel area. LoadEXIFInfo reads orientation and aspect ratio and, when it fetched the
 * image itself, resizes and rotates it into imageStream. It does the bitmap work on the UI
 * dispatcher and blocks a worker caller until each step finishes. The finalizer disposes
 * imageStream.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework.Media;
using ExifLib;
using System.IO;
using DlnaApplication.Utils;
using Microsoft.Phone;
using System.Threading;

namespace DlnaApplication.Model
{
    public class XnaImageItem : MediaItemBase
    {
        /// <summary>
        /// True while data holds a Picture. The picture setter sets it and the Source setter clears
        /// it, so the last setter used decides how data is read.
        /// </summary>
        protected bool isDataPictureType = false;

        public Picture picture
        {
            get { return data as Picture; }
            set
            {
                data = value;
                isDataPictureType = true;
            }
        }
        public virtual ImageSource Source
        {
            get
            {
                // A Picture is decoded anew on each read at 100 by 100, which falls in
                // AdjustableSource's thumbnail branch.
                if (isDataPictureType)
                    return (AdjustableSource(100,100));
                else
                    return data as ImageSource;
            }
            set
            {
                data = value;
                isDataPictureType = false;
            }
        }
        
        /// <summary>
        /// Retruns a nice looking string containing the picture date
        /// </summary>
        public string dateTitle 
        {
            get
            {
                // Needs data to hold a Picture. Yields the year, a slash and the month padded to
                // two digits, so month 3 appears as 03.
                DateTime mydate = picture.Date;
                return (Convert.ToString(mydate.Year) + '/' + Convert.ToString(picture.Date.Month).PadLeft(2, '0'));
            }
        }
        
        public XnaImageItem() { }
        public XnaImageItem(Picture pic)
        {
            picture = pic;
        }
        public XnaImageItem(ImageSource source)
        {
            Source = source;
        }
        /// <summary>
        /// Runs only at garbage collection and disposes whatever stream LoadEXIFInfo or
        /// OriginalSource left in imageStream.
        /// </summary>
        ~XnaImageItem()
        {//Releases the RAM
            if (imageStream != null)
            {
                imageStream.Dispose();
            }
        }

        public override MediaItemBase.MediaExtendedType MediaType
        {
            get { return MediaItemBase.MediaExtendedType.Photo; }
        }
        
        /// <summary>
        /// Pixel area picks the source: above 40000 the full image is read, otherwise the
        /// thumbnail. For example, 200 by 201 = 40200 gives the full image, and 100 by 100 = 10000
        /// gives the thumbnail. An ArgumentException from SetSource leaves the dummy icon URI in
        /// place. Without a Picture, data is returned whatever the sizes.
        /// </summary>
        public ImageSource AdjustableSource(int pixelWidth = 100, int pixelHeight = 100)
        {
            if(isDataPictureType)
            {
                BitmapImage bi = new BitmapImage();
                Stream stream = null;

                try{
                    stream = (pixelWidth * pixelHeight) > 40000 ? picture.GetImage() : picture.GetThumbnail();
                    bi.SetSource(stream);
                    }catch(ArgumentException){
                        bi.UriSource = DummyMedia.DummyUri;
                    }
                return bi;
            }else{
                return data as ImageSource;
            }
        }
        /// <summary>
        /// Returns false only when no Picture is set. The loop body always reaches its break on the
        /// first pass, so it runs once.
        /// </summary>
        public bool LoadEXIFInfo()
        {
            bool retVal = true;

            while (true)
            {
                // callDelete is true only when this call fetched the full image, and only then is
                // the stream resized and rotated. A stream that is already present is only read
                // for orientation and aspect ratio.
                bool callDelete = false;
                // Target width in pixels for the resize, raised to 800 below when the picture
                // needs rotating.
                int imagesize = 480;
                // Lets a worker thread wait until a step posted to the dispatcher has run. It is
                // reset after each wait so the rotation step can reuse it.
                ManualResetEvent waitforme = new ManualResetEvent(false);

                if (picture != null)
                {
                    if (imageStream == null)
                    {
                        imageStream = picture.GetImage();
                        callDelete = true;          // Only delete what was created here
                    }

                    //Find the EXIF info
                    ExifReader exif = new ExifReader(imageStream);
                    // Orientation values outside these cases leave rotationAngle as it was before
                    // the call.
                    switch (exif.info.Orientation)
                    {
                        case ExifLib.ExifOrientation.Undefined:
                        case ExifLib.ExifOrientation.TopLeft:
                            rotationAngle = 0;
                            break;
                        case ExifLib.ExifOrientation.TopRight:
                            rotationAngle = 90;
                            break;
                        case ExifLib.ExifOrientation.BottomRight:
                            rotationAngle = 180;
                            break;
                        case ExifLib.ExifOrientation.BottomLeft:
                            rotationAngle = 270;
                            break;
                        default:
                            break;
                    }

                    // The EXIF reader has moved through the stream, so it is rewound for the steps
                    // that follow.
                    imageStream.Position = 0;
                    // Width over height; for example, a 3000 by 2000 picture gives 1.5, so the
                    // 480-wide resize asks for a height of 320.
                    aspectRatio = (double)picture.Width / picture.Height;
                    if (rotationAngle != 0)
                    {
                        imagesize = 800;
                    }

                    // Resize image
                    if (callDelete)
                    {
                        // CheckAccess is true on the UI thread, where the resize runs at once
                        // without using the event.
                        if (System.Windows.Deployment.Current.Dispatcher.CheckAccess())
                        {
                            imageStream = ResizeImage(imagesize, imageStream);
                        }
                        else
                        {
                            // If we are on a different thread then perform the action marshalling back to 
                            // the main thread
                            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() => {
                                imageStream = ResizeImage(imagesize, imageStream);
                                // wait until finished
                                waitforme.Set();
                            });
                            waitforme.WaitOne();
                            waitforme.Reset();
                        }
                    }

                    // Rotate image
                    if (callDelete &&               // Only rotate what was done here
                        rotationAngle != 0)         // and has a rotation angle
                    {
                        // Check for Windows Phone Application Startup (Main) Thread
                        if (System.Windows.Deployment.Current.Dispatcher.CheckAccess())
                        {
                            // The rotated stream replaces imageStream. Rotation uses the aspect
                            // ratio measured before the resize.
                            imageStream = MediaComImage.RotateStream(imageStream, rotationAngle, aspectRatio);
                        }
                        else
                        {
                            // If we are on a different thread then perform the action marshalling back to 
                            // the main thread
                            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() => {
                                imageStream = MediaComImage.RotateStream(imageStream, rotationAngle, aspectRatio);
                                // wait until finished
                                waitforme.Set();
                            });
                            waitforme.WaitOne();
                            waitforme.Reset();
                        }
                    }
                }
                else
                {
                    retVal = false;
                }

                break;
            }


            return retVal;
        }
        /// <summary>
        /// Decodes the JPEG at imagesize wide and imagesize over aspectRatio high, then re-encodes
        /// it with orientation 0 and quality 90 into a new, rewound MemoryStream. It disposes
        /// inStream, so callers must use only the returned stream afterwards.
        /// </summary>
        private Stream ResizeImage(int imagesize, Stream inStream)
        {
            WriteableBitmap wb_resize;
            MemoryStream rs_resize;

            rs_resize = new MemoryStream();
            inStream.Position = 0;
            wb_resize = PictureDecoder.DecodeJpeg(inStream, imagesize, (int)(imagesize / aspectRatio));
            wb_resize.SaveJpeg(rs_resize, wb_resize.PixelWidth, wb_resize.PixelHeight, 0,90);
            rs_resize.Position = 0;
            inStream.Dispose();
            return rs_resize;
        }

        public ImageSource OriginalSource(bool isThumbnailSize = true)
        {
            if (isThumbnailSize)
            {
                // The ternary here always yields 1, so the request is 200 by 1 = 200 pixels and
                // AdjustableSource reads the thumbnail.
                return (AdjustableSource(200, (isThumbnailSize ? 1 : 201)));
            }
            else
            {
                // The full-size path needs a Picture with nonzero width and height. Otherwise data
                // is returned as an ImageSource, which is null when data holds a Picture.
                if (isDataPictureType && picture.Width != 0 && picture.Height != 0)
                {
                    BitmapImage bi = new BitmapImage();
                    WriteableBitmap wb;
                    // A fresh full-image stream is opened from the picture on each call and closed
                    // before returning.
                    Stream ms = picture.GetImage();

                    //Find the EXIF info
                    ExifReader exif = new ExifReader(ms);
                    switch (exif.info.Orientation)
                    {
                        case ExifLib.ExifOrientation.Undefined:
                        case ExifLib.ExifOrientation.TopLeft:
                            rotationAngle = 0;
                            break;
                        case ExifLib.ExifOrientation.TopRight:
                            rotationAngle = 90;
                            break;
                        case ExifLib.ExifOrientation.BottomRight:
                            rotationAngle = 180;
                            break;
                        case ExifLib.ExifOrientation.BottomLeft:
                            rotationAngle = 270;
                            break;
                        default:
                            break;
                    }

                    bool imageLoadFailed = false;
                    try
                    {
                        aspectRatio = (double)picture.Width / picture.Height;
                        if (rotationAngle != 0)
                        {
                            ms.Position = 0;
                            // Rotated pictures are decoded into an 800-wide bitmap, for example
                            // 800 by 533 for an aspect ratio of 1.5. The bitmap is re-encoded into
                            // a temporary stream that the using block disposes, and the rotated
                            // result becomes imageStream.
                            wb = new WriteableBitmap(800, (int)(800 / aspectRatio));
                            //PictureDecoder.DecodeJpeg(ms); is not happy with odd image sizes like (6107 X 3589)
                            wb.LoadJpeg(ms);
                            using (MemoryStream temp = new MemoryStream())
                            {
                                wb.SaveJpeg(temp, wb.PixelWidth, wb.PixelHeight, 0, 90);
                                imageStream = MediaComImage.RotateStream(temp, rotationAngle, aspectRatio);
                            }
                            bi.SetSource(imageStream);
                        }
                        else
                        {
                            ms.Position = 0;
                            wb = new WriteableBitmap(480, (int)(480 / aspectRatio));
                            wb.LoadJpeg(ms);
                            // The unrotated path decodes at 480 wide and replaces any earlier
                            // imageStream, disposing it first.
                            if (imageStream != null)
                            {
                                imageStream.Dispose();
                            }
                            imageStream = new MemoryStream();
                            wb.SaveJpeg(imageStream, wb.PixelWidth, wb.PixelHeight, 0, 90);
                            bi.SetSource(imageStream);
                        }
                    }
                    catch (DivideByZeroException)
                    {
                        imageLoadFailed = true;
                    }
                    catch (DMRException)
                    {
                        imageLoadFailed = true;
                    }
                    catch (System.Runtime.InteropServices.COMException)
                    {
                        imageLoadFailed = true;
                    }
                    catch (IOException)
                    {
                        imageLoadFailed = true;
                    }
                    catch (InvalidOperationException)
                    {
                        imageLoadFailed = true;
                    }
                    catch (ArgumentException)
                    {
                        imageLoadFailed = true;
                    }
                    // Any of the caught failures leaves bi showing the bundled album icon. Other
                    // exception types propagate to the caller.
                    if (imageLoadFailed)
                    {
                        bi.UriSource = new Uri("Icons/album_156x156.png", UriKind.Relative);
                    }
                    ms.Close();
                    return bi;
                }
                else
                {
                    return data as ImageSource;
                }
            }
        }
    }
}
