/*
 * Shared event contract giving devices a live-data event and a cancellation event.
 */
using Velnotix.Communication.EventsAndDelegates;

namespace Velnotix.Communication.Interfaces
{
    public interface IEventBasedHandler
    {
        event LiveDataStreamingEventHandler OnLiveDataProcessed;
        event CancellationToken OnCancellation;
    }
}
