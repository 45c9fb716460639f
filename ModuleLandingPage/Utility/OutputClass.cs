/*
 * Writes log output to disk: one delimited row per call appended to a session file, and raw
 * received text to timestamped files in a Raw Data Received folder under the working directory.
 * Both methods print any exception's message to the console instead of throwing it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ModuleLandingPage.Utility
{
    public static class OutputClass
    {
        private const string DATE_FORMAT = @"yyyy-MM-dd HH-mm-ss";
        private const string CSV_EXTENSION = ".csv";
        private const string TSV_EXTENSION = ".tsv";
        private const string TAB = "\t";
        private const string COMMA = ",";
        private const string PERIOD = ".";

        public static void LogToCSVFile(List<object> objList, string strCurrentSession)
        {
            try
            {
                if (objList.Count == 0)
                    return;

                var culture = Thread.CurrentThread.CurrentCulture;

                var fileExtension = CSV_EXTENSION;
                var separator = COMMA;
                // When the culture writes decimals with a comma, a comma separator would split
                // numbers across fields, so a tab and a .tsv extension are used instead; under
                // de-DE, 1.5 prints as 1,5 and stays one field.
                if (culture.NumberFormat.NumberDecimalSeparator == COMMA)
                {
                    separator = TAB;
                    fileExtension = TSV_EXTENSION;
                }

                // strCurrentSession is the full path without its extension, so it sets both the
                // folder and the base name.
                var strCSVFilePath = strCurrentSession + fileExtension;

                // OpenOrCreate on a new file starts writing at offset 0, and Append on an existing
                // file adds the row after its current content.
                var fileMode = FileMode.OpenOrCreate;
                if (File.Exists(strCSVFilePath))
                    fileMode = FileMode.Append;

                using (FileStream fs = File.Open(strCSVFilePath, fileMode))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        var stringList = objList.ConvertAll(x => x.ToString());
                        // The first element is dropped and every remaining item is followed by a
                        // separator, so ["id", 2, 3] is written as 2,3, followed by a line break.
                        stringList.RemoveAt(0);

                        foreach (string item in stringList)
                        {
                            sw.Write(item);
                            sw.Write(separator);
                        }

                        sw.WriteLine();
                        sw.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public static void LogRawDataReceived(string currentData)
        {
            try
            {
                var rawFolderPath = Directory.GetCurrentDirectory() + "\\Raw Data Received\\";
                Directory.CreateDirectory(rawFolderPath);
                // The file name is stamped to the second, so two calls in the same second write
                // the same file, the later one after the first.
                var inputDataFilePath = rawFolderPath + "InputData" + DateTime.Now.ToString(DATE_FORMAT) + ".txt";
                using (var sw = new StreamWriter(inputDataFilePath, true))
                {
                    sw.Write(currentData);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
