/*
 * Device-level facade: open, close, start and stop live tracing, and drain buffered stream text.
 */
using Velnotix.Communication.EventsAndDelegates;

namespace Velnotix.Communication.Interfaces
{
    public interface IDevice : IEventBasedHandler
    {
        bool OpenConnection();
        void CloseConnection();
        void StartListeningLiveTrace();
        void StopListeningLiveTrace();
        string GetStreamData();
        void Dispose();
    }
}
