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

        /// <summary>
        /// Reads the log as a viewer would, sharing it with the writer: a reader that held it
        /// alone would make the logger's writes fail.
        /// </summary>
        private static string[] ReadLines(string file)
        {
            if (!File.Exists(file)) return new string[0];
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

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
        public void EventsAddedFromSeveralThreadsAreEachWrittenOnce()
        {
            const int Threads = 4, EventsPerThread = 250;
            string id = Guid.NewGuid().ToString("N");
            var start = new Barrier(Threads);
            var threads = Enumerable.Range(0, Threads).Select(t => new Thread(() =>
            {
                start.SignalAndWait();
                for (int i = 0; i < EventsPerThread; i++)
                    Logging.AddEvent(LogEvent.TYPE.INFO, id, t + "-" + i);
            })).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());

            // One event is written each tick, so this takes a few seconds.
            Func<string[]> written = () => ReadLines(Logging.CurrentLogFile).Where(l => l.Contains("|" + id + "|")).ToArray();
            for (int i = 0; i < 600 && written().Length < Threads * EventsPerThread; i++)
                Thread.Sleep(25);
            Thread.Sleep(100);
            Assert.Equal(Threads * EventsPerThread, written().Select(l => LogEvent.Parse(l).Description).Distinct().Count());
            Assert.Equal(Threads * EventsPerThread, written().Length);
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
