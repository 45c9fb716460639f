// Stand-in for RJCP.SerialPortStream (not served here): a small working replacement with only the
// members that the communication part and the capture screen call. It opens the port file named by
// PortName (a serial device or a pseudo-terminal), collects the bytes that arrive on a background
// thread for BytesToRead and Read, and writes lines. BaudRate is kept but not applied.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace RJCP.IO.Ports
{
    public interface ISerialPortStream : IDisposable
    {
        string PortName { get; set; }
        int BaudRate { get; set; }
        bool IsOpen { get; }
        int BytesToRead { get; }
        void Open();
        void Close();
        void Flush();
        void DiscardInBuffer();
        void DiscardOutBuffer();
        void WriteLine(string text);
        int Read(byte[] buffer, int offset, int count);
    }

    public class SerialPortStream : ISerialPortStream
    {
        private readonly Queue<byte> received = new Queue<byte>();
        private FileStream reader;
        private FileStream writer;

        public string PortName { get; set; }
        public int BaudRate { get; set; }
        private const string NEW_LINE = "\n";
        public bool IsOpen { get; private set; }

        public int BytesToRead
        {
            get { lock (received) return received.Count; }
        }

        public void Open()
        {
            writer = new FileStream(PortName, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            reader = new FileStream(PortName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            IsOpen = true;
            new Thread(ReceiveLoop) { IsBackground = true }.Start(reader);
        }

        private void ReceiveLoop(object stream)
        {
            var buffer = new byte[4096];
            try
            {
                int count;
                while ((count = ((FileStream)stream).Read(buffer, 0, buffer.Length)) > 0)
                    lock (received)
                        for (int i = 0; i < count; i++) received.Enqueue(buffer[i]);
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            lock (received)
            {
                int read = 0;
                while (read < count && received.Count > 0)
                    buffer[offset + read++] = received.Dequeue();
                return read;
            }
        }

        public void WriteLine(string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text + NEW_LINE);
            writer.Write(bytes, 0, bytes.Length);
            writer.Flush();
        }

        public void Flush() => writer?.Flush();

        public void DiscardInBuffer()
        {
            lock (received) received.Clear();
        }

        public void DiscardOutBuffer() { }

        public void Close()
        {
            IsOpen = false;
            writer?.Dispose();
            reader?.Dispose();
        }

        public void Dispose() => Close();
    }
}
