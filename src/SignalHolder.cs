using System.Threading;

/// <summary>
/// Holds the signal set when the listener has unregistered
/// </summary>
internal sealed class SignalHolder
{
    private readonly EventWaitHandle signal = new ManualResetEvent(false);

    public EventWaitHandle GetSignal()
    {
        return signal;
    }
}
