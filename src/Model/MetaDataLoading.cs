/*
 * Enumerates three choices for when metadata is loaded: up front, in the background, or as the
 * media itself loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using DlnaApplication.Utils;
using Microsoft.Phone.Shell;
using MediaSharing;
using System.Xml.Serialization;

namespace DlnaApplication.Model
{
    public enum MetaDataLoading
    {
        /// <summary>
        /// upFront is pinned to 0, so inBackground and asMediaLoads take 1 and 2, and a
        /// default-initialized value of this type is upFront.
        /// </summary>
        upFront = 0,
        inBackground,
        asMediaLoads
    }
}
