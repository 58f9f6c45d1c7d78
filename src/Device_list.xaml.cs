using System.Windows;
using System.Windows.Input;
using DlnaApplication.Model;
using DlnaApplication.ViewModel.Classes;

namespace DlnaApplication
{
    /// <summary>
    /// Lists the renderers found on the Wi-Fi network (App.svm.DeviceNameList).
    /// A tap connects to a renderer, a tap on the connected one disconnects it.
    /// </summary>
    public partial class Device_list : DlnaPhoneApplicationPage
    {
        // Name of the renderer the user last asked to connect to (status bar texts).
        private static string devName = null;

        private DMR dmr;

        public Device_list()
        {
            InitializeComponent();

            this.dmr = DMR.Instance();

            if ((Application.Current as App).svm == null)
            {
                (Application.Current as App).svm = new SettingsViewModel(this);
            }

            this.DataContext = (Application.Current as App).svm;
        }

        /// <summary>
        /// Name of the renderer being connected to from this page, or null.
        /// </summary>
        public static string getDevName()
        {
            return devName;
        }

        private bool IsConnectedDevice(DMRInformation device)
        {
            return dmr.ConnectionState == DMRConnection.StateType.connected &&
                dmr.ConnectedDevice != null &&
                dmr.ConnectedDevice.DeviceUDN == device.DeviceUDN;
        }

        private void Device_Tap(object sender, GestureEventArgs e)
        {
            DMRInformation device = ((FrameworkElement)sender).DataContext as DMRInformation;
            if (device == null)
            {
                return;
            }

            // Ignore taps while a connection is being made or dropped
            if (dmr.ConnectionState == DMRConnection.StateType.connecting ||
                dmr.ConnectionState == DMRConnection.StateType.disconnecting)
            {
                return;
            }

            if (IsConnectedDevice(device))
            {
                dmr.Disconnect();
            }
            else
            {
                devName = device.Name;
                dmr.Connect(device);
            }
        }

        private void Disconnect_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement item = sender as FrameworkElement;
            DMRInformation device = (item != null) ? item.DataContext as DMRInformation : null;

            if (dmr.ConnectionState == DMRConnection.StateType.connected &&
                (device == null || IsConnectedDevice(device)))
            {
                dmr.Disconnect();
            }
        }
    }
}
