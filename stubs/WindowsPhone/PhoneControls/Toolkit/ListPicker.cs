// Stand-in for the Windows Phone Toolkit's ListPicker: a selector that always has an item selected when it has items; Open() marks it expanded until an item is chosen.
using System;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// Unlike the toolkit's enum, this stub has no Full mode.
    /// </summary>
    public enum ListPickerMode
    {
        Normal,
        Expanded
    }

    public class ListPicker : Selector
    {
        public ListPickerMode ListPickerMode { get; private set; }

        public bool Open()
        {
            ListPickerMode = ListPickerMode.Expanded;
            return true;
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedIndex == -1 && Items.Count > 0)
            {
                SelectedIndex = 0;
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            ListPickerMode = ListPickerMode.Normal;
            base.OnSelectionChanged(e);
        }
    }
}
