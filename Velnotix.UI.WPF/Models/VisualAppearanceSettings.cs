using Newtonsoft.Json;
using System;
using System.IO;

namespace Velnotix.UI.WPF.Models
{
    /// <summary>
    /// Visual appearance settings, kept in VisualAppearanceSettings.json in the current directory
    /// as GeneralSettings keeps its own.
    /// </summary>
    public class VisualAppearanceSettings
    {
        private const string SETTINGS_FILE = "\\VisualAppearanceSettings.json";

        [JsonProperty] public CustomBranding CustomBranding { get; set; } = new CustomBranding();

        /// <summary>
        /// Any write error is swallowed, so a failed save gives no sign to the caller.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                using (var sw = new StreamWriter(Directory.GetCurrentDirectory() + SETTINGS_FILE))
                {
                    new JsonSerializer { Formatting = Formatting.Indented }.Serialize(sw, this);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns null when no settings file exists, and the defaults when it can't be read.
        /// </summary>
        public VisualAppearanceSettings LoadSettings()
        {
            var filename = Directory.GetCurrentDirectory() + SETTINGS_FILE;
            if (!File.Exists(filename))
                return null;

            try
            {
                using (var file = File.OpenText(filename))
                {
                    return (VisualAppearanceSettings)new JsonSerializer().Deserialize(file, typeof(VisualAppearanceSettings));
                }
            }
            catch (Exception)
            {
                return new VisualAppearanceSettings();
            }
        }
    }

    /// <summary>
    /// The customer's branding; SoftwareBodyBackground names an image in the Theme folder.
    /// </summary>
    public class CustomBranding
    {
        [JsonProperty] public string SoftwareBodyBackground { get; set; }
    }
}
