using System.Collections.Concurrent;

/// <summary>
/// Thread-safe queue of text lines waiting to be shown
/// </summary>
public sealed class DisplayMessageQueue
{
    private readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();

    public void Post(string line)
    {
        lines.Enqueue(line);
    }

    public int GetCount()
    {
        return lines.Count;
    }

    public string Dequeue()
    {
        string line;
        lines.TryDequeue(out line);
        return line;
    }
}
