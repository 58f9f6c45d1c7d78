/*
 * Backs SlideShowEditableContents. It loads the slideshow's mixed media library from a
 * SlideShowDatabase and binds it directly as the list box's ItemsSource. Reorder and delete
 * requests are forwarded for the parent's current SlideShowId. The parent passed in must be a
 * SlideShowEditableContents, or ParentControl's cast throws. Dispose releases the last loaded
 * library and the database.
 */
using System;
using System.Windows.Controls;
using DlnaApplication.Model;
using DlnaApplication.View.Controls.Slideshow;

namespace DlnaApplication.ViewModel.Classes
{
    public class SlideShowEditableContentsViewModel: IDisposable
    {
        private readonly SlideShowDatabase _model;
        private MediaShareMediaLibrary _library;
        private Control _parent;

        public SlideShowEditableContentsViewModel(Control parent)
        {
            _parent = parent;
            _model = new SlideShowDatabase();
        }

        private SlideShowEditableContents ParentControl { get { return (SlideShowEditableContents)_parent; } }

        public void RefreshLibrary(uint id)
        {
            // Each call replaces _library and rebinds the list box, so the view shows whatever the
            // database holds for this id.
            _library = _model.GetMixedMediaLibraryForSlideShow(id);
            ParentControl.SlideShowThumbnailListBox.ItemsSource = _library; 
        }

        public void Reorder(uint currentItem, uint movetoItem)
        {
            // Both arguments are ordinals within the slideshow, not media ids.
            _model.ReorderSlideShow(ParentControl.SlideShowId,currentItem,movetoItem);
        }

        public void DeleteItem(uint currentItem)
        {
            _model.DeleteItemFromSlideShow(ParentControl.SlideShowId, currentItem);
        }
    
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(_library!= null)
                    _library.Dispose();
                if (_model != null)
                    _model.Dispose();
            }
        }
    }
}
