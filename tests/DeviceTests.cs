/*
 * Checks StandardVelnotixDevice and SerialPortCommunication against real port files. Either a bash
 * script plays the device on a port path, or socat links two raw pseudo-terminals and the test
 * writes the device side itself. Each helper process is started before the port is opened and
 * killed in finally, so a failed assert does not leave it running. These tests need bash and socat
 * to be on the path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RJCP.IO.Ports;
using Velnotix.Communication.Devices;
using Velnotix.Communication.SerialCommunication;
using Xunit;

namespace Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// Two records, each ending in CR LF, the second without a header; the live trace check
        /// expects exactly this text back, while the script's input file gets it with the CRs
        /// removed.
        /// </summary>
        private const string Readings = "[007B] 2020-01-01 10:00:00 52.5Nm 12.3 CW 1.5 60 40 20 10\r\n2020-01-01 10:00:05 51.0Nm 12.1 CW 1.4\r\n";

        private static StandardVelnotixDevice Device(string port) =>
            new StandardVelnotixDevice(new SerialPortCommunication(new SerialPortStream()) { ComPort = port, ComBaudRate = 9600 });

        /// <summary>
        /// Walks up the parent folders from the test's base directory until the relative path
        /// exists there. If no folder above holds the file, Parent eventually returns null and the
        /// loop ends in an exception.
        /// </summary>
        private static string RepositoryFile(string relativePath)
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, relativePath)))
                folder = folder.Parent;
            return Path.Combine(folder.FullName, relativePath);
        }

        /// <summary>
        /// Starts a stand-in (the device, or a bare socat pair) and waits for its port to appear.
        /// </summary>
        private static Process StandIn(string fileName, string arguments, string port)
        {
            var standIn = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false });
            // Waits at most 100 × 50 ms = 5 s for the port path to appear, and returns even if it
            // never does, which leaves the failure to the open that follows.
            for (int i = 0; i < 100 && !File.Exists(port); i++) Thread.Sleep(50);
            return standIn;
        }

        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static Process StandInDevice(out string port)
        {
            string folder = NewFolder();
            port = Path.Combine(folder, "ttyDevice");
            string readings = Path.Combine(folder, "readings.txt");
            File.WriteAllText(readings, Readings.Replace("\r", ""));
            // The script gets the port path and the readings file as its arguments, and StandIn
            // waits for that port path to exist.
            return StandIn("bash", $"{RepositoryFile("stubs/device/device.sh")} {port} {readings}", port);
        }

        [Fact]
        public void LiveTraceDeliversTheLinesTheDeviceSent()
        {
            var standIn = StandInDevice(out string port);
            try
            {
                var device = Device(port);
                Assert.True(device.OpenConnection());
                int events = 0, secondListenerEvents = 0;
                // Two handlers show that every subscriber to OnLiveDataProcessed gets the event,
                // not only the first.
                device.OnLiveDataProcessed += (sender, e) => Interlocked.Increment(ref events);
                device.OnLiveDataProcessed += (sender, e) => Interlocked.Increment(ref secondListenerEvents);

                // The stand-in answers only the start command '<' CR.
                device.StartListeningLiveTrace();
                string received = "";
                // The text can arrive across several reads, so each GetStreamData result is
                // appended; polling stops at a full match or after 100 × 100 ms.
                for (int i = 0; i < 100 && received != Readings; i++)
                {
                    Thread.Sleep(100);
                    received += device.GetStreamData();
                }

                Assert.Equal(Readings, received);
                Assert.True(events > 0);
                Assert.True(secondListenerEvents > 0);
                device.StopListeningLiveTrace();
                device.CloseConnection();
            }
            finally
            {
                standIn.Kill();
            }
        }

        [Fact]
        public void CommandThatWaitsForAReplyReturnsIt()
        {
            var standIn = StandInDevice(out string port);
            try
            {
                var communication = new SerialPortCommunication(new SerialPortStream()) { ComPort = port, ComBaudRate = 9600 };
                // WriteAndWaitForReply makes the call return the device's answer; the start
                // command gets the first record back.
                var reply = communication.WriteThenReadData(new MessageTransfer { MessageToWrite = "<\r", WriteAndWaitForReply = true });

                Assert.True(reply.Status);
                Assert.StartsWith("[007B] ", reply.MessageRead);
                communication.ClosePort();
            }
            finally
            {
                standIn.Kill();
            }
        }

        [Fact]
        public async Task StopEndsTheLiveTraceInsideAnUnfinishedLineAndKeepsIt()
        {
            string folder = NewFolder(), port = Path.Combine(folder, "ttyPort"), deviceSide = Path.Combine(folder, "ttyDeviceSide");
            // StandIn waits for the device-side link, and both links are made by the same socat
            // command.
            var standIn = StandIn("socat", $"pty,raw,echo=0,link={port} pty,raw,echo=0,link={deviceSide}", deviceSide);
            try
            {
                var device = Device(port);
                Assert.True(device.OpenConnection());
                device.StartListeningLiveTrace();
                using (var deviceWriter = new FileStream(deviceSide, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
                {
                    // The device sends part of a line and nothing more.
                    deviceWriter.Write(Encoding.ASCII.GetBytes("52.5"), 0, 4);
                    deviceWriter.Flush();
                    // The read thread looks about once a second, then waits for the line's end.
                    Thread.Sleep(1500);

                    // Stop runs on a pool thread so its time can be bounded: WhenAny returns stop
                    // only if it finishes within 5 s, so a stop that keeps waiting for the line's
                    // end fails the assert instead of hanging the run.
                    var stop = Task.Run(() => device.StopListeningLiveTrace());
                    Assert.Same(stop, await Task.WhenAny(stop, Task.Delay(5000)));
                    // The partial text with no CR must still be readable once the trace has
                    // stopped.
                    Assert.Equal("52.5", device.GetStreamData());
                }
                device.CloseConnection();
            }
            finally
            {
                standIn.Kill();
            }
        }

        [Fact]
        public void OpeningAMissingPortFails()
        {
            // The temp path names no existing file, so opening is expected to return false rather
            // than throw.
            Assert.False(Device(Path.Combine(Path.GetTempPath(), "no-such-port")).OpenConnection());
        }
    }
}
