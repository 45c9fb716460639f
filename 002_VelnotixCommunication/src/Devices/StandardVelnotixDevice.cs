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

            // The read thread starts before the handler is attached, so the first events may be
            // missed.
            this._iCommunication.StartAsyncReadThread();
            this._iCommunication.OnLiveDataProcessed += OnLowerLiveDataProcessed;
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
                // The list is shared with the read thread; bytes added between the copy and Clear
                // are lost.
                var intBytes = this._iCommunication.IncomingDataStream;

                ASCIIEncoding ascii = new ASCIIEncoding();
                // ASCII decoding turns bytes above 127 into '?'.
                var textString = ascii.GetString(intBytes.ToArray());
                _iCommunication.IncomingDataStream.Clear();
                return textString;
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
            this.OnLiveDataProcessed?.BeginInvoke(this, new LiveDataStreamEventArgs(new MessageUpdate(){
                StatusMessage = P_udtE.LiveMessageUpdate.StatusMessage
            }), null, null);
        }
    }
}
