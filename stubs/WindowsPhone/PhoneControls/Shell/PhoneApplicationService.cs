// Stand-in for Microsoft.Phone.Shell.PhoneApplicationService: the app's life-cycle events, raised by the host or tests on the UI thread.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Microsoft.Phone.Shell
{
    public sealed class LaunchingEventArgs : EventArgs
    {
    }

    public sealed class ActivatedEventArgs : EventArgs
    {
        public ActivatedEventArgs(bool isApplicationInstancePreserved)
        {
            IsApplicationInstancePreserved = isApplicationInstancePreserved;
        }

        public bool IsApplicationInstancePreserved { get; private set; }
    }

    public sealed class DeactivatedEventArgs : EventArgs
    {
    }

    public sealed class ClosingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        private static readonly object sync = new object();
        private static PhoneApplicationService current;
        private readonly Dictionary<string, object> state = new Dictionary<string, object>();

        /// <summary>The one service; created on first use (App.xaml declared it in Windows Phone).</summary>
        public static PhoneApplicationService Current
        {
            get
            {
                lock (sync)
                {
                    if (current == null)
                    {
                        current = new PhoneApplicationService();
                    }
                    return current;
                }
            }
        }

        public IDictionary<string, object> State
        {
            get { return state; }
        }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        /// <summary>Host/tests: the phone starts the app.</summary>
        public void RaiseLaunching()
        {
            Deployment.Current.Dispatcher.Invoke(delegate
            {
                EventHandler<LaunchingEventArgs> handler = Launching;
                if (handler != null)
                {
                    handler(this, new LaunchingEventArgs());
                }
            });
        }

        /// <summary>Host/tests: the user returns to the app (the instance was kept).</summary>
        public void RaiseActivated()
        {
            Deployment.Current.Dispatcher.Invoke(delegate
            {
                EventHandler<ActivatedEventArgs> handler = Activated;
                if (handler != null)
                {
                    handler(this, new ActivatedEventArgs(true));
                }
            });
        }

        /// <summary>Host/tests: the user leaves the app without closing it.</summary>
        public void RaiseDeactivated()
        {
            Deployment.Current.Dispatcher.Invoke(delegate
            {
                EventHandler<DeactivatedEventArgs> handler = Deactivated;
                if (handler != null)
                {
                    handler(this, new DeactivatedEventArgs());
                }
            });
        }

        /// <summary>Host/tests: the app closes.</summary>
        public void RaiseClosing()
        {
            Deployment.Current.Dispatcher.Invoke(delegate
            {
                EventHandler<ClosingEventArgs> handler = Closing;
                if (handler != null)
                {
                    handler(this, new ClosingEventArgs());
                }
            });
        }
    }
}
