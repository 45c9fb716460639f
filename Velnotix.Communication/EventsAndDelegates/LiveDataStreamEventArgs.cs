/*
 * Event arguments for live data, wrapping a MessageUpdate that holds raw bytes, a status code and
 * a readable message.
 */
using Velnotix.Communication.SerialCommunication;
using System;

namespace Velnotix.Communication.EventsAndDelegates
{
    public class LiveDataStreamEventArgs : EventArgs
    {
        public LiveDataStreamEventArgs(MessageUpdate P_udtLiveMessage)
        {
            LiveMessageUpdate = P_udtLiveMessage;
        }

        public MessageUpdate LiveMessageUpdate { get; private set; }
    }

    public class MessageUpdate
    {
        /// <summary>
        /// The live read thread puts the whole line-terminated chunk it read here; no-data updates
        /// leave it null.
        /// </summary>
        public byte[] RawLowerData{get;set;}
        public byte SingleRawLowerData { get; set; }
        public DeviceDataStreamingStatus EnumDataStreamingStatus { get; set; }
        public string StatusMessage { get; set; }
    }
}
