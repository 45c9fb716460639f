using Velnotix.AutoPrintConversion;
using Velnotix.Communication;
using Velnotix.Communication.Devices;
using Velnotix.Communication.EventsAndDelegates;
using Velnotix.Communication.Interfaces;
using Velnotix.Communication.SerialCommunication;
using Velnotix.ExcelExport;
using Velnotix.UI.WPF;
using Velnotix.UI.WPF.Models;
using MadWizard.WinUSBNet;
using Microsoft.Win32;
using ModuleLandingPage.Utility;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using RJCP.IO.Ports;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Interop;

namespace ModuleLandingPage.ViewModels
{
    /// <summary>
    /// Runs one capture session at a time. It polls COM ports, connects to the chosen port, and
    /// sends each converted reading to a CSV file and a live Excel workbook. The session ends on
    /// disconnect, on USB removal, or when the session workbook closes.
    /// </summary>
    public class ViewCaptureProcedureViewModel : BindableBase
    {
        #region members fields

        private string _message;

        private ObservableCollection<string> _comPortsAvailable;

        private string _selectedComPort;

        private Guid _selectedComPortGuid;

        private IDevice _IVelnotixCapturingDevice;

        private IDevCommunication _ICommunicationMedium;

        private FileInfo _templateFileInfo;

        private readonly AutoPrintConversion AutoConversion = new AutoPrintConversion();
        private readonly ExcelExport ExcelExportDLL = new ExcelExport();

        private string _currentSessionOutputFile;

        /// <summary>
        /// True from the start of a connect until a disconnect begins. The timer and USB removal
        /// read it to decide whether a session is live.
        /// </summary>
        private bool boolInProgress = false;
        private string _templateName = "";
        /// <summary>
        /// Elapsed fires on a thread-pool thread, so OnTimedEvent runs off the UI thread.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer();

        IntPtr hMainwindow;
        Guid guidPorts;
        USBNotifier usbNotifier;
        #endregion

        #region commands

        /// <summary>
        /// Gets or sets delegate command for browse button
        /// </summary>
        public DelegateCommand BrowseForTemplate { get; set; }

        /// <summary>
        /// Gets or sets delegate command for connection button
        /// </summary>
        public DelegateCommand ConnectToDevice { get; set; }

        /// <summary>
        /// Gets or sets delegate command for disconnection button
        /// </summary>
        public DelegateCommand DisconnectFromDevice { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Gets and sets message of the view model
        /// </summary>
        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        /// <summary>
        /// Gets and sets collection of all the COM ports present
        /// </summary>
        public ObservableCollection<string> ComPortsAvailable
        {
            get => _comPortsAvailable;
            set => SetProperty(ref _comPortsAvailable, value);
        }

        /// <summary>
        /// Gets and sets the selected com port
        /// </summary>
        public string SelectedComPort
        {
            get => _selectedComPort;
            set => SetProperty(ref _selectedComPort, value);
        }

        /// <summary>
        /// Gets and sets the selected com port guid
        /// </summary>
        public Guid SelectedComPortGuid
        {
            get => _selectedComPortGuid;
            set => SetProperty(ref _selectedComPortGuid, value);
        }

        private bool _isComSelectionEnabled;

        /// <summary>
        /// Gets and sets the status of the Com selection enabled dropdown menu
        /// </summary>
        public bool IsCommsSelectionEnabled
        {
            get => _isComSelectionEnabled;
            set => SetProperty(ref _isComSelectionEnabled, value);
        }

        private string _templateFileAddress;

        /// <summary>
        /// Gets and sets the associated excel file address
        /// </summary>
        public string TemplateFileAddress
        {
            get => _templateFileAddress;
            set => SetProperty(ref _templateFileAddress, value);
        }

        private string _templateFilePath;

        /// <summary>
        /// Gets and sets the associated excel file path
        /// </summary>
        public string TemplateFilePath
        {
            get => _templateFilePath;
            set => SetProperty(ref _templateFilePath, value);
        }

        private string _templateSettingsFileAddress;

        /// <summary>
        /// Gets and sets the associated excel settings file path
        /// </summary>
        public string TemplateSettingsFileAddress
        {
            get => _templateSettingsFileAddress;
            set => SetProperty(ref _templateSettingsFileAddress, value);
        }

        /// <summary>
        /// Gets and sets the associated excel file info
        /// </summary>
        public FileInfo TemplateFileInfo
        {
            get => _templateFileInfo;
            set => SetProperty(ref _templateFileInfo, value);
        }

        /// <summary>
        /// Gets and sets the name of the template file 
        /// </summary>
        public string TemplateName
        {
            get => _templateName;
            set => SetProperty(ref _templateName, value);
        }

        /// <summary>
        /// Gets and stes the current session name
        /// </summary>
        public string CurrentSessionOutputFile
        {
            get => _currentSessionOutputFile;
            // Plain setter, so changes raise no PropertyChanged.
            set => _currentSessionOutputFile = value;
        }
        #region some constants

        /// <summary>
        /// The settings XML sits beside the template with the same name, e.g. Plan.xlsx or Plan.xls
        /// gives Plan.xml.
        /// </summary>
        private const string TEMPLATE_EXTENSION = ".xlsx";
        private const string EXCEL_EXTENSION = ".xls";
        private const string XML_EXTENSION = ".xml";

        /// <summary>
        /// Device interface class of COM ports, given to USBNotifier. Any removal in this class
        /// while a session is live ends it.
        /// </summary>
        private const string COM_PORT_DEVICES = "86E0D1E0-8089-11D0-9CE4-08003E301F73";

        /// <summary>
        /// Fast is used only when SlowSpeedSelected is false, so Slow wins if both are set.
        /// </summary>
        private const int FAST_BAUD_RATE = 921600;
        private const int SLOW_BAUD_RATE = 9600;

        #endregion

        #region active controls status

        private bool _canConnect;

        /// <summary>
        /// Gets and sets whether the connection can be established
        /// </summary>
        public bool CanConnect
        {
            get => _canConnect;
            set => SetProperty(ref _canConnect, value);
        }

        private bool _canDisconnect;

        /// <summary>
        /// Gets and sets whether the disconnection from the device can be established
        /// </summary>
        public bool CanDisconnect
        {
            get => _canDisconnect;
            set => SetProperty(ref _canDisconnect, value);
        }

        private bool _canBrowseForTemplate;

        /// <summary>
        /// Gets and sets whether the browsing for the template can be started
        /// </summary>
        public bool CanBrowseForTemplate
        {
            get => _canBrowseForTemplate;
            set => SetProperty(ref _canBrowseForTemplate, value);
        }

        #endregion

        #region Baud Rate Selection

        private bool _FastSpeedselected;

        /// <summary>
        /// Gets and sets whether the fast speed is selected
        /// </summary>
        public bool FastSpeedSelected
        {
            get => _FastSpeedselected;
            set => SetProperty(ref _FastSpeedselected, value);
        }

        private bool _slowSpeedselected;

        /// <summary>
        /// Gets and sets whether the slow speed is selected
        /// </summary>
        public bool SlowSpeedSelected
        {
            get => _slowSpeedselected;
            set => SetProperty(ref _slowSpeedselected, value);
        }

        /// <summary>
        /// Gets and sets the general settings
        /// </summary>
        public GeneralSettings GeneralSettings { get; set; }

        private string _backgroundImagePath;

        /// <summary>
        /// Gets and sets the background image path
        /// </summary>
        public string BackgroundImagePath
        {
            get => _backgroundImagePath;
            set => SetProperty(ref _backgroundImagePath, value);
        }

        private ProgressReporting _progressReportingValue;

        /// <summary>
        /// Gets and sets the progress reporting information
        /// </summary>
        public ProgressReporting ProgressReportingValue
        {
            get => _progressReportingValue;
            set => SetProperty(ref _progressReportingValue, value);
        }

        #endregion

        #endregion



        public ViewCaptureProcedureViewModel()
        {
            // ObservesProperty re-queries CanExecute whenever the named Can* property changes, so
            // setting those properties is what enables or disables the buttons.
            BrowseForTemplate = new DelegateCommand(BrowseForExcelTemplate, CheckWhetherCanBrowseForTemplate)
                .ObservesProperty(() => CanBrowseForTemplate);

            ConnectToDevice = new DelegateCommand(StartConnectionToDevice, CheckWhetherDeviceReadyToConnect)
                .ObservesProperty(() => CanConnect);

            DisconnectFromDevice = new DelegateCommand(StartDisconnectionFromDevice, CheckWhetherReadyToDisconnect)
                .ObservesProperty(() => CanDisconnect);

            CanConnect = true;

            CanDisconnect = false;

            CanBrowseForTemplate = true;
            // Slow is the default; saved settings may override it.
            FastSpeedSelected = false;
            SlowSpeedSelected = true;

            // Must precede LoadSettings, which needs ComPortsAvailable filled to restore the last
            // port. It also starts the polling timer.
            LoadPortsData();


            // Load the settings, including default values
            LoadSettings();

            ProgressReportingValue = new ProgressReporting(Visibility.Collapsed, "", true, 0);
            Theme.InProgress = false;
            // Connect needs at least one port and a template, which LoadSettings may have
            // restored.
            CanConnect = ComPortsAvailable.Count > 0 && TemplateName != string.Empty;
        }

        /// <summary>
        /// Loads last saved settings
        /// </summary>
        private void LoadSettings()
        {
            // Single-class settings
            GeneralSettings newSettings = new GeneralSettings();
            GeneralSettings = newSettings.LoadSettings();
            // When no settings load, defaults are saved and reloaded, and no saved template, port
            // or speed is applied.
            if (GeneralSettings == null)
            {
                // Create settings file
                newSettings.SaveSettings();
                GeneralSettings = newSettings.LoadSettings();
            }
            else
            {
                // A saved template that no longer exists is ignored, leaving TemplateName empty
                // and connect disabled.
                if(File.Exists(GeneralSettings.TemplateFilePath))
                {
                    TemplateFileAddress = GeneralSettings.TemplateFilePath;
                    TemplateFileInfo = new FileInfo(TemplateFileAddress);
                    TemplateName = TemplateFileInfo.Name;
                }

                // The last port is restored only if it is present now; otherwise the first port
                // from LoadPortsData stays selected.
                if (ComPortsAvailable.Contains(GeneralSettings.LastSelectedSerialPort)) 
                    SelectedComPort = GeneralSettings.LastSelectedSerialPort;
    
                FastSpeedSelected = !GeneralSettings.SlowSpeedChecked;
                SlowSpeedSelected = GeneralSettings.SlowSpeedChecked;
            }

            VisualAppearanceSettings newVisualSettings = new VisualAppearanceSettings();
            VisualAppearanceSettings visualSettings = newVisualSettings.LoadSettings();
            // Visual appearance can be default
            if (visualSettings == null)
            {
                // Create settings file
                newVisualSettings.SaveSettings();
                visualSettings = newVisualSettings.LoadSettings();
            }
            if (visualSettings != null)
            {
                // Relative to the working directory: with it at C:\App and a background of bg.png
                // this gives C:\App\Theme\bg.png.
                string currentDir = System.IO.Directory.GetCurrentDirectory() + "\\Theme\\";
                BackgroundImagePath = currentDir + visualSettings.CustomBranding.SoftwareBodyBackground;
            }
        }

        /// <summary>
        /// Checks whether browsing can be commenced
        /// </summary>
        private bool CheckWhetherCanBrowseForTemplate() { return CanBrowseForTemplate; }

        /// <summary>
        /// Checks whether the device ready to connect
        /// </summary>
        private bool CheckWhetherDeviceReadyToConnect() { return CanConnect; }

        /// <summary>
        /// Checks whether the device ready to disconnect
        /// </summary>
        private bool CheckWhetherReadyToDisconnect() { return CanDisconnect; }

        /// <summary>
        /// Browses for the template excel file
        /// </summary>
        private void BrowseForExcelTemplate()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = @"Select Template file to export readings.",
                Filter = @"Template File (*.xlsx)|*.xlsx|Excel files (*.xls)|*.xls",
            };

            if (openFileDialog.ShowDialog() == true)
            {

                TemplateFileAddress = openFileDialog.FileName;
                if (GeneralSettings != null)
                {
                    // The path is saved before the existence check. TemplateName and CanConnect
                    // change only for an existing file.
                    GeneralSettings.TemplateFilePath = TemplateFileAddress;
                    GeneralSettings.SaveSettings();
                }

                if (File.Exists(TemplateFileAddress))
                {
                    TemplateFileInfo = new FileInfo(TemplateFileAddress);
                    TemplateName = TemplateFileInfo.Name;
                    CanConnect = ComPortsAvailable.Count > 0 && TemplateName != string.Empty;
                }
            }
        }

        /// <summary>
        /// Starts connecting to the device
        /// </summary>
        private async void StartConnectionToDevice()
        {
            // Stop the connection timer
            timer.Enabled = false;

            // Set first so the timer treats the session as live and leaves the port selection
            // alone, and so Removal can end it.
            boolInProgress = true;
            Theme.InProgress = true;

            ProgressReportingValue = new ProgressReporting(Visibility.Visible, @"Preparing Session", true, 0);
            // Every control stays off until setup finishes, so connect cannot run twice.
            IsCommsSelectionEnabled = false;
            CanDisconnect = false;
            CanConnect = false;
            CanBrowseForTemplate = false;

            // MainWindow is read here, before the first await, while still on the UI thread. The
            // notifier needs this window handle to receive device-change messages.
            hMainwindow = (new WindowInteropHelper(Application.Current.MainWindow)).Handle;
            guidPorts = new Guid (COM_PORT_DEVICES);
            usbNotifier = new MadWizard.WinUSBNet.USBNotifier(hMainwindow, guidPorts);
            usbNotifier.Removal += USB_Removal;

            int intBaudRate = FAST_BAUD_RATE;
            if (SlowSpeedSelected) intBaudRate = SLOW_BAUD_RATE;
            // Because of ConfigureAwait(false), the rest of the method continues on a thread-pool
            // thread.
            await Task.Delay(500).ConfigureAwait(false);
            ProgressReportingValue = new ProgressReporting(Visibility.Visible, @"Connecting to " + SelectedComPort, true, 0);
            _ICommunicationMedium = new SerialPortCommunication(new SerialPortStream())
            { ComPort = SelectedComPort, ComBaudRate =  intBaudRate};
            
            _IVelnotixCapturingDevice = new StandardVelnotixDevice(_ICommunicationMedium);


            // On failure the buttons return to their idle state.
            if (_IVelnotixCapturingDevice.OpenConnection())
            {
                DateTime L_dtNow = DateTime.Now;
                // Folder of the template with a trailing separator, e.g. C:\T\Plan.xlsx gives
                // C:\T\.
                TemplateFilePath =
                    Path.GetFullPath(TemplateFileAddress).Replace(TemplateFileInfo.Name, "");
                // The session's .csv and .xlsx go beside the template.
                ExcelExport.OutputPath = TemplateFilePath.TrimEnd('\\');
                // Base name with no extension, shared by the CSV and the .xlsx, e.g. "Readings
                // Capture COM3 yyyy-MM-dd HH-mm-ss" on a 24-hour clock. Two sessions on one port
                // in the same second get the same name.
                CurrentSessionOutputFile = $@"{ExcelExport.OutputPath}\Readings Capture {SelectedComPort} {L_dtNow.Year:0000}-"
                    + $"{L_dtNow.Month:00}-{L_dtNow.Day:00} "
                    + $"{L_dtNow.Hour:00}-{L_dtNow.Minute:00}-"
                    + $"{L_dtNow.Second:00}";
                // The session name is set and the handler attached before listening starts, so no
                // early reading is missed or written elsewhere. Readings that arrive while Excel
                // starts wait in the export's queue.
                _IVelnotixCapturingDevice.OnLiveDataProcessed +=
                    CommunicationOnOnLiveDataStreamReceived;
                _IVelnotixCapturingDevice.StartListeningLiveTrace();

                ProgressReportingValue = new ProgressReporting(Visibility.Visible, @"Connection done with " + SelectedComPort, true, 0);

                // Port and speed are persisted only after a successful open.
                if (GeneralSettings != null)
                {
                    GeneralSettings.LastSelectedSerialPort = SelectedComPort;
                    GeneralSettings.SlowSpeedChecked = SlowSpeedSelected;
                    GeneralSettings.SaveSettings();
                }

                await Task.Delay(0).ConfigureAwait(false);
                ProgressReportingValue = new ProgressReporting(Visibility.Visible, @"Loading Excel Template.", true, 0);
                // E.g. C:\T\Plan.xlsx becomes C:\T\Plan.xml. Without that file, SetSettings is not
                // called.
                string xmlSettingsFile = TemplateFileAddress;
                if (xmlSettingsFile.EndsWith(TEMPLATE_EXTENSION))
                {
                    xmlSettingsFile = xmlSettingsFile.Replace(TEMPLATE_EXTENSION, XML_EXTENSION);
                }
                if (xmlSettingsFile.EndsWith(EXCEL_EXTENSION))
                {
                    xmlSettingsFile = xmlSettingsFile.Replace(EXCEL_EXTENSION, XML_EXTENSION);
                }
                if (File.Exists(xmlSettingsFile))
                {
                    ExcelExportDLL.SetSettings(xmlSettingsFile);
                }

                await ExcelExportDLL.Start(TemplateFileAddress).ConfigureAwait(false);
                // Saved under the session name before Show. IsExcelRunning is always asked about
                // this same name.
                await ExcelExportDLL.Save(CurrentSessionOutputFile + TEMPLATE_EXTENSION).ConfigureAwait(false);
                ExcelExportDLL.Show();

                ProgressReportingValue = new ProgressReporting(Visibility.Visible, @"Session Ready to Start", true, 0);
                await Task.Delay(1000).ConfigureAwait(false);
                
                CanDisconnect = true;
                CanConnect = false;
                CanBrowseForTemplate = false;
            }
            else
            {
                // No session: the timer must not see one, and the notifier goes with the attempt.
                boolInProgress = false;
                Theme.InProgress = false;
                usbNotifier.Dispose();
                CanConnect = true;
                CanDisconnect = false;
                CanBrowseForTemplate = true;
            }
            // Reached on both outcomes, so polling resumes either way.
            ProgressReportingValue = new ProgressReporting(Visibility.Collapsed, "", true, 0);
            // Re-enable the connection timer
            timer.Enabled = true;
        }

        /// <summary>
        /// Starts disconnecting from the device
        /// </summary>
        private async void StartDisconnectionFromDevice()
        {
            // Cleared first so the timer and Removal do not start a second disconnect.
            boolInProgress = false;
            Theme.InProgress = false;
            
            // Stop the connection timer
            timer.Enabled = false;


            CanConnect = false;
            CanDisconnect = false;
            CanBrowseForTemplate = false;
            usbNotifier.Dispose();
            ProgressReportingValue = new ProgressReporting(Visibility.Visible, @"Disconnecting from " + SelectedComPort, true, 0);

            // Detached before listening stops, so no reading is handled while the port closes.
            _IVelnotixCapturingDevice.OnLiveDataProcessed -=
                CommunicationOnOnLiveDataStreamReceived;
            _IVelnotixCapturingDevice.StopListeningLiveTrace();
            _IVelnotixCapturingDevice.CloseConnection();

            // If the user already closed the workbook, which is why the timer calls here, there is
            // nothing to save.
            if (ExcelExportDLL.IsExcelRunning(CurrentSessionOutputFile + TEMPLATE_EXTENSION))
            {
                await Task.Delay(500).ConfigureAwait(false);
                ProgressReportingValue = new ProgressReporting(Visibility.Visible, @"Saving Excel File", true, 0);
                await ExcelExportDLL.Save(CurrentSessionOutputFile + TEMPLATE_EXTENSION).ConfigureAwait(false);
            }

            await Task.Delay(1000).ConfigureAwait(false);
            ProgressReportingValue = new ProgressReporting(Visibility.Collapsed, "", true, 0);
            // Refreshed because the device may have been unplugged.
            ComPortsAvailable = VelnotixUtility.GetAllComPorts();
            CanConnect = ComPortsAvailable.Count > 0 && TemplateName != string.Empty;

            CanDisconnect = false;
            CanBrowseForTemplate = true;

            // Restart the connection timer
            timer.Enabled = true;

        }

        /// <summary>
        /// Event Raised when new live data received from serial port device
        /// </summary>
        private void CommunicationOnOnLiveDataStreamReceived(object sender, LiveDataStreamEventArgs e)
        {
            // Get the recieved data as string
            string strReceivedData = _IVelnotixCapturingDevice.GetStreamData() ;

            if (string.IsNullOrEmpty(strReceivedData)) return;

            // LF, BEL and '>' are stripped wherever they occur, and CR is kept as the record
            // separator. E.g. "12.5\r\n>" becomes "12.5\r".
            if (strReceivedData.Contains("\n"))
            {
                strReceivedData = strReceivedData.Replace("\n", "");
            }
            if (strReceivedData.Contains("\u0007"))
            {
                strReceivedData = strReceivedData.Replace("\u0007", "");
            }
            if (strReceivedData.Contains(">"))
            {
                strReceivedData = strReceivedData.Replace(">", "");
            }

            // Empty records are dropped, so "A\r\rB\r" gives A and B.
            List<string> StrListOfRecievedData = strReceivedData.Split('\r').Where(x => x.Length > 0).ToList();

            foreach (string ReadingData in StrListOfRecievedData)
            {
                // AutoConversion is shared, and ObjectList holds the result of this Convert call
                // only until the next one.
                AutoPrintConversion.RESULT RetVal = AutoConversion.Convert(ReadingData);

                if (RetVal == AutoPrintConversion.RESULT.OK)
                {
                    Reading CurrentReading = new Reading(AutoConversion.ObjectList);
                    // Readings with no elements are neither logged nor exported.
                    if (AutoConversion.ObjectList.Count > 0)
                    {
                        Velnotix.Logging.Logging.AddEvent(Velnotix.Logging.LogEvent.TYPE.DEBUG,
                            "CommunicationOnOnLiveDataStreamReceived",
                            $"Reading Block = {ReadingData}", "", "");

                        // Each output has its own try block, so a CSV failure does not stop the
                        // Excel write and vice versa. The reading is not retried.
                        try { OutputClass.LogToCSVFile(CurrentReading.ReadingElements, CurrentSessionOutputFile); }
                        catch (Exception x)
                        {
                            Velnotix.Logging.Logging.AddEvent(Velnotix.Logging.LogEvent.TYPE.ERROR,
                            "CommunicationOnOnLiveDataStreamReceived",
                            $"Exception while attempting to output to CSV: {x.Message}", "", "");
                        }

                        try { ExcelExportDLL.AddReading(CurrentReading.ReadingElements); }
                        catch (Exception x)
                        {
                            Velnotix.Logging.Logging.AddEvent(Velnotix.Logging.LogEvent.TYPE.ERROR,
                            "CommunicationOnOnLiveDataStreamReceived",
                            $"Exception while attempting to output to Excel: {x.Message}", "", "");
                        }
                    }
                }
                else
                {
                    // Unconvertible records are logged at Debug level and dropped.
                    Velnotix.Logging.Logging.AddEvent(Velnotix.Logging.LogEvent.TYPE.DEBUG,
                        "CommunicationOnOnLiveDataStreamReceived",
                        $"Reading Block = {ReadingData} Conversion Status = {RetVal}", "", "");
                }
            }
        }

        /// <summary>
        /// Loads COM ports information present in the system
        /// </summary>
        private void LoadPortsData()
        {
            ComPortsAvailable = VelnotixUtility.GetAllComPorts();
            // Null when no port exists.
            SelectedComPort = ComPortsAvailable.FirstOrDefault();

            // Setup the timer for regular data updates
            timer.Interval = 500;
            timer.Elapsed += OnTimedEvent;
            timer.Enabled = true;
        }

        private void OnTimedEvent(Object P_udtSender, ElapsedEventArgs P_udtE)
        {
            // Off during the tick so a slow port scan cannot overlap the next one.
            timer.Enabled = false;
            ObservableCollection<string> ListOfComms = VelnotixUtility.GetAllComPorts();

            // A null list gives false, since a lifted comparison with null is false.
            IsCommsSelectionEnabled = ListOfComms?.Count > 0 && !boolInProgress;

            // The list is replaced only when its members change, and the selection is reset only
            // while idle, so the user's pick survives unchanged scans.
            bool boolResult = ComparePortsCollection(ListOfComms);
            if (!boolResult)
            {
                ComPortsAvailable = ListOfComms;

                if (!boolInProgress)
                {
                    SelectedComPort = ComPortsAvailable.FirstOrDefault();
                    CanConnect = ComPortsAvailable.Count > 0 && TemplateName != string.Empty;
                }
            }
            // CanDisconnect is set once connect has finished, so a tick during connect, while
            // the workbook is still opening, ends nothing.
            if (boolInProgress && CanDisconnect)
            {
                // Closing the session workbook ends the session.
                if (!ExcelExportDLL.IsExcelRunning(CurrentSessionOutputFile + TEMPLATE_EXTENSION))
                {
                    // Not awaited: it returns at its first await and finishes later.
                    StartDisconnectionFromDevice();
                }
            }
            timer.Enabled = true;
        }

        /// <summary>
        /// True for the same count and the same members in any order, e.g. {COM1, COM3} equals
        /// {COM3, COM1}.
        /// </summary>
        private bool ComparePortsCollection(IEnumerable<string> ListOfComms)
        {
            return ComPortsAvailable.Count() == ListOfComms.Count() && !ComPortsAvailable.Except(ListOfComms).Any() && !ListOfComms.Except(ComPortsAvailable).Any();
        }
        private void USB_Removal(object sender, USBEvent e)
        {
            // Any removal in the watched class ends the session, not just the selected port.
            if (boolInProgress) StartDisconnectionFromDevice();
        }
    }
}
