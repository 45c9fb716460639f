/*
 * Runs as an installer custom action that puts a theme and shortcut in place after the base
 * install. It reads the setup source folder and the assembly path from Context.Parameters. It
 * extracts Theme.zip with a bundled 7za.exe into the install folder. If extraction returns exit
 * code 0 and the extracted Theme folder holds .ico files, it creates a desktop shortcut to
 * Readings Capture.exe using the first icon. It then launches the driver setup if that file
 * exists, regardless of the theme outcome. Every failure branch shows a warning box and lets the
 * install continue rather than throwing.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using IWshRuntimeLibrary;

namespace Install_Theme
{
    /// <summary>
    /// With RunInstaller(true), installer tooling creates and runs this class.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class InstallTheme : Installer
    {
        /// <summary>
        /// Context.Parameters must contain this key and ASSEMBLY_PATH; for a missing key the
        /// indexer yields null and the following ToString throws.
        /// </summary>
        private const string SOURCE_DIR = "SrcDir";
        private const string ASSEMBLY_PATH = "assemblypath";
        /// <summary>
        /// Removed from the assembly path to leave its folder, e.g. "C:\App\Install Theme.dll"
        /// becomes "C:\App".
        /// </summary>
        private const string ASSEMBLY_NAME = @"\Install Theme.dll";

        /// <summary>
        /// These pieces build: x "&lt;zip&gt;" -aoa -o"&lt;install dir&gt;". The -aoa switch
        /// overwrites existing files without prompting.
        /// </summary>
        private const string UNZIP_ARGUMENT = "x \"";
        private const string UNZIP_EXE = @"\7za.exe";
        private const string THEME_ZIP = "Theme.zip";
        private const string THEME_DIRECTORY = @"\Theme";
        private const string UNZIP_PARAMETERS = "\" -aoa -o\"";
        private const string QUOTES = "\"";
        private const string ICON_FILES = "*.ico";

        private const string SHORTCUT_NAME = @"\Readings Capture.lnk";
        private const string READING_CAPTURE_DESCRIPTION = "Readings Capture";
        private const string READING_CAPTURE_NAME = @"\Readings Capture.exe";
        private const string STM_DRIVER_NAME = @"\VCP_V1.5.0_Setup_W8_x64_64bits.exe";
        private const byte FIRST_ENTRY = 0;
        string strThemeFile;
        string strInstallDirectory;
        string strCommandLine;
        string strArguments;
        string strThemePath;
        public InstallTheme()
        {
        }

        public override void Install(IDictionary P_stateSaver)
        {
            base.Install(P_stateSaver);

            // Get Source Directory of installation file

            strThemeFile = Context.Parameters[SOURCE_DIR].ToString();
            // THEME_ZIP is appended with no separator, so the source folder must already end in a
            // backslash, e.g. "C:\\Setup\\" gives "C:\Setup\Theme.zip".
            strThemeFile = strThemeFile.Replace(@"\\", @"\");
            strThemeFile = strThemeFile + THEME_ZIP;

            // Get Self Installating directory
            // Get Self Installating Name

            strInstallDirectory = Context.Parameters[ASSEMBLY_PATH].ToString();
            strInstallDirectory = strInstallDirectory.Replace(ASSEMBLY_NAME, "");

            //Check if Theme exists
            if (File.Exists(strThemeFile))
            {
              // Extract Theme.zip to install directory

              strCommandLine = QUOTES + strInstallDirectory + UNZIP_EXE + QUOTES;
              // For example, with zip "C:\Setup\Theme.zip" and folder "C:\App", the arguments are
              // x "C:\Setup\Theme.zip" -aoa -o"C:\App".
              strArguments = UNZIP_ARGUMENT + strThemeFile + UNZIP_PARAMETERS + strInstallDirectory + QUOTES;

                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    Arguments = strArguments,
                    FileName = strCommandLine,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                };

                int exitCode;
                using (Process theProc = Process.Start(startInfo))
                {
                    // Waiting for exit guarantees the files are extracted before the exit code and
                    // the Theme folder are read.
                    theProc.WaitForExit();
                    exitCode = theProc.ExitCode;
                }

                if (exitCode == 0)
                {
                    // Check extracted Theme directory contains icon files (.ico)

                    strThemePath = strInstallDirectory + THEME_DIRECTORY;
                    // Only the top level of the Theme folder is searched. If the archive did not
                    // create that folder, this call throws.
                    string[] IconFiles = Directory.GetFiles(strThemePath, ICON_FILES);

                    if (IconFiles.Length > 0)
                    {
                        // Put shortcut on desktop                 

                        WshShell wshShell = new IWshRuntimeLibrary.WshShell();
                        string strDesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

                        string strShortcutPath = strDesktopPath + SHORTCUT_NAME;

                        // CreateShortcut only prepares the object at this path; nothing is written
                        // yet.
                        IWshShortcut Shortcut = (IWshShortcut)wshShell.CreateShortcut(strShortcutPath);                 
                        Shortcut.IconLocation = IconFiles[FIRST_ENTRY];
                        Shortcut.Description = READING_CAPTURE_DESCRIPTION;
                        Shortcut.WorkingDirectory = strInstallDirectory;
                        Shortcut.TargetPath = strInstallDirectory + READING_CAPTURE_NAME;
                        // Writes the .lnk file, replacing any existing shortcut at the same path.
                        Shortcut.Save();                        
                    }
                    else
                    {
                      MessageBox.Show("No icons found in Theme", "", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    }
                }
                else
                {
                  MessageBox.Show("Theme ZIP file not extracted. 7za Exit Code = " + exitCode.ToString(), "", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
            }
            else
            {
                MessageBox.Show("Theme ZIP file not found", "", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }



            // Check STM Driver exists

            string strFilePath = strInstallDirectory + STM_DRIVER_NAME;
            // This check runs whether or not the theme steps succeeded.
            if (File.Exists(strFilePath))
            {
              // The driver setup is started without waiting, so Install returns while it may still
              // be running.
              Process.Start(strFilePath);
            }
            else
            {
              MessageBox.Show("STM Driver not found", "", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
        }     
    }
}
