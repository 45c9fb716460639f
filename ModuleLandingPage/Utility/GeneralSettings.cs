/*
 * Keeps three user settings and stores them as indented JSON in GeneralSettings.json in the
 * process's current working directory. SaveSettings writes the current instance to that path.
 * LoadSettings reads a fresh instance from the same path and returns it rather than filling in the
 * object it is called on. Both file helpers catch every exception, so a failed save or read raises
 * no error for the caller.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace ModuleLandingPage.Utility
{
    public class GeneralSettings
    {
        [JsonProperty] public string TemplateFilePath { get; set; }

        [JsonProperty] public string LastSelectedSerialPort { get; set; }

        [JsonProperty] public bool SlowSpeedChecked { get; set; }

        public GeneralSettings()
        {
        }

        public void SaveSettings()
        {
            var filename = Directory.GetCurrentDirectory() + "\\GeneralSettings.json";
            SaveSettingsAs(filename, this);
        }

        /// <summary>
        /// Returns null when the file does not exist; if the file exists but reading throws, the
        /// default-constructed instance from the line below comes back unchanged.
        /// </summary>
        public GeneralSettings LoadSettings()
        {
            var generalSettings = new GeneralSettings();
            var filename = Directory.GetCurrentDirectory() + "\\GeneralSettings.json";

            if (File.Exists(filename))
            {
                LoadSettingsFrom(filename, ref generalSettings);
            }
            else
            {
                generalSettings = null;
            }

            return generalSettings;
        }

        private static void SaveSettingsAs(string filename, GeneralSettings settings)
        {
            try
            {
                using (
                    var sw =
                        new StreamWriter(filename)
                )
                {
                    var serializer = new JsonSerializer
                    {
                        Formatting = Formatting.Indented
                    };

                    serializer.Serialize(sw, settings);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Assigns the referenced instance only when deserializing completes, then returns true; on
        /// any exception it leaves the instance as it was and returns false.
        /// </summary>
        private static bool LoadSettingsFrom(string P_strFilename, ref GeneralSettings P_udtSettings)
        {
            bool blnDeserializationStatus = false;

            try
            {
                using (var file = File.OpenText(P_strFilename))
                {
                    var serializer = new JsonSerializer();
                    P_udtSettings = serializer.Deserialize(file, typeof(GeneralSettings)) as GeneralSettings;
                }
                blnDeserializationStatus = true;
            }
            catch (Exception)
            {
                blnDeserializationStatus = false;
            }
            return blnDeserializationStatus;
        }
    }
}
