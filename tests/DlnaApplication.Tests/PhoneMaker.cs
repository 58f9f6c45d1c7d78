using System;
using System.IO;
using System.Text.Json;
using PhoneStandIn;
using SkiaSharp;

namespace DlnaApplication.Tests
{
    /// <summary>Makes a phone folder for a test: phone.json and the JPEG files it names.</summary>
    public static class PhoneMaker
    {
        public static string Make(Action<PhoneFolder, string> fill)
        {
            // A new folder for each call keeps phone state apart between tests; "N" writes the
            // Guid as 32 hex digits without hyphens.
            string dir = Path.Combine(Path.GetTempPath(), "playto-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            PhoneFolder phone = new PhoneFolder();
            // Set before fill, so that a test can change or clear it.
            phone.Wifi = new WifiInfo { Ssid = "TestNet", Bssid = "02:00:00:00:00:01" };
            fill(phone, dir);
            // Written after fill, so the file holds the test's changes.
            File.WriteAllText(Path.Combine(dir, "phone.json"), JsonSerializer.Serialize(phone));
            return dir;
        }

        /// <summary>A picture of the given size and colour, written as a JPEG into the phone folder's pictures.</summary>
        public static PictureInfo Picture(string dir, string name, int width, int height, byte red, DateTime date)
        {
            Directory.CreateDirectory(Path.Combine(dir, "pictures"));
            using (SKBitmap bitmap = new SKBitmap(width, height))
            {
                // Only red varies between pictures; JPEG loses a little, so tests check red within
                // a range.
                bitmap.Erase(new SKColor(red, 64, 128));
                using (FileStream file = File.Create(Path.Combine(dir, "pictures", name)))
                {
                    bitmap.Encode(file, SKEncodedImageFormat.Jpeg, 90);
                }
            }
            // File is relative to the phone folder, with a forward slash.
            return new PictureInfo { Name = name, File = "pictures/" + name, Date = date };
        }
    }
}
