using System;

namespace Velnotix.Logging
{
	/// <summary>
	/// The LogEvent object represents an event to be written to the log file.
	/// </summary>
	public class LogEvent
	{

		#region Private Constants

		/// <summary>
		/// The constant used to define the separator between columns in the log file.
		/// </summary>
		private const string COLUMN_SEPARATOR = "|";

		/// <summary>
		/// This constant defines the format for the data used in the log
		/// </summary>
		private const string DATE_FORMAT = "yyyy-MM-dd HH-mm-ss";

		/// <summary>
		/// This constant defines the format with milliseconds for the data used in the log
		/// </summary>
		private const string DATE_FORMAT_MS = "yyyy-MM-dd HH-mm-ss.fff";

		#endregion Private Constants

		#region Private Attributes

		// Date and time stamp of the event
		private string M_strDateTime;

		#endregion Private Attributes

		#region Public Constants

		/// <summary>
		/// Defines values for the different types of log entries.
		/// </summary>
		public enum TYPE
		{
			/// <summary>
			/// Categories are written and parsed by name, so files stay readable if values are
			/// reordered; adding a value changes the count AddEvent checks against.
			/// </summary>
			RAWDATA,
			INFO,
			WARNING,
			ERR,
			ERROR,
			INFORMATION,
			FAILUER,
			DIAGNOSTICS,
			CHILD,
			EXCEPTION,
			FATAL,
			DEBUG,
		}
		#endregion Public Constants

		#region Pubic Properties

		/// <summary>
		/// Gets the date and time of the log event.
		/// </summary>
		public string DateTime
		{
			get { return M_strDateTime; }
		}

		/// <summary>
		/// Gets/Sets the category of the log entry.
		/// </summary>
		public LogEvent.TYPE Category
		{ get; set; }

		/// <summary>
		/// Gets/Sets the ID of the message.
		/// </summary>
		public string ID
		{ get; set; }

		/// <summary>
		/// Gets/sets the description of the log event.
		/// </summary>
		public string Description
		{ get; set; }

		/// <summary>
		/// Gets/Sets the stack trace o the event.
		/// </summary>
		public string StackTrace
		{ get; set; }

		/// <summary>
		/// Gets/sets the detailed description.
		/// </summary>
		public string DetailedDescription
		{ get; set; }

		public string CalledBy
		{ get; set; }

		#endregion Pubic Properties

		#region Constructors / Destructors

		/// <summary>
		/// Leaves the timestamp null; Parse fills it from the log line.
		/// </summary>
		public LogEvent()
		{ }
		public LogEvent(TYPE P_udtCategory, string P_strID, string P_strDescription, string P_strStackTrace = "", string P_strDetailedDescription = "")
		{
			ID = P_strID;
			Category = P_udtCategory;
			Description = P_strDescription;
			StackTrace = P_strStackTrace;
			DetailedDescription = P_strDetailedDescription;

			// Timestamp is taken when the event is created and queued, not when it is written.
			M_strDateTime = System.DateTime.Now.ToString(DATE_FORMAT_MS);
		}
		#endregion Constructors / Destructors

		#region Public Methods

		/// <summary>
		/// Converts the log event to a string containing delimited values.
		/// </summary>
		/// <returns>Returns a string containing delimited values representing 
		/// the log event.</returns>
		public override string ToString()
		{
			// Seven fields joined by six separators, e.g. "yyyy-MM-dd HH-mm-ss.fff|INFO|Start
			// Logging|Logging started|||Velnotix.Logging". A field holding "|" or a line break will
			// not read back with Parse.
			return M_strDateTime + COLUMN_SEPARATOR + Category.ToString() + COLUMN_SEPARATOR + ID + COLUMN_SEPARATOR + Description + COLUMN_SEPARATOR + StackTrace + COLUMN_SEPARATOR + DetailedDescription + COLUMN_SEPARATOR + CalledBy;
		}

		/// <summary>
		/// Creates a log event from a log line.
		/// </summary>
		/// <param name="P_strLogEvent">A string containing delimited values
		/// producedby the <b>ToString</b> method.</param>
		/// <returns>Returns a log event object from the passed in string.
		/// </returns>
		public static LogEvent Parse(string P_strLogEvent)
		{
			string[] strComponents = null;
			LogEvent udtLogEvent = new LogEvent();

			strComponents = P_strLogEvent.Split(COLUMN_SEPARATOR.ToCharArray());
			// Exactly seven columns are required; any other count returns a new ERR event stamped
			// with the current time instead of throwing.
			if (strComponents.Length == (int)COMPONENTS.NO_OF_ITEMS)
			{
				udtLogEvent.M_strDateTime = strComponents[(int)COMPONENTS.DATE_TIME];
				// Enum.Parse throws ArgumentException when the category is not a TYPE name.
				udtLogEvent.Category = (LogEvent.TYPE)Enum.Parse(typeof(LogEvent.TYPE), strComponents[(int)COMPONENTS.CATEGORY]);
				udtLogEvent.ID = strComponents[(int)COMPONENTS.ID];
				udtLogEvent.Description = strComponents[(int)COMPONENTS.DESCRIPTION];
				udtLogEvent.StackTrace = strComponents[(int)COMPONENTS.STACK_TRACE];
				udtLogEvent.DetailedDescription = strComponents[(int)COMPONENTS.DETAILED_DESCRIPTION];
				udtLogEvent.CalledBy = strComponents[(int)COMPONENTS.CALLED_BY];
			}
			else
				udtLogEvent = new LogEvent(TYPE.ERR, "LOG ERROR", "Invalid string found in log file: " + P_strLogEvent);

			return udtLogEvent;
		}

		/// <summary>
		/// An ID for the individual compenents of a LogEvent class. This used when 
		///  parsing it from a string.
		/// </summary>
		private enum COMPONENTS
		{
			/// <summary>
			/// Order must match the field order in ToString, and NO_OF_ITEMS must stay last because
			/// it serves as the column count.
			/// </summary>
			DATE_TIME = 0,
			CATEGORY,
			ID,
			DESCRIPTION,
			STACK_TRACE,
			DETAILED_DESCRIPTION,
			CALLED_BY,
			NO_OF_ITEMS
		}

		#endregion Public Methods

	}
}
