/*
 * Holds one renderer device's display state for a selection list: its name, device identifier,
 * volume-support flag, and a connection label and brush that start in the tap-to-connect state.
 * Only Connection and ConnectionColor raise PropertyChanged, so bound views refresh for those two
 * alone. The public string and brush fields hold localized labels and colours that can be assigned
 * to them, and flagForRemove marks an item for removal.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using DlnaApplication.L10n;

namespace DlnaApplication.Model
{
    public class DMRInformation : INotifyPropertyChanged
    {
        /// <summary>
        /// Looked up in the current application's resources each time an instance is built, so
        /// Application.Current must exist when any item is constructed.
        /// </summary>
        public SolidColorBrush connectedColor = (SolidColorBrush)Application.Current.Resources["PhoneAccentBrush"];
        /// <summary>
        /// Fully opaque (alpha 255) brush used as the starting connection colour.
        /// </summary>
        public SolidColorBrush tapColor = new SolidColorBrush(Color.FromArgb(255, 170, 170, 193));

        /// <summary>
        /// Localized labels read from the resource class for every instance, so each item holds its
        /// own references to them.
        /// </summary>
        public string connectedString = AppResources.NwwpDLNADeviceSelectionScreenConnectedListItem2Text;
        public string connectingString = AppResources.NwwpDLNADeviceSelectionScreenConnectingListItem2Text;
        public string disconnectingString = AppResources.NwwpDLNADeviceSelectionScreenDisconnectedListItemText;
        public string disconnectedString = AppResources.NwwpDLNADeviceSelectionScreenDisconnectedListItemText;
        public string tapString = AppResources.NwwpDLNADeviceSelectionScreenTapToConnectListItem2Text;
        public string stillConnectingString = AppResources.NwwpDLNADeviceSelectionScreenStillConnectingListItem2Text;
        public string problemConnectingString = AppResources.NwwpDLNADeviceSelectionScreenTryAgainListItem2Text;

        /// <summary>
        /// Require this class to implement {@link INotifyPropertyChanged}
        /// in order to automatically refresh the UI associated with
        /// this object when its properties change
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Flag to notify that the item was not found during a
        /// subsequent search.  This object should be removed.
        /// </summary>
        public bool flagForRemove;

        /// <summary>
        /// Backing fields. Only changes to connection and connColor are announced to listeners.
        /// </summary>
        private string name;
        private String deviceUDN;
        private String connection;
        private bool volumeSupport;
        private SolidColorBrush connColor;

        /// <summary>
        /// Field initializers run before this body, so tapString and tapColor are already loaded
        /// here. Assigning the fields directly means no PropertyChanged fires during construction.
        /// </summary>
        public DMRInformation(string name, String deviceUDN)
        {
            this.name = name;
            this.deviceUDN = deviceUDN;
            this.connection = this.tapString;
            this.connColor = this.tapColor;
        }

        /// <summary>
        /// Setting Name raises no change notification, so a bound view keeps the old name until it
        /// rebinds. The same holds for DeviceUDN and VolumeSupport.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public String DeviceUDN
        {
            get
            {
                return deviceUDN;
            }
            set
            {
                deviceUDN = value;
            }
        }

        public String Connection
        {
            get
            {
                return this.connection;
            }
            set
            {
                // Stores the value before notifying, so handlers that read Connection see the new
                // value.
                this.connection = value;
                NotifyPropertyChanged("Connection");
            }
        }

        public bool VolumeSupport
        {
            get
            {
                return this.volumeSupport;
            }
            set
            {
                volumeSupport = value;
            }
        }

        public SolidColorBrush ConnectionColor
        {
            get
            {
                return this.connColor;
            }
            set
            {
                this.connColor = value;
                NotifyPropertyChanged("ConnectionColor");
            }
        }

        /// <summary>
        /// Raises PropertyChanged with the given name and does nothing when no handler is attached.
        /// The names passed must match the property names exactly or bindings will not update.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
