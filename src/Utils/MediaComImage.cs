/*
 * Rotates JPEG image data by a multiple of 90 degrees and re-encodes it. RotateStream fixes the
 * decode size at 800 pixels wide with a height taken from the aspect ratio, then calls
 * RotateOriginalStream. RotateOriginalStream decodes into one bitmap, copies its pixels into a
 * second bitmap with swapped or equal dimensions, and saves the result as a new JPEG stream.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.IO;
using System;

namespace DlnaApplication.Utils
{
    /**
     * 
     * Includes Image utility functions necessary to generate thumbnails from byte arrays
     */
    public static class MediaComImage
    {
        /* Rotating Stream (JPEG based bitmaps)*/
        public static Stream RotateOriginalStream(Stream stream, int pixelWidth, int pixelHeight, int angle, double ratio)
        {
            int startTicks = Environment.TickCount;
            // Rewinds so decoding starts at the beginning. Negative angles or angles not divisible
            // by 90 throw ArgumentException, and multiples of 360 return the original stream
            // without disposing it.
            stream.Position = 0;
            if ((angle % 90 != 0) || (angle < 0))
                throw new ArgumentException("Angle must be positive and a multiple of 90", "angle");

            if (angle % 360 == 0)
                return stream;

            WriteableBitmap originalWriteableBitmap = new WriteableBitmap(pixelWidth, pixelHeight);
            originalWriteableBitmap.LoadJpeg(stream);
            WriteableBitmap rotatedWriteableBitmap = null;
            // For 90 and 270 degrees the target swaps width and height; for 180 it keeps them.
            if ((angle % 180) == 0)
            {
                rotatedWriteableBitmap = new WriteableBitmap(originalWriteableBitmap.PixelWidth, originalWriteableBitmap.PixelHeight);
            }
            else
            {
                rotatedWriteableBitmap = new WriteableBitmap(originalWriteableBitmap.PixelHeight, originalWriteableBitmap.PixelWidth);
            }


            int endTicks = Environment.TickCount;

            startTicks = Environment.TickCount;
            // Pixels are row-major, with index = column + row × width. For a 4×2 source rotated 90
            // degrees, pixel (0,0) goes to index 2 - 0 - 1 + 0 × 2 = 1 in the 2×4 target, the
            // top-right corner, so the rotation is clockwise. At 270 the same pixel goes to 0 + 3
            // × 2 = 6, the bottom-left.
            for (int x = 0; x < originalWriteableBitmap.PixelWidth; x++)
            {
                for (int y = 0; y < originalWriteableBitmap.PixelHeight; y++)
                {
                    switch (angle % 360)
                    {
                        case 90:
                            rotatedWriteableBitmap.Pixels[originalWriteableBitmap.PixelHeight - y - 1 + (x * rotatedWriteableBitmap.PixelWidth)] = originalWriteableBitmap.Pixels[x + (y * originalWriteableBitmap.PixelWidth)];
                            continue;
                        case 180:
                            // Uses the original width as the row stride, which equals the target
                            // width at 180 degrees.
                            rotatedWriteableBitmap.Pixels[originalWriteableBitmap.PixelWidth - x - 1 + ((originalWriteableBitmap.PixelHeight - y - 1) * originalWriteableBitmap.PixelWidth)] = originalWriteableBitmap.Pixels[x + (y * originalWriteableBitmap.PixelWidth)];
                            continue;
                        case 270:
                            rotatedWriteableBitmap.Pixels[y + (originalWriteableBitmap.PixelWidth - x - 1) * rotatedWriteableBitmap.PixelWidth] = originalWriteableBitmap.Pixels[x + (y * originalWriteableBitmap.PixelWidth)];
                            continue;
                        default:
                            continue;
                    }

                }
            }

            endTicks = Environment.TickCount;

            Stream newStream = new MemoryStream();
            // Encodes at quality 90. The returned stream's Position is not reset here, so readers
            // should seek to 0. The input stream is disposed, and the caller owns the new one.
            rotatedWriteableBitmap.SaveJpeg(newStream, rotatedWriteableBitmap.PixelWidth, rotatedWriteableBitmap.PixelHeight, 0, 90);
            stream.Dispose();
            return newStream;
        }

        public static Stream RotateStream(Stream stream, int angle, double ratio)
        {
            // The height is 800 / ratio truncated, so a ratio of 1.5 decodes at 800 × 533.
            return RotateOriginalStream(stream, 800, (int)(800 / ratio) , angle, ratio);
        }

    }
}
