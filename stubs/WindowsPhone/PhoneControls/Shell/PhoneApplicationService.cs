// Stand-in for Microsoft.Phone.Shell.PhoneApplicationService: the app's life-cycle events, raised by the host or tests on the UI thread.
using System;
using System.Windows;

namespace Microsoft.Phone.Shell
{
    public sealed class LaunchingEventArgs : EventArgs
    {
    }

    public sealed class ActivatedEventArgs : EventArgs
    {
    }

    public sealed class DeactivatedEventArgs : EventArgs
    {
    }

    public sealed class ClosingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        private static readonly PhoneApplicationService current = new PhoneApplicationService();

        /// <summary>The one service (App.xaml declared it in Windows Phone).</summary>
        public static PhoneApplicationService Current
        {
            get { return current; }
        }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        private void Raise<T>(Func<EventHandler<T>> handler, T args) where T : EventArgs
        {
            Deployment.Current.Dispatcher.Invoke(delegate
            {
                EventHandler<T> h = handler();
                if (h != null)
                {
                    h(this, args);
                }
            });
        }

        /// <summary>Host/tests: the phone starts the app.</summary>
        public void RaiseLaunching()
        {
            Raise(delegate { return Launching; }, new LaunchingEventArgs());
        }

        /// <summary>Host/tests: the user returns to the app (the instance was kept).</summary>
        public void RaiseActivated()
        {
            Raise(delegate { return Activated; }, new ActivatedEventArgs());
        }

        /// <summary>Host/tests: the user leaves the app without closing it.</summary>
        public void RaiseDeactivated()
        {
            Raise(delegate { return Deactivated; }, new DeactivatedEventArgs());
        }

        /// <summary>Host/tests: the app closes.</summary>
        public void RaiseClosing()
        {
            Raise(delegate { return Closing; }, new ClosingEventArgs());
        }
    }
}
