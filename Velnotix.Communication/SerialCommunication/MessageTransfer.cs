/*
 * Default settings for one command exchange, filled in by the caller and then by WriteThenReadData
 * with the reply and its outcome.
 */
using Velnotix.Communication.Interfaces;
using System;

namespace Velnotix.Communication.SerialCommunication
{
    public class MessageTransfer : ITransferMessage
    {
        /// <summary>
        /// Defaults give a fire-and-forget write with three attempts and Status false until a reply
        /// is read.
        /// </summary>
        public MessageTransfer()
        {
            this.MessageToWrite = string.Empty;
            this.MessageRead = string.Empty;
            this.WriteAndWaitForReply = false;
            // With a reply wanted, SerialPortCommunication waits this long for it after each
            // write, checking every WriteAndReadInterval.
            this.TimeOut = 1000;
            // Example: with TimeOut 1000 and this 10 ms interval, the reply is checked about 100
            // times per attempt, so three retries can take about 3 s before Status stays false.
            this.WriteAndReadInterval = 10;
            this.Retries = 3;
            this.Status = false;
            this.ExceptionOccurred = null;
        }

        public string MessageToWrite { get; set; }
        public string MessageRead { get; set; }
        public int TimeOut { get; set; }
        public int WriteAndReadInterval { get; set; }
        public bool WriteAndWaitForReply { get; set; }
        public int Retries { get; set; }
        public bool Status { get; set; }
        public System.Exception ExceptionOccurred { get; set; }
    }
}
