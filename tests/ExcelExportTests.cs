/*
 * Exercises the Excel export library without Excel: XML settings saved and loaded back, loading a
 * file that another stream holds open, missing and malformed files, Start failing, empty readings
 * being refused, the text form of a Reading, and Stats with its capability indexes. Each instance
 * works in its own temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Velnotix.ExcelExport;
using Xunit;

namespace Tests
{
    public class ExcelExportTests
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ExcelExportTests() => Directory.CreateDirectory(folder);

        [Fact]
        public void SavedSettingsLoadBack()
        {
            var export = new ExcelExport();
            export.SetSettings(Path.Combine(folder, "Template.xml"));
            // After SetSettings on the instance, the settings are reached through the static
            // XMLSettings, and they save to the path that was given.
            var settings = ExcelExport.XMLSettings;
            settings.Readings_Table_Name = "Torque Readings";
            settings.Statistics_Required = false;
            settings.Torque_Value_Column_Number = 7;
            settings.SaveSettings();

            // The values are changed after saving, so the asserts pass only if the load overwrites
            // them from the file.
            settings.Readings_Table_Name = "Changed";
            settings.Statistics_Required = true;
            settings.Torque_Value_Column_Number = 1;
            Assert.Equal(ExcelExport.RESULT.OK, settings.LoadSettings());
            Assert.Equal("Torque Readings", settings.Readings_Table_Name);
            Assert.False(settings.Statistics_Required);
            Assert.Equal(7, settings.Torque_Value_Column_Number);
        }

        [Fact]
        public void SettingsFileOpenInAReaderStillLoads()
        {
            string file = Path.Combine(folder, "Template.xml");
            var settings = new ExcelExportSettings();
            settings.SetSettingsFile(file);
            settings.Readings_Table_Name = "Torque Readings";
            settings.SaveSettings();

            settings.Readings_Table_Name = "Changed";
            // This stream allows other readers only, so the load succeeds only if it opens the
            // file for reading alone.
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.Equal(ExcelExport.RESULT.OK, settings.LoadSettings());
            Assert.Equal("Torque Readings", settings.Readings_Table_Name);
        }

        [Fact]
        public void MissingOrMalformedSettingsFileLeavesValues()
        {
            var settings = new ExcelExportSettings();
            settings.SetSettingsFile(Path.Combine(folder, "missing.xml"));
            Assert.Equal(ExcelExport.RESULT.SETTINGS_FILE_NOT_FOUND, settings.LoadSettings());

            string malformed = Path.Combine(folder, "malformed.xml");
            // The element is never closed, so parsing fails; the value set before the load is
            // expected to survive the failure.
            File.WriteAllText(malformed, "<ExcelExportSettings><Readings_Table_Name>Other");
            settings.SetSettingsFile(malformed);
            settings.Readings_Table_Name = "Kept";
            Assert.Equal(ExcelExport.RESULT.SETTINGS_FILE_INVALID, settings.LoadSettings());
            Assert.Equal("Kept", settings.Readings_Table_Name);
        }

        [Fact]
        public async Task StartWithoutExcelDoesNotStartTheSpreadsheet()
        {
            string template = Path.Combine(folder, "Template.xlsx");
            // An empty file gives the template a path that exists, so the failure comes from
            // starting the spreadsheet, and SpreadsheetStarted must stay false.
            File.WriteAllText(template, "");
            var export = new ExcelExport();

            Assert.NotEqual(ExcelExport.RESULT.OK, await export.Start(template));
            Assert.False(export.SpreadsheetStarted);
        }

        [Fact]
        public void EmptyReadingIsRefused()
        {
            var export = new ExcelExport();
            Assert.Equal(ExcelExport.RESULT.AUTO_PRINT_MISSING, export.AddReading(null));
            // A null list and an empty list are expected to be refused in the same way.
            Assert.Equal(ExcelExport.RESULT.AUTO_PRINT_MISSING, export.AddReading(new List<object>()));
        }

        [Fact]
        public void ReadingTextKeepsAnEmptyFirstField()
        {
            // The null first field becomes empty text, and the three fields are joined by two '#'
            // separators.
            Assert.Equal("#12.5#Nm", new Reading(new List<object> { null, "12.5", "Nm" }).ElementsString());
        }

        [Fact]
        public void StatisticsAndCapabilityIndexes()
        {
            var stats = new Stats();
            foreach (var value in new[] { 9.0, 11.0, 10.0, 12.0 }) stats.AddValue(value);
            stats.SetLimits(4.0, 16.0);
            stats.SetNumberOfSubgroups(2);
            stats.Calculate();

            // Sigma = sqrt(5 / 3); Cm = 12 / (6 Sigma); Cmk = (16 - 10.5) / (3 Sigma).
            Assert.Equal(10.5, stats.Mean);
            Assert.Equal(3, stats.Range);
            // The squared deviations are 2.25 + 0.25 + 0.25 + 2.25 = 5, divided by n − 1 = 3; the
            // results are compared at three decimals.
            Assert.Equal(1.291, stats.Sigma);
            Assert.Equal(1.549, stats.Cm);
            Assert.Equal(1.420, stats.Cmk);
            // Subgroups {9, 11} and {10, 12}: mean range 2, sigma-hat = 2 / 1.1284.
            Assert.Equal(1.128, stats.Cp);
            // Sigma-hat ≈ 1.772, so Cp = 12 / (6 × 1.772) ≈ 1.128, and Cpk = 5.5 / (3 × 1.772) ≈
            // 1.034, which uses the nearer limit (5.5 to the upper limit against 6.5 to the
            // lower).
            Assert.Equal(1.034, stats.Cpk);
        }

        [Fact]
        public void FewerThanFourValuesLeaveIndexesAtZero()
        {
            var stats = new Stats();
            foreach (var value in new[] { 9.0, 11.0, 10.0 }) stats.AddValue(value);
            stats.SetLimits(4.0, 16.0);
            stats.Calculate();

            Assert.Equal(10, stats.Mean);
            // With three values the mean is still worked out (30 / 3 = 10), but all four indexes
            // stay at zero, and no subgroup count is set here.
            Assert.Equal(new[] { 0.0, 0, 0, 0 }, new[] { stats.Cm, stats.Cmk, stats.Cp, stats.Cpk });
        }
    }
}
