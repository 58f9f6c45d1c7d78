/*
 * Converts between strings and numeric or byte arrays by packing UTF-16 chars, wraps such bytes in
 * streams and bitmap images, and turns media metadata into display text. The string-to-array
 * methods read fixed groups of one, two or four chars per element, low-order char first.
 * UInt32ArrayToString reverses the two-char packing, and StringToImage and StringToMS build on
 * StringToArrayByte. CleanNames, GetStringKey and MillisecondsToHoursMinutesSeconds format album
 * names, name headings and durations; GetStringKey depends on the current culture and a localized
 * alphabet resource.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Ink;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.IsolatedStorage;
using DlnaApplication.L10n;
using System.Threading;
using System.Windows;
using System.Globalization;
using DlnaApplication.Toolkit.Util;

namespace DlnaApplication.Utils
{
    /**
     * Includes Converters necessary for handling media files
     */
    public static class MediaComConverters
    {
        /// <summary>
        /// One short per char, so chars above 0x7FFF wrap to negative values in an unchecked
        /// context. Null in gives null out, and an empty string gives an empty array.
        /// </summary>
        public static short[] StringToArrayShort(string s)
        {
            if (s == null)
                return null;
            int nSize = s.Length / 1;
            List<short> shortArray = new List<short>();
            for (int i = 0; i < nSize; ++i)
            {
                short number = (short)(s[i]);
                shortArray.Add(number);
            }
            return shortArray.ToArray();
        }

        public static uint[] StringToArrayUInt32(string s)
        {
            if (s == null)
                return null;
            int nSize = s.Length / 2;
            List<uint> uintArray = new List<uint>();
            for (int i = 0; i < nSize; ++i)
            {
                uint number = ((uint)(s[i * 2])) + (((uint)(s[i * 2 + 1])) << 16);
                uintArray.Add(number);
            }

            return uintArray.ToArray();
        }

        /// <summary>
        /// Uses the same pairing as StringToArrayUInt32 but in int arithmetic, so a second char of
        /// 0x8000 or more gives a negative number.
        /// </summary>
        public static int[] StringToArrayInt(string s)
        {
            if (s == null)
                return null;
            int nSize = s.Length / 2;
            List<int> intArray = new List<int>();
            for (int i = 0; i < nSize; ++i)
            {
                int number = (s[i * 2]) + ((s[i * 2 + 1]) << 16);
                intArray.Add(number);
            }

            return intArray.ToArray();
        }

        /// <summary>
        /// Packs four chars per long, least significant first, at shifts 0, 16, 32 and 48. Up to
        /// three trailing chars that do not fill a group are ignored.
        /// </summary>
        public static long[] StringToArrayLong(string s)
        {
            if (s == null)
                return null;
            int nSize = s.Length / 4;
            List<long> longArray = new List<long>();
            for (int i = 0; i < nSize; ++i)
            {
                long number = ((long)(s[i * 4])) + (((long)(s[i * 4 + 1])) << 16) + (((long)(s[i * 4 + 2])) << 32) + (((long)(s[i * 4 + 3])) << 48);
                longArray.Add(number);
            }

            return longArray.ToArray();
        }

        /// <summary>
        /// Reverses StringToArrayUInt32: each uint emits its low 16 bits and then its high 16 bits
        /// as two chars, so the result is twice data.Length chars long.
        /// </summary>
        public static string UInt32ArrayToString(uint[] data)
        {
            if (data == null)
                return null;
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < data.Length; ++i)
            {
                builder.Append((char)(data[i] & 0xFFFF));               
                builder.Append((char)((data[i] & 0xFFFF0000) >> 16));
            }
            return builder.ToString();
        }

        // Convert String to byte array
        public static byte[] StringToArrayByte(string s)
        {
            if (s == null)
                return null;

            float sizeRatio = 1f / 2f;
            int nSize = (int)((s.Length / sizeRatio));

            List<byte> byteArray = new List<byte>();
            // Each char becomes two bytes, low byte first, so 'A' (0x0041) gives 0x41 then 0x00.
            // The output is 2 × s.Length bytes, in the byte order of UTF-16 little-endian text.
            for (int i = 0; i < s.Length; ++i)
            {
                Byte number1 = (Byte)((s[i] & 0xFF00) >> 8);
                Byte number2 = (Byte)((s[i] & 0xFF));
                byteArray.Add(number2);
                byteArray.Add(number1);
            }
            return byteArray.ToArray();
        }

        /// <summary>
        /// Null input makes StringToArrayByte return null, and byteArray.Length then throws
        /// NullReferenceException.
        /// </summary>
        public static BitmapImage StringToImage(string bitmapString)
        {
            byte[] byteArray = StringToArrayByte(bitmapString);
            MemoryStream memoryStream = new MemoryStream(byteArray, 0, byteArray.Length);
            BitmapImage image = new BitmapImage();
            memoryStream.Write(byteArray, 0, byteArray.Length);
            // Write leaves Position at the end of the buffer, and without this rewind SetSource
            // would find nothing to read.
            memoryStream.Position = 0;
            image.SetSource(memoryStream);
            memoryStream.Close();

            return image;
        }

        /// <summary>
        /// Returns a stream rewound to 0 over the decoded bytes. The caller owns it and must
        /// dispose it.
        /// </summary>
        public static MemoryStream StringToMS(string bitmapString)
        {
            byte[] byteArray = StringToArrayByte(bitmapString);
            MemoryStream memoryStream = new MemoryStream(byteArray, 0, byteArray.Length);
            memoryStream.Write(byteArray, 0, byteArray.Length);
            memoryStream.Position = 0;
            return memoryStream;
        }

        /// <summary>
        /// Reads stream.Length bytes from the current Position, so the stream must support Length
        /// and should be at 0 to return all of its data. ReadBytes returns fewer bytes when fewer
        /// remain. The reader is never closed, so the stream stays open.
        /// </summary>
        public static byte[] MSToByteArray(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            return reader.ReadBytes((int)stream.Length);
        }

        public static MemoryStream ByteArraytoMS(byte[] bytes)
        {
            return new MemoryStream(bytes);
        }

        /// <summary>
        /// Splits a list of album names separated by U+FDD0 and maps each part to display text. A
        /// null album throws on Split. When returnRaw is true, every part is only trimmed.
        /// </summary>
        public static string[] CleanNames(string album, bool returnRaw = false)
        {
            char separator = (char)(0xfdd0);
            string[] albumArray = album.Split(separator);
            for (int i = 0; i < albumArray.Length; i++)
            {
                if (!returnRaw)
                {
                    // Parts that exactly match known identifiers in Constants after trimming are
                    // replaced by localized album names.
                    if (albumArray[i].Trim().Equals(Constants.CameraRollGuid))
                    {
                        albumArray[i] = AppResources.NwwpDLNAPicturesAlbumNameTextBlockText;
                    }
                    else if (albumArray[i].Trim().Equals(Constants.SavedPicturesGuid))
                    {
                        albumArray[i] = AppResources.NwwpDLNAPicturesSavedPicturesAlbumNameTextBlockText;
                    }
                    else if (albumArray[i].Trim().Equals(Constants.SamplePicturesGuid))
                    {
                        albumArray[i] = AppResources.NwwpDLNAPictures7AlbumNameTextBlockText;
                    }
                    else if (albumArray[i].Trim().Equals("{09316835-3188-481c-a359-0f8d2a937ac8}"))
                    {
                        albumArray[i] = AppResources.NwwpDLNAMediaInformationUnknownText;
                    }
                    else if (albumArray[i].Length > 0 && albumArray[i].Trim().Length > 0 && albumArray[i].Trim().IndexOf("\x00", 0, albumArray[i].Trim().Length - 1) > 0)
                    {
                        int index = albumArray[i].Trim().IndexOf("\x00", 0, albumArray[i].Trim().Length - 1);
                        albumArray[i] = albumArray[i].Substring(0, index);
                    }
                    else
                    {
                        albumArray[i] = albumArray[i].Trim();
                    }
                }
                else
                {
                    albumArray[i] = albumArray[i].Trim();
                }
            }
            return albumArray;
        }

        public static string GetStringKey(string music)
        {
            string lettersAsString = AppResources.NwwpDLNAalphabetText;
            string exceptions = "#,)-!@$%^&*+={}[]:;\"'<>./?\\";
            string iniChar = null;
            // Reads positions from the end of the lowercased alphabet resource. The last two chars
            // bound a range whose members go under the no-letter heading, the third from last is
            // that heading, and the fourth from last turns on article skipping. A resource shorter
            // than four chars makes these indexes throw.
            char ch = lettersAsString.ToLower()[lettersAsString.Length - 2];
            char ch2 = lettersAsString.ToLower()[lettersAsString.Length - 1];
            char chAlpha = lettersAsString.ToLower()[lettersAsString.Length - 4];
            char chNoLetter = lettersAsString.ToLower()[lettersAsString.Length - 3];
            // Null music throws here. Empty or all-space names get '◍' at once.
            music = music.Trim();
            if (string.IsNullOrEmpty(music))
            {
                iniChar = "◍";
                return iniChar;
            }

            char nameStr = music.ToLower()[0];
            // Skips leading '(' chars, so "((Abc)" becomes "Abc)" and nameStr becomes 'a'. A name
            // made only of '(' is left unchanged.
            for (int i = 0; i < music.Length; ++i)
            {
                if (music[i] != '(')
                {
                    if (i > 0)
                    {
                        music = music.Substring(i);
                        music = music.Trim();
                        nameStr = music.ToLower()[0];
                    }
                    break;
                }
            }

            // "A " or "The " is skipped only when the fourth-from-last resource char is 'z'. The
            // match is case-sensitive, so "the Band" keeps 't'.
            if (music.StartsWith("A ") && chAlpha == 'z')
            {
                nameStr = music.ToLower()[2];
            }
            else if (music.StartsWith("The ") && chAlpha == 'z')
            {
                nameStr = music.ToLower()[4];
            }
            // Folds the first char by culture before the alphabet lookup. Other cultures keep the
            // char as it is.
            if (CultureInfo.CurrentCulture.Name.Equals("ko-KR"))
            {
                // Precomposed Hangul syllables start at 0xAC00, and each initial consonant spans
                // 21 × 28 = 588 code points, so index is the syllable's initial-consonant slot.
                // For example, 0xAC00 gives 0 and 0xAC00 + 588 gives 1. Every char in this range
                // gives an index from 0 to 18, which falls within the 19-entry table.
                if (nameStr >= 0xac00 && nameStr < 0xd7a3)
                {
                    char[] consonants = { (char)0x3131, (char)0x3131, (char)0x3134, (char)0x3137, (char)0x3137, (char)0x3139, (char)0x3141, (char)0x3142, (char)0x3142, (char)0x3145, (char)0x3145, (char)0x3147, (char)0x3148, (char)0x3148, (char)0x314a, (char)0x314b, (char)0x314c, (char)0x314d, (char)0x314e };
                    int index = (nameStr - 0xac00) / (21 * 28);
                    if (index >= 0 && index < consonants.Length)
                    {
                        nameStr = consonants[index];
                    }
                    else
                    {
                        nameStr = (char)0x25CD;
                    }
                }
            }
            else if (CultureInfo.CurrentCulture.Name.Equals("ja-JP"))
            {
                // Hiragana and katakana are grouped by row onto the ten katakana headings in dics,
                // so 0x304B and 0x30AB both become 'カ'. Chars inside the outer range that match no
                // group, such as 0x3093, stay unchanged.
                if (nameStr > 0x3041 && nameStr < 0x30F2)
                {
                    char[] dics = { 'ア', 'カ', 'サ', 'タ', 'ナ', 'ハ', 'マ', 'ヤ', 'ラ', 'ワ' };
                    if ((nameStr >= 0x3041 && nameStr <= 0x304a) || (nameStr >= 0x30A1 && nameStr <= 0x30AA))
                    {
                        nameStr = dics[0];
                    }
                    else if ((nameStr >= 0x304b && nameStr <= 0x3054) || (nameStr >= 0x30AB && nameStr <= 0x30B4) || (nameStr == 0x30F5 || nameStr == 0x30F6))
                    {
                        nameStr = dics[1];
                    }
                    else if ((nameStr >= 0x3055 && nameStr <= 0x305e) || (nameStr >= 0x30B5 && nameStr <= 0x30BE))
                    {
                        nameStr = dics[2];
                    }
                    else if ((nameStr >= 0x305f && nameStr <= 0x3069) || (nameStr >= 0x30BF && nameStr <= 0x30C9))
                    {
                        nameStr = dics[3];
                    }
                    else if ((nameStr >= 0x306a && nameStr <= 0x306e) || (nameStr >= 0x30CA && nameStr <= 0x30CE))
                    {
                        nameStr = dics[4];
                    }
                    else if ((nameStr >= 0x306f && nameStr <= 0x307d) || (nameStr >= 0x30CF && nameStr <= 0x30DD))
                    {
                        nameStr = dics[5];
                    }
                    else if ((nameStr >= 0x307e && nameStr <= 0x3082) || (nameStr >= 0x30DE && nameStr <= 0x30E2))
                    {
                        nameStr = dics[6];
                    }
                    else if ((nameStr >= 0x3083 && nameStr <= 0x3088) || (nameStr >= 0x30E3 && nameStr <= 0x30E8))
                    {
                        nameStr = dics[7];
                    }
                    else if ((nameStr >= 0x3089 && nameStr <= 0x308d) || (nameStr >= 0x30E9 && nameStr <= 0x30ED))
                    {
                        nameStr = dics[8];
                    }
                    else if ((nameStr >= 0x308e && nameStr <= 0x3092) || (nameStr >= 0x30EE && nameStr <= 0x30F2))
                    {
                        nameStr = dics[9];
                    }
                }
            }
            else if (CultureInfo.CurrentCulture.Name.Equals("zh-CN"))
            {
                // WordUtil returns an index string for the whole name, and its lowercased first
                // char becomes the heading candidate.
                nameStr = WordUtil.GetWordIndex(music).ToLower()[0];
            }
            else if (CultureInfo.CurrentCulture.Name.Equals("zh-TW"))
            {
                // Switches the thread culture to zh-CN for the WordUtil call and then sets it back
                // to zh-TW, so WordUtil runs under zh-CN.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
                nameStr = WordUtil.GetWordIndex(music).ToLower()[0];
                Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-TW");
            }
            // Chars in the ch..ch2 range or in exceptions go under chNoLetter. Any other char
            // found in the alphabet, which is not lowercased here, becomes its own heading, and
            // anything else gets '◍'.
            if ((nameStr >= ch && nameStr <= ch2) || exceptions.IndexOf(nameStr) != -1)
            {
                iniChar = chNoLetter.ToString();
            }
            else if (lettersAsString.IndexOf(nameStr) >= 0)
            {
                iniChar = nameStr.ToString();
            }
            else
            {
                iniChar = "◍";
            }
            return iniChar;
        }

        /// <summary>
        /// Formats milliseconds as H:MM:SS when there is at least one hour and as MM:SS otherwise,
        /// with '-' in front of negative input. Fractions of a second are truncated: 3725000 gives
        /// "1:02:05", 65999 gives "01:05" and -65000 gives "-01:05".
        /// </summary>
        public static string MillisecondsToHoursMinutesSeconds(int inTime)
        {
            int nHours, nMinutes, nSeconds;
            string preString = "";
            int time = inTime;
            if (inTime < 0)
            {
                preString = "-";
                time = time * (-1);
            }
            nHours = time / (1000 * 60 * 60);
            nMinutes = (time % (1000 * 60 * 60)) / (1000 * 60);
            nSeconds = ((time % (1000 * 60 * 60)) % (1000 * 60)) / 1000;
            if (nHours != 0)
                return preString + nHours.ToString() + ":" + nMinutes.ToString("D2") + ":" + nSeconds.ToString("D2");
            return preString + nMinutes.ToString("D2") + ":" + nSeconds.ToString("D2");
        }
    }
}
