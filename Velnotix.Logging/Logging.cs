using System;
using System.IO;
using System.Reflection;
using System.Timers;
using System.Collections.Generic;

namespace Velnotix.Logging
{
	/// <summary>
	/// This class implements logging for the FATSIM project. The log files are stored in a specified directory.
	/// When a file exceeds the size set by 'MaxFileSize' a new file is created. It is possible for more than the
	/// maximum size to be stored in a log file, because the check happens after a write. Log files are kept
	/// read only between writes. Each file name ends with the date and time it was created.
	/// </summary>
	public class Logging
	{
		#region Public Constants

		/// <summary>
		/// File extension used both for new log names and for the pattern that selects files for
		/// deletion.
		/// </summary>
		public const string FILE_TYPE = ".log";
		/// <summary>
		/// Appended to M_strBaseFileName, so the exceptions file sits in the log directory; when
		/// that directory is an absolute path, Path.Combine returns it unchanged.
		/// </summary>
		public const string LOGGING_EXCEPTIONS = "\\Logging Exceptions.log";

		#endregion Internal Constants

		#region Private Constants

		// This value is used if no base file name is provided
		private const string DEFAULT_LOGS_DIRECTORY = "Logs";
		// This constant defines the format for the data used in the log
		private const string DATE_FORMAT = "yyyy-MM-dd HH-mm-ss";
		// The constant is used to determine the number of hours in a day
		private const int HOURS_PER_DAY = 24;
		// Number of bytes in a kilobyte.
		private const int BYTES_PER_KILOBYTE = 1024;
		// Number of retries when using read/write a file
		private const int RETRY_LIMIT = 5;

		#endregion Private Constants

		#region Private Attributes

		// The LogEvent object represents an event to be written to the log file.
		// This QUEUE is used to store the log events waiting to 
		// be written to the disk. The limitation of the FATSIM logging is that
		// events must be processed in the order they are added.
		private static Queue<LogEvent> M_udtEventQueue;
		// This object is used to trigger the thread that processes events in the LogEvent Queue
		private static System.Timers.Timer M_obj_Timer;
		// Taken by each timer tick while it writes the queue
		private static readonly object M_obj_QueueLock = new object();
		// Taken for each enqueue and dequeue, since events are added from any thread
		private static readonly object M_obj_EventQueueLock = new object();
		// The current log file
		private static FileInfo M_udtFileInfo;
		// Used to initialize the base file name
		private static string M_strBaseFileName;
        // Information written as the log header
        private static string M_strHeader;

		#endregion Private Attributes

		#region Public Events

		/// <summary>
		/// The delegate describes the method called for each event written to the log.
		/// </summary>
		/// <param name="P_strStatus">The log event that was written.</param>
		public delegate void UpdateStatusEventHandler(LogEvent P_strStatus);

		/// <summary>
		/// The event is raised after each log event has been written to the log file.
		/// </summary>
		public static event UpdateStatusEventHandler UpdateStatus;
		#endregion Internal Events

		#region Pubic Properties

		public static string CurrentLogFile
		{
			// Valid only after StartLogging has set M_udtFileInfo; until then it is null.
			get { return M_udtFileInfo.FullName; }
			private set { M_udtFileInfo = new FileInfo(value); }
		}
		/// <summary>
		/// Empty string before a log file name has been created.
		/// </summary>
		public static string CurrentLogPath
		{
			get
			{
				if (M_udtFileInfo != null)
					return M_udtFileInfo.DirectoryName;
				else
					return string.Empty;
			}
		}
		/// <summary>
		/// Gets/Sets value that is used for creating the filename for each log.
		/// </summary>
		public static string BaseLogName
		{ get; set; }

		/// <summary>
		/// Gets/Sets whether logging is on.
		/// </summary>
		public static bool LoggingOn
		{ get; set; }

		/// <summary>
		/// Gets/Sets the number of days that logs will be stored for. Log files
		/// that were created before this date will be deleted.
		/// </summary>
		public static double NoDaysToKeep
		{
			// NoHoursToKeep holds whole hours, so days are truncated: 1.5 days becomes 36 hours,
			// 0.01 days becomes 0.
			get { return (double)NoHoursToKeep / HOURS_PER_DAY; }
			set { NoHoursToKeep = (int)(value * HOURS_PER_DAY); }
		}

		/// <summary>
		/// Gets/Sets the number of hours that logs will be stored for. Log files
		/// that were created before this time will be deleted.
		/// </summary>
		public static int NoHoursToKeep
		{ get; set; }

		/// <summary>
		/// Gets/Sets the size of a log file in kilobytes. When a file reaches
		/// this limit a new file will be started.
		/// </summary>
		public static int MaxFileSize
		{ get; set; }

		/// <summary>
		/// Gets number of items waiting to be written to the logs
		/// </summary>
		public static int QueueLength
		{
			get
			{
				// Valid only after StartLogging has created the queue.
				return M_udtEventQueue.Count;
			}
		}

		/// <summary>
		/// Gets/Sets the information saved in the header of the log
		/// </summary>
		public static string Header
		{
			get { return M_strHeader; }
			set { M_strHeader = value; }
		}

		#endregion Public Properties

		#region Constructors / Destructors

		static Logging()
		{
            M_strBaseFileName = string.Empty;
            M_strHeader = string.Empty;
			BaseLogName = string.Empty;
			// 1000 KB, so a file rolls over after passing 1,024,000 bytes.
			MaxFileSize = 1000;
			// 240 hours, so logs are kept for 10 days by default.
			NoHoursToKeep = 10 * HOURS_PER_DAY;
			// Logging stays off until it is started
			LoggingOn = false;
		}

		#endregion Constructors / Destructors

		#region Public Methods

		/// <summary>
		/// Start logging.
		/// </summary>
		/// <param name="P_strBaseFileName">A string containing the base file name to use when
		/// creating the log file.</param>
		public static void StartLogging(string P_strBaseFileName = null, bool dont_create_log = false)
		{

			// Only turns the flag on; no queue or timer is created, so AddEvent drops every event.
			if (dont_create_log)
			{
				LoggingOn = true;

			}
			else
			{

				try
				{
					// Cleared so the null check below shows whether CreateFileName succeeded,
					// since it swallows its own exceptions.
					M_udtFileInfo = null;
					// Null keeps the previous directory; an empty string makes CreateFileName fall
					// back to the default Logs folder.
					if (P_strBaseFileName != null)
						M_strBaseFileName = P_strBaseFileName;

					CreateFileName();
					if (M_udtFileInfo != null)
					{
						if (!M_udtFileInfo.Directory.Exists)
							Directory.CreateDirectory(M_udtFileInfo.DirectoryName);

						M_udtEventQueue = new Queue<LogEvent>();

						// Fires every 5 ms on a thread pool thread and keeps firing because
						// AutoReset is true. A timer from an earlier start is stopped first.
						M_obj_Timer?.Dispose();
						M_obj_Timer = new Timer(5);
						M_obj_Timer.Elapsed += OnTimedEvent;
						M_obj_Timer.AutoReset = true;
						M_obj_Timer.Enabled = true;

						// The queue must exist before this call, because AddEvent drops events
						// while the queue is null; it does not check LoggingOn.
						AddEvent(LogEvent.TYPE.INFO, "Start Logging", "Logging started");
						LoggingOn = true;
					}
					else
						LoggingOn = false;
				}
				catch
				{
					LoggingOn = false;
				}
			}
		}

		/// <summary>
		/// Add a log event to the queue.
		/// </summary>
		/// <param name="P_udtCategory">The category of the item.</param>
		/// <param name="P_strID">A string containing the ID of the log event.</param>
		/// <param name="P_strDescription">A string containing the log event description.</param>
		/// <param name="P_strDetailedDescription">A string containing a detailed description of
		/// the event.</param>
		/// <param name="P_strStackTrace">A string containing the stack trace of an exception. This
		/// should be empty if the log event does not record an exception.</param>
		public static void AddEvent(LogEvent.TYPE P_udtCategory, string P_strID, string P_strDescription, string P_strStackTrace = "", string P_strDetailedDescription = "")
		{

			try
			{
				if (P_strID == null)
					return;
				if (P_strDescription == null)
					return;
				// Counts TYPE names so that negative categories and those above the count are
				// rejected.
				int intNoOfCategories = Enum.GetNames(typeof(LogEvent.TYPE)).Length;
				if ((int)P_udtCategory > intNoOfCategories || (int)P_udtCategory < 0)
					return;

				// Adding a event to the queue
				LogEvent udtLogEvent = new LogEvent(P_udtCategory, P_strID, P_strDescription, P_strStackTrace, P_strDetailedDescription);
				// Events queued from inside this class record this assembly's name.
				udtLogEvent.CalledBy = Assembly.GetCallingAssembly().GetName().Name;
				// Before StartLogging has run, events are discarded without an error.
				if (M_udtEventQueue != null)
					lock (M_obj_EventQueueLock)
						M_udtEventQueue.Enqueue(udtLogEvent);
			}
			catch { }
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Creates the filename and path for the log file.
		/// </summary>
		private static void CreateFileName()
		{
			try
			{
				string strFileName = string.Empty;
				// Time uses hyphens because colons are not allowed in Windows file names, e.g.
				// "Name yyyy-MM-dd HH-mm-ss.log".
				if (BaseLogName == string.Empty)
					strFileName = @"\" + Assembly.GetExecutingAssembly().GetName().Name + " " + DateTime.Now.ToString(DATE_FORMAT) + FILE_TYPE;
				else
					strFileName = @"\" + BaseLogName + " " + DateTime.Now.ToString(DATE_FORMAT) + FILE_TYPE;
				if (M_strBaseFileName == string.Empty)
					M_strBaseFileName = AppDomain.CurrentDomain.BaseDirectory + DEFAULT_LOGS_DIRECTORY;
				M_udtFileInfo = new FileInfo(M_strBaseFileName + strFileName);

				// On the first start the directory does not exist yet and StartLogging creates it
				// afterwards; a failure while deleting stops the remaining deletions but leaves
				// the new name in place.
				if (M_udtFileInfo.Directory.Exists)
					DeleteOldFiles();
			}
			catch { }
		}

		/// <summary>
		/// Deletes old files in the directory. The method determines old files based on the number
		/// of hours set by the 'NoHoursToKeep' property
		/// </summary>
		private static void DeleteOldFiles()
		{
			// Deleting old files
			string[] strListOfFiles = Directory.GetFiles(M_udtFileInfo.Directory.FullName, "*" + FILE_TYPE);

			TimeSpan udtSpan = new TimeSpan();
			foreach (string strFile in strListOfFiles)
			{
				// Age comes from the file system creation time, not from the time in the file
				// name.
				udtSpan = DateTime.Now - File.GetCreationTime(strFile);
				if (udtSpan.TotalHours > NoHoursToKeep)
				{
					// The current log file is never deleted, even when it is older than the limit.
					if (strFile != M_udtFileInfo.FullName)
					{
						// Closed logs are left read only, and File.Delete fails on read only
						// files.
						File.SetAttributes(strFile, FileAttributes.Normal);
						File.Delete(strFile);
					}
				}
			}
		}

		/// <summary>
		/// This is the worker thread process which empties the log queue.
		/// </summary>
		private static void ProcessQueue()
		{
			string strOldFileName = null;
			LogEvent udtLogEvent = null;
			LogEvent udtContinuingEvent = null;
			int intRetries = 0;
			// After one event is written successfully the method returns, so the rest of the queue
			// waits for the next tick.
			while (M_udtEventQueue.Count > 0)
			{
				lock (M_obj_EventQueueLock)
					udtLogEvent = M_udtEventQueue.Dequeue();
				intRetries = 0;

				if (udtLogEvent != null)
				{
					while (intRetries < RETRY_LIMIT)
					{
						try
						{
							// The file is read only between writes and must be made writable
							// before appending.
							if (File.Exists(CurrentLogFile))
								File.SetAttributes(CurrentLogFile, FileAttributes.Normal);

							File.AppendAllText(CurrentLogFile, udtLogEvent?.ToString() + Environment.NewLine);

							// Check the file size
							FileInfo udtFile = new FileInfo(CurrentLogFile);
							// Calculating logging file size.
							if (udtFile.Length > MaxFileSize * BYTES_PER_KILOBYTE)
							{
								// The event that crossed the limit stays in the old file; with the
								// default 1000 KB this happens once the file passes 1,024,000
								// bytes.
								strOldFileName = CurrentLogFile;
								// This changes CurrentLogFile, so the old name must be captured
								// first.
								CreateFileName();
								udtContinuingEvent = new LogEvent(LogEvent.TYPE.INFO, "LOG CHANGE", "Log continued in " + CurrentLogFile);
								File.AppendAllText(strOldFileName, udtContinuingEvent.ToString() + Environment.NewLine);
								File.SetAttributes(strOldFileName, FileAttributes.ReadOnly);

								// These are queued, so they land in the new file after any events
								// already waiting.
								AddEvent(LogEvent.TYPE.INFO, "LOG CHANGE", "Log continued from " + strOldFileName);
								AddEvent(LogEvent.TYPE.INFO, "Header", M_strHeader);
							}
							// After a change of file the new file is not written yet; setting its
							// attributes would throw and write the event again through a retry.
							if (File.Exists(CurrentLogFile))
								File.SetAttributes(CurrentLogFile, FileAttributes.ReadOnly);

							// The event is written: a handler that throws must not make it be written again.
							try { UpdateStatus?.Invoke(udtLogEvent); } catch { }
						}
						catch (Exception exc)
						{
							intRetries++;
							// After the fifth failure the event goes to the exceptions file, or to
							// the console if that also fails, and is then dropped.
							if (intRetries == RETRY_LIMIT)
							{
								// Log exception in a file and on the console
								try
								{
									File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, M_strBaseFileName + LOGGING_EXCEPTIONS), udtLogEvent.ToString() + "|" + exc.Message + Environment.NewLine);
								}
								catch (Exception ex)
								{
									Console.WriteLine(ex);
								}
							}
							continue;
						}

						// leave once the event has been written
						return;
					}
				}
			}
		}

		/// <summary>
		/// Event handler for the timer object.
		/// </summary>
		/// <param name="source">Source of the event.</param>
		/// <param name="e">Any arguments contained in the event.</param>
		private static void OnTimedEvent(object source, ElapsedEventArgs e)
		{
			// Timer handler; runs on a thread pool thread. Ticks take turns, so a tick that fires
			// during a slow write cannot append to the file at the same time and lose its event
			// to a sharing violation.
			lock (M_obj_QueueLock)
				ProcessQueue();
		}

		#endregion Private Methods

	}
}
