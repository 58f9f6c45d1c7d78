using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace DlnaApplication.Model
{
    /// <summary>
    /// This is the class which represents the individual media server requests 
    /// The server requests will be ID'd by the MAC address (BSSID) of the server and SSID of the network.  
    /// </summary>
    [DataContract]
    public class ServerItem : INotifyPropertyChanged
    {
        /// <summary>
        /// This is the event which gets hooked up to by the UI thread to track chanages
        /// to member data.  If we get a call back gtet the information and re-display it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// The SSID associated with the access point.
        /// </summary>
        protected string ssid;
        
        /// <summary>
        /// The BSSID/MAC associated with the media server
        /// </summary>
        protected string bssid;
        
        /// <summary>
        /// Used to track the associated wifi connection
        /// </summary>
        protected int networkID;
        
        /// <summary>
        /// Flag to track whether the sever is allowed to access this phone
        /// </summary>
        protected bool allowed;

        /// <summary>
        /// Server define name of the device typically the friendly name
        /// </summary>
        protected string allowedText;

        /// <summary>
        /// Returns the SSID of the access point
        /// </summary>
        [DataMember]
        public string Ssid {
            // Only Allowed raises PropertyChanged. Changes to Ssid, Bssid and NetworkID reach the
            // UI only when it rereads them.
            get { return ssid; }
            set { ssid = value; } 
        }
    
        /// <summary>
        /// Returns the BSSID/MAC of the media server
        /// </summary>
        [DataMember]
        public string Bssid {
            get { return bssid; }
            set { bssid = value; }
        }
    
        /// <summary>
        /// Returns the Network ID set on the phone.
        /// </summary>
        [DataMember]
        public int NetworkID {
            get { return networkID; }
            set { networkID = value; }
        }
    
        /// <summary>
        /// Flag to denote whether this media server was allowed access to this phone.
        /// </summary>
        [DataMember]
        public bool Allowed {
            get { return allowed; }
            set
            {
                allowed = value;
                // With no subscribers the event is null, and raising it unchecked would throw
                // NullReferenceException. This includes the call from the constructor, before any
                // handler can attach.
                if (PropertyChanged != null)
                {
                    // This string must match the property name exactly, or bound UI elements will
                    // not refresh.
                    PropertyChanged(this, new PropertyChangedEventArgs("Allowed"));
                }
            }
        }
    
        /// <summary>
        /// Returns the text to display on the UI.  This is based on the friendly name.
        /// </summary>
        [DataMember]
        public string AllowedText {
            get {
                return allowedText;
            }
            set {
                // No change notification is raised here, so UI already bound to AllowedText keeps
                // showing the old value.
                allowedText = value;
            }
        }

        /// <summary>
        /// Constructor which takes all of the required information to initialize the item.
        /// </summary>
        /// <param name="Ssid"></param>
        /// <param name="Bssid"></param>
        /// <param name="NetworkID"></param>
        /// <param name="Allowed"></param>
        public ServerItem(String Ssid, String Bssid, int NetworkID, bool Allowed) {
            ssid = Ssid;
            bssid = Bssid;
            networkID = NetworkID;
            // This goes through the property setter, unlike the other three fields, so the Allowed
            // change-notification path also runs at construction.
            this.Allowed = Allowed;
        }
    }
}
