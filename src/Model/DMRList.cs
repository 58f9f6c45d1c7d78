using System.Collections.ObjectModel;

namespace DlnaApplication.Model
{
    /// <summary>
    /// Represents a Observable Collection of all DMR in the network
    /// </summary>
    public class DMRList : ObservableCollection<DMRInformation>
    {
        /// <summary>
        /// Empty Constructor
        /// </summary>
        public DMRList()
            : base()
        {
        }

        /// <summary>
        /// Adds an Item to the list if an device with the same UDN and Name isn't already inside the list
        /// </summary>
        /// <param name="info">information about the dmr to add</param>
        public void AddItem(DMRInformation info)
        {
            if(info != null)
            {
                for(int i = 0; i < Count; i++)
                {
                    if(Items[i].DeviceUDN.Equals(info.DeviceUDN) && Items[i].Name.Equals(info.Name))
                    {
                        return;
                    }
                }
                this.Add(info);
            }
        }

        /// <summary>
        /// Sets all DMR to Disconnected
        /// </summary>
        public void SetAllToDisconnected()
        {
            for (int i = 0; i < Count; i++)
            {
                this.Items[i].Connection = this.Items[i].tapString;
#if WINDOWS_PHONE
                this.Items[i].ConnectionColor = this.Items[i].tapColor;
#endif
            }
        }
    }
}
