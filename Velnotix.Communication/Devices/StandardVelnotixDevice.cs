using Velnotix.Communication.EventsAndDelegates;
using Velnotix.Communication.Interfaces;
using Velnotix.Communication.SerialCommunication;
using Velnotix.Logging;
using System;
using System.Text;

namespace Velnotix.Communication.Devices
{
    /// <summary>
    /// Device front end over an IDevCommunication; it forwards only the status text of lower
    /// events.
    /// </summary>
    public class StandardVelnotixDevice : IDevice
    {
        private readonly IDevCommunication _iCommunication;

        public event LiveDataStreamingEventHandler OnLiveDataProcessed;
        public event CancellationToken OnCancellation;

        public StandardVelnotixDevice(IDevCommunication serialCommunication)
        {
            this._iCommunication = serialCommunication;
        }

        public bool OpenConnection()
        {
            return this._iCommunication.OpenPort();
        }

        public void CloseConnection()
        {
            this._iCommunication.ClosePort();
        }

        public void StartListeningLiveTrace()
        {
            // Sends the start command once without waiting for a reply; this opens the port if it
            // is closed.
            this._iCommunication.WriteThenReadData(new MessageTransfer() { MessageToWrite = "<\r", WriteAndWaitForReply = false, WriteAndReadInterval = 150,Retries =1 });

            // The handler is attached once, however often this is called, and before the read
            // thread starts, so its first events reach it.
            this._iCommunication.OnLiveDataProcessed -= OnLowerLiveDataProcessed;
            this._iCommunication.OnLiveDataProcessed += OnLowerLiveDataProcessed;
            this._iCommunication.StartAsyncReadThread();
        }

        public void StopListeningLiveTrace()
        {
            this._iCommunication.StopAsyncLiveThread();
            // Stopping twice is harmless: removing a handler that is not attached does nothing.
            this._iCommunication.OnLiveDataProcessed -= OnLowerLiveDataProcessed;
        }
        public string GetStreamData()
        {
            try
            {
                // The list is shared with the read thread, which adds to it under the same lock, so
                // no byte arrives between the copy and Clear.
                var incomingBytes = this._iCommunication.IncomingDataStream;

                ASCIIEncoding ascii = new ASCIIEncoding();
                lock (incomingBytes)
                {
                    // ASCII decoding turns bytes above 127 into '?'.
                    var textString = ascii.GetString(incomingBytes.ToArray());
                    incomingBytes.Clear();
                    return textString;
                }
            }
            catch (Exception EX)
            {
                Logging.Logging.AddEvent(LogEvent.TYPE.FAILUER, EX.Message, "GetStreamData","","");
                return null;
            }
        }

        public void Dispose()
        {
            this._iCommunication.Dispose();
        }
        /// <summary>
        /// Passes on only StatusMessage; raw bytes and the streaming status are dropped.
        /// </summary>
        private void OnLowerLiveDataProcessed(object P_udtSender, LiveDataStreamEventArgs P_udtE)
        {
            // Already off the read thread, so every listener is called here in turn.
            this.OnLiveDataProcessed?.Invoke(this, new LiveDataStreamEventArgs(new MessageUpdate(){
                StatusMessage = P_udtE.LiveMessageUpdate.StatusMessage
            }));
        }
    }
}
