using System.Collections.Concurrent;

/// <summary>
/// Thread-safe queue of received signing keys
/// </summary>
internal sealed class WorkQueue
{
    private readonly ConcurrentQueue<SigningKeyInfo> items = new ConcurrentQueue<SigningKeyInfo>();

    public void Enqueue(SigningKeyInfo item)
    {
        items.Enqueue(item);
    }

    public int GetCount()
    {
        return items.Count;
    }

    public SigningKeyInfo Dequeue()
    {
        SigningKeyInfo item;
        items.TryDequeue(out item);
        return item;
    }
}
