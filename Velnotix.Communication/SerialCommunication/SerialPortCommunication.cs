/*
 * Drives a serial port through an injected ISerialPortStream in two ways: request-reply commands
 * sent by WriteThenReadData under a write lock, and a background thread that polls for incoming
 * bytes. The thread gathers bytes up to a line break, appends them to IncomingDataStream under a
 * lock on the list, logs them and raises OnLiveDataProcessed on the thread pool.
 * StartAsyncReadThread and StopAsyncLiveThread share the ForceJumpOutOfThread flag, and the loop
 * also ends once the port closes. ComPort and ComBaudRate must be set before OpenPort, or before
 * the first WriteThenReadData, which opens a closed port itself.
 */
using Velnotix.Communication.EventsAndDelegates;
using Velnotix.Communication.Interfaces;
using Velnotix.Logging;
using RJCP.IO.Ports;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Velnotix.Communication.SerialCommunication
{
    public class SerialPortCommunication : IDevCommunication
    {
        /// <summary>
        /// Supplied through the constructor; every open, read, write and dispose goes through it.
        /// </summary>
        private ISerialPortStream _ISerialPortStream;
        public event LiveDataStreamingEventHandler OnLiveDataProcessed;
        private Thread DataStreamingThread { get; set; }
        /// <summary>
        /// Set by StopAsyncLiveThread and checked by the read loop and its inner line-break wait.
        /// </summary>
        private bool ForceJumpOutOfThread { get; set; }
        public string ComPort { get; set; }
        /// <summary>
        /// Filled by the read thread and emptied by GetStreamData, each under a lock on the list.
        /// </summary>
        public List<byte> IncomingDataStream { get; set; } = new List<byte>();
        /// <summary>
        /// Applied to the stream by OpenPort and by the reopen in WriteThenReadData.
        /// </summary>
        public int ComBaudRate { get; set; } = 921600;
        /// <summary>
        /// Used only by WriteThenReadData, so concurrent commands run one at a time; the read
        /// thread does not take this lock.
        /// </summary>
        private object WriteLockObject { get; set; } = new object();

        public SerialPortCommunication(ISerialPortStream serialPortStream)
        {
            _ISerialPortStream = serialPortStream;
        }

        public bool OpenPort()
        {
            try
            {
                // Name and baud must be set before Open, since they are copied from the properties
                // only at this point.
                _ISerialPortStream.PortName = this.ComPort;
                _ISerialPortStream.BaudRate = this.ComBaudRate;
                _ISerialPortStream.Open();

                // Flush runs only on an open port, so a stream that reports closed after Open
                // skips it and the method returns false.
                if (_ISerialPortStream.IsOpen)
                    _ISerialPortStream.Flush();

                Logging.Logging.AddEvent(LogEvent.TYPE.INFORMATION, "COM : " + this.ComPort + " Baud : " + ComBaudRate.ToString(), "OpenPort", "", "");

                return _ISerialPortStream.IsOpen;
            }
            catch (Exception EX)
            {
                // Any failure while opening is logged and reported as false rather than thrown.
                Logging.Logging.AddEvent(LogEvent.TYPE.FAILUER, EX.Message, "OpenPort", "", "");
                return false;
            }
        }

        public void ClosePort()
        {
            // Closing an already closed port does nothing and logs nothing.
            if (_ISerialPortStream.IsOpen == false)
                return;

            try
            {
                _ISerialPortStream.Close();
                Logging.Logging.AddEvent(LogEvent.TYPE.INFORMATION, "COM : " + this.ComPort, "ClosePort", "", "");
            }
            catch (Exception EX)
            {
                // A failed close is logged and swallowed, so callers never see the exception.
                Logging.Logging.AddEvent(LogEvent.TYPE.FAILUER, EX.Message, "ClosePort", "", "");
            }
        }

        public ITransferMessage WriteThenReadData(ITransferMessage messageTransfer)
        {
            try
            {
                lock (WriteLockObject)
                {
                    // A closed port is reopened here with the current settings, without the Flush
                    // that OpenPort does.
                    if (_ISerialPortStream.IsOpen == false)
                    {
                        this._ISerialPortStream.PortName = this.ComPort;
                        this._ISerialPortStream.BaudRate = this.ComBaudRate;
                        this._ISerialPortStream.Open();
                    }

                    // Both buffers are cleared before writing, so bytes left from earlier traffic
                    // are not taken as the reply.
                    this._ISerialPortStream.DiscardInBuffer();
                    this._ISerialPortStream.DiscardOutBuffer();

                    // With Retries 0 nothing is written and the message falls through to the final
                    // return with Status unchanged.
                    for (int CurrentRetry = 0; CurrentRetry < messageTransfer.Retries; CurrentRetry++)
                    {
                        // WriteLine appends the stream's newline to MessageToWrite.
                        this._ISerialPortStream.WriteLine(messageTransfer.MessageToWrite);
                        Console.WriteLine(messageTransfer.MessageToWrite);

                        Logging.Logging.AddEvent(LogEvent.TYPE.DIAGNOSTICS, this.ComPort, ">> " + messageTransfer.MessageToWrite, "WriteThenReadData", "");


                        System.Threading.Timer timer = new Timer(Callback, null, 1000, messageTransfer.TimeOut);

                        // Without a wanted reply the method returns after the first write,
                        // whatever Retries says, and Status keeps the value the caller gave it.
                        if (messageTransfer.WriteAndWaitForReply == false)
                        {
                            return messageTransfer;
                        }

                        // The reply is waited for up to TimeOut, checked every WriteAndReadInterval; with
                        // none the command is written again, and Status stays false after the last retry.
                        DateTime ReplyDeadline = DateTime.Now.AddMilliseconds(messageTransfer.TimeOut);
                        while (this._ISerialPortStream.BytesToRead == 0 && DateTime.Now < ReplyDeadline)
                            Thread.Sleep(messageTransfer.WriteAndReadInterval);
                        if (this._ISerialPortStream.BytesToRead > 0)
                        {
                            // The short pause lets the rest of the reply arrive before it is read.
                            Thread.Sleep(messageTransfer.WriteAndReadInterval);
                            // The buffer is sized after the pause, so it takes everything that has
                            // arrived by then.
                            byte[] ReplyBytes = new byte[this._ISerialPortStream.BytesToRead];
                            int nRead = this._ISerialPortStream.Read(ReplyBytes, 0, ReplyBytes.Length);
                            // Only the bytes actually read are decoded, each byte as one ASCII
                            // character.
                            messageTransfer.MessageRead = Encoding.ASCII.GetString(ReplyBytes, 0, nRead);
                            messageTransfer.Status = true;
                            return messageTransfer;
                        }
                    }

                }
            }
            catch (Exception EX)
            {
                // On any exception the lock is already released by the time this runs; the error
                // is logged and Status is set to false.
                Logging.Logging.AddEvent(LogEvent.TYPE.FAILUER, "COM : " + this.ComPort, EX.Message, "WriteThenReadData", "");

                messageTransfer.Status = false;

                return messageTransfer;
            }
            return messageTransfer;
        }

        private void Callback(object state)
        {
        }

        /// <summary>
        /// Each call clears the stop flag and starts a fresh thread, kept in DataStreamingThread so
        /// StopAsyncLiveThread can join it.
        /// </summary>
        public void StartAsyncReadThread()
        {
            this.ForceJumpOutOfThread = false;
            this.DataStreamingThread = new Thread(LiveReadIncomingData);
            this.DataStreamingThread.Start();
        }
        /// <summary>
        /// Polls the stream until it closes or ForceJumpOutOfThread is set; handlers run
        /// asynchronously through Task.Run, so they see events late and on pool threads.
        /// </summary>
        private void LiveReadIncomingData()
        {
            try
            {
                while (this._ISerialPortStream.IsOpen && this.ForceJumpOutOfThread == false)
                {
                    // Polls the count rather than blocking in Read, so the loop can notice the
                    // stop flag.
                    int nBytes = this._ISerialPortStream.BytesToRead;

                    // With nothing waiting, a no-data update is raised about once a second until
                    // bytes arrive.
                    if (nBytes == 0)
                    {
                        Task.Run(() => this.OnLiveDataProcessed?.Invoke(this,
                            new LiveDataStreamEventArgs(new MessageUpdate
                            {
                                StatusMessage = "No data arriving from device.",
                                EnumDataStreamingStatus = DeviceDataStreamingStatus.NO_DATA_ARRIVING
                            })));

                        Thread.Sleep(1000);
                    }
                    else
                    {
                        // The count was taken before this pause, so Read takes only nBytes;
                        // anything that arrived during the pause is handled by the line-break wait
                        // or the next pass.
                        Thread.Sleep(20);
                        Console.WriteLine("Bytes " + nBytes.ToString());

                        byte[] buff = new byte[nBytes];
                        int nResult = this._ISerialPortStream.Read(buff, 0, nBytes);
                        // Read is asked for the counted bytes and its return value is not checked;
                        // the last slot of buff decides whether the chunk is complete.
                        byte LastByte = buff[buff.Length - 1];
                        // Keeps reading until the chunk ends in LF (10) or CR (13), so a chunk
                        // ends on a line break, unless a stop or a closed port ends the wait first;
                        // the unfinished chunk is then kept.
                        while (LastByte != 10 && LastByte != 13 && this._ISerialPortStream.IsOpen && this.ForceJumpOutOfThread == false)
                        {
                            Thread.Sleep(100);
                            int nBytesAgain = this._ISerialPortStream.BytesToRead;
                            if (nBytesAgain > 0)
                            {
                                byte[] buffAgain = new byte[nBytesAgain];
                                nResult = this._ISerialPortStream.Read(buffAgain, 0, nBytesAgain);
                                // Each extra read is appended, so the chunk grows until its final
                                // byte is a line break.
                                buff = buff.Concat(buffAgain).ToArray();
                                LastByte = buff[buff.Length - 1];
                            }
                        }

                        // Builds the log text as space-prefixed decimal byte values, e.g. bytes 65
                        // and 13 give " 65 13".
                        string result = buff.Aggregate(string.Empty, (current, byteData) => current + (" " + byteData.ToString()));

                        // Same lock as GetStreamData uses, so a drain never sees a half-added
                        // chunk.
                        lock (this.IncomingDataStream)
                            this.IncomingDataStream.AddRange(buff);

                        Logging.Logging.AddEvent(LogEvent.TYPE.DIAGNOSTICS, this.ComPort, result, "LiveReadIncomingData", "");


                        // The update carries the whole chunk in RawLowerData, but the message
                        // reports nBytes, the first count only; e.g. 5 bytes then 3 more give an
                        // 8-byte array and a message saying 5.
                        Task.Run(() => this.OnLiveDataProcessed?.Invoke(this, new LiveDataStreamEventArgs(new MessageUpdate()
                        {
                            RawLowerData = buff,
                            StatusMessage = string.Format("{0} Bytes left to Receive data from the device ...", nBytes),
                            EnumDataStreamingStatus = DeviceDataStreamingStatus.DATA_ARRIVING
                        })));

                        // Pause between chunks before the loop polls again.
                        Thread.Sleep(200);

                    }

                }
            }
            catch (Exception ex)
            {
                // Any read failure ends the thread after a console print.
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Sets the flag, then waits for the read thread to end: the loop sees the flag within
        /// about a second, after handing on what it has read.
        /// </summary>
        public void StopAsyncLiveThread()
        {
            try
            {
                // Setting the flag first lets the loop and its inner wait fall out before Join.
                this.ForceJumpOutOfThread = true;
                Thread.Sleep(1);
                // If no thread was ever started, only the flag is set.
                if (this.DataStreamingThread != null)
                {
                    // Blocks the caller until the loop ends, up to about a second while it sleeps
                    // between polls.
                    this.DataStreamingThread.Join();
                }
            }
            finally
            {

            }
        }

        public void Dispose()
        {
            try
            {
                // Even on this early return the finally block runs, so the list is still set to
                // null and finalization suppressed.
                if (_ISerialPortStream == null)
                    return;
            }
            finally
            {
                // The null-conditional call covers the null-stream path that reaches this point
                // from the early return.
                this._ISerialPortStream?.Dispose();
                this.IncomingDataStream = null;
                GC.SuppressFinalize(this);
            }
        }
    }
}
