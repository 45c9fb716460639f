using System.Collections.Generic;

namespace Velnotix.ExcelExport
{
    /// <summary class="Reading">
    /// Used to hold the generic elements of a reading
    /// </summary>

    public class Reading
    {
        /// <summary>
        /// Each entry is kept as an object and written out with its own ToString, so a value can be
        /// of any type, and a null entry is allowed.
        /// </summary>
        public List<object> ReadingElements { get; set; }

        public Reading()
        {
            ReadingElements = new List<object>();
        }
        /// <summary>
        /// Copies the entries into a new list, so adding or removing entries on either reading does
        /// not affect the other. The entry objects themselves are shared.
        /// </summary>
        public Reading(Reading newReading)
        {
            ReadingElements = new List<object>();
            ReadingElements.AddRange(newReading.ReadingElements);
        }
        /// <summary>
        /// Copies the given list rather than keeping it, so the caller can go on changing its list
        /// without affecting this reading.
        /// </summary>
        public Reading(List<object> readingElements)
        {
            ReadingElements = new List<object>();
            ReadingElements.AddRange(readingElements);
        }
        /// <summary class="ElementsString">
        /// Creates a string which a list of all of the readings delimited by #
        /// </summary>
        /// <returns>
        /// The Reading as a string
        /// </returns>
        /// <example>
        /// <code>
        /// string example = myReading.ElementsString();
        /// </code>
        /// </example>
        public string ElementsString()
        {
            // Fields are joined with a single #, so three entries 12.5, "Nm" and null give
            // "12.5#Nm#". A null entry gives an empty field.
            string strFields = "";
            bool blnFirst = true;
            foreach (var element in ReadingElements)
            {
                if (!blnFirst)
                    strFields += "#";
                strFields += element?.ToString();
                blnFirst = false;
            }
            return strFields;
        }
    }
}
