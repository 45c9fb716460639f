/*
 * Checks two utility parts of the capture screen, each working in a fresh temporary folder: the
 * session CSV that OutputClass.LogToCSVFile appends readings to, and GeneralSettings saved to and
 * loaded from the current directory. The CSV check fixes the thread culture, and the settings
 * check moves the current directory; each puts back what it changed in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using ModuleLandingPage.Utility;
using Xunit;

namespace Tests
{
    public class CaptureScreenTests
    {
        /// <summary>
        /// Each test instance gets its own folder name of 32 hex digits, so files from one test
        /// never meet another's.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public CaptureScreenTests() => Directory.CreateDirectory(folder);

        [Fact]
        public void SessionCsvGetsEachReadingAfterItsHeader()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under a comma-decimal culture 51.5f could be written as "51,5", which would also add
            // a field to the comma-separated row.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                string session = Path.Combine(folder, "Readings Capture COM3 2020-01-01 10-00-00");
                OutputClass.LogToCSVFile(new List<object> { "[0003]", "2020-01-01", "52.5Nm" }, session);
                OutputClass.LogToCSVFile(new List<object> { "[0003]", "2020-01-02", 51.5f }, session);
                OutputClass.LogToCSVFile(new List<object>(), session);

                // The expected rows leave out the first field ("[0003]"), end each row with a
                // comma, and show that an empty list adds no line.
                Assert.Equal(new[] { "2020-01-01,52.5Nm,", "2020-01-02,51.5," }, File.ReadAllLines(session + ".csv"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void GeneralSettingsAreSavedAndLoadedInTheCurrentFolder()
        {
            string previous = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(folder);
            try
            {
                // Nothing has been saved in the new folder yet, so the load is expected to find no
                // file and return null.
                Assert.Null(new GeneralSettings().LoadSettings());

                new GeneralSettings { TemplateFilePath = @"C:\Templates\Plan.xlsx", LastSelectedSerialPort = "COM3", SlowSpeedChecked = true }.SaveSettings();
                var loaded = new GeneralSettings().LoadSettings();

                Assert.Equal(@"C:\Templates\Plan.xlsx", loaded.TemplateFilePath);
                Assert.Equal("COM3", loaded.LastSelectedSerialPort);
                Assert.True(loaded.SlowSpeedChecked);
            }
            finally
            {
                // The current directory belongs to the whole process, so it must be restored
                // before any other test runs.
                Directory.SetCurrentDirectory(previous);
            }
        }
    }
}
