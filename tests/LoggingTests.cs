using System;
using System.IO;
using System.Linq;
using System.Threading;
using Velnotix.Logging;
using Xunit;

namespace Tests
{
    public class LoggingTests
    {
        private static readonly string LogFolder = Path.Combine(Path.GetTempPath(), "velnotix-logs-" + Guid.NewGuid().ToString("N"));

        static LoggingTests()
        {
            // Logging is static: it is started once for every test that reads the log.
            Logging.StartLogging(LogFolder);
        }

        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(25);
            return condition();
        }

        private static string[] ReadLines(string file) =>
            File.Exists(file) ? File.ReadAllLines(file) : new string[0];

        [Fact]
        public void AddedEventIsWrittenAndParsedBack()
        {
            Logging.AddEvent(LogEvent.TYPE.WARNING, "Test ID", "Reading dropped");

            Assert.True(WaitFor(() => ReadLines(Logging.CurrentLogFile).Any(l => l.Contains("Reading dropped"))));
            var logEvent = LogEvent.Parse(ReadLines(Logging.CurrentLogFile).Last(l => l.Contains("Reading dropped")));
            Assert.Equal(LogEvent.TYPE.WARNING, logEvent.Category);
            Assert.Equal("Test ID", logEvent.ID);
            Assert.Equal("Reading dropped", logEvent.Description);
            Assert.Equal("Velnotix.Tests", logEvent.CalledBy);
        }

        [Fact]
        public void LogMovesToNewFilePastMaxFileSize()
        {
            string firstFile = Logging.CurrentLogFile;
            Logging.MaxFileSize = 1;
            try
            {
                // File names carry the time to the second, so the new file needs a new second.
                Thread.Sleep(1100);
                Logging.AddEvent(LogEvent.TYPE.INFO, "Big", new string('x', 1100));

                Assert.True(WaitFor(() => ReadLines(firstFile).Any(l => l.Contains("Log continued in "))));
                Assert.NotEqual(firstFile, Logging.CurrentLogFile);
                Assert.Contains(ReadLines(firstFile), l => l.Contains("Log continued in " + Logging.CurrentLogFile));
                Assert.True(WaitFor(() => ReadLines(Logging.CurrentLogFile).Any(l => l.Contains("Log continued from " + firstFile))));
                // The event that crossed the limit stays in the old file only.
                Assert.Single(ReadLines(firstFile), l => l.Contains("|Big|"));
                Assert.DoesNotContain(ReadLines(Logging.CurrentLogFile), l => l.Contains("|Big|"));
            }
            finally
            {
                Logging.MaxFileSize = 1000;
            }
        }
    }
}
