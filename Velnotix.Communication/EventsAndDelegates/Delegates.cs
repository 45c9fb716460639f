/*
 * Declares the handler signatures for live-data events and cancellation events.
 */
namespace Velnotix.Communication.EventsAndDelegates
{
    public delegate void LiveDataStreamingEventHandler(object sender, LiveDataStreamEventArgs e);
    public delegate void CancellationToken(object sender, CancellationEventArgs e);
}
