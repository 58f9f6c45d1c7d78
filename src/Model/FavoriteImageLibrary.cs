/*
 * Picture library of favorites: it passes album id 0 to the base and loads its ids from the
 * bridge's favorites list, leaving MediaIds unchanged when the COM call fails.
 */
using System.Runtime.InteropServices;
using DlnaApplication.Utils;

namespace DlnaApplication.Model
{
    public class FavoriteImageLibrary : ImageLibrary
    {
        public FavoriteImageLibrary(LoadMediaSchema schema = null) : 
            base(0, schema) // no album id for favorites
        {
        }

        override public void LoadMediaIds()
        {
            try
            {
                MediaSharing.MediaComBridge.mediaShareInterface.GetZPhotoFavoriteIds(out this.mediaIdString);
                this.MediaIds = Utils.MediaComConverters.StringToArrayUInt32(this.mediaIdString);
            }
            catch (COMException e)
            {
                DebugUtils.printExceptionToTrace("Unable to load favorites", e);
            }
        }
    }
}
