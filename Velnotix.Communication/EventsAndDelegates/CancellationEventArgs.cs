/*
 * Carries a status message and an optional exception for cancellation events raised through the
 * CancellationToken delegate.
 */
using System;

namespace Velnotix.Communication.EventsAndDelegates
{
    public class CancellationEventArgs : EventArgs
    {
        public CancellationEventArgs(string P_udtLiveMessage)
        {
            StatusMessage = P_udtLiveMessage;
        }

        public string StatusMessage { get; private set; }
        public System.Exception ExceptionMessage { get; set; }
    }
}
