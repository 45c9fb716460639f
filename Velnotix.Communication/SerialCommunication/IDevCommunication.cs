/*
 * Transport contract behind a device: port open and close, one command exchange, and a background
 * reader that fills IncomingDataStream and raises OnLiveDataProcessed.
 */
using Velnotix.Communication.EventsAndDelegates;
using Velnotix.Communication.Interfaces;
using System.Collections.Generic;

namespace Velnotix.Communication.SerialCommunication
{
    public interface IDevCommunication
    {
        bool OpenPort();

        void ClosePort();

        event LiveDataStreamingEventHandler OnLiveDataProcessed;
        /// <summary>
        /// The reader thread appends to this list and the device drains it, so both sides lock the
        /// list itself.
        /// </summary>
        List<byte> IncomingDataStream { get; set; }

        ITransferMessage WriteThenReadData(ITransferMessage messageTransfer);

        void StartAsyncReadThread();

        void StopAsyncLiveThread();
        void Dispose();
    }
}
