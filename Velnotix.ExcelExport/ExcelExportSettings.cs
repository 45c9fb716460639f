using System.Collections.Generic;
using System.IO;
using Velnotix.Logging;
using System.ComponentModel;
using System.Xml.Serialization;
using System;
namespace Velnotix.ExcelExport
{
    
    /// <summary class="ExcelExportSettings">
    /// Contains definition for Excel Export Settings
    /// </summary>
    /// <remarks>
    /// This is a class rather than a struct as we need to serialise the class
    /// </remarks>
    public class ExcelExportSettings
    {
        /// <summary>
        /// Full path used by SaveSettings and LoadSettings. It is a private field, so XmlSerializer
        /// never writes it, and a loaded copy never carries a path back.
        /// </summary>
        private string strSettingsFile;

        #region Public Types and Constants

        /// <summary>
        /// Default sheet names, applied by InitialiseProperties and replaced by whatever a loaded
        /// settings file holds.
        /// </summary>
        public const string DEFAULT_READINGS_TABLE_NAME = "Readings";
        public const string DEFAULT_STATISTICS_TABLE_NAME = "Statistics";

        /// <summary v="VELNOTIX_LIVE_NAMES">
        /// Dictionary of names that the Live values from the Drive should be exported as
        /// </summary>
        public static readonly Dictionary<int, string> VELNOTIX_LIVE_NAMES = new Dictionary<int, string>()
        {
                    { 1,"Torque" },
                    { 2,"Secordary"   }
        };

        /// <summary v="VELNOTIX_COLUMN_NAMES">
        /// Dictionary of names that the readings from the Drive should be exported as
        /// </summary>
        public static readonly Dictionary<int, string> VELNOTIX_COLUMN_NAMES = new Dictionary<int, string>()
        {
                    { 1,"Serial Number"},
                    { 2,"Date"},
                    { 3,"Time"},
                    { 4,"Torque"},
                    { 5,"Units"},
                    { 6,"Torque Status"},
                    { 7,"Angle"},
                    { 8,"Angle Status"},
                    { 9,"Direction"},
                    { 10,"Duration"},
                    { 11,"Torque USL"},
                    { 12,"Torque LSL"},
                    { 13,"Angle USL"},
                    { 14,"Angle LSL"},
                    { 15,"Torque UCL"},
                    { 16,"Torque LCL"},
                    { 17,"Angle UCL"},
                    { 18,"Angle LCL"},
                    { 19,"Job Name"},
                    { 20,"Round Name"},
                    { 21,"Subgroup Comment"},
                    { 22,"Job Comment"},
                    { 23,"Subgroup Reference"},
                    { 24,"User Name"}
        };

        /// <summary v="VELNOTIX_STATISTIC_NAMES">
        /// Dictionary of names that the statistics from the drive should be exported as
        /// </summary>
        public static readonly Dictionary<int, string> VELNOTIX_STATISTIC_NAMES = new Dictionary<int, string>()
        {
                    { 1,"Torque Mean"},
                    { 2,"Torque Range" },
                    { 3,"Torque Sigma"  },
                    { 4,"Torque Cp"  },
                    { 5, "Torque Cpk" },
                    { 6,"Torque Cm" },
                    { 7,"Torque Cmk"   },
                    { 8,"Angle Mean" },
                    { 9,"Angle Range"},
                    { 10,"Angle Sigma" },
                    { 11,"Angle Cp"},
                    { 12,"Angle Cpk" },
                    { 13,"Angle Cm" },
                    { 14,"Angle Cmk" }
        };
        #endregion

        #region Constants

        /// <summary v="SETTINGS_FILE">
        /// const for the Settings file name
        /// </summary>
        public const string SETTINGS_FILE = "\\ExcelExportSettings.xml";
        #endregion

        #region Public Properties


        /// <summary>
        /// Description is set only on the *_Name properties, which lets a caller list the columns
        /// by their display text. Each paired spec or control limit shares the Description placed
        /// on its upper-limit name.
        /// </summary>
        [Description("Readings Table")]
        /// <summary v="Readings_Table_Name">
        /// Readings Table Name
        /// </summary>
        public string Readings_Table_Name { get; set; }

        [Description("Statistics Required")]
        /// <summary v="Statistics_Required">
        /// When TRUE will export Drive Statistics to a separate Excel Sheet
        /// </summary>
        public bool Statistics_Required { get; set; }
        [Description("Statistics Table")]
        /// <summary v="Statistics_Table_Name">
        /// Statistics Table Name
        /// </summary>
        public string Statistics_Table_Name { get; set; }

        /// <summary d="Live_Torque_Value_Column_Name">
        /// Torque Value Column Name for Live Values
        /// </summary>
        /// <remarks>
        /// Stored in a separate table with a single row
        /// </remarks>

        [Description("Live Torque Value")]
        public string Live_Torque_Value_Column_Name { get; set; }

        /// <summary v="Live_Torque_Value_Column_Number">
        /// Position of the Torque Value column for Live Values
        /// </summary>
        public int Live_Torque_Value_Column_Number { get; set; }

        /// <summary v="Live_Torque_Value_Row_Number">
        /// Row number in the table for Live Torque values
        /// </summary>
        public int Live_Torque_Value_Row_Number { get; set; }


        /// <summary v="Live_Secondary_Value_Column_Name">
        /// Secondary Value Column Name for Live Values
        /// </summary>
        /// <remarks>
        /// Stored in a separate table with a single row
        /// </remarks>
        [Description("Live Secondary Value")]
        public string Live_Secondary_Value_Column_Name { get; set; }

        /// <summary v="Live_Secondary_Value_Column_Number">
        /// Position of the Secondary Value column for Live Values
        /// </summary>
        public int Live_Secondary_Value_Column_Number { get; set; }

        /// <summary v="Live_Secondary_Value_Row_Number">
        /// Row number in the table for Live Secondary Values
        /// </summary>
        public int Live_Secondary_Value_Row_Number { get; set; }

        /// <summary v="Serial_Number_Column_Name">
        /// Serial Number Column Name
        /// </summary>
        [Description("Serial Number")]
        public string Serial_Number_Column_Name { get; set; }

        /// <summary v="Serial_Number_Column_Number">
        /// Position of the Serial NUmber column
        /// </summary>
        public int Serial_Number_Column_Number { get; set; }

        /// <summary v="Date_Column_Name">
        /// Date Column Name
        /// </summary>
        [Description("Date")]
        public string Date_Column_Name { get; set; }

        /// <summary v="Date_Column_Number">
        /// Position of the Date column
        /// </summary>
        public int Date_Column_Number { get; set; }

        /// <summary v="Time_Value_Column_Name">
        /// Column name for Tine column
        /// </summary>
        [Description("Time")]
        public string Time_Column_Name { get; set; }

        /// <summary v="Time_Column_Number">
        /// Position of the Time column
        /// </summary>
        public int Time_Column_Number { get; set; }


        /// <summary v="Torque_Value_Column_Name">
        /// Column Name for Torque value column
        /// </summary>
        [Description("Torque Value")]
        public string Torque_Value_Column_Name { get; set; }


        /// <summary v="Torque_Value_Column_Numberr">
        /// Position of the Torque Value column
        /// </summary>
        public int Torque_Value_Column_Number { get; set; }

        /// <summary v="Torque_Units_Column_Name">
        /// Column Name for Torque Units column
        /// </summary>
        [Description("Torque Units")]
        public string Torque_Units_Column_Name { get; set; }

        /// <summary v="Torque_Units_Column_Number">
        /// Position of the Torque Units column
        /// </summary>
        public int Torque_Units_Column_Number { get; set; }

        /// <summary v="Torque_Status_Column_Name">
        /// ColumnName for Torque Status column
        /// </summary>
        [Description("Torque Status")]
        public string Torque_Status_Column_Name { get; set; }

        /// <summary v="Torque_Status_Column_Number">
        /// Position of the Torque Status column
        /// </summary>
        public int Torque_Status_Column_Number { get; set; }

        /// <summary v="Secondary_Value_Column_Name">
        /// Column Namn for Secondary Value Column
        /// </summary>
        [Description("Secondary Value")]
        public string Secondary_Value_Column_Name { get; set; }

        /// <summary v="Secondary_Value_Column_Number">
        /// Position of the Secondary Value column
        /// </summary>
        public int Secondary_Value_Column_Number { get; set; }

        /// <summary v="Secondary_Status_Column_Name">
        /// Column Name for Secondary Status Column
        /// </summary>
        [Description("Secondary Status")]
        public string Secondary_Status_Column_Name { get; set; }

        /// <summary v="Secondary_Status_Column_Number">
        /// Position for Secondary Status Column
        /// </summary>
        public int Secondary_Status_Column_Number { get; set; }

        /// <summary v="Direction_Column_Name">
        /// Column Name for Direction Column
        /// </summary>
        [Description("Direction")]
        public string Direction_Column_Name { get; set; }

        /// <summary v="Direction_Column_Number">
        /// Position for Direction Column
        /// </summary>
        public int Direction_Column_Number { get; set; }

        /// <summary class="Duration_Column_Name">
        /// Column Name for Duration Column
        /// </summary>
        [Description("Duration")]
        public string Duration_Column_Name { get; set; }

        /// <summary v="Duration_Column_Number">
        /// Position for Duration Column
        /// </summary>
        public int Duration_Column_Number { get; set; }
        
        /// <summary v="Torque_USL_Column_Name">
        /// Column Name for Torque Upper Spec Column
        /// </summary>
        [Description("Torque Spec Limits")]
        public string Torque_USL_Column_Name { get; set; }

        /// <summary v="Torque_Upper_Spec_Column_Number">
        /// Position for Torque Upper Spec Column
        /// </summary>
        public int Torque_USL_Column_Number { get; set; }
        
        /// <summary v="Torque_LSL_Column_Name">
        /// Column Name for Torque Lower Spec column
        /// </summary>
        public string Torque_LSL_Column_Name { get; set; }

        /// <summary v="Torque_Lower_Spec_Column_Number">
        /// Position for Torque Lower Spec Column
        /// </summary>
        public int Torque_LSL_Column_Number { get; set; }

        /// <summary v="Secondary_USL_Column_Name">
        /// Column Name for Secondary Upper Spec Column
        /// </summary>
        [Description("Secondary Spec Limits")]
        public string Secondary_USL_Column_Name { get; set; }

        /// <summary v="Secondary_USL_Column_Number">
        /// Position for Secondary Upper Spec Column
        /// </summary>
        public int Secondary_USL_Column_Number { get; set; }
        
        /// <summary v="Secondary_LSL_Column_Name">
        /// Column Name for Secondary Lower Spec column
        /// </summary>
        public string Secondary_LSL_Column_Name { get; set; }

        /// <summary v="Secondary_LSL_Column_Number">
        /// Position for Secondary Lower Spec Column
        /// </summary>
        public int Secondary_LSL_Column_Number { get; set; }
        
        /// <summary v="Torque_UCL_Column_Name">
        /// Column Name for Torque Upper Control Column
        /// </summary>
        [Description("Torque Control Limits")]
        public string Torque_UCL_Column_Name { get; set; }

        /// <summary v="Torque_UCL_Column_Number">
        /// Position for Torque Upper Control Column
        /// </summary>
        public int Torque_UCL_Column_Number { get; set; }
        
        /// <summary v="Torque_LCL_Column_Name">
        /// Column Name for Torque Lower Control column
        /// </summary>
        public string Torque_LCL_Column_Name { get; set; }

        /// <summary v="Torque_LCL_Column_Number">
        /// Position for Torque Lower Control Column
        /// </summary>
        public int Torque_LCL_Column_Number { get; set; }

        /// <summary v="Secondary_UCL_Column_Name">
        /// Column Name for Secondary Upper Control Column
        /// </summary>
        [Description("Secondary Control Limits")]
        public string Secondary_UCL_Column_Name { get; set; }

        /// <summary v="Secondary_UCL_Column_Number">
        /// Position for Secondary Upper Control Column
        /// </summary>
        public int Secondary_UCL_Column_Number { get; set; }
        
        /// <summary class="Secondary_LCL_Column_Name">
        /// Column Name for Secondary Lower Control column
        /// </summary>
        public string Secondary_LCL_Column_Name { get; set; }

        /// <summary v="Secondary_LCL_Column_Number">
        /// Position for Secondary Lower Control Column
        /// </summary>
        public int Secondary_LCL_Column_Number { get; set; }

        /// <summary class="Job_Name_Column_Name">
        /// Column Name for Job Name Column
        /// </summary>
        [Description("Job Name")]
        public string Job_Name_Column_Name { get; set; }

        /// <summary class="Job_Name_Column_Number">
        /// Position for Job Name Column
        /// </summary>
        public int Job_Name_Column_Number { get; set; }

        /// <summary class="Round_Name_Column_Name">
        /// Column Name for Round Name Column
        /// </summary>
        [Description("Round Name")]
        public string Round_Name_Column_Name { get; set; }

        /// <summary class="Round_Name_Column_Number">
        /// Position for Round Name Column
        /// </summary>
        public int Round_Name_Column_Number { get; set; }

        /// <summary class="Subgroup_Comment_Column_Name">
        /// Column Name for Subgroup Comment Column
        /// </summary>
        [Description("Subgroup Comment")]
        public string Subgroup_Comment_Column_Name { get; set; }

        /// <summary class="Subgroup_Comment_Column_Number">
        /// Position for Subgroup Comment Column
        /// </summary>
        public int Subgroup_Comment_Column_Number { get; set; }

        /// <summary class="Job_Comment_Column_Name">
        /// Column Name for Job Comment Column
        /// </summary>
        [Description("Job Comment")]
        public string Job_Comment_Column_Name { get; set; }

        /// <summary class="Job_Comment_Column_Number">
        /// Position for Job Comment Column
        /// </summary>
        public int Job_Comment_Column_Number { get; set; }

        /// <summary class="Subgroup_Reference_Column_Name">
        /// Column Name for Subgroup_Reference Column
        /// </summary>
        [Description("Subgroup Reference")]
        public string Subgroup_Reference_Column_Name { get; set; }

        /// <summary class="Subgroup_Reference_Column_Number">
        /// Position for Subgroup Reference Column
        /// </summary>
        public int Subgroup_Reference_Column_Number { get; set; }

        /// <summary class="User_Name_Column_Nume">
        /// Column Name for User Name Column
        /// </summary>
        [Description("User Name")]
        public string User_Name_Column_Name { get; set; }

        /// <summary class="User_Name_Column_Number">
        /// Position for User Name Column
        /// </summary>
        public int User_Name_Column_Number { get; set; }

        /// <summary class="Torque_Mean_Name">
        /// Row Name for Torque Mean Statistic
        /// </summary>
        [Description("Torque Mean")]
        public string Torque_Mean_Name { get; set; }

        /// <summary class="Torque_Mean_Row_Name">
        /// Row Number for Torque Mean Statistic
        /// </summary>
        public int Torque_Mean_Row_Number { get; set; }

        /// <summary class="Torque_Range_Name">
        /// Row Name for Torque Range Statistic
        /// </summary>
        [Description("Torque Range")]
        public string Torque_Range_Name { get; set; }

        /// <summary class="Torque_Range_Row_Name">
        /// Row Number for Torque Range Statistic
        /// </summary>
        public int Torque_Range_Row_Number { get; set; }

        /// <summary class="Torque_Sigma_Name">
        /// Row Name for Torque Sigma Statistic
        /// </summary>
        [Description("Torque Sigma")]
        public string Torque_Sigma_Name { get; set; }

        /// <summary class="Torque_Sigma_Row_Name">
        /// Row Number for Torque Sigma Statistic
        /// </summary>
        public int Torque_Sigma_Row_Number { get; set; }

        /// <summary class="Torque_Cp_Name">
        /// Row Name for Torque Cp Statistic
        /// </summary>
        [Description("Torque Cp")]
        public string Torque_Cp_Name { get; set; }

        /// <summary class="Torque_Cp_Row_Name">
        /// Row Number for Torque Cp Statistic
        /// </summary>
        public int Torque_Cp_Row_Number { get; set; }

        /// <summary class="Torque_Cpk_Name">
        /// Row Name for Torque Cpk Statistic
        /// </summary>
        [Description("Torque Cpk")]
        public string Torque_Cpk_Name { get; set; }

        /// <summary class="Torque_Cpk_Row_Name">
        /// Row Number for Torque Cpk Statistic
        /// </summary>
        public int Torque_Cpk_Row_Number { get; set; }

        /// <summary class="Torque_Cm_Name">
        /// Row Name for Torque Cm Statistic
        /// </summary>
        [Description("Torque Cm")]
        public string Torque_Cm_Name { get; set; }

        /// <summary class="Torque_Cm_Row_Name">
        /// Row Number for Torque Cm Statistic
        /// </summary>
        public int Torque_Cm_Row_Number { get; set; }

        /// <summary class="Torque_Cmk_Name">
        /// Row Name for Torque Cmk Statistic
        /// </summary>
        [Description("Torque Cmk")]
        public string Torque_Cmk_Name { get; set; }

        /// <summary class="Torque_Cmk_Row_Name">
        /// Row Number for Torque Cmk Statistic
        /// </summary>
        public int Torque_Cmk_Row_Number { get; set; }

        /// <summary class="Secondary_Mean_Name">
        /// Row Name for Secondary Mean Statistic
        /// </summary>
        [Description("Secondary Mean")]
        public string Secondary_Mean_Name { get; set; }

        /// <summary class="Secondary_Mean_Row_Name">
        /// Row Number for Secondary Mean Statistic
        /// </summary>
        public int Secondary_Mean_Row_Number { get; set; }

        /// <summary class="Secondary_Range_Name">
        /// Row Name for Secondary Range Statistic
        /// </summary>
        [Description("Secondary Range")]
        public string Secondary_Range_Name { get; set; }

        /// <summary class="Secondary_Range_Row_Name">
        /// Row Number for Secondary Range Statistic
        /// </summary>
        public int Secondary_Range_Row_Number { get; set; }

        /// <summary class="Secondary_Sigma_Name">
        /// Row Name for Secondary Sigma Statistic
        /// </summary>
        [Description("Secondary Sigma")]
        public string Secondary_Sigma_Name { get; set; }

        /// <summary  class="Secondary_Sigma_Row_Name">
        /// Row Number for Secondary Sigma Statistic
        /// </summary>
        public int Secondary_Sigma_Row_Number { get; set; }

        /// <summary class="Secondary_Cp_Name">
        /// Row Name for Secondary Cp Statistic
        /// </summary>
        [Description("Secondary Cp")]
        public string Secondary_Cp_Name { get; set; }

        /// <summary class="Secondary_Cp_RowName">
        /// Row Number for Secondary Cp Statistic
        /// </summary>
        public int Secondary_Cp_Row_Number { get; set; }

        /// <summary class="Secondary_Cpk_Name">
        /// Row Name for Secondary Cpk Statistic
        /// </summary>
        [Description("Secondary Cpk")]
        public string Secondary_Cpk_Name { get; set; }

        /// <summary class="Secondary_Cpk_Row_Number">
        /// Row Number for Secondary Cpk Statistic
        /// </summary>
        public int Secondary_Cpk_Row_Number { get; set; }

        /// <summary class="Secondary_Cm_Name">
        /// Row Name for Secondary Cm Statistic
        /// </summary>
        [Description("Secondary Cm")]
        public string Secondary_Cm_Name { get; set; }

        /// <summary class="Secondary_Cm_Row_Name">
        /// Row Number for Secondary Cm Statistic
        /// </summary>
        public int Secondary_Cm_Row_Number { get; set; }

        /// <summary class="Second_Cmk_Name">
        /// Row Name for Secondary Cmk Statistic
        /// </summary>
        [Description("Secondary Cmk")]
        public string Secondary_Cmk_Name { get; set; }

        /// <summary class="Secondary_Cmk_Row_Number">
        /// Row Number for Secondary Cmk Statistic
        /// </summary>
        public int Secondary_Cmk_Row_Number { get; set; }
        #endregion



        /// <summary>
        /// The current directory is read once, here. Changing the working directory later does not
        /// move the settings file; only SetSettingsFile does. XmlSerializer also runs this
        /// constructor when it loads a file, so every property starts at its default before the
        /// file's values are applied.
        /// </summary>
        public ExcelExportSettings()
        {
            // SETTINGS_FILE starts with a backslash because GetCurrentDirectory returns no
            // trailing separator. For example, "C:\App" plus "\ExcelExportSettings.xml" gives
            // "C:\App\ExcelExportSettings.xml".
            strSettingsFile = Directory.GetCurrentDirectory() + SETTINGS_FILE;
            // Defaults are set here, so a new instance is complete even if LoadSettings is never
            // called or fails.
            InitialiseProperties();  
        }

        /// <summary v="SetSettingsFile">
        /// Sets the name for the file to store the settings in
        /// </summary>
        /// <remarks>
        /// This is same as current directory with an alternative file name
        /// </remarks>
        /// <param name="P_strFilename">
        /// Name of the file to store the settings in
        /// </param>
        /// <returns>
        /// </returns>
        /// <example>
        /// <code>
        /// mysettings.SetSettingsFile("myFile.xml");
        /// </code>
        /// </example>
        public void  SetSettingsFile(string P_strFilename)
        {
            // The name is stored as given and is not checked. A relative name is resolved against
            // whatever the current directory is when the file is saved or loaded.
            strSettingsFile = P_strFilename;
        }

        /// <summary v="SaveSettings">
        /// Saves the Settings to the current settings file
        /// </summary>
        /// <remarks>
        /// The Settings will be stored in the XML format
        /// </remarks>
        /// <returns>
        /// </returns>
        /// <example>
        /// <code>
        /// mysettings.SaveSettings();
        /// </code>
        /// </example>
        public void SaveSettings()
        {
            // Writes every public read/write property and overwrites any existing file. A write
            // failure is only logged, so the caller cannot tell whether the save succeeded.
            SaveSettingsAs(strSettingsFile, this);
        }

        /// <summary v="LoadSettings">
        /// Load the Settings from the current Settings File
        /// </summary>
        /// <remarks>
        /// The Settings will be stored in the XML format
        /// </remarks>
        /// <returns>
        /// </returns>
        /// <example>
        /// <code>
        /// mysettings.LoadSettings();
        /// </code>
        /// </example>
        public ExcelExport.RESULT LoadSettings()
        {
            // OK is returned only when the file exists and deserialises. Both failure results
            // leave every property of this instance as it was before the call.
            ExcelExport.RESULT eRes = ExcelExport.RESULT.OK;
            // Values are loaded into a separate instance first, so a file that fails to parse
            // cannot leave this instance half overwritten.
            ExcelExportSettings udtSettings= new ExcelExportSettings();
            if (File.Exists(strSettingsFile))
            {
                // The file can vanish between the Exists check and the open. In that case the open
                // fails and the result is SETTINGS_FILE_INVALID, not SETTINGS_FILE_NOT_FOUND.
                eRes = LoadSettingsFrom(strSettingsFile, ref udtSettings);
                // Settings File found

                if (eRes == ExcelExport.RESULT.OK)
                {
                    // Every public setting is copied one by one, so this instance keeps its own
                    // settings file path. Any property added to the class must also be added to
                    // this list and to InitialiseProperties, or it will keep its default after
                    // loading. Elements missing from an older file still arrive holding the
                    // constructor defaults.
                    this.Readings_Table_Name = udtSettings.Readings_Table_Name;
                    this.Statistics_Required = udtSettings.Statistics_Required;
                    this.Statistics_Table_Name = udtSettings.Statistics_Table_Name;
                    this.Live_Torque_Value_Column_Name = udtSettings.Live_Torque_Value_Column_Name;
                    this.Live_Torque_Value_Column_Number = udtSettings.Live_Torque_Value_Column_Number;
                    this.Live_Torque_Value_Row_Number = udtSettings.Live_Torque_Value_Row_Number;
                    this.Live_Secondary_Value_Column_Name = udtSettings.Live_Secondary_Value_Column_Name;
                    this.Live_Secondary_Value_Column_Number = udtSettings.Live_Secondary_Value_Column_Number;
                    this.Live_Secondary_Value_Row_Number = udtSettings.Live_Secondary_Value_Row_Number;
                    this.Serial_Number_Column_Name = udtSettings.Serial_Number_Column_Name;
                    this.Serial_Number_Column_Number = udtSettings.Serial_Number_Column_Number;
                    this.Date_Column_Name = udtSettings.Date_Column_Name;
                    this.Date_Column_Number = udtSettings.Date_Column_Number;
                    this.Time_Column_Name = udtSettings.Time_Column_Name;
                    this.Time_Column_Number = udtSettings.Time_Column_Number;
                    this.Torque_Value_Column_Name = udtSettings.Torque_Value_Column_Name;
                    this.Torque_Value_Column_Number = udtSettings.Torque_Value_Column_Number;
                    this.Torque_Units_Column_Name = udtSettings.Torque_Units_Column_Name;
                    this.Torque_Units_Column_Number = udtSettings.Torque_Units_Column_Number;
                    this.Torque_Status_Column_Name = udtSettings.Torque_Status_Column_Name;
                    this.Torque_Status_Column_Number = udtSettings.Torque_Status_Column_Number;
                    this.Secondary_Value_Column_Name = udtSettings.Secondary_Value_Column_Name;
                    this.Secondary_Value_Column_Number = udtSettings.Secondary_Value_Column_Number;
                    this.Secondary_Status_Column_Name = udtSettings.Secondary_Status_Column_Name;
                    this.Secondary_Status_Column_Number = udtSettings.Secondary_Status_Column_Number;
                    this.Direction_Column_Name = udtSettings.Direction_Column_Name;
                    this.Direction_Column_Number = udtSettings.Direction_Column_Number;
                    this.Duration_Column_Name = udtSettings.Duration_Column_Name;
                    this.Duration_Column_Number = udtSettings.Duration_Column_Number;
                    this.Torque_USL_Column_Name = udtSettings.Torque_USL_Column_Name;
                    this.Torque_USL_Column_Number = udtSettings.Torque_USL_Column_Number;
                    this.Torque_LSL_Column_Name = udtSettings.Torque_LSL_Column_Name;
                    this.Torque_LSL_Column_Number = udtSettings.Torque_LSL_Column_Number;
                    this.Secondary_USL_Column_Name = udtSettings.Secondary_USL_Column_Name;
                    this.Secondary_USL_Column_Number = udtSettings.Secondary_USL_Column_Number;
                    this.Secondary_LSL_Column_Name = udtSettings.Secondary_LSL_Column_Name;
                    this.Secondary_LSL_Column_Number = udtSettings.Secondary_LSL_Column_Number;
                    this.Torque_UCL_Column_Name = udtSettings.Torque_UCL_Column_Name;
                    this.Torque_UCL_Column_Number = udtSettings.Torque_UCL_Column_Number;
                    this.Torque_LCL_Column_Name = udtSettings.Torque_LCL_Column_Name;
                    this.Torque_LCL_Column_Number = udtSettings.Torque_LCL_Column_Number;
                    this.Secondary_UCL_Column_Name = udtSettings.Secondary_UCL_Column_Name;
                    this.Secondary_UCL_Column_Number = udtSettings.Secondary_UCL_Column_Number;
                    this.Secondary_LCL_Column_Name = udtSettings.Secondary_LCL_Column_Name;
                    this.Secondary_LCL_Column_Number = udtSettings.Secondary_LCL_Column_Number;
                    this.Job_Name_Column_Name = udtSettings.Job_Name_Column_Name;
                    this.Job_Name_Column_Number = udtSettings.Job_Name_Column_Number;
                    this.Round_Name_Column_Name = udtSettings.Round_Name_Column_Name;
                    this.Round_Name_Column_Number = udtSettings.Round_Name_Column_Number;
                    this.Subgroup_Comment_Column_Name = udtSettings.Subgroup_Comment_Column_Name;
                    this.Subgroup_Comment_Column_Number = udtSettings.Subgroup_Comment_Column_Number;
                    this.Job_Comment_Column_Name = udtSettings.Job_Comment_Column_Name;
                    this.Job_Comment_Column_Number = udtSettings.Job_Comment_Column_Number;
                    this.Subgroup_Reference_Column_Name = udtSettings.Subgroup_Reference_Column_Name;
                    this.Subgroup_Reference_Column_Number = udtSettings.Subgroup_Reference_Column_Number;
                    this.User_Name_Column_Name = udtSettings.User_Name_Column_Name;
                    this.User_Name_Column_Number = udtSettings.User_Name_Column_Number;
                    this.Torque_Mean_Name = udtSettings.Torque_Mean_Name;
                    this.Torque_Mean_Row_Number = udtSettings.Torque_Mean_Row_Number;
                    this.Torque_Range_Name = udtSettings.Torque_Range_Name;
                    this.Torque_Range_Row_Number = udtSettings.Torque_Range_Row_Number;
                    this.Torque_Sigma_Name = udtSettings.Torque_Sigma_Name;
                    this.Torque_Sigma_Row_Number = udtSettings.Torque_Sigma_Row_Number;
                    this.Torque_Cp_Name = udtSettings.Torque_Cp_Name;
                    this.Torque_Cp_Row_Number = udtSettings.Torque_Cp_Row_Number;
                    this.Torque_Cpk_Name = udtSettings.Torque_Cpk_Name;
                    this.Torque_Cpk_Row_Number = udtSettings.Torque_Cpk_Row_Number;
                    this.Torque_Cm_Name = udtSettings.Torque_Cm_Name;
                    this.Torque_Cm_Row_Number = udtSettings.Torque_Cm_Row_Number;
                    this.Torque_Cmk_Name = udtSettings.Torque_Cmk_Name;
                    this.Torque_Cmk_Row_Number = udtSettings.Torque_Cmk_Row_Number;
                    this.Secondary_Mean_Name = udtSettings.Secondary_Mean_Name;
                    this.Secondary_Mean_Row_Number = udtSettings.Secondary_Mean_Row_Number;
                    this.Secondary_Range_Name = udtSettings.Secondary_Range_Name;
                    this.Secondary_Range_Row_Number = udtSettings.Secondary_Range_Row_Number;
                    this.Secondary_Sigma_Name = udtSettings.Secondary_Sigma_Name;
                    this.Secondary_Sigma_Row_Number = udtSettings.Secondary_Sigma_Row_Number;
                    this.Secondary_Cp_Name = udtSettings.Secondary_Cp_Name;
                    this.Secondary_Cp_Row_Number = udtSettings.Secondary_Cp_Row_Number;
                    this.Secondary_Cpk_Name = udtSettings.Secondary_Cpk_Name;
                    this.Secondary_Cpk_Row_Number = udtSettings.Secondary_Cpk_Row_Number;
                    this.Secondary_Cm_Name = udtSettings.Secondary_Cm_Name;
                    this.Secondary_Cm_Row_Number = udtSettings.Secondary_Cm_Row_Number;
                    this.Secondary_Cmk_Name = udtSettings.Secondary_Cmk_Name;
                    this.Secondary_Cmk_Row_Number = udtSettings.Secondary_Cmk_Row_Number;
                }
            }
            else
            {
                // Settings File not found
                eRes = ExcelExport.RESULT.SETTINGS_FILE_NOT_FOUND;
                // Nothing is written to disk here, so the file stays missing until SaveSettings is
                // called. The instance keeps its current values, which are the defaults if nothing
                // else has changed them.
                Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "LoadSettings", "Settings File " + strSettingsFile + " doesn't exist. Settings recreated using defaults", "", "");
            }
            return eRes;
        }

        /// <summary v="SaveSettingsAs">
        /// Saves the Settings to the given file
        /// </summary>
        /// <param name="P_strFilename">
        /// File in which to store the settings
        /// </param>
        /// <param name="P_udtSettings">
        /// Settings to store in the file
        /// </param>
        /// <remarks>
        /// The Settings will be stored in the XML format
        /// </remarks>
        /// <returns>
        /// </returns>
        /// <example>
        /// <code>
        /// SaveSettingsAs("MyFile.xml", mysettings);
        /// </code>
        /// </example>
        private static void SaveSettingsAs(string P_strFilename, ExcelExportSettings P_udtSettings)
        {
            // All exceptions are caught so that a bad path, access denial or full disk cannot
            // escape from SaveSettings. A partly written file may remain after a failure.
            try
            {
                // StreamWriter creates the file or truncates an existing one. The using block
                // makes sure the file is closed even if Serialize throws.
                using(StreamWriter writer = new StreamWriter(P_strFilename))
                {
                    // XmlSerializer writes only public instance read/write properties. The static
                    // dictionaries, the constants and strSettingsFile are never written to the
                    // file.
                    XmlSerializer serWriter = new XmlSerializer(typeof(ExcelExportSettings));
                    serWriter.Serialize(writer, P_udtSettings);
                }
            }
            catch (Exception exp)
            {
                Logging.Logging.AddEvent(Logging.LogEvent.TYPE.FATAL, "SaveSettingsAs", "Exception Error Logged when attempting to save Settings File " + P_strFilename + ": " + exp.Message, "", "");
            }
        }

        /// <summary v="LoadSettingsFrom">
        /// Loads the Excel Export Settings from the given file
        /// </summary>
        /// <param name="P_strFilename">
        /// File from which to load the settings
        /// </param>
        /// <param name="P_udtSettings">
        /// Settings loaded from the file
        /// </param>
        /// <remarks>
        /// The Settings will be stored in the XML format
        /// </remarks>
        /// <returns>
        /// </returns>
        /// <example>
        /// <code>
        /// LoadSettingsFrom("MyFile.xml", ref mysettings);
        /// </code>
        /// </example>
        private static ExcelExport.RESULT LoadSettingsFrom(string P_strFilename, ref ExcelExportSettings P_udtSettings)
        {
            // The serializer is built before the try, so an exception raised while building it is
            // not caught here and reaches the caller.
            XmlSerializer colReader = new XmlSerializer(typeof(ExcelExportSettings));
            ExcelExport.RESULT eRes = ExcelExport.RESULT.OK;
            try
            {
                // FileMode.Open requires the file to exist already; it is opened for reading only. Any
                // open, read or format error is turned into SETTINGS_FILE_INVALID by the catch below.
                using(FileStream rsReader = new FileStream(P_strFilename, FileMode.Open, FileAccess.Read))
                {
                    // The ref argument is replaced only when deserialisation succeeds. On failure
                    // it keeps the object the caller passed in.
                    P_udtSettings = (ExcelExportSettings)colReader.Deserialize(rsReader);
                    rsReader.Close();
                }
            }
            catch (Exception exp)
            {
                eRes = ExcelExport.RESULT.SETTINGS_FILE_INVALID;
                Logging.Logging.AddEvent(LogEvent.TYPE.FATAL, "LoadSettingsFrom", "Exception Error Logged when attempting to load Settings File " + P_strFilename + ": " + exp.Message, "", "");
            }
            return eRes;
        }

        #region Internal Functions

        /// <summary v="InitialiseProperties">
        /// Initialises Excel Export Settings
        /// </summary>
        private void InitialiseProperties()
        {
            // Every property gets a value here, so a fresh instance, and each value that a loaded
            // file leaves out, has a known starting point.
            Readings_Table_Name = DEFAULT_READINGS_TABLE_NAME;
            Statistics_Required = true;
            Statistics_Table_Name = DEFAULT_STATISTICS_TABLE_NAME;
            // The default names come from the shared dictionaries by their fixed keys. If a key is
            // removed or renumbered in a dictionary, this method throws KeyNotFoundException from
            // the constructor.
            Live_Torque_Value_Column_Name = VELNOTIX_LIVE_NAMES[1];
            // The live value cells start at column 0 and row 0. Readers of these numbers must
            // accept 0 as a value.
            Live_Torque_Value_Column_Number = 0;
            Live_Torque_Value_Row_Number = 0;
            Live_Secondary_Value_Column_Name = VELNOTIX_LIVE_NAMES[2];
            Live_Secondary_Value_Column_Number = 0;
            Live_Secondary_Value_Row_Number = 0;
            Serial_Number_Column_Name = VELNOTIX_COLUMN_NAMES[1];
            Serial_Number_Column_Number = 0;
            Date_Column_Name = VELNOTIX_COLUMN_NAMES[2];
            Date_Column_Number = 0;
            Time_Column_Name = VELNOTIX_COLUMN_NAMES[3];
            Time_Column_Number = 0;
            Torque_Value_Column_Name = VELNOTIX_COLUMN_NAMES[4];
            // In the default readings layout, positions 1 to 8 go in turn to Torque, Angle,
            // Direction, Duration, Torque USL, Torque LSL, Angle USL and Angle LSL. Every other
            // reading column defaults to 0.
            Torque_Value_Column_Number = 1;
             Torque_Units_Column_Name = VELNOTIX_COLUMN_NAMES[5];
            Torque_Units_Column_Number = 0;
            Torque_Status_Column_Name = VELNOTIX_COLUMN_NAMES[6];
            Torque_Status_Column_Number = 0;
             // The secondary value is given the default name "Angle" from VELNOTIX_COLUMN_NAMES, so
             // the Secondary_* properties carry the Angle captions by default.
             Secondary_Value_Column_Name = VELNOTIX_COLUMN_NAMES[7];
            Secondary_Value_Column_Number = 2;
             Secondary_Status_Column_Name = VELNOTIX_COLUMN_NAMES[8];
            Secondary_Status_Column_Number = 0;
            Direction_Column_Name = VELNOTIX_COLUMN_NAMES[9];
            Direction_Column_Number = 3;
            Duration_Column_Name = VELNOTIX_COLUMN_NAMES[10];
            Duration_Column_Number = 4;
             Torque_USL_Column_Name = VELNOTIX_COLUMN_NAMES[11]; ;
            Torque_USL_Column_Number = 5;
            Torque_LSL_Column_Name = VELNOTIX_COLUMN_NAMES[12];
            Torque_LSL_Column_Number = 6;
             Secondary_USL_Column_Name =  VELNOTIX_COLUMN_NAMES[13];
            Secondary_USL_Column_Number = 7;
             Secondary_LSL_Column_Name = VELNOTIX_COLUMN_NAMES[14];
            Secondary_LSL_Column_Number = 8;
            Torque_UCL_Column_Name = VELNOTIX_COLUMN_NAMES[15];
            Torque_UCL_Column_Number = 0;
            Torque_LCL_Column_Name = VELNOTIX_COLUMN_NAMES[16];
            Torque_LCL_Column_Number = 0;
            Secondary_UCL_Column_Name = VELNOTIX_COLUMN_NAMES[17];
            Secondary_UCL_Column_Number = 0;
            Secondary_LCL_Column_Name = VELNOTIX_COLUMN_NAMES[18]; ;
            Secondary_LCL_Column_Number = 0;
            Job_Name_Column_Name = VELNOTIX_COLUMN_NAMES[19];
            Job_Name_Column_Number = 0;
            Round_Name_Column_Name = VELNOTIX_COLUMN_NAMES[20]; ;
            Round_Name_Column_Number = 0;
            Subgroup_Comment_Column_Name = VELNOTIX_COLUMN_NAMES[21];
            Subgroup_Comment_Column_Number = 0;
            Job_Comment_Column_Name = VELNOTIX_COLUMN_NAMES[22]; ;
            Job_Comment_Column_Number = 0;
            Subgroup_Reference_Column_Name = VELNOTIX_COLUMN_NAMES[23];
            Subgroup_Reference_Column_Number = 0;
            User_Name_Column_Name = VELNOTIX_COLUMN_NAMES[24]; 
            User_Name_Column_Number = 0;
             Torque_Mean_Name = VELNOTIX_STATISTIC_NAMES[1];
            // In the default statistics layout, Torque Mean, Range, Sigma, Cm and Cmk take rows 1
            // to 5. Cp and Cpk are left at 0.
            Torque_Mean_Row_Number = 1;
             Torque_Range_Name = VELNOTIX_STATISTIC_NAMES[2];
            Torque_Range_Row_Number = 2;
            Torque_Sigma_Name = VELNOTIX_STATISTIC_NAMES[3];
            Torque_Sigma_Row_Number = 3;
            Torque_Cp_Name = VELNOTIX_STATISTIC_NAMES[4];
            Torque_Cp_Row_Number = 0;
            Torque_Cpk_Name = VELNOTIX_STATISTIC_NAMES[5];
            Torque_Cpk_Row_Number = 0;
            Torque_Cm_Name = VELNOTIX_STATISTIC_NAMES[6];
            Torque_Cm_Row_Number = 4;
            Torque_Cmk_Name =  VELNOTIX_STATISTIC_NAMES[7];
            Torque_Cmk_Row_Number = 5;
            Secondary_Mean_Name = VELNOTIX_STATISTIC_NAMES[8];
            // The secondary statistics start at row 12, leaving rows 6 to 11 unused between the
            // two groups. Secondary Cp and Cpk are also left at 0.
            Secondary_Mean_Row_Number = 12;
            Secondary_Range_Name = VELNOTIX_STATISTIC_NAMES[9];
            Secondary_Range_Row_Number = 13;
             Secondary_Sigma_Name = VELNOTIX_STATISTIC_NAMES[10];
            Secondary_Sigma_Row_Number = 14;
            Secondary_Cp_Name = VELNOTIX_STATISTIC_NAMES[11];
            Secondary_Cp_Row_Number = 0;
            Secondary_Cpk_Name = VELNOTIX_STATISTIC_NAMES[12];
            Secondary_Cpk_Row_Number = 0;
             Secondary_Cm_Name = VELNOTIX_STATISTIC_NAMES[13];
            Secondary_Cm_Row_Number = 15;
             Secondary_Cmk_Name = VELNOTIX_STATISTIC_NAMES[14];
            Secondary_Cmk_Row_Number = 16;
        }
        #endregion
    }
}
