public sealed class ServerCommand
{
    private string key;
    private string sessionId;

    public ServerCommand()
    {
    }

    public string GetKey()
    {
        return key;
    }

    public void SetKey(string value)
    {
        key = value;
    }

    public string GetSessionId()
    {
        return sessionId;
    }

    public void SetSessionId(string value)
    {
        sessionId = value;
    }
}
