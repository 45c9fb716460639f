/*
 * Status codes attached to each live-data update to say whether bytes are arriving.
 */
namespace Velnotix.Communication.SerialCommunication
{
    public enum DeviceDataStreamingStatus
    {
        NO_DATA_ARRIVING=0,
        DATA_ARRIVING=1,
        START_EXPORTING_TO_EXCEL=2
    }
}
