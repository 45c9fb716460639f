/*
 * Lists the machine's serial ports as COM names in numeric order with no duplicates, in a
 * collection a view can bind to.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;

namespace ModuleLandingPage.Utility
{
    public static class VelnotixUtility
    {
        public static ObservableCollection<string> GetAllComPorts()
        {
            var ret = new ObservableCollection<string>();
            IEnumerable<string> portNames = SerialPort.GetPortNames();

            // The regex strips the non-digits around each number, so COM10, COM3, COM3 give 10, 3,
            // 3, and after Distinct and sorting this yields COM3 before COM10.
            var portNumbers = portNames.Select(L_strPortName => Regex.Replace(L_strPortName, @"\D*(\d+)\D*", "$1")).Select(L_strComNumber => Convert.ToInt32(L_strComNumber)).ToList();
            var uniquePortNumbers = portNumbers.Distinct().OrderBy(x => x).ToList();

            List<string> ports = uniquePortNumbers.Select(uniquePortNumber => "COM" + uniquePortNumber).ToList();

            foreach (var eachPort in ports)
            {
                ret.Add(eachPort);
            }
            return ret;
        }
    }
}
