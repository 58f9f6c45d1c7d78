// Stand-in for ExifLib's ExifReader, JpegInfo and ExifOrientation (the Windows Phone build of ExifLib):
// the EXIF orientation of a JPEG, read with MetadataExtractor.
using System;
using System.IO;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using MetadataExtractor.Formats.Jpeg;

namespace ExifLib
{
    /// <summary>EXIF orientation values; other values (mirrored images) keep their number.</summary>
    public enum ExifOrientation
    {
        Undefined = 0,
        TopLeft = 1,
        BottomRight = 3,
        TopRight = 6,
        BottomLeft = 8
    }

    public class JpegInfo
    {
        public ExifOrientation Orientation { get; set; }
    }

    public class ExifReader
    {
        /// <summary>What was read from the stream.</summary>
        public JpegInfo info;

        /// <summary>Reads the stream from its current position; the stream stays open (callers rewind and reuse it).</summary>
        public ExifReader(Stream stream)
        {
            info = new JpegInfo();
            try
            {
                ExifIfd0Directory ifd0 = JpegMetadataReader.ReadMetadata(stream).OfType<ExifIfd0Directory>().FirstOrDefault();
                int orientation;
                if (ifd0 != null && ifd0.TryGetInt32(ExifDirectoryBase.TagOrientation, out orientation))
                {
                    info.Orientation = (ExifOrientation)orientation;
                }
            }
            catch (Exception)
            {
                // Not a JPEG with EXIF: Undefined.
            }
        }
    }
}
