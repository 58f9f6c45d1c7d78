// Stand-in for Microsoft.Phone.Shell's application bar (IApplicationBar, ApplicationBar, its buttons and menu items): value holders; RaiseClick() is the user's tap.
using System;
using System.Collections;
using System.Windows.Markup;

namespace Microsoft.Phone.Shell
{
    public enum ApplicationBarMode
    {
        Default,
        Minimized
    }

    public interface IApplicationBar
    {
        IList Buttons { get; }

        IList MenuItems { get; }

        bool IsVisible { get; set; }

        bool IsMenuEnabled { get; set; }
    }

    public class ApplicationBarStateChangedEventArgs : EventArgs
    {
        public bool IsMenuVisible { get; set; }
    }

    /// <summary>The bar of a page. XAML children are its Buttons; menu items come through ApplicationBar.MenuItems.</summary>
    [ContentProperty("Buttons")]
    public sealed class ApplicationBar : IApplicationBar
    {
        private readonly ArrayList buttons = new ArrayList();
        private readonly ArrayList menuItems = new ArrayList();

        public ApplicationBar()
        {
            IsVisible = true;
            IsMenuEnabled = true;
            Opacity = 1.0;
        }

        public IList Buttons
        {
            get { return buttons; }
        }

        public IList MenuItems
        {
            get { return menuItems; }
        }

        public bool IsVisible { get; set; }

        public bool IsMenuEnabled { get; set; }

        public double Opacity { get; set; }

        public ApplicationBarMode Mode { get; set; }

        public event EventHandler<ApplicationBarStateChangedEventArgs> StateChanged;
    }

    /// <summary>A menu item; RaiseClick() (host/tests) raises Click when the item is enabled.</summary>
    public class ApplicationBarMenuItem
    {
        public ApplicationBarMenuItem()
        {
            IsEnabled = true;
        }

        public string Text { get; set; }

        public bool IsEnabled { get; set; }

        public event EventHandler Click;

        public void RaiseClick()
        {
            EventHandler handler = Click;
            if (IsEnabled && handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }
}
