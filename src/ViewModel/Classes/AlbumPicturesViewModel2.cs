/*
 * Drives a page that browses nested photo albums by loading the current album's sub-albums and
 * pictures into two libraries and exposing a split library for binding. That split library starts
 * with the sub-albums, and the pictures are appended to it later. Opening a sub-album pushes its
 * name and media id onto two parallel stacks, and GoBack pops them to rebuild the parent. Each
 * LoadData call replaces all three libraries, and their completion events decide when pictures are
 * appended and when the shared-item highlight is refreshed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using DlnaApplication.Model;
using DlnaApplication.Utils;

namespace DlnaApplication.ViewModel.Classes{
	public class AlbumPicturesViewModel2 : PicturesListsViewModel, IDisposable
	{
		private String pageTitle = "";
		private XnaAlbumItem album;
		private XnaAlbumLibrary subAlbumLibrary = null;
        private XnaImageLibrary albumImageLibrary = null;
		private XnaSplittedLibrary albumPageLibrary = null;
		private Boolean loadStarted = false;
		/// <summary>
		/// Kept in step with albumMediaId: both are pushed and popped together, the top is the
		/// album shown, and a count above one means a sub-album is open.
		/// </summary>
		private Stack<String> albumTitle;
		private Stack<uint> albumMediaId; 
		private bool loaded = false;
		/// <summary>
		/// Toggled by load events: the first loadAlbums or loadPictures event sets it, and the next
		/// one appends the pictures and clears it.
		/// </summary>
		bool doAppendPicturesNext = false;

		public XnaSplittedLibrary AlbumListbox
		{
			get { return albumPageLibrary; }
			// The assigned value is not stored; the setter only raises the change notification for
			// the field that LoadData has already replaced.
			set
			{
				if (HasPropertyChanged())
				{
					// Notifications raised from background-thread callbacks are queued onto the UI
					// dispatcher; on the UI thread they are raised at once.
					if (IsDispatcherThread())
					{
						SendPropertyChangedEvent("AlbumListbox");
					}
					else
					{
						Deployment.Current.Dispatcher.BeginInvoke(() => { SendPropertyChangedEvent("AlbumListbox"); });
					}
				}
			}
		}
		
		public String PageTitle
		{
			get { return pageTitle; }
			set
			{
				pageTitle = value;
				if (HasPropertyChanged())
				{
					if (IsDispatcherThread())
					{
						SendPropertyChangedEvent("PageTitle");
					}
					else
					{
						Deployment.Current.Dispatcher.BeginInvoke(() => { SendPropertyChangedEvent("PageTitle"); });
					}
				}
			}
		}
		private AlbumPictures AlbumPicturesPage{ get{ return (AlbumPictures)ParentPage;}}

		public AlbumPicturesViewModel2(Page parent)
			: base(parent)		{
				albumTitle = new Stack<String>();
				albumMediaId = new Stack<uint>();
		}
        
		public override void CleanReferences()
		{
			base.CleanReferences();			
		}

		public override void ViewOnNavigatedFrom(NavigationEventArgs e)
		{
			DeHighlightCurrentSharedItem();
			// Clearing loaded makes the next OnPageLoaded reload the data; loadStarted stays true,
			// so the root album is not pushed again.
			if (e.NavigationMode == NavigationMode.Back)
			{
				loaded = false;
			}
			base.ViewOnNavigatedFrom(e);
		}

		public override void ViewLoaded()
		{
			GetDMRState();
		}

		public bool IsSubAlbum()
		{
			return (albumTitle.Count > 1);
		}

		/// <summary>
		/// Returns true after moving up one level itself, and false at the root album (one title on
		/// the stack), where nothing is popped or reloaded.
		/// </summary>
		internal bool GoBack()
		{
			if (subAlbumLibrary != null) subAlbumLibrary.stopBackgroundWorks();
			if (albumImageLibrary != null) albumImageLibrary.stopBackgroundWorks();
			GarbageCollectorPlease();
			Boolean retVal = false;
			if (albumTitle.Count > 1)
			{
				// Example: with ids [root, A, B] on the stack, the album becomes B's parent, B's
				// id is popped, and A's id, now on top, is assigned.
				album = new XnaAlbumItem(album.Album.Parent);
				albumMediaId.Pop();
				album.MediaId = albumMediaId.Peek();
				albumTitle.Pop();
				LoadData();
				retVal = true;
			}
			return retVal;
		}

		internal void OnPageLoaded()
		{
			// Only the first load takes the root album, which is item 0 of the app's album list.
			if (!loadStarted){
				album = ((XnaMediaLibrary)Utils.AppUtils.GetAppMedia2Album())[0] as XnaAlbumItem;
				albumTitle.Push(album.AlbumName);
				albumMediaId.Push(album.MediaId);
			}
			if (!loaded){
				LoadData();
				loaded = true;
			}
			GetDMRState();
		}

		internal void LoadData()
		{
			loadStarted = true;
            // Titles are lower-cased in the current culture except under de-DE, where they are
            // left as they are.
            if (System.Globalization.CultureInfo.CurrentCulture.Name.Equals("de-DE")){
				PageTitle = albumTitle.Peek();
			}else{
				PageTitle = albumTitle.Peek().ToLower(CultureInfo.CurrentCulture);
			}
			subAlbumLibrary = new XnaAlbumLibrary(album.MediaId, album.Album);
			subAlbumLibrary.InitializeLibraryCollection();

            albumImageLibrary = new XnaImageLibrary(album.MediaId, album.Album.Pictures, MediaLibraryBase.LibType.AlbumPictures);
            albumImageLibrary.InitializeLibraryCollection();
            albumImageLibrary.OnLoadState += albumImageLibrary_OnLoadState;
            
			albumPageLibrary = new XnaSplittedLibrary();
            albumPageLibrary.InitializeLibrary(subAlbumLibrary, 2);
			albumPageLibrary.OnLoaded += new EventHandler(albumPageLibrary_OnLoaded);
			AlbumListbox = albumPageLibrary;
		}

        /// <summary>
        /// Routes the image library's load state into the same handler, so sub-album and picture
        /// completions are counted together.
        /// </summary>
        void albumImageLibrary_OnLoadState(object sender, EventArgs e)
        {
            albumPageLibrary_OnLoaded(sender, e);
        }
		
		void albumPageLibrary_OnLoaded(object sender, EventArgs e)
		{
			RunWorkerCompletedEventArgs ee = e as RunWorkerCompletedEventArgs;
			XnaBwWorkArg wArg = ee.Result as XnaBwWorkArg;
			if (wArg.type == XnaBackgroundWorker.XnaBwWorkType.loadAlbums || wArg.type == XnaBackgroundWorker.XnaBwWorkType.loadPictures)
			{
				// Whichever of the two load events arrives first only sets the flag; the second
				// appends the pictures, resets the flag, and starts loading sub-album pictures
				// from index 0.
				if (!doAppendPicturesNext || albumPageLibrary == null)
				{
					doAppendPicturesNext = true;										
					return;
				}
				albumPageLibrary.Append(albumImageLibrary, 4);
                doAppendPicturesNext = false;
				subAlbumLibrary.LoadVisibleAlbumPictures(0);
			}else if(wArg.type == XnaBackgroundWorker.XnaBwWorkType.matchPictureId){
				GetDMRState();
			}
		}

		internal void AlbumSelected(XnaAlbumItem album)
		{
			if (subAlbumLibrary.isMediaReadyToUse)
			{
				albumTitle.Push(album.AlbumName);
				albumMediaId.Push(album.MediaId);
				GarbageCollectorPlease();
				this.album = album;
				LoadData();
			}
		}

		internal virtual void ImageSelected(XnaImageItem image)
		{
            if (albumImageLibrary != null && albumImageLibrary.isMediaReadyToUse)
			{
				// Tapping the picture that is already being shared opens the now-playing view;
				// otherwise the app's playing library is rebuilt from this album with the tapped
				// image as current.
				if (mydmr.SharingStatus.Sharing && mydmr.SharingStatus.LastSuccessfullyShared != null && mydmr.SharingStatus.LastSuccessfullyShared.MediaId == image.MediaId)
				{
					LaunchNowPlaying();
				}
				else
				{
					XnaImageLibrary playingLibrary = (XnaImageLibrary)AppUtils.GetAppMedia2Data();
					playingLibrary.Clear();
					playingLibrary.LibraryType = MediaLibraryBase.LibType.AlbumPictures;
					foreach (XnaImageItem item in albumImageLibrary)
					{
						// Pictures with zero width or height are left out of the playing list.
						if (item.picture.Width != 0 && item.picture.Height != 0)
						{
							playingLibrary.Add(item);
						}
					}
					playingLibrary.CurrentMedia = image.MediaId;
				}
				mydmr.SharingStatus.LastNowPlayingLibrary = albumImageLibrary;
				TransitionToPlaylistOrShowNotConnected2(typeof(XnaImageLibrary), false);
			}
		}

		/// <summary>
		/// Only drops the references so the libraries can be collected; they are not disposed here.
		/// </summary>
		private void GarbageCollectorPlease()
		{
			subAlbumLibrary = null;
			albumImageLibrary = null;
			albumPageLibrary = null;
		}

		protected override MediaLibraryBase ActiveMediaLibrary()
		{
            return albumImageLibrary;
		}

		protected override MediaLibraryBase MediaLibrary(MediaLibraryBase.LibType type)
		{
			if (type == MediaLibraryBase.LibType.AlbumPictures)
			{
                return albumImageLibrary;
			}
			return null;
		}

		protected override MediaLibraryBase.LibType ActiveMediaLibraryType()
		{
			return MediaLibraryBase.LibType.AlbumPictures;
		}

		private void GetDMRState()
		{
			MediaItemBase item = GetLastSharedItem(mydmr.SharingStatus.LastSuccessfullyShared);
			// The border shows only while the renderer is connected and sharing; in any other
			// state an existing item's border is cleared.
			if (mydmr.ConnectionState == DMRConnection.StateType.connected && mydmr.SharingStatus.Sharing && mydmr.SharingStatus.LastSuccessfullyShared != null && item != null)
			{
				item.IsBorderVisible = true;
			}else if (item != null){
				item.IsBorderVisible = false;
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing) {
				if (subAlbumLibrary != null) subAlbumLibrary.Dispose();
                if (albumImageLibrary != null) albumImageLibrary.Dispose();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		internal void LoadVisibleAlbumPictures(int p)
		{
			subAlbumLibrary.LoadVisibleAlbumPictures(p);
		}
	}
}
