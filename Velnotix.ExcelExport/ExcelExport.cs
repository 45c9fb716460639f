/*
 * Exports torque readings to an Excel workbook through an Excel wrapper, with the layout taken
 * from an XML settings object that all instances share statically. Callers open a workbook with
 * Start, which sets up tables and statistics, or StartLive, which sets up single live cells. They
 * then pass readings to AddReading, which only adds them to a queue. A 10 ms timer empties that
 * queue on a pool thread once SpreadsheetStarted is true. The first element of each reading is a
 * bracketed hex mask that says which later elements are present, and ProcessQueue reads them in a
 * fixed order into LatestRow, copies that row to the sheet and pushes running torque and secondary
 * statistics.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using Velnotix.Logging;

namespace Velnotix.ExcelExport
{
	/// <summary>
	/// Each instance has its own Excel wrapper, queue and timer. The settings, the auto print mask,
	/// CurrentWorksheet and CurrentReadingsTable are static, so every instance shares them.
	/// </summary>
	public class ExcelExport
	{
		#region DECLARATIONS

		#region Enums

		/// <summary>
		/// Outcome codes returned by the workbook operations below instead of throwing; exceptions
		/// raised inside those operations are caught, logged and mapped to
		/// EXCEPTION_ERROR_OCCURRED.
		/// </summary>
		public enum RESULT
		{
			OK,
			EXCEL_NOT_INSTALLED,
			TEMPLATE_NOT_SPECIFIED,
			TEMPLATE_DOES_NOT_EXIST,
			EXCEL_NOT_RUNNING,
			SAVE_FILE_NOT_SPECIFIED,
			WORKSHEET_DOES_NOT_EXIST,
			TABLE_DOES_NOT_EXIST,
			READINGS_TABLE_DOES_NOT_EXIST,
			STATISTICS_TABLE_DOES_NOT_EXIST,
			AUTO_PRINT_MISSING,
			AUTO_PRINT_FORMAT_MISSING,
			AUTO_PRINT_FORMAT_INVALID,
			SETTINGS_FILE_NOT_FOUND,
			SETTINGS_FILE_INVALID,
			EXCEPTION_ERROR_OCCURRED
		}

		/// <summary>
		/// Bit positions within the hex mask at the head of each reading. IsAutoPrintBitSet tests 1
		/// &lt;&lt; value, so DATE_PRESENT is bit 0 (0x1) and USER_NAME_PRESENT is bit 14 (0x4000).
		/// This order is not the order in which fields appear in a reading, which ProcessQueue
		/// fixes separately.
		/// </summary>
		public enum AUTO_PRINT_FORMAT
		{
			DATE_PRESENT = 0,
			TIME_PRESENT,
			READING_STATUS_PRESENT,
			SECONDARY_PRESENT,
			DIRECTION_PRESENT,
			DURATION_PRESENT,
			SPEC_LIMITS_PRESENT,
			CONTROL_LIMITS_PRESENT,
			JOB_NAME_PRESENT,
			ROUND_NAME_PRESENT,
			SUBGROUP_COMMENT_PRESENT,
			JOB_COMMENT_PRESENT,
			SUBGROUP_REFERENCE_PRESENT,
			SERIAL_NUMBER_PRESENT,
			USER_NAME_PRESENT,
			FORMAT_PRESENT
		}

		#endregion

		#region Constants

		private const byte FIRST_WORKSHEET = 1;
		private const byte FIRST_ENTRY = 0;
		/// <summary>
		/// Element counts that pick the live path in ProcessQueue. A reading with no brackets and
		/// fewer than five elements is treated as live: three elements are needed for the torque
		/// value at index 1, and four for the secondary value at index 3.
		/// </summary>
		private const byte MININUM_AUTO_PRINT_FIELDS = 5;
		private const byte MININUM_TOM_LIVE_FIELDS = 3;
		private const byte MININUM_WITH_SECONDARY = 4;

		private const string AUTO_PRINT_FORMAT_START_CHAR = "[";
		private const string AUTO_PRINT_FORMAT_END_CHAR = "]";
		private const string AUTO_PRINT_PERIOD_DECIMAL_POINT = ".";
		private const string AUTO_PRINT_COMMA_DECIMAL_POINT = ",";

		private const char EXCEL_RANGE = ':';
		private const char EXCEL_ABSOLUTE = '$';
		private const char AUTO_PRINT_CHARACTER_A = 'A';

		#endregion

		#region Variables

		/// <summary>
		/// Static and replaced by every constructor call, so all instances and the static
		/// IsStatWanted see the settings object of the most recently built instance.
		/// </summary>
		public static ExcelExportSettings XMLSettings;

		// PRIVATE Variables

		private int intCounter;
		/// <summary>
		/// Index of the last element taken from the reading being processed. It is reset to 0, the
		/// format element, and raised before every read, so the first field read is element 1.
		/// </summary>
		private int intAutoPrintIndex;
		/// <summary>
		/// Mask parsed from the current reading's bracketed hex. It is static so that
		/// IsAutoPrintBitSet can be static, and it is set to 0 whenever the format is missing or
		/// invalid, so no bits carry over from the previous reading.
		/// </summary>
		private static int intAutoPrintFormat;

		private Excel objExcel = new Excel();

		/// <summary>
		/// Running statistics for every row since Start cleared them; every torque value and every
		/// present secondary value is added, whether or not its column is written.
		/// </summary>
		private Stats statsTorque;
		private Stats statsSecondary;
		/// <summary>
		/// Last spec limits read from a reading. They persist between readings but are applied to
		/// the statistics only when the current reading has SPEC_LIMITS_PRESENT set.
		/// </summary>
		private float fltTorqueUSL;
		private float fltTorqueLSL;
		private float fltSecondaryUSL;
		private float fltSecondaryLSL;

		/// <summary>
		/// Carries readings from callers of AddReading to the timer thread; both enqueue and
		/// dequeue lock on the queue object itself.
		/// </summary>
		private Queue<Reading> readingQueue;

		[DllImport("user32.dll")]
		private static extern int GetWindowThreadProcessId(int hWnd, out int lpdwProcessId); // This is used to find process id

		// PUBLIC Variables

		public static string OutputPath { get; set; }
		public static int CurrentWorksheet { get; set; }
		/// <summary>
		/// Static with a private setter: only a successful SetReadingsTable changes it, and
		/// ProcessQueue and OutputToExcel use it to choose the table that rows are written to.
		/// </summary>
		public static string CurrentReadingsTable { get; private set; }
		public string CurrentStatisticsTable { get; private set; }
		/// <summary>
		/// Sheet row where the next reading is copied. SetupColumnsAndRows in Start sets it, and it
		/// goes up by one after each row is copied while Excel is running.
		/// </summary>
		public int CurrentRow { get; private set; }

		/// <summary>
		/// Row buffer fetched from the sheet again for each reading. Column number N maps to index
		/// N - 1, and column numbers larger than its length are skipped.
		/// </summary>
		public object[] LatestRow { get; set; }

		/// <summary>
		/// Gate for the timer, which empties the queue only while this is true. Start and StartLive
		/// set it from their result, and Quit clears it.
		/// </summary>
		public bool SpreadsheetStarted { get; private set; }

		#endregion

		#endregion

		#region Constructor, etc.

		/// <summary>
		/// Each construction replaces the static XMLSettings with a new object, so a settings file
		/// set through an earlier instance is no longer used. The 10 ms timer is enabled here and
		/// keeps ticking for the life of the object.
		/// </summary>
		public ExcelExport()
		{
			XMLSettings = new ExcelExportSettings();
			
			InitialiseProperties();

			statsTorque = new Stats();
			statsSecondary = new Stats();

			readingQueue = new Queue<Reading>();

			objTimer = new Timer(10);
			objTimer.Elapsed += OnTimedEvent;
			objTimer.AutoReset = true;
			objTimer.Enabled = true;
		}

		/// <summary>
		/// Returns false after Quit, or before any successful Start or StartLive, without asking
		/// the wrapper; otherwise the wrapper decides, optionally for a named workbook.
		/// </summary>
		public bool IsExcelRunning(string P_strExcelWorkbook = null)
		{
			return SpreadsheetStarted && objExcel.IsExcelRunning(P_strExcelWorkbook);
		}

		/// <summary>
		/// Only points the shared settings at a file; it takes effect when Start or StartLive next
		/// call LoadSettings.
		/// </summary>
		public void SetSettings(string strSettingsFile)
		{
			XMLSettings.SetSettingsFile(strSettingsFile);
		}

		#region METHODS - STANDARD MODE

		/// <summary>
		/// Runs in this order: open the workbook, load the settings, switch to the configured table
		/// names, check the tables, then let the wrapper place columns and the first row. A return
		/// from inside the try leaves SpreadsheetStarted at its previous value; only paths that
		/// reach the end set it from the result.
		/// </summary>
		public async Task<RESULT> Start(string P_strExcelWorkbook)
		{
			RESULT lResult = RESULT.OK;
			try
			{
				lResult = await objExcel.StartExcel(P_strExcelWorkbook);
				if (lResult != RESULT.OK) return lResult;

				// A failed load is not returned. The settings are saved and the start goes on, and
				// the table checks below overwrite lResult.
				lResult = XMLSettings.LoadSettings();
				if (lResult != RESULT.OK)
					XMLSettings.SaveSettings();
				
				// InitialiseProperties sets "Readings" and "Statistics", so the wrapper is asked
				// to switch tables only when the configured names differ. The results are not
				// checked; a rejected name leaves the old one, which the checks below then test.
				if (XMLSettings.Readings_Table_Name != CurrentReadingsTable)
					SetReadingsTable(XMLSettings.Readings_Table_Name);

				if (XMLSettings.Statistics_Table_Name != CurrentStatisticsTable)
					SetStatisticsTable(XMLSettings.Statistics_Table_Name);

				lResult = CheckReadingsTable();
				if (lResult != RESULT.OK) return lResult;

				lResult = CheckStatisticsTable();
				if (lResult != RESULT.OK) return lResult;
				
				// A property cannot be passed by ref, so the row goes out through a local and
				// comes back into CurrentRow.
				int lIntRow = CurrentRow;
				objExcel.SetupColumnsAndRows(CurrentReadingsTable, CurrentStatisticsTable, ref lIntRow);
				CurrentRow = lIntRow;

				SetColumnNames();

				// Statistic row labels are written only when statistics are on, which matches
				// CheckStatisticsTable and UpdateStatistics.
				if (XMLSettings.Statistics_Required)
					SetStatRowNames();

				// Clearing both Stats objects and setting the counter to 1 starts a new run. The
				// counter goes to CopyLatestRow with each row and rises by one per row copied.
				statsTorque.Clear();
				statsSecondary.Clear();

				intCounter = 1;
			}
			catch (Exception lExError)
			{
				lResult = RESULT.EXCEPTION_ERROR_OCCURRED;
				Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "Start",
					"Exception occurred: " + lExError.Message, "", "");
			}

			SpreadsheetStarted = (lResult == RESULT.OK);
			return lResult;
		}

		#endregion

		#region METHODS - LIVE MODE

		/// <summary>
		/// Live mode skips Start's table switch, table checks, row setup, header names and
		/// statistics reset, and only writes the live column names. ProcessQueue then writes
		/// readings that have no format element to single live cells.
		/// </summary>
		public async Task<RESULT> StartLive(string P_strExcelWorkbook)
		{
			RESULT lResult = RESULT.OK;
			try
			{
				lResult = await objExcel.StartExcel(P_strExcelWorkbook);
				if (lResult != RESULT.OK) return lResult;

				lResult = XMLSettings.LoadSettings();
				if (lResult != RESULT.OK)
					XMLSettings.SaveSettings();

				objExcel.SetLiveColumnNames();
			}
			catch (Exception lExError)
			{
				lResult = RESULT.EXCEPTION_ERROR_OCCURRED;
				Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "StartLive",
					"Exception occurred: " + lExError.Message, "", "");
			}

			SpreadsheetStarted = (lResult == RESULT.OK);
			return lResult;
		}

		#endregion

		/// <summary>
		/// Exceptions from the wrapper's save are logged and turned into EXCEPTION_ERROR_OCCURRED
		/// rather than thrown again.
		/// </summary>
		public async Task<RESULT> Save(string P_strExcelSaveAsFilename)
		{
			RESULT eResult = RESULT.OK;

			try
			{
				if (objExcel != null)
				{
					eResult = await objExcel.Save(P_strExcelSaveAsFilename);
				}
			}
			catch (Exception exError)
			{
				eResult = RESULT.EXCEPTION_ERROR_OCCURRED;
				Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "Save",
					"Exception occurred: " + exError.Message, "", "");
			}

			return eResult;
		}
		
		/// <summary>
		/// SpreadsheetStarted is cleared even when the wrapper throws. That stops the timer from
		/// emptying the queue, so readings still waiting stay queued.
		/// </summary>
		public RESULT Quit()
		{
			RESULT eResult = RESULT.OK;

			try
			{
				eResult = objExcel.Quit();
			}
			catch (Exception exError)
			{
				eResult = RESULT.EXCEPTION_ERROR_OCCURRED;
				Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "Quit",
					"Exception occurred: " + exError.Message, "", "");
			}

			SpreadsheetStarted = false;
			return eResult;
		}

		/// <summary>
		/// Passes the number straight to the wrapper; the static CurrentWorksheet is not updated
		/// here.
		/// </summary>
		public RESULT SelectWorksheet(int P_intWorkSheetNumber)
		{
			RESULT eResult = RESULT.OK;

			try
			{
				eResult = objExcel.SelectWorksheet(P_intWorkSheetNumber);
			}
			catch (Exception exError)
			{
				eResult = RESULT.EXCEPTION_ERROR_OCCURRED;
				Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "SelectWorksheet",
					"Exception occurred: " + exError.Message, "", "");
			}

			return eResult;
		}

		public RESULT Show()
		{
			RESULT eResult = RESULT.OK;

			try
			{
				eResult = objExcel.Show();
			}
			catch (Exception exError)
			{
				eResult = RESULT.EXCEPTION_ERROR_OCCURRED;
				Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "Show",
					"Exception occurred: " + exError.Message, "", "");
			}

			return eResult;
		}

		/// <summary>
		/// The stored name changes only when the wrapper accepts it, so a rejected name leaves
		/// ProcessQueue writing to the previous table.
		/// </summary>
		public RESULT SetReadingsTable(string P_strTableName)
		{
			RESULT eResult = RESULT.OK;

			try
			{
				eResult = objExcel.SetTableToReadings(P_strTableName);
				if (eResult == RESULT.OK)
				{
					CurrentReadingsTable = P_strTableName;
				}
			}
			catch (Exception exError)
			{
				eResult = RESULT.EXCEPTION_ERROR_OCCURRED;
				Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "SetReadingsTable",
					"Exception occurred: " + exError.Message, "", "");
			}

			return eResult;
		}

		/// <summary>
		/// Same rule as SetReadingsTable, for the name that CheckStatisticsTable and
		/// SetupColumnsAndRows use.
		/// </summary>
		public RESULT SetStatisticsTable(string P_strTableName)
		{
			RESULT eResult = RESULT.OK;

			try
			{
				eResult = objExcel.SetTableToStatistics(P_strTableName);
				if (eResult == RESULT.OK)
				{
					CurrentStatisticsTable = P_strTableName;
				}
			}
			catch (Exception exError)
			{
				eResult = RESULT.EXCEPTION_ERROR_OCCURRED;
				Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "SetStatisticsTable",
					"Exception occurred: " + exError.Message, "", "");
			}

			return eResult;
		}

		/// <summary>
		/// Only checks the list and queues it; parsing and writing happen later on the timer
		/// thread. An OK result therefore means the reading was queued, and problems with its
		/// content show up only in the log.
		/// </summary>
		public RESULT AddReading(List<object> pLstAutoPrint)
		{
			RESULT eResult = RESULT.OK;

			/* If no reading was given quit with an error */

			try
			{
				// Rejected here because ProcessQueue reads element 0 as the format mask without
				// first checking the count.
				if (pLstAutoPrint == null || pLstAutoPrint.Count == 0)
				{
					eResult = RESULT.AUTO_PRINT_MISSING;
					return eResult;
				}

				Reading lObjReading = new Reading
				{
					ReadingElements = pLstAutoPrint
				};

				// Locked because the timer thread dequeues at the same time.
				lock (readingQueue)
					readingQueue.Enqueue(new Reading(lObjReading));
				Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "AddReading",
					"Reading add to queue: " + lObjReading.ElementsString(), "", "");
			}
			catch (Exception exError)
			{
				eResult = RESULT.EXCEPTION_ERROR_OCCURRED;
				Logging.Logging.AddEvent(LogEvent.TYPE.EXCEPTION, "AddReading",
					"Exception occurred: " + exError.Message, "", "");
			}

			return eResult;
		}
		
		#endregion

		#region METHODS - Yes/No decisions

		/// <summary>
		/// Example: a reading that starts "[21]" parses to 0x21 = 33, which has bits 0 and 5 set.
		/// DATE_PRESENT and DURATION_PRESENT are then true and every other position is false.
		/// </summary>
		public static bool IsAutoPrintBitSet(AUTO_PRINT_FORMAT P_intBitPosition)
		{
			try
			{
				if ((intAutoPrintFormat & (1 << (int)P_intBitPosition)) != 0)
				{
					return true;
				}

				return false;
			}
			catch (Exception exError)
			{
				Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "IsAutoPrintBitSet",
					"Exception occurred: " + exError.Message, "", "");
				return false;
			}
		}

		/// <summary>
		/// Column numbers start at 1. A setting of 0 or any negative number means the field is
		/// still taken from the reading but not written to a cell.
		/// </summary>
		public static bool IsColumnWanted(int P_intColumnNumber)
		{
			try
			{
				/* All Column numbers are greater than 0 (UNWANTED value) */

				if (P_intColumnNumber > 0)
				{
					return true;
				}

				return false;
			}
			catch (Exception exError)
			{
				Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "IsColumnWanted",
					"Exception occurred: " + exError.Message, "", "");
				return false;
			}
		}

		/// <summary>
		/// Also false whenever statistics are off in the settings, whatever the row number.
		/// </summary>
		public static bool IsStatWanted(int P_intStatRowNumber)
		{
			try
			{
				/* All Column numbers are greater than 0 (UNWANTED value) */
				if (XMLSettings.Statistics_Required && P_intStatRowNumber > 0)
				{
					return true;
				}

				return false;
			}
			catch (Exception exError)
			{
				Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "IsStatWanted",
					"Exception occurred: " + exError.Message, "", "");
				return false;
			}
		}

		#endregion

		#region METHODS - Private

		/// <summary>
		/// Passes each field's header name with its configured column number, including fields
		/// whose number is 0.
		/// </summary>
		private void SetColumnNames()
		{
			objExcel.SetColumnName(XMLSettings.Serial_Number_Column_Name, XMLSettings.Serial_Number_Column_Number);
			objExcel.SetColumnName(XMLSettings.Date_Column_Name, XMLSettings.Date_Column_Number);
			objExcel.SetColumnName(XMLSettings.Time_Column_Name, XMLSettings.Time_Column_Number);
			objExcel.SetColumnName(XMLSettings.Torque_Value_Column_Name, XMLSettings.Torque_Value_Column_Number);
			objExcel.SetColumnName(XMLSettings.Torque_Units_Column_Name, XMLSettings.Torque_Units_Column_Number);
			objExcel.SetColumnName(XMLSettings.Torque_Status_Column_Name, XMLSettings.Torque_Status_Column_Number);
			objExcel.SetColumnName(XMLSettings.Secondary_Value_Column_Name, XMLSettings.Secondary_Value_Column_Number);
			objExcel.SetColumnName(XMLSettings.Secondary_Status_Column_Name, XMLSettings.Secondary_Status_Column_Number);
			objExcel.SetColumnName(XMLSettings.Direction_Column_Name, XMLSettings.Direction_Column_Number);
			objExcel.SetColumnName(XMLSettings.Duration_Column_Name, XMLSettings.Duration_Column_Number);
			objExcel.SetColumnName(XMLSettings.Torque_USL_Column_Name, XMLSettings.Torque_USL_Column_Number);
			objExcel.SetColumnName(XMLSettings.Torque_LSL_Column_Name, XMLSettings.Torque_LSL_Column_Number);
			objExcel.SetColumnName(XMLSettings.Secondary_USL_Column_Name, XMLSettings.Secondary_USL_Column_Number);
			objExcel.SetColumnName(XMLSettings.Secondary_LSL_Column_Name, XMLSettings.Secondary_LSL_Column_Number);
			objExcel.SetColumnName(XMLSettings.Torque_UCL_Column_Name, XMLSettings.Torque_UCL_Column_Number);
			objExcel.SetColumnName(XMLSettings.Torque_LCL_Column_Name, XMLSettings.Torque_LCL_Column_Number);
			objExcel.SetColumnName(XMLSettings.Secondary_UCL_Column_Name, XMLSettings.Secondary_UCL_Column_Number);
			objExcel.SetColumnName(XMLSettings.Secondary_LCL_Column_Name, XMLSettings.Secondary_LCL_Column_Number);
			objExcel.SetColumnName(XMLSettings.Job_Name_Column_Name, XMLSettings.Job_Name_Column_Number);
			objExcel.SetColumnName(XMLSettings.Round_Name_Column_Name, XMLSettings.Round_Name_Column_Number);
			objExcel.SetColumnName(XMLSettings.Subgroup_Comment_Column_Name, XMLSettings.Subgroup_Comment_Column_Number);
			objExcel.SetColumnName(XMLSettings.Job_Comment_Column_Name, XMLSettings.Job_Comment_Column_Number);
			objExcel.SetColumnName(XMLSettings.Subgroup_Reference_Column_Name, XMLSettings.Subgroup_Reference_Column_Number);
			objExcel.SetColumnName(XMLSettings.User_Name_Column_Name, XMLSettings.User_Name_Column_Number);
		}

		private void SetStatRowNames()
		{
            objExcel.SetStatRowName(XMLSettings.Torque_Mean_Name, XMLSettings.Torque_Mean_Row_Number);
			objExcel.SetStatRowName(XMLSettings.Torque_Range_Name, XMLSettings.Torque_Range_Row_Number);
			objExcel.SetStatRowName(XMLSettings.Torque_Sigma_Name, XMLSettings.Torque_Sigma_Row_Number);
			objExcel.SetStatRowName(XMLSettings.Torque_Cp_Name, XMLSettings.Torque_Cp_Row_Number);
			objExcel.SetStatRowName(XMLSettings.Torque_Cpk_Name, XMLSettings.Torque_Cpk_Row_Number);
			objExcel.SetStatRowName(XMLSettings.Torque_Cm_Name, XMLSettings.Torque_Cm_Row_Number);
			objExcel.SetStatRowName(XMLSettings.Torque_Cmk_Name, XMLSettings.Torque_Cmk_Row_Number);
			objExcel.SetStatRowName(XMLSettings.Secondary_Mean_Name, XMLSettings.Secondary_Mean_Row_Number);
			objExcel.SetStatRowName(XMLSettings.Secondary_Range_Name, XMLSettings.Secondary_Range_Row_Number);
			objExcel.SetStatRowName(XMLSettings.Secondary_Sigma_Name, XMLSettings.Secondary_Sigma_Row_Number);
			objExcel.SetStatRowName(XMLSettings.Secondary_Cp_Name, XMLSettings.Secondary_Cp_Row_Number);
			objExcel.SetStatRowName(XMLSettings.Secondary_Cpk_Name, XMLSettings.Secondary_Cpk_Row_Number);
			objExcel.SetStatRowName(XMLSettings.Secondary_Cm_Name, XMLSettings.Secondary_Cm_Row_Number);
			objExcel.SetStatRowName(XMLSettings.Secondary_Cmk_Name, XMLSettings.Secondary_Cmk_Row_Number);
		}

		/// <summary>
		/// Maps the wrapper's general TABLE_DOES_NOT_EXIST to a code for the readings table, so
		/// Start's caller knows which table is missing; other results pass through unchanged.
		/// </summary>
		private RESULT CheckReadingsTable()
		{
			RESULT eResult = objExcel.CheckTable(CurrentReadingsTable);
			if (eResult == RESULT.TABLE_DOES_NOT_EXIST)
				eResult = RESULT.READINGS_TABLE_DOES_NOT_EXIST;
			return eResult;
		}

		/// <summary>
		/// With statistics off the statistics table is not checked at all, so the workbook does not
		/// need to contain it.
		/// </summary>
		private RESULT CheckStatisticsTable()
		{
			if (!XMLSettings.Statistics_Required)
				return RESULT.OK;

			else
			{
				RESULT eResult = objExcel.CheckTable(CurrentStatisticsTable);
				if (eResult == RESULT.TABLE_DOES_NOT_EXIST)
					eResult = RESULT.STATISTICS_TABLE_DOES_NOT_EXIST;
				return eResult;
			}
		}

		#region AutoPrintFormat methods

		/// <summary>
		/// Removes every bracket, not just the outer pair, then parses what is left as hex.
		/// Example: "[1F]" becomes "1F", and the mask becomes 31 (bits 0 to 4). Text that is not
		/// hex sets the mask to 0 and returns AUTO_PRINT_FORMAT_INVALID.
		/// </summary>
		private RESULT SetAutoPrintFormat(object P_strAutoPrintFormat)
		{
			RESULT eResult = RESULT.OK;

			/* Assume an auto print format was parsed */

			string strAutoPrintFormat = P_strAutoPrintFormat.ToString();

			// Defragment string e.g. covert "[08000]" to "08000"

			if (strAutoPrintFormat.Contains(AUTO_PRINT_FORMAT_START_CHAR))
				strAutoPrintFormat = strAutoPrintFormat.Replace(AUTO_PRINT_FORMAT_START_CHAR, string.Empty);

			if (strAutoPrintFormat.Contains(AUTO_PRINT_FORMAT_END_CHAR))
				strAutoPrintFormat = strAutoPrintFormat.Replace(AUTO_PRINT_FORMAT_END_CHAR, string.Empty);

			try
			{
				intAutoPrintFormat = int.Parse(strAutoPrintFormat, System.Globalization.NumberStyles.HexNumber);
			}
			catch
			{
				intAutoPrintFormat = 0;
				eResult = RESULT.AUTO_PRINT_FORMAT_INVALID;
				Logging.Logging.AddEvent(LogEvent.TYPE.EXCEPTION, "SetAutoPrintFormat",
					string.Format("Auto Print Hex String {0} is not valid", P_strAutoPrintFormat), "", "");
			}

			return eResult;
		}

		/// <summary>
		/// Three outcomes. With both brackets absent it returns AUTO_PRINT_FORMAT_MISSING without
		/// logging, which ProcessQueue treats as a possible live reading. With only one bracket
		/// present it returns AUTO_PRINT_FORMAT_INVALID and logs it. With both present it hands
		/// over to SetAutoPrintFormat.
		/// </summary>
		private RESULT CheckAutoPrintFormatPresent(object P_strAutoPrintFormat)
		{
			RESULT eResult = RESULT.OK;

			/* Assume an auto print format was parsed */

			string strAutoPrintFormat = P_strAutoPrintFormat.ToString();

			/* Need to have something to signal auto print format is missing / invalid */

			if (!strAutoPrintFormat.Contains(AUTO_PRINT_FORMAT_START_CHAR) || !strAutoPrintFormat.Contains(AUTO_PRINT_FORMAT_END_CHAR))
			{
				intAutoPrintFormat = 0;
				if (!strAutoPrintFormat.Contains(AUTO_PRINT_FORMAT_START_CHAR)
					&& !strAutoPrintFormat.Contains(AUTO_PRINT_FORMAT_END_CHAR))
				{
					eResult = RESULT.AUTO_PRINT_FORMAT_MISSING;
					return eResult;
				}

				eResult = RESULT.AUTO_PRINT_FORMAT_INVALID;
				Logging.Logging.AddEvent(LogEvent.TYPE.EXCEPTION, "CheckAutoPrintFormatPresent",
					string.Format("Auto Print Hex String {0} is not valid", P_strAutoPrintFormat), "", "");
			}
			else
			{
				eResult = SetAutoPrintFormat(P_strAutoPrintFormat);
			}

			return eResult;
		}

		#endregion

		/// <summary>
		/// Defaults before any settings are applied; Start compares these names with the configured
		/// ones to decide whether to switch tables. CurrentWorksheet is static, so each new
		/// instance resets it for all instances.
		/// </summary>
		private void InitialiseProperties()
		{
			CurrentWorksheet = 0;
			CurrentReadingsTable = "Readings";
			CurrentStatisticsTable = "Statistics";
			CurrentRow = 0;
			SpreadsheetStarted = false;
		}

		/// <summary>
		/// No mask bit controls torque: one element is always taken for it, straight after serial
		/// number, date and time. Its value is added to the torque statistics even when its column
		/// is not wanted.
		/// </summary>
		private void OutputTorqueToRow(List<object> P_lstAutoPrint)
		{
			intAutoPrintIndex++;
			/* Value and units e.g. 110K% are a single input data */
			string strValueUnits = P_lstAutoPrint[intAutoPrintIndex].ToString();
			string strUnits = string.Empty;
			float fltValue = 0;

			/* Break apart a String to extract Value & Units */
			for (int intI = 0; intI <= strValueUnits.Length; intI++)
			{
				// The first character at or above 'A' starts the units. For example, "110.5Nm"
				// gives the value 110.5 and the units "Nm". With no letter, the whole text is the
				// value and the units stay empty.
				if (intI == strValueUnits.Length || strValueUnits[intI] >= AUTO_PRINT_CHARACTER_A) /* All Ascii characters are equal to or greater */
				{
					/* than 41 Hex, e.g. A=41, a=61 */
					string strValue = strValueUnits.Substring(0, intI);

					// Characters below 'A' include digits, '.', ',', '-' and space, so all of them
					// stay in the value part; "12.5 Nm" gives "12.5" after Trim. An empty value
					// part makes float.Parse throw, and ProcessQueue's general handler then drops
					// the whole reading.
					fltValue = ConvertToFloatingPoint(strValue.Trim());
					strUnits = strValueUnits.Substring(intI).Trim();
					break;
				}
			}

			if (IsColumnWanted(XMLSettings.Torque_Value_Column_Number))
			{
				if (XMLSettings.Torque_Value_Column_Number <= LatestRow.Length)
					LatestRow[XMLSettings.Torque_Value_Column_Number - 1] = fltValue;
			}
			statsTorque.AddValue(fltValue);

			if (IsColumnWanted(XMLSettings.Torque_Units_Column_Number))
			{
				if (XMLSettings.Torque_Units_Column_Number <= LatestRow.Length)
					LatestRow[XMLSettings.Torque_Units_Column_Number - 1] = strUnits;
			}
		}

		/// <summary>
		/// Takes the element after the torque status, and only when SECONDARY_PRESENT is set. Like
		/// torque, its value is added to the statistics whether or not its column is wanted.
		/// </summary>
		private void OutputSecondaryToRow(List<object> P_lstAutoPrint)
		{
			if (IsAutoPrintBitSet(AUTO_PRINT_FORMAT.SECONDARY_PRESENT))
			{
				intAutoPrintIndex++;
				// Secondary values pass through ConvertToFloatingPoint, as torque does.
				float fltValue = ConvertToFloatingPoint(P_lstAutoPrint[intAutoPrintIndex]);
				{
					if (IsColumnWanted(XMLSettings.Secondary_Value_Column_Number))
					{
						if (XMLSettings.Secondary_Value_Column_Number <= LatestRow.Length)
						{
							LatestRow[XMLSettings.Secondary_Value_Column_Number - 1] = fltValue;
						}
					}
					statsSecondary.AddValue(fltValue);
				}
			}
		}

		/// <summary>
		/// The element is taken whenever the bit is set, even for an unwanted or out-of-range
		/// column, so the fields after it stay aligned. The raw object is written unchanged.
		/// </summary>
		private void OutputToRow(AUTO_PRINT_FORMAT P_intBitPosition,
												 int P_intColumnNumber, List<object> P_lstAutoPrint)
		{
			if (IsAutoPrintBitSet(P_intBitPosition))
			{
				intAutoPrintIndex++;
				if (IsColumnWanted(P_intColumnNumber))
				{
					if (P_intColumnNumber <= LatestRow.Length)
						LatestRow[P_intColumnNumber - 1] = P_lstAutoPrint[intAutoPrintIndex];
				}
			}
		}

		/// <summary>
		/// Parses before checking the column, so a limit that is not a number throws even when its
		/// column is not wanted. The cell gets the raw element and the ref field gets the parsed
		/// float for UpdateStatistics. With the bit clear, the ref field keeps its previous value.
		/// </summary>
		private void OutputToRowAndSave(AUTO_PRINT_FORMAT P_intBitPosition,
																 int P_intColumnNumber, List<object> P_lstAutoPrint, ref float P_fltValue)
		{
			if (IsAutoPrintBitSet(P_intBitPosition))
			{
				intAutoPrintIndex++;
				float fltValue = ConvertToFloatingPoint(P_lstAutoPrint[intAutoPrintIndex]);

				if (IsColumnWanted(P_intColumnNumber))
				{
					if (P_intColumnNumber <= LatestRow.Length)
						LatestRow[P_intColumnNumber - 1] = P_lstAutoPrint[intAutoPrintIndex];
				}
				P_fltValue = fltValue;
			}
		}

		/// <summary>
		/// Runs after every row copied. Limits are refreshed only if this reading carried spec
		/// limits, and secondary limits only if it also carried a secondary value. Both Stats
		/// objects are recalculated and all fourteen statistic rows, secondary included, are pushed
		/// on every call.
		/// </summary>
		private void UpdateStatistics()
		{
			if (!XMLSettings.Statistics_Required)
				return;

			if (IsAutoPrintBitSet(AUTO_PRINT_FORMAT.SPEC_LIMITS_PRESENT))
			{
				statsTorque.SetLimits(fltTorqueLSL, fltTorqueUSL);
				if (IsAutoPrintBitSet(AUTO_PRINT_FORMAT.SECONDARY_PRESENT))
				{
					statsSecondary.SetLimits(fltSecondaryLSL, fltSecondaryUSL);
				}
			}

			statsTorque.Calculate();
			statsSecondary.Calculate();

			objExcel.OutputStatRow(XMLSettings.Torque_Mean_Row_Number, statsTorque.Mean);
			objExcel.OutputStatRow(XMLSettings.Torque_Range_Row_Number, statsTorque.Range);
			objExcel.OutputStatRow(XMLSettings.Torque_Sigma_Row_Number, statsTorque.Sigma);
			objExcel.OutputStatRow(XMLSettings.Torque_Cp_Row_Number, statsTorque.Cp);
			objExcel.OutputStatRow(XMLSettings.Torque_Cpk_Row_Number, statsTorque.Cpk);
			objExcel.OutputStatRow(XMLSettings.Torque_Cm_Row_Number, statsTorque.Cm);
			objExcel.OutputStatRow(XMLSettings.Torque_Cmk_Row_Number, statsTorque.Cmk);
			objExcel.OutputStatRow(XMLSettings.Secondary_Mean_Row_Number, statsSecondary.Mean);
			objExcel.OutputStatRow(XMLSettings.Secondary_Range_Row_Number, statsSecondary.Range);
			objExcel.OutputStatRow(XMLSettings.Secondary_Sigma_Row_Number, statsSecondary.Sigma);
			objExcel.OutputStatRow(XMLSettings.Secondary_Cp_Row_Number, statsSecondary.Cp);
			objExcel.OutputStatRow(XMLSettings.Secondary_Cpk_Row_Number, statsSecondary.Cpk);
			objExcel.OutputStatRow(XMLSettings.Secondary_Cm_Row_Number, statsSecondary.Cm);
			objExcel.OutputStatRow(XMLSettings.Secondary_Cmk_Row_Number, statsSecondary.Cmk);
		}

		/// <summary>
		/// Converts a decimal string to a floating point number, first replacing the decimal point
		/// with the one of the current culture, then converting it using float.Parse()
		/// </summary>
		/// <param name="P_strDecimalNumber"></param>
		/// <returns></returns>
		private float ConvertToFloatingPoint(object P_strDecimalNumber)
		{
			string strNumber = P_strDecimalNumber.ToString();
			string strDecimalPoint = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;

			/* Only convert number if the decimal characters are not correct */

			if (!strNumber.Contains(strDecimalPoint))
			{
				// Example with a culture that uses ',': "12.5" has no ',' so its '.' becomes ',',
				// giving "12,5", while "12,5" already has one and is left alone.
				if (strNumber.Contains(AUTO_PRINT_PERIOD_DECIMAL_POINT))
				{
					strNumber = strNumber.Replace(AUTO_PRINT_PERIOD_DECIMAL_POINT, strDecimalPoint);
				}
				else if (strNumber.Contains(AUTO_PRINT_COMMA_DECIMAL_POINT))
				{
					strNumber = strNumber.Replace(AUTO_PRINT_COMMA_DECIMAL_POINT, strDecimalPoint);
				}
			}

			// float.Parse uses the current culture, which is why the separator is swapped first.
			// Text that still does not parse throws FormatException to the caller.
			float fltNumber = float.Parse(strNumber);
			return fltNumber;
		}

		#endregion

		#region Queue Methods

		/// <summary>
		/// Empties the queue on the timer thread, one reading per pass of the loop. A formatted
		/// reading is read in a fixed order: serial number, date, time, torque, torque status,
		/// secondary, secondary status, direction, duration, spec limits, control limits, job name,
		/// round name, subgroup comment, job comment, subgroup reference, user name. Each step
		/// moves intAutoPrintIndex on only when its bit is set.
		/// </summary>
		private void ProcessQueue()
		{
			if (readingQueue.Count == 0) return;

			while (readingQueue.Count > 0)
			{
				Reading lObjReading = new Reading();
				try
				{
					lock (readingQueue)
						lObjReading = readingQueue.Dequeue();
					Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "ProcessQueue",
						"Reading taken from queue: " + lObjReading.ElementsString(), "", "");

					RESULT eResult = RESULT.OK;

					// Element 0 must be the bracketed mask; this call also sets the
					// intAutoPrintFormat that every step below tests.
					eResult = CheckAutoPrintFormatPresent(lObjReading.ReadingElements[FIRST_ENTRY]);
					// Any format problem ends this ProcessQueue call after the optional live
					// write. Invalid formats and longer readings without a format are not written
					// at all, and readings still queued wait for the next tick.
					if (eResult != RESULT.OK)
					{
						/* Ensure only TOM Live fields are present */
						if (lObjReading.ReadingElements.Count < MININUM_AUTO_PRINT_FIELDS
							&& eResult == RESULT.AUTO_PRINT_FORMAT_MISSING)
						{
							// Example: four elements write element 1 to the live torque cell and
							// element 3 to the live secondary cell; exactly three elements write
							// only element 1.
							try
							{
								if (lObjReading.ReadingElements.Count >= MININUM_TOM_LIVE_FIELDS)
								{
									eResult = objExcel.OutputLiveValue(XMLSettings.Live_Torque_Value_Column_Number,
										XMLSettings.Live_Torque_Value_Row_Number, lObjReading.ReadingElements[1]);
								}
								// A failed torque write skips the secondary write.
								if (eResult != RESULT.OK) return;

								if (lObjReading.ReadingElements.Count >= MININUM_WITH_SECONDARY)
								{
									eResult = objExcel.OutputLiveValue(XMLSettings.Live_Secondary_Value_Column_Number,
										XMLSettings.Live_Secondary_Value_Row_Number, lObjReading.ReadingElements[3]);
								}
							}
							catch
							{
								// Exceptions from the live writes are ignored and the reading is
								// dropped.
								;
							}
						}

						/* Nothing should be output to columns */

						return;
					}

					intAutoPrintIndex = 0;

					// A new row buffer for each reading; fields absent from this reading keep
					// whatever value the wrapper returned in the buffer.
					LatestRow = objExcel.GetLatestRow(CurrentReadingsTable);

					OutputToRow(AUTO_PRINT_FORMAT.SERIAL_NUMBER_PRESENT, XMLSettings.Serial_Number_Column_Number, lObjReading.ReadingElements);
					OutputToRow(AUTO_PRINT_FORMAT.DATE_PRESENT, XMLSettings.Date_Column_Number, lObjReading.ReadingElements);
					OutputToRow(AUTO_PRINT_FORMAT.TIME_PRESENT, XMLSettings.Time_Column_Number, lObjReading.ReadingElements);

					// Example with mask "[7]" (date, time, status) and elements "[7]", date, time,
					// "110.5Nm", "OK": serial number is skipped, date comes from 1, time from 2,
					// torque from 3 and status from 4, and every later field is skipped.
					OutputTorqueToRow(lObjReading.ReadingElements);
					OutputToRow(AUTO_PRINT_FORMAT.READING_STATUS_PRESENT, XMLSettings.Torque_Status_Column_Number, lObjReading.ReadingElements);

					/* Output Secondary back end of output, keep track of values */

					OutputSecondaryToRow(lObjReading.ReadingElements);
					// Secondary status uses the same READING_STATUS_PRESENT bit as torque status,
					// so with both bits set two status elements are taken.
					if (IsAutoPrintBitSet(AUTO_PRINT_FORMAT.SECONDARY_PRESENT))
					{
						OutputToRow(AUTO_PRINT_FORMAT.READING_STATUS_PRESENT, XMLSettings.Secondary_Status_Column_Number, lObjReading.ReadingElements);
					}

					OutputToRow(AUTO_PRINT_FORMAT.DIRECTION_PRESENT, XMLSettings.Direction_Column_Number, lObjReading.ReadingElements);
					OutputToRow(AUTO_PRINT_FORMAT.DURATION_PRESENT, XMLSettings.Duration_Column_Number, lObjReading.ReadingElements);

					// Spec limits come in the order torque USL, torque LSL, then secondary USL and
					// LSL only when a secondary value is present; the parsed numbers are kept for
					// UpdateStatistics.
					OutputToRowAndSave(AUTO_PRINT_FORMAT.SPEC_LIMITS_PRESENT, XMLSettings.Torque_USL_Column_Number, lObjReading.ReadingElements, ref fltTorqueUSL);
					OutputToRowAndSave(AUTO_PRINT_FORMAT.SPEC_LIMITS_PRESENT, XMLSettings.Torque_LSL_Column_Number, lObjReading.ReadingElements, ref fltTorqueLSL);
					if (IsAutoPrintBitSet(AUTO_PRINT_FORMAT.SECONDARY_PRESENT))
					{
						OutputToRowAndSave(AUTO_PRINT_FORMAT.SPEC_LIMITS_PRESENT, XMLSettings.Secondary_USL_Column_Number, lObjReading.ReadingElements, ref fltSecondaryUSL);
						OutputToRowAndSave(AUTO_PRINT_FORMAT.SPEC_LIMITS_PRESENT, XMLSettings.Secondary_LSL_Column_Number, lObjReading.ReadingElements, ref fltSecondaryLSL);
					}

					// Control limits are written raw and, unlike spec limits, are not kept.
					OutputToRow(AUTO_PRINT_FORMAT.CONTROL_LIMITS_PRESENT, XMLSettings.Torque_UCL_Column_Number, lObjReading.ReadingElements);
					OutputToRow(AUTO_PRINT_FORMAT.CONTROL_LIMITS_PRESENT, XMLSettings.Torque_LCL_Column_Number, lObjReading.ReadingElements);
					if (IsAutoPrintBitSet(AUTO_PRINT_FORMAT.SECONDARY_PRESENT))
					{
						OutputToRow(AUTO_PRINT_FORMAT.CONTROL_LIMITS_PRESENT, XMLSettings.Secondary_UCL_Column_Number, lObjReading.ReadingElements);
						OutputToRow(AUTO_PRINT_FORMAT.CONTROL_LIMITS_PRESENT, XMLSettings.Secondary_LCL_Column_Number, lObjReading.ReadingElements);
					}

					OutputToRow(AUTO_PRINT_FORMAT.JOB_NAME_PRESENT, XMLSettings.Job_Name_Column_Number, lObjReading.ReadingElements);
					OutputToRow(AUTO_PRINT_FORMAT.ROUND_NAME_PRESENT, XMLSettings.Round_Name_Column_Number, lObjReading.ReadingElements);
					OutputToRow(AUTO_PRINT_FORMAT.SUBGROUP_COMMENT_PRESENT, XMLSettings.Subgroup_Comment_Column_Number, lObjReading.ReadingElements);
					OutputToRow(AUTO_PRINT_FORMAT.JOB_COMMENT_PRESENT, XMLSettings.Job_Comment_Column_Number, lObjReading.ReadingElements);
					OutputToRow(AUTO_PRINT_FORMAT.SUBGROUP_REFERENCE_PRESENT, XMLSettings.Subgroup_Reference_Column_Number, lObjReading.ReadingElements);
					OutputToRow(AUTO_PRINT_FORMAT.USER_NAME_PRESENT, XMLSettings.User_Name_Column_Number, lObjReading.ReadingElements);

					OutputToExcel();
				}
				catch (ArgumentOutOfRangeException exError)
				{
					// A reading shorter than its mask demands ends up here. The fields read so far
					// are still written as a row, and the failing index is logged.
					Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "ProcessQueue",
						string.Format("Index Out Of Range Exception occurred: {0} Index = {1} Number of Reading Elements = {2}",
							exError.Message, intAutoPrintIndex, lObjReading.ReadingElements.Count), "", "");

					OutputToExcel();
				}
				catch (Exception exError)
				{
					// Any other exception, such as a number that does not parse, drops the reading
					// without writing a row, and the loop moves on to the next one.
					Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "ProcessQueue",
						"Exception occurred: " + exError.Message, "", "");
				}
			}
		}

		/// <summary>
		/// The row and counter advance only when Excel is running. Otherwise the reading is not
		/// written and the statistics are not refreshed, although its torque and secondary values
		/// were already added to them.
		/// </summary>
		private void OutputToExcel()
		{
			if (objExcel.IsExcelRunning())
			{
				objExcel.CopyLatestRow(CurrentReadingsTable, CurrentRow, objExcel.intStartColumnNumber, LatestRow, intCounter);

				CurrentRow++;
				intCounter++;

				UpdateStatistics();
			}
			else
			{
				Logging.Logging.AddEvent(LogEvent.TYPE.EXCEPTION, "OutputToExcel",
					"Excel not running", "", "");
			}
		}

		#endregion

		#region Elapsed event handlers

		private Timer objTimer;

		/// <summary>
		/// Elapsed fires on a thread pool thread. Disabling the timer first keeps a long
		/// ProcessQueue pass from being overlapped by later ticks.
		/// </summary>
		private void OnTimedEvent(Object P_objSource, ElapsedEventArgs P_udtElapsedArgs)
		{
			objTimer.Enabled = false;

			// Readings accumulate in the queue until Start or StartLive succeeds. The timer is
			// switched on again even when a write fails inside ProcessQueue's handlers.
			try { if (SpreadsheetStarted) ProcessQueue(); }
			finally { objTimer.Enabled = true; }
		}

		#endregion
	}
}
