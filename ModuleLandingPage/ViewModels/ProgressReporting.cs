/*
 * Holds the state of a progress indicator as one object: visibility, message, indeterminate mode
 * and value.
 */
using System.Windows;

namespace ModuleLandingPage.ViewModels
{
    public class ProgressReporting
    {
        /// <summary>
        /// Only visibility is required; by default the indicator is indeterminate, with no message
        /// and a value of 0.
        /// </summary>
        public ProgressReporting(Visibility progressVisibility, string progressMessage = "", bool isIndeterminate = true, int progressValue = 0)
        {
            this.ProgressMessage = progressMessage;
            this.IsIndeterminate = isIndeterminate;
            this.ProgressValue = progressValue;
            this.ProgressVisibility = progressVisibility;
        }

        public Visibility ProgressVisibility { get; set; }
        public string ProgressMessage { get; set; }
        public bool IsIndeterminate { get; set; }
        public int ProgressValue { get; set; }
    }
}
