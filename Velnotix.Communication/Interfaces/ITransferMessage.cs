/*
 * One command exchange: text to write, timing and retry settings, and the reply, status and
 * exception filled in afterwards.
 */
using System;

namespace Velnotix.Communication.Interfaces
{
    public interface ITransferMessage
    {
        string MessageToWrite { get; }
        string MessageRead { get; set; }
        int WriteAndReadInterval { get; }
        bool WriteAndWaitForReply { get; set; }
        int TimeOut { get; }
        int Retries { get; }
        bool Status { get; set; }
        Exception ExceptionOccurred { get; set; }
    }
}
