/*
 * Declares the callback signature for DMR events with their property-change details.
 */
using System.ComponentModel;

namespace DlnaApplication.Model
{
    public delegate void DMREventHandler(DMREvent dmrEvent, PropertyChangedEventArgs args);
}
