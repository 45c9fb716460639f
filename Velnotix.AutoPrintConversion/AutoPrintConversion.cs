/*
 * Turns one space-separated auto print line into a list of typed values. Convert splits the text
 * into StringList and reads a hex bit mask from the leading bracketed token, or inserts a default
 * mask when there is none. It then walks the tokens in a fixed field order, appending strings,
 * dates, floats and a value-with-units string to ObjectList. Two instance fields are shared by the
 * walk: intAutoPrintIndex, the next token to consume, and intAutoPrintFormat, the mask each
 * optional field tests. Short comma or semicolon separated lines take a separate path that reads
 * four fields without any mask, and each call clears the previous results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Velnotix.Logging;

namespace Velnotix.AutoPrintConversion
{
    public class AutoPrintConversion
    {
        // Private Fields
        private int intAutoPrintIndex;
        /// <summary>
        /// Field mask parsed from the bracketed hex token, where bit n matches AUTO_PRINT_FORMAT
        /// value n; date and time conversion can clear bits during the walk.
        /// </summary>
        private int intAutoPrintFormat;

        // Private Constants
        private const int FIRST_ENTRY = 0;
        private const string AUTO_PRINT_FORMAT_START_CHAR = "[";
        private const string AUTO_PRINT_FORMAT_END_CHAR = "]";
        private const string NAN_PARAMTER = "nan";
        /// <summary>
        /// 0x7B sets bits 0, 1, 3, 4, 5 and 6 (date, time, secondary, direction, duration, spec
        /// limits); the status variant 0x7F also sets bit 2, reading status.
        /// </summary>
        private const string AUTO_PRINT_DEFAULT_FORMAT = "[007B]";
        private const string AUTO_PRINT_DEFAULT_FORMAT_WITH_STATUS = "[007F]";
        private const char AUTO_PRINT_CHARACTER_A = 'A';
        /// <summary>
        /// A line with no bracket at all and this many space-separated tokens or fewer goes through
        /// the comma/semicolon path.
        /// </summary>
        private const byte MININUM_AUTO_PRINT_FIELDS = 5;
        /// <summary>
        /// Index of the token tested before the default mask is inserted; with date, time and
        /// primary value first, this is the token after the primary value.
        /// </summary>
        private const byte FOURTH_COMPONENT = 3;
        private const byte MININUM_LIVE_PRINT_FIELDS = 3;
        private const char LIVE_SEPARATOR_1 = ',';
        private const char LIVE_SEPARATOR_2 = ';';

        // Public Properties
        public bool FormatPresent { get; private set; }
        public List<string> StringList { get; private set; }
        /// <summary>
        /// On the bracketed path element 0 is the format string "[XXXX]" and the rest follow the
        /// field order of ConvertStringsToObjects, so positions shift with the mask and readers
        /// must decode element 0 to locate each field.
        /// </summary>
        public List<Object> ObjectList { get; private set; }

        /// <summary>
        /// Each value is a bit position rather than a mask; IsAutoPrintBitSet shifts 1 left by it.
        /// </summary>
        public enum AUTO_PRINT_FORMAT
        {
            DATE_PRESENT = 0,               // bit 0 = 1
            TIME_PRESENT,                   // bit 1 = 2
            READING_STATUS_PRESENT,         // bit 2 = 4
            SECONDARY_PRESENT,              // bit 3 = 8
            DIRECTION_PRESENT,              // bit 4 = 10H
            DURATION_PRESENT,               // bit 5 = 20H
            SPEC_LIMITS_PRESENT,            // bit 6 = 40H
            CONTROL_LIMITS_PRESENT,         // bit 7 = 80H
            JOB_NAME_PRESENT,               // bit 8 = 100H
            ROUND_NAME_PRESENT,             // bit 9 = 200H
            SUBGROUP_COMMENT_PRESENT,       // bit 10 = 400H
            JOB_COMMENT_PRESENT,            // bit 11 = 800H
            SUBGROUP_REFERENCE_PRESENT,     // bit 12 = 1000H
            SERIAL_NUMBER_PRESENT,          // bit 13 = 2000H
            USER_NAME_PRESENT,              // bit 14 = 4000H
            FORMAT_PRESENT,                 // bit 15 = 8000H
        }

        public enum RESULT
        {
            OK = 0,
            AUTO_PRINT_MISSING,
            AUTO_PRINT_FORMAT_MISSING,
            AUTO_PRINT_FORMAT_INVALID,
            EXCEPTION_ERROR_OCCURRED,
        }

        // Public Functions
        public AutoPrintConversion()
        {
            StringList = new List<string>();
            ObjectList = new List<Object>();
            InitialiseProperties();
        }

        /// <summary>
        /// Also returns OK for the comma/semicolon path; other non-OK results leave ObjectList
        /// empty, except an exception, which can leave it partly filled.
        /// </summary>
        public RESULT Convert(string P_strAutoPrint)
        {
            RESULT intReturnCode = RESULT.OK;

            try
            {
                InitialiseProperties();

                if (P_strAutoPrint == null || P_strAutoPrint.Trim() == "")
                {
                    intReturnCode = RESULT.AUTO_PRINT_MISSING;
                }
                else
                {
                    this.intAutoPrintIndex = 0;
                    string[] strDelimiters1 = { " " };
                    // RemoveEmptyEntries collapses runs of spaces, and the whitespace check above
                    // guarantees at least one token, so StringList[0] below exists.
                    string[] strAutoPrint = P_strAutoPrint.Split(strDelimiters1, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string strAutoPrintField in strAutoPrint) StringList.Add(strAutoPrintField.Trim());

                    // Check for presence of a 4 byte Hex string eg: [xxxx]
                    intReturnCode = CheckAutoPrintFormatPresent(StringList[FIRST_ENTRY]);
                    FormatPresent = (intReturnCode == RESULT.OK);

                    // If no format string is present then insert default
                    if (!FormatPresent)
                    {
                        // Check if it is a live auto print string in Nano CSV style
                        if (StringList.Count <= MININUM_AUTO_PRINT_FIELDS && intReturnCode == RESULT.AUTO_PRINT_FORMAT_MISSING)
                        {
                            intReturnCode = RESULT.OK;

                            // If both separators occur, the semicolon split replaces the comma
                            // split; with neither, the space-split tokens remain, and the split
                            // tokens here are not trimmed.
                            if (P_strAutoPrint.Contains(LIVE_SEPARATOR_1.ToString()) == true)
                            {
                                StringList.Clear();
                                string[] strDelimiters2 = { LIVE_SEPARATOR_1.ToString() };
                                StringList.AddRange(P_strAutoPrint.Split(strDelimiters2, StringSplitOptions.RemoveEmptyEntries));
                            }
                            if (P_strAutoPrint.Contains(LIVE_SEPARATOR_2.ToString()) == true)
                            {
                                StringList.Clear();
                                string[] strDelimiters3 = { LIVE_SEPARATOR_2.ToString() };
                                StringList.AddRange(P_strAutoPrint.Split(strDelimiters3, StringSplitOptions.RemoveEmptyEntries));
                            }

                            try
                            {
                                // Reads tokens 0 to 3 as text, number, text, number without
                                // consulting the mask; a number token that float parsing rejects
                                // becomes 0, and an exception stops the sequence, keeping the
                                // values already added.
                                ConvertToStringObject(true);    // "01/01/2001"
                                ConvertToNumberObject(true);    // 16:13:13
                                ConvertToStringObject(true);    // "03:52.5Nm"
                                ConvertToNumberObject(true);    // 123.53
                            }
                            catch { }

                            return intReturnCode;
                        }

                        if (intReturnCode == RESULT.AUTO_PRINT_FORMAT_MISSING)
                        {
                            // Check for the requirement for the status flag
                            string strFormat = AUTO_PRINT_DEFAULT_FORMAT;
                            // Here there are more than five tokens, so index 3 exists. Example: in
                            // "01/01/2001 12:00:00 52.5 OK 1.2 CW" the token "OK" fails
                            // float.Parse in the current culture and selects [007F], while "nan"
                            // or a number keeps [007B].
                            if (StringList[FOURTH_COMPONENT].ToLower() != NAN_PARAMTER && StringList.Count > MININUM_LIVE_PRINT_FIELDS)
                            {
                                try
                                {
                                    float.Parse(StringList[FOURTH_COMPONENT]);
                                }
                                catch
                                {
                                    strFormat = AUTO_PRINT_DEFAULT_FORMAT_WITH_STATUS;
                                }
                            }

                            // The inserted mask becomes token 0, so the walk below reads it where
                            // a bracketed line carries its own.
                            StringList.Insert(FIRST_ENTRY, strFormat);
                        }
                        else
                        {
                            return intReturnCode;
                        }
                    }

                    // On a hex parse failure ObjectList stays empty and FORMAT_INVALID is
                    // returned.
                    intReturnCode = SetAutoPrintFormat(StringList[FIRST_ENTRY]);
                    if (intReturnCode == RESULT.OK) ConvertStringsToObjects();
                }
            }
            catch (Exception Ex)
            {
                // Any exception is logged as a warning and reported here; ObjectList keeps
                // whatever was added before it.
                intReturnCode = RESULT.EXCEPTION_ERROR_OCCURRED;
                Logging.Logging.AddEvent(LogEvent.TYPE.WARNING, "Convert", "Exception occurred: " + Ex.Message, "", "");
            }

            return intReturnCode;
        }

        // Private Functions
        private void InitialiseProperties()
        {
            // intAutoPrintFormat is not reset here; on the bracketed path SetAutoPrintFormat
            // overwrites it before any bit is tested.
            this.FormatPresent = false;
            StringList.Clear();
            ObjectList.Clear();
        }

        /// <summary>
        /// Order matters: each call consumes the next token only when its field is present, so
        /// reordering or adding a call shifts every later field. When tokens run out, the remaining
        /// fields are skipped without error.
        /// </summary>
        private void ConvertStringsToObjects()
        {
            // Token 0 is the format token on this path, so this appends it; it is overwritten
            // below with the rebuilt mask.
            ConvertToStringObject(true);                                                            // Read ID
            ConvertToStringObject(IsAutoPrintBitSet(AUTO_PRINT_FORMAT.SERIAL_NUMBER_PRESENT));     // Serial Number (Optional)
            ConvertToDateTimeObject(AUTO_PRINT_FORMAT.DATE_PRESENT);                                // Date (Optional)
            ConvertToDateTimeObject(AUTO_PRINT_FORMAT.TIME_PRESENT);                                // Time (Optional)
            // Runs after date and time because a failed conversion there clears its bit, so
            // element 0 reports the mask actually applied: 007B with the time bit cleared becomes
            // [0079].
            ObjectList[FIRST_ENTRY] = AutoPrintFormat();                                            // Special case to contain the actual auto print format (with any unsupported bits switched off)
            // The primary value is read whenever a token remains, whatever the mask.
            ConvertToTorqueObject();                                                                // Primary Parameter
            // This and the secondary status read test the same bit, so a set status bit consumes
            // two tokens whether or not the secondary bit is set.
            ConvertToStringObject(IsAutoPrintBitSet(AUTO_PRINT_FORMAT.READING_STATUS_PRESENT));    // Reading Status (Optional)
            ConvertToNumberObject(IsAutoPrintBitSet(AUTO_PRINT_FORMAT.SECONDARY_PRESENT));          // Secondary Parameter (Optional)
            ConvertToStringObject(IsAutoPrintBitSet(AUTO_PRINT_FORMAT.READING_STATUS_PRESENT));     // Secondary Reading Status
            ConvertToStringObject(IsAutoPrintBitSet(AUTO_PRINT_FORMAT.DIRECTION_PRESENT));          // Direction Flags (Optional)
            ConvertToNumberObject(IsAutoPrintBitSet(AUTO_PRINT_FORMAT.DURATION_PRESENT));           // Duration (Optional)
            // A set spec bit reads two limits, plus two more when the secondary bit is set; the
            // control limits below follow the same rule.
            ConvertToNumberObject(IsAutoPrintBitSet(AUTO_PRINT_FORMAT.SPEC_LIMITS_PRESENT));        // Upper Spec Limit
            ConvertToNumberObject(IsAutoPrintBitSet(AUTO_PRINT_FORMAT.SPEC_LIMITS_PRESENT));        // Lower Spec Limit
            if (IsAutoPrintBitSet(AUTO_PRINT_FORMAT.SECONDARY_PRESENT))
            {
                ConvertToNumberObject(IsAutoPrintBitSet(AUTO_PRINT_FORMAT.SPEC_LIMITS_PRESENT));    // Secondary Upper Spec Limit
                ConvertToNumberObject(IsAutoPrintBitSet(AUTO_PRINT_FORMAT.SPEC_LIMITS_PRESENT));    // Secondary Lower Spec Limit
            }
            ConvertToNumberObject(IsAutoPrintBitSet(AUTO_PRINT_FORMAT.CONTROL_LIMITS_PRESENT));     // Upper Control Limit
            ConvertToNumberObject(IsAutoPrintBitSet(AUTO_PRINT_FORMAT.CONTROL_LIMITS_PRESENT));     // Lower Control Limit
            if (IsAutoPrintBitSet(AUTO_PRINT_FORMAT.SECONDARY_PRESENT))
            {
                ConvertToNumberObject(IsAutoPrintBitSet(AUTO_PRINT_FORMAT.CONTROL_LIMITS_PRESENT)); // Secondary Upper Control Limit
                ConvertToNumberObject(IsAutoPrintBitSet(AUTO_PRINT_FORMAT.CONTROL_LIMITS_PRESENT)); // Secondary Lower Control Limit
            }
            ConvertToStringObject(IsAutoPrintBitSet(AUTO_PRINT_FORMAT.JOB_NAME_PRESENT));           // Job Name (Optional)
            ConvertToStringObject(IsAutoPrintBitSet(AUTO_PRINT_FORMAT.ROUND_NAME_PRESENT));         // Round Name (Optional)
            ConvertToStringObject(IsAutoPrintBitSet(AUTO_PRINT_FORMAT.SUBGROUP_COMMENT_PRESENT));   // Subgroup Comment (Optional)
            ConvertToStringObject(IsAutoPrintBitSet(AUTO_PRINT_FORMAT.JOB_COMMENT_PRESENT));        // Job Comment (Optional)
            ConvertToStringObject(IsAutoPrintBitSet(AUTO_PRINT_FORMAT.SUBGROUP_REFERENCE_PRESENT)); // Subgroup Reference (Optional)
            ConvertToStringObject(IsAutoPrintBitSet(AUTO_PRINT_FORMAT.USER_NAME_PRESENT));          // User name (Optional)
        }

        /// <summary>
        /// Appends the token unchanged; treating an index past the end as absent keeps short lines
        /// from throwing.
        /// </summary>
        private void ConvertToStringObject(bool P_boolPresent)
        {
            if (intAutoPrintIndex >= StringList.Count) P_boolPresent = false;

            if (P_boolPresent)
            {
                ObjectList.Add(StringList[intAutoPrintIndex]);
                intAutoPrintIndex += 1;
            }
        }

        /// <summary>
        /// An exception clears the field's bit and leaves the index unchanged, so the same token is
        /// offered to the next field; Conversion.ConvertToDateTime itself returns the current time
        /// on a parse failure instead of throwing.
        /// </summary>
        private void ConvertToDateTimeObject(AUTO_PRINT_FORMAT P_intBitPosition)
        {
            bool boolPresent = IsAutoPrintBitSet(P_intBitPosition);
            if (intAutoPrintIndex >= StringList.Count) boolPresent = false;

            if (boolPresent)
            {
                try
                {
                    DateTime dtmDateTime = Conversion.ConvertToDateTime(StringList[intAutoPrintIndex]);
                    ObjectList.Add(dtmDateTime);
                    intAutoPrintIndex += 1;
                }
                catch
                {
                    ResetAutoPrintBit(P_intBitPosition);
                }
            }
        }

        /// <summary>
        /// Text that fails to parse becomes 0, and the token is still consumed.
        /// </summary>
        private void ConvertToNumberObject(bool P_boolPresent)
        {
            if (intAutoPrintIndex >= StringList.Count) P_boolPresent = false;

            if (P_boolPresent)
            {
                float sngNumber = Conversion.ConvertToFloatingPoint(StringList[intAutoPrintIndex]);
                ObjectList.Add(sngNumber);
                intAutoPrintIndex += 1;
            }
        }

        private void ConvertToTorqueObject()
        {
            bool boolPresent = intAutoPrintIndex < StringList.Count;

            if (boolPresent)
            {
                // Separate Value & Units
                string strAutoPrint = StringList[intAutoPrintIndex];
                string strUnits = string.Empty;
                float sngValue = 0;

                for (int intIndex = 0; intIndex <= strAutoPrint.Length; intIndex++)
                {
                    // The first character at or above 'A' ends the number; digits, '.', ',' and
                    // '-' all sort below it. For "52.5Nm" this gives 52.5 and "Nm", and for "52.5"
                    // with no letter the whole token is the number.
                    if (intIndex == strAutoPrint.Length || strAutoPrint[intIndex] >= AUTO_PRINT_CHARACTER_A)
                    {
                        string strNumber = strAutoPrint.Substring(0, intIndex);
                        // An empty number part, as in "Nm", parses to 0, giving "0Nm".
                        sngValue = Conversion.ConvertToFloatingPoint(strNumber.Trim());
                        strUnits = strAutoPrint.Substring(intIndex).Trim();
                        break;
                    }
                }

                // The value is written with invariant culture so the output always uses '.'.
                ObjectList.Add(sngValue.ToString(CultureInfo.InvariantCulture) + strUnits);
                intAutoPrintIndex += 1;
            }
        }

        /// <summary>
        /// Only the presence of the brackets is checked, anywhere in the token and in any order:
        /// neither gives FORMAT_MISSING, exactly one gives FORMAT_INVALID, and both give OK,
        /// leaving the hex digits to SetAutoPrintFormat.
        /// </summary>
        private RESULT CheckAutoPrintFormatPresent(string P_strAutoPrintFormat)
        {
            RESULT intReturnCode = RESULT.OK;
            string strAutoPrintFormat = P_strAutoPrintFormat;
            
            if (strAutoPrintFormat.Contains(AUTO_PRINT_FORMAT_START_CHAR) == false && strAutoPrintFormat.Contains(AUTO_PRINT_FORMAT_END_CHAR) == false)
            {
                intReturnCode = RESULT.AUTO_PRINT_FORMAT_MISSING;
                Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "CheckAutoPrintFormatPresent", "Auto Print Hex String is missing", "", "");
            }
            else if (strAutoPrintFormat.Contains(AUTO_PRINT_FORMAT_START_CHAR) == false || strAutoPrintFormat.Contains(AUTO_PRINT_FORMAT_END_CHAR) == false)
            {
                intReturnCode = RESULT.AUTO_PRINT_FORMAT_INVALID;
                Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "CheckAutoPrintFormatPresent", "Auto Print Hex String " + P_strAutoPrintFormat + " is not valid", "", "");
            }

            return intReturnCode;
        }

        /// <summary>
        /// Every '[' and ']' is removed and the rest is read as hex, so "[007B]" becomes 123. Empty
        /// or non-hex text, or more digits than an int holds, fails the parse, sets the mask to 0
        /// and returns FORMAT_INVALID.
        /// </summary>
        private RESULT SetAutoPrintFormat(Object P_strAutoPrintFormat)
        {
            RESULT intReturnCode = RESULT.OK;
            string strAutoPrintFormat = P_strAutoPrintFormat.ToString();

            // Strip off Start Character [
            if (strAutoPrintFormat.Contains(AUTO_PRINT_FORMAT_START_CHAR) == true)
            {
                strAutoPrintFormat = strAutoPrintFormat.Replace(AUTO_PRINT_FORMAT_START_CHAR, string.Empty);
            }

            // Strip off End Character ]
            if (strAutoPrintFormat.Contains(AUTO_PRINT_FORMAT_END_CHAR) == true)
            {
                strAutoPrintFormat = strAutoPrintFormat.Replace(AUTO_PRINT_FORMAT_END_CHAR, string.Empty);
            }

            // Check for valid Hex value
            try
            {
                this.intAutoPrintFormat = int.Parse(strAutoPrintFormat, NumberStyles.HexNumber);
            }
            catch
            {
                this.intAutoPrintFormat = 0;
                intReturnCode = RESULT.AUTO_PRINT_FORMAT_INVALID;
                Logging.Logging.AddEvent(LogEvent.TYPE.ERROR, "SetAutoPrintFormat", string.Format("Auto Print Hex String {0} is not valid", P_strAutoPrintFormat), "", "");
            }

            return intReturnCode;
        }

        private bool IsAutoPrintBitSet(AUTO_PRINT_FORMAT P_intBitPosition)
        {
            // Example: SPEC_LIMITS_PRESENT is 6, so the mask tested is 0x40.
            return (this.intAutoPrintFormat & (1 << (int)P_intBitPosition)) != 0;
        }

        private void ResetAutoPrintBit(AUTO_PRINT_FORMAT P_intBitPosition)
        {
            // Clears only the given bit and leaves the rest of the mask intact.
            this.intAutoPrintFormat &= ~(1 << (int)P_intBitPosition);
        }

        private string AutoPrintFormat()
        {
            // X4 pads to at least four upper-case hex digits, so 0x79 prints as [0079].
            return AUTO_PRINT_FORMAT_START_CHAR + this.intAutoPrintFormat.ToString("X4") + AUTO_PRINT_FORMAT_END_CHAR;
        }
    }
}
