using System;
using System.IO;
using System.Linq;
using System.Threading;
using ModuleLandingPage.Utility;
using RJCP.IO.Ports;
using Velnotix.AutoPrintConversion;
using Velnotix.Communication.Devices;
using Velnotix.Communication.SerialCommunication;
using Velnotix.ExcelExport;
using Velnotix.Logging;

namespace ReadingsConsole
{
    /// <summary>
    /// Example: captures readings from the device on a port as the capture screen does, with the
    /// libraries alone. Usage: ReadingsConsole.exe PORT [TEMPLATE]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: ReadingsConsole.exe PORT [TEMPLATE]");
                return 1;
            }
            string port = args[0];
            string template = args.Length > 1 ? Path.GetFullPath(args[1]) : null;

            Logging.StartLogging();

            // The export's settings sit beside the template with the same name, e.g. Plan.xml.
            var export = new ExcelExport();
            string settings = template == null ? null : Path.ChangeExtension(template, ".xml");
            if (File.Exists(settings))
                export.SetSettings(settings);
            Console.WriteLine("ExcelExport.Start: " + export.Start(template).Result);

            // The session's files go beside the template, or in the current folder without one.
            string folder = template == null ? Directory.GetCurrentDirectory() : Path.GetDirectoryName(template);
            string session = Path.Combine(folder, $"Readings Capture {Path.GetFileName(port)} {DateTime.Now:yyyy-MM-dd HH-mm-ss}");

            var conversion = new AutoPrintConversion();
            var device = new StandardVelnotixDevice(new SerialPortCommunication(new SerialPortStream()) { ComPort = port, ComBaudRate = 9600 });
            if (!device.OpenConnection())
            {
                Console.WriteLine("Can't open " + port);
                return 1;
            }

            device.OnLiveDataProcessed += (sender, e) =>
            {
                string data = device.GetStreamData();
                if (string.IsNullOrEmpty(data)) return;

                // As the capture screen: LF, BEL and '>' are dropped, and CR ends each record.
                data = data.Replace("\n", "").Replace("\u0007", "").Replace(">", "");
                foreach (string record in data.Split('\r').Where(x => x.Length > 0))
                {
                    var result = conversion.Convert(record);
                    Console.WriteLine($"{result}: {string.Join(" | ", conversion.ObjectList)}");
                    if (result == AutoPrintConversion.RESULT.OK && conversion.ObjectList.Count > 0)
                    {
                        OutputClass.LogToCSVFile(conversion.ObjectList, session);
                        export.AddReading(conversion.ObjectList);
                    }
                }
            };
            device.StartListeningLiveTrace();
            Console.WriteLine("Capturing from " + port + ". Press Enter to stop.");
            Console.ReadLine();

            device.StopListeningLiveTrace();
            device.CloseConnection();
            for (int i = 0; i < 100 && Logging.QueueLength > 0; i++) Thread.Sleep(50);
            Console.WriteLine("Session CSV: " + session + ".csv");
            Console.WriteLine("Log: " + Logging.CurrentLogFile);
            return 0;
        }
    }
}
