using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Office.Interop.Excel;
using Velnotix.Logging;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using RESULT = Velnotix.ExcelExport.ExcelExport.RESULT;

namespace Velnotix.ExcelExport
{
    internal class Excel
    {
        #region Fields

        public int intStartColumnNumber;
        private Microsoft.Office.Interop.Excel.Application appExcel;
        private Workbook wbWorkBook;
        private Worksheet wsWorksheet;
        private Process proExcelProcess;
        private int intExcelProcessID;
        private int intHeaderRowNumber;
        private int intStatsColumnNumber;
        private int intStatsStartRowNumber;

        private const byte FIRST_WORKSHEET = 1;
        private const char EXCEL_RANGE = ':';
        private const char EXCEL_ABSOLUTE = '$';
        private const char AUTO_PRINT_CHARACTER_A = 'A';

        [DllImport("user32.dll")]
        private static extern int GetWindowThreadProcessId(int hWnd, out int lpdwProcessId);

        #endregion

        #region Properties

        public bool ExcelPresent { get; set; }
        
        public string SpreadsheetFilename { get; set; }

        #endregion

        #region Constructor

        public Excel()
        {
            //Set to empty so that we know if we have an Excel sheet already.
            SpreadsheetFilename = "";
        }

        #endregion

        #region Methods

        /// <summary>
        /// Description: Starts Excel, opens the workbook and assigns Worksheet 
        ///              object to Orignal template sheet
        /// Creation Date: 28-Mar-07
        /// </summary>
        /// <param name="P_strExcelWorkbook"> Name of the Excel workbook's template file.</param>
        public async Task<RESULT> StartExcel(string P_strExcelWorkbook)
        {
            RESULT lResult = RESULT.OK;
            try
            {
                //Start the Excel application
                Type lType = Type.GetTypeFromProgID("Excel.Application");

                if (null == lType)
                {
                    ExcelPresent = false;
                    lResult = RESULT.EXCEL_NOT_INSTALLED;
                    Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "Start", "Excel not installed on this machine", "", "");
                }
                else
                {

                    if (null == P_strExcelWorkbook || P_strExcelWorkbook == string.Empty)
                    {
                        lResult = RESULT.TEMPLATE_NOT_SPECIFIED;
                        Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "Start", "Template not specified", "", "");
                    }
                    else
                    {
                        if (!File.Exists(P_strExcelWorkbook))
                        {
                            lResult = RESULT.TEMPLATE_DOES_NOT_EXIST;
                            Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "Start", string.Concat("File ", P_strExcelWorkbook, " doesn't exist"), "", "");
                        }
                        else
                        {

                            // The instance is created from a fixed class id, not from the type
                            // found by ProgID above. That lookup only proves that Excel is
                            // registered on the machine.
                            appExcel = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));

                            // ExcelPresent is set only on this path. SelectWorksheet, Show,
                            // SetTable and CheckTable all refuse to work until StartExcel has got
                            // this far.
                            ExcelPresent = true;

                            //Save the file name so that if Excel is closed and opened again we can tell what file its opening
                            SpreadsheetFilename = P_strExcelWorkbook;

                            //Open the Excel sheet
                            // An Excel started here that can't open the workbook is quit, not left hidden.
                            try { wbWorkBook = appExcel.Workbooks.Open(P_strExcelWorkbook); }
                            catch { appExcel.Quit(); appExcel = null; throw; }

                            // Add delay to ensure add-in startup logic has completed. 
                            await Task.Delay(5); // Wait 5ms (this can be lengthened)

                            // The process behind the Excel window is kept, so IsExcelRunning can
                            // later tell whether this instance has been closed.
                            GetWindowThreadProcessId(appExcel.Hwnd, out intExcelProcessID);

                            proExcelProcess = Process.GetProcessById(intExcelProcessID);

                                Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "Start", string.Concat("File ", P_strExcelWorkbook, " opened in Excel"), "", "");

                            //And select the first worksheet.

                            GoToSheet(FIRST_WORKSHEET);
                        }
                    }
                }
            }
            catch (Exception lExError)
            {
                lResult = RESULT.EXCEPTION_ERROR_OCCURRED;
                Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "StartExcel", string.Concat("Exception occurred: ", lExError.Message), "", "");
            }

            return (lResult);
        }

        /// <summary>
        /// Description: Save Excel File as specified file name
        /// Creation Date: 28-Mar-07
        /// </summary>
        /// <param name="P_strExcelSaveAsFilename"> Name of the Excel workbook to save.</param>
        public async Task<RESULT> Save(string P_strExcelSaveAsFilename)
        {
            RESULT lResult = RESULT.OK;

            try
            {
                Type L_Type = Type.GetTypeFromProgID("Excel.Application");

                if (null == L_Type)
                {
                    lResult = RESULT.EXCEL_NOT_INSTALLED;
                    Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "Save", "Excel not installed on this machine", "", "");
                }
                else
                {
                    if (null == P_strExcelSaveAsFilename || P_strExcelSaveAsFilename == string.Empty)
                    {
                        lResult = RESULT.SAVE_FILE_NOT_SPECIFIED;
                        Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "Save", "Save File not specified", "", "");
                    }
                    else
                    {
                        // Only the process is checked: the target may be a new file, the workbook's own file
                        // or an existing file that nothing holds open.
                        if (!IsExcelRunning())
                        {
                            lResult = RESULT.EXCEL_NOT_RUNNING;
                            Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "Save", "Excel not running", "", "");
                        }
                        else
                        {
                            // Alerts are turned off so SaveAs can overwrite an existing file
                            // without a prompt, and turned on again even if SaveAs throws.
                            appExcel.DisplayAlerts = false;
                            try { appExcel.ActiveWorkbook.SaveAs(P_strExcelSaveAsFilename); }
                            finally { appExcel.DisplayAlerts = true; }

                            await Task.Delay(5); // Wait 5ms (this can be lengthened)

                            Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "Save", string.Concat("File ", P_strExcelSaveAsFilename, " saved"), "", "");
                        }
                    }
                }
            }
            catch (Exception lExError)
            {
                lResult = RESULT.EXCEPTION_ERROR_OCCURRED;
                Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "Save", string.Concat("Exception occurred: ", lExError.Message), "", "");
            }

            return (lResult);
        }

        /// <summary>
        /// Description: Quit excel object without saving 
        /// Creation Date: 29-Mar-07
        /// </summary>
        /// <remarks>NOTE: If Excel is currently open when we call this function, it will close that Excel object without prompting the user to Save.
        /// So when this function is called, we need to check that Excel hasn't been opened by the user since we started.</remarks>
        public RESULT Quit()
        {
            RESULT result = RESULT.OK;

            try
            {
                Type L_Type = Type.GetTypeFromProgID("Excel.Application");

                if (null == L_Type)
                {
                    result = RESULT.EXCEL_NOT_INSTALLED;
                    Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "Quit", "Excel not installed on this machine", "", "");
                }
                else
                {
                    // Quit is called without a file name, so this only checks that the process
                    // started here is still alive.
                    if (IsExcelRunning())
                    {
                        //Close the workbook.
                        appExcel.ActiveWorkbook.Close(false);

                        //Quit Excel
                        appExcel.Quit();

                        //Release memory
                        Marshal.ReleaseComObject(appExcel);

                        appExcel = null;
                        wbWorkBook = null;
                        wsWorksheet = null;
                        proExcelProcess.Dispose();
                        proExcelProcess = null;

                        GC.Collect();

                        Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "Quit", "Excel quit", "", "");
                    }
                }
            }
            catch (Exception lExError)
            {
                result = RESULT.EXCEPTION_ERROR_OCCURRED;
                Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "Quit", string.Concat("Exception occurred: ", lExError.Message), "", "");
            }

            return (result);
        }

        /// <summary>
        /// Description: Selects the Excel worksheet specified 
        /// Creation Date: 27-Mar-07
        /// </summary>
        /// <param name="P_intWorkSheetNumber">The worksheet in the excel sheet to select the torque data is ouput to</param>
        public RESULT SelectWorksheet(int P_intWorkSheetNumber)
        {
            RESULT result = RESULT.OK;

            try
            {
                if (ExcelPresent)
                {
                    // Sheet numbers are 1-based. Anything outside 1 to Sheets.Count is rejected
                    // before GoToSheet runs.
                    if (P_intWorkSheetNumber < FIRST_WORKSHEET || P_intWorkSheetNumber > wbWorkBook.Sheets.Count)
                    {
                        result = RESULT.WORKSHEET_DOES_NOT_EXIST;
                        Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "SelectWorksheet",
                                                string.Concat(string.Format("Worksheet {0}", P_intWorkSheetNumber), " doesn't exist"), "", "");
                    }
                    else
                    {
                        GoToSheet(P_intWorkSheetNumber);
                        Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "SelectWorksheet",
                                                string.Concat(string.Format("Worksheet {0}", P_intWorkSheetNumber), " activated"), "", "");
                    }
                }
                else
                {
                    result = RESULT.EXCEL_NOT_INSTALLED;
                    Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "SelectWorksheet", "Excel not installed on this machine", "", "");
                }
            }
            catch (Exception lExError)
            {
                result = RESULT.EXCEPTION_ERROR_OCCURRED;
                Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "SelectWorksheet", string.Concat("Exception occurred: ", lExError.Message), "", "");
            }

            return (result);
        }

        /// <summary>
        /// Description: Show excel instance 
        /// Creation Date: 27-Mar-07
        /// </summary>
        public RESULT Show()
        {
            RESULT result = RESULT.OK;

            try
            {
                if (ExcelPresent)
                {
                    appExcel.Visible = true;
                }
                else
                {
                    result = RESULT.EXCEL_NOT_INSTALLED;
                    Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "Show", "Excel not installed on this machine", "", "");
                }
            }
            catch (Exception lExError)
            {
                result = RESULT.EXCEPTION_ERROR_OCCURRED;
                Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "Show", string.Concat("Exception occurred: ", lExError.Message), "", "");
            }

            return (result);
        }

        /// <summary>
        /// Description: Creates a row array sized to the readings table
        /// Creation Date: 21-Oct-08
        /// </summary>
        /// <param name="P_strReadingTable">The reading table name</param>
        /// <returns>An empty array with one element per column of the reading table</returns>
        public object[] GetLatestRow(string P_strReadingTable)
        {
            try
            {
                // The array size follows the column count of the named table. An unknown name is
                // logged and gives an empty array.
                return new object[wsWorksheet.ListObjects[P_strReadingTable].ListColumns.Count];
            }
            catch (Exception ex)
            {
                Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "GetLatestRow", string.Concat("Exception occurred: ", ex.Message), "", "");
            }

            return (Array.Empty<object>());
        }

        /// <summary>
        /// Description: Sets where readings, column names and statistics are written from where the
        /// readings and statistics tables stand on the current worksheet
        /// </summary>
        /// <param name="P_strReadingTable">The reading table name</param>
        /// <param name="P_strStatisticsTable">The statistics table name</param>
        /// <param name="P_intRow">Set to the first row that readings are written to</param>
        public void SetupColumnsAndRows(string P_strReadingTable, string P_strStatisticsTable, ref int P_intRow)
        {
            try
            {
                // A table address such as "$B$4:$F$20" starts at its header row 4 and first column
                // B. Readings go in the rows below the header, and the row number one column left.
                string[] strReadingsCell = TableFirstCell(P_strReadingTable);
                intStartColumnNumber = ExcelColumnNameToNumber(strReadingsCell[0]);
                intHeaderRowNumber = int.Parse(strReadingsCell[1]);
                P_intRow = intHeaderRowNumber + 1;

                // Statistics go in the first column below the header, and their names one column
                // left, as the row numbers of the readings.
                if (ExcelExport.XMLSettings.Statistics_Required)
                {
                    string[] strStatisticsCell = TableFirstCell(P_strStatisticsTable);
                    intStatsColumnNumber = ExcelColumnNameToNumber(strStatisticsCell[0]);
                    intStatsStartRowNumber = int.Parse(strStatisticsCell[1]) + 1;
                }
            }
            catch (Exception ex)
            {
                Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "SetupColumnsAndRows", string.Concat("Exception occurred: ", ex.Message), "", "");
            }
        }

        /// <summary>
        /// Description: Splits the first cell of a table's address into its column name and row, e.g. "$B$4:$F$20" gives "B" and "4"
        /// </summary>
        /// <param name="P_strTableName">The table name</param>
        private string[] TableFirstCell(string P_strTableName)
        {
            return wsWorksheet.ListObjects[P_strTableName].Range.Address.Split(EXCEL_RANGE)[0].Split(new[] { EXCEL_ABSOLUTE }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Description: Writes the new readings table row number and the row values into the given row 
        /// Creation Date: 21-Oct-08
        /// </summary>
        /// <param name="P_strReadingTable">The reading table name</param>
        /// <param name="P_intRow">The row to write to</param>
        /// <param name="P_intColumn">The first column of the row values</param>
        /// <param name="P_objRow">The row values to write</param>
        /// <param name="P_intCurrentRow">The new Readings table row number</param>
        public void CopyLatestRow(string P_strReadingTable, int P_intRow, int P_intColumn, object[] P_objRow, int P_intCurrentRow)
        {
            try
            {
                //Write the row number in the column before the values
                appExcel.ActiveSheet.Cells[P_intRow, P_intColumn - 1] = P_intCurrentRow;

                //Write each of the row values across the reading table's columns
                for (int i = 0; i < wsWorksheet.ListObjects[P_strReadingTable].ListColumns.Count; i++)
                {
                    appExcel.ActiveSheet.Cells[P_intRow, P_intColumn + i] = P_objRow[i];
                }
            }
            catch (Exception ex)
            {
                Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "CopyLatestRow", string.Concat("Exception occurred: ", ex.Message), "", "");
            }
        }


        /// <summary>
        /// Description: Checks if Excel is running
        /// Creation Date: 20-Mar-07
        /// </summary>
        /// <param name="P_strExcelWorkbook">Workbook- passed in to check if the workbook is open too</param>
        public bool IsExcelRunning(string P_strExcelWorkbook = null)
        {
            // When appExcel is null the workbook was never opened, or Quit has already released
            // it. Every other member would fail on it.
            if (appExcel == null)
                return false;

            //Does the process exist?
            bool found = false;

            try
            {
                if (proExcelProcess != null)
                {
                    proExcelProcess.Refresh();
                    
                    // Refresh comes first so HasExited shows the current state of the process and
                    // not a cached one.
                    found = !proExcelProcess.HasExited;
                    
                    //Can the file be opened, if its open in another Excel window?
                    if(found && P_strExcelWorkbook != null)
                    {
                        FileStream stream = null;
                        try
                        {
                            // Opening the saved file with FileShare.None only succeeds when no
                            // other process holds it. A successful open therefore means the
                            // workbook is not open anywhere, and Excel is reported as not running
                            // for that file. A failed open counts as running, so the capture
                            // screen can tell when its session workbook has been closed.
                            stream = File.Open(P_strExcelWorkbook, FileMode.Open, FileAccess.Read, FileShare.None);
                            
                            found = false;
                        }
                        catch
                        {
                            found = true;
                        }
                        finally
                        {
                            if (stream != null)
                                stream.Close();
                        }
                    }
                }
            }
            catch
            {
                // Any failure while the process is being queried counts as "not running", so
                // callers return EXCEL_NOT_RUNNING instead of an exception result.
                found = false;
            }
            
            return found;
        }
        /// <summary>
        /// Description: Sets the table to be written to. Needs to be called before any calls to other table functions.
        /// </summary>
        /// <param name="P_strTableName">Name of the table to set as current.</param>
        public RESULT SetTable(string P_strTableName)
        {
            RESULT lResult = RESULT.OK;

            int intTableIndex = 0;

            try
            {
                if (ExcelPresent)
                {
                    // ListObjects is 1-based. An intTableIndex of 0 means no table on the current
                    // sheet has this exact, case-sensitive name. The match is only checked; nothing
                    // is stored.
                    for (int intCount = 1; intCount <= wsWorksheet.ListObjects.Count; intCount++)
                    {
                        if (P_strTableName == wsWorksheet.ListObjects[intCount].Name)
                        {
                            intTableIndex = intCount;
                            break;
                        }
                    }

                    if (intTableIndex == 0)
                    {
                        lResult = RESULT.TABLE_DOES_NOT_EXIST;
                        Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "SelectTable", "Table " + P_strTableName + " doesn't exist on Worksheet " + wsWorksheet.Name, "", "");
                    }
                }
                else
                {
                    lResult = RESULT.EXCEL_NOT_INSTALLED;
                    Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "SelectTable", "Excel not installed on this machine", "", "");
                }
            }
            catch (Exception lExError)
            {
                lResult = RESULT.EXCEPTION_ERROR_OCCURRED;
                Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "SelectTable", "Exception occurred: " + lExError.Message, "", "");
            }

            return lResult;
        }

        /// <summary>
        /// Description: Sets the live column names on the live spreadsheet.
        /// Creation Date: 1 Sept 2021
        /// </summary>
        public void SetLiveColumnNames()
        {
            try
            {
                if (ExcelExport.IsColumnWanted(ExcelExport.XMLSettings.Live_Torque_Value_Column_Number))
                    appExcel.ActiveSheet.Cells[ExcelExport.XMLSettings.Live_Torque_Value_Row_Number, ExcelExport.XMLSettings.Live_Torque_Value_Column_Number - 1] = ExcelExport.XMLSettings.Live_Torque_Value_Column_Name;

                if (ExcelExport.IsColumnWanted(ExcelExport.XMLSettings.Live_Secondary_Value_Column_Number))
                    appExcel.ActiveSheet.Cells[ExcelExport.XMLSettings.Live_Secondary_Value_Row_Number, ExcelExport.XMLSettings.Live_Secondary_Value_Column_Number - 1] = ExcelExport.XMLSettings.Live_Secondary_Value_Column_Name;
            }
            catch (Exception ex)
            {
                Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "SetLiveColumnNames", "Exception occurred: " + ex.Message, "", "");
            }
        }

        /// <summary>
        /// Description: Sets the readings table to be written to. Needs to be called before any calls to other readings table functions.
        /// Creation Date: 30-July-08
        /// </summary>
        /// <param name="P_strTableName">Name of the table to set as current.</param>
        public RESULT SetTableToReadings(string P_strTableName)
        {
            RESULT lResult = RESULT.OK;

            try
            {
                lResult = SetTable(P_strTableName);

                if (lResult == RESULT.TABLE_DOES_NOT_EXIST) lResult = RESULT.READINGS_TABLE_DOES_NOT_EXIST;

            }
            catch (Exception lExError)
            {
                lResult = RESULT.EXCEPTION_ERROR_OCCURRED;
                Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "SetTableToReadings", "Exception occurred: " + lExError.Message, "", "");
            }

            return lResult;
        }

        /// <summary>
        /// Description: Sets the statistics table to be written to. Needs to be called before any calls to other statistics table functions.
        /// Creation Date: 30-July-08
        /// </summary>
        /// <param name="P_strTableName">Name of the table to set as current.</param>
        public RESULT SetTableToStatistics(string P_strTableName)
        {
            RESULT lResult = RESULT.OK;

            try
            {
                // When statistics are turned off in the settings, this returns OK without looking
                // for the table, so a template with no statistics table still passes.
                if (!ExcelExport.XMLSettings.Statistics_Required) return RESULT.OK;

                lResult = SetTable(P_strTableName);

                if (lResult == RESULT.TABLE_DOES_NOT_EXIST) lResult = RESULT.STATISTICS_TABLE_DOES_NOT_EXIST;
            }
            catch (Exception lExError)
            {
                lResult = RESULT.EXCEPTION_ERROR_OCCURRED;
                Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "SetTableToStatistics", "Exception occurred: " + lExError.Message, "", "");
            }

            return lResult;
        }

        /// <summary>
        /// Description: Checks that the given table exists on the current worksheet
        /// Creation Date: 27-Mar-07
        /// </summary>
        /// <param name="P_strTableName">Table Name - name of the table to be checked</param>
        /// <remarks>The worksheet must already have been setup with table names. If the table cannot be found then print cannot continue</remarks>
        public RESULT CheckTable(string P_strTableName)
        {
            RESULT result = RESULT.OK;
            string strSelect = null;

            try
            {
                if (ExcelPresent)
                {
                    if (wsWorksheet.ListObjects.Count == 0)
                    {
                        result = RESULT.TABLE_DOES_NOT_EXIST;
                        Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "CheckTable", "Table not present on Worksheet " + wsWorksheet.Name + " ", "", "");
                    }
                    else
                    {
                        try
                        {
                            //Try to read the table name. This is the equivalent of doing a "ROW_NUMBER WHERE N = xxx" request in the old code to see if the table exists.
                            strSelect = wsWorksheet.ListObjects[P_strTableName].Name;
                            
                            Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "CheckTable",
                                                    "Table " + P_strTableName + " found on Worksheet " + wsWorksheet.Name, "", "");
                        }
                        catch
                        {
                            result = RESULT.TABLE_DOES_NOT_EXIST;
                            Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "CheckTable",
                                                     "Table " + P_strTableName + " not found on Worksheet " + wsWorksheet.Name, "", "");
                        }
                    }
                }
                else
                {
                    result = RESULT.EXCEL_NOT_INSTALLED;
                    Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "CheckTable", "Excel not installed on this machine", "", "");
                }
            }
            catch (Exception lExError)
            {
                result = RESULT.EXCEPTION_ERROR_OCCURRED;
                Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "CheckTable", "Exception occurred: " + lExError.Message, "", "");
            }

            return (result);
        }


        /// <summary>
        /// Description: Writes the latest torque value to the Excel worksheet in the specified column and row
        /// Creation Date: 17-Apr-07
        /// </summary>
        /// <param name="P_intColumnNumber">The column to write the latest value to</param>
        /// <param name="P_intRowNumber">The row to write the latest value to</param>
        /// <param name="P_objAutoPrint">The value to write to the cell</param>
        public RESULT OutputLiveValue(int P_intColumnNumber, int P_intRowNumber, object P_objAutoPrint)
        {
            RESULT result = RESULT.OK;

            try
            {
                if (!IsExcelRunning())
                {
                    result = RESULT.EXCEL_NOT_RUNNING;
                    Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "OutputLiveValue", "Excel not running", "", "");
                }
                else
                {
                    // A value is written only when its column is wanted and its row is positive. A
                    // row of 0 or less is skipped without any error result.
                    if (ExcelExport.IsColumnWanted(P_intColumnNumber) && P_intRowNumber > 0)
                    {
                        appExcel.ActiveSheet.Cells[P_intRowNumber, P_intColumnNumber] = P_objAutoPrint;
                    }
                }
            }
            catch (Exception lExError)
            {
                result = RESULT.EXCEPTION_ERROR_OCCURRED;
                Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "OutputLiveValue", "Exception occurred: " + lExError.Message, "", "");
            }

            return (result);
        }

        /// <summary>
        /// Description: Writes the specified Stat Value to the Excel worksheet in the specified column and row from a set start point for stats
        /// Creation Date: 7-Oct-08
        /// </summary>
        /// <param name="P_intStatRowNumber">Stat Row to write the value to</param>
        /// <param name="P_dblStatValue">Calculated stat value</param>
        public void OutputStatRow(int P_intStatRowNumber, double P_dblStatValue)
        {
            try
            {
                if (ExcelExport.IsStatWanted(P_intStatRowNumber))
                {
                    // Stat row numbers are 1-based offsets from intStatsStartRowNumber. For
                    // example, start 10 and stat 3 write to row 12. The label goes one column to
                    // the left, as in SetStatRowName.
                    appExcel.ActiveSheet.Cells[intStatsStartRowNumber + P_intStatRowNumber - 1, intStatsColumnNumber] = P_dblStatValue;
                }
            }
            catch (Exception lExError)
            {
                Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "OutputStatRow", "Exception occurred: " + lExError.Message, "", "");
            }
        }

        /// <summary>
        /// Description: Sets the specified worksheet to be the current worksheet
        /// Creation Date: 12-Jan-08
        /// </summary>
        /// <param name="P_intSheetNumber">Sheet number to activate</param>
        public void GoToSheet(int P_intSheetNumber)
        {
            try
            {
                wsWorksheet = wbWorkBook.Sheets[P_intSheetNumber];
                wsWorksheet.Activate();

                // The sheet number is copied to ExcelExport.CurrentWorksheet only after Activate
                // succeeds, so a failed switch leaves the previous number in place.
                ExcelExport.CurrentWorksheet = P_intSheetNumber;
            }
            catch (Exception ex)
            {
                Velnotix.Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "GoToSheet", "Exception occurred: " + ex.Message, "", "");
            }
        }

        /// <summary>
        /// Description: Writes the specified table column name to the Excel worksheet in the specified column.
        /// </summary>
        /// <param name="P_strColumnName">The column name to write to Excel</param>
        /// <param name="P_intColumnNumber">The column to write the column name to (the one that contains the values - Ie. just above the values)</param>
        public void SetColumnName(string P_strColumnName, int P_intColumnNumber)
        {
            try
            {
                if (ExcelExport.IsColumnWanted(P_intColumnNumber))
                    
                    if (P_intColumnNumber <= wsWorksheet.ListObjects[ExcelExport.CurrentReadingsTable].ListColumns.Count)
                        appExcel.ActiveSheet.Cells[intHeaderRowNumber, intStartColumnNumber + P_intColumnNumber - 1] = P_strColumnName;
            }
            catch (Exception lExError)
            {
                Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "SetColumnName", "Exception occurred: " + lExError.Message, "", "");
            }
        }

        /// <summary>
        /// Description: Sets the specified stat row label name in the specified row.
        /// Creation Date: 7-Oct-08
        /// </summary>
        /// <param name="P_strStatRowName">The stat row name to write to Excel</param>
        /// <param name="P_intStatRowNumber">The stat row number</param>
        public void SetStatRowName(string P_strStatRowName, int P_intStatRowNumber)
        {
            try
            {
                if (ExcelExport.IsStatWanted(P_intStatRowNumber))
                {
                    appExcel.ActiveSheet.Cells[intStatsStartRowNumber + P_intStatRowNumber - 1, intStatsColumnNumber - 1] = P_strStatRowName;
                }
            }
            catch (Exception lExError)
            {
                Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "SetStatRowName", "Exception occurred: " + lExError.Message, "", "");
            }
        }

        /// <summary>
        /// Description: Convert a Column Name to its Number.
        /// Creation Date: 1-Oct-08
        /// </summary>
        /// <param name="P_strColumnName">The Excel Column Name</param>
        /// <returns>The column number as an int 1 -> xxx</returns>
        public int ExcelColumnNameToNumber(string P_strColumnName)
        {
            // Builds a base-26 number with digits A=1 to Z=26 and no zero digit, so "A" gives 1,
            // "Z" gives 26, "AA" gives 27 and "AB" gives 28. Lower case letters are folded to
            // upper case first. A null or empty name gives 0. Characters other than letters are
            // not rejected and produce numbers that match no column.
            int result = 0;
            
            try
            {
                if (string.IsNullOrEmpty(P_strColumnName)) return 0;

                P_strColumnName = P_strColumnName.ToUpperInvariant();

                for (int i = 0; i < P_strColumnName.Length; i++)
                {
                    result *= 26;
                    result += P_strColumnName[i] - 'A' + 1;
                }
            }
            catch (Exception ex)
            {
                Logging.Logging.AddEvent(LogEvent.TYPE.CHILD, "ExcelColumnNameToNumber", "Exception occurred: " + ex.Message, "", "");
            }

            return result;
        }
    }
        #endregion
}
