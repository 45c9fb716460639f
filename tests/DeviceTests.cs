using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using RJCP.IO.Ports;
using Velnotix.Communication.Devices;
using Velnotix.Communication.SerialCommunication;
using Xunit;

namespace Tests
{
    public class DeviceTests
    {
        private const string Readings = "[007B] 2020-01-01 10:00:00 52.5Nm 12.3 CW 1.5 60 40 20 10\r\n2020-01-01 10:00:05 51.0Nm 12.1 CW 1.4\r\n";

        private static StandardVelnotixDevice Device(string port) =>
            new StandardVelnotixDevice(new SerialPortCommunication(new SerialPortStream()) { ComPort = port, ComBaudRate = 9600 });

        private static string RepositoryFile(string relativePath)
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, relativePath)))
                folder = folder.Parent;
            return Path.Combine(folder.FullName, relativePath);
        }

        [Fact]
        public void LiveTraceDeliversTheLinesTheDeviceSent()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string port = Path.Combine(folder, "ttyDevice"), readings = Path.Combine(folder, "readings.txt");
            File.WriteAllText(readings, Readings.Replace("\r", ""));
            var standIn = Process.Start(new ProcessStartInfo("bash", $"{RepositoryFile("stubs/device/device.sh")} {port} {readings}") { UseShellExecute = false });
            try
            {
                for (int i = 0; i < 100 && !File.Exists(port); i++) Thread.Sleep(50);
                var device = Device(port);
                Assert.True(device.OpenConnection());
                int events = 0;
                device.OnLiveDataProcessed += (sender, e) => Interlocked.Increment(ref events);

                // The stand-in answers only the start command '<' CR.
                device.StartListeningLiveTrace();
                string received = "";
                for (int i = 0; i < 100 && received != Readings; i++)
                {
                    Thread.Sleep(100);
                    received += device.GetStreamData();
                }

                Assert.Equal(Readings, received);
                Assert.True(events > 0);
                device.StopListeningLiveTrace();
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
            Assert.False(Device(Path.Combine(Path.GetTempPath(), "no-such-port")).OpenConnection());
        }
    }
}
