using System;

public sealed class SubscriberRecord
{
    #region Private Methods
    private string _NickName;
    public string NickName
    {
        get { return _NickName; }
        set { _NickName = value; }
    }
    private string _SessionId;
    private string _Payload;
    private MemberProfile _Routing;
    private string _LastAccessTime;

    #endregion

    #region Constructors
    public SubscriberRecord()
    {
    }
    #endregion Constructors

    #region Interfaces
    public string GetSessionId()
    {
        return _SessionId;
    }

    public void SetSessionId(string value)
    {
        _SessionId = value;
    }

    public string GetPayload()
    {
        return _Payload;
    }

    public void SetPayload(string value)
    {
        _Payload = value;
    }

    public MemberProfile GetRouting()
    {
        return _Routing;
    }

    public void SetRouting(MemberProfile value)
    {
        _Routing = value;
    }

    public string GetLastAccessTime()
    {
        return _LastAccessTime;
    }

    public void SetLastAccessTime(string value)
    {
        _LastAccessTime = value;
    }

    public void AssignLastAccessTime(string value)
    {
        SetLastAccessTime(value);
    }

    #endregion

    #region Helpers
    /// <summary>
    /// 克隆当前实例
    /// </summary>
    /// <returns>当前实例的一个克隆</returns>
    internal SubscriberRecord Copy()
    {
        SubscriberRecord theCurrentClone = new SubscriberRecord();

        theCurrentClone.SetRouting(this.GetRouting());
        theCurrentClone.NickName = this.NickName;
        theCurrentClone.SetSessionId(this.GetSessionId());
        theCurrentClone.SetPayload(this.GetPayload());
        theCurrentClone.SetLastAccessTime(this.GetLastAccessTime());

        return theCurrentClone;
    }

    internal void SubtractFiveSeconds()
    {
        TimeSpan fiveSeconds = new TimeSpan(0, 0, 5);
        long lastAccessTime = Convert.ToInt64(this.GetLastAccessTime());
        this.SetLastAccessTime((lastAccessTime - fiveSeconds.Ticks).ToString());
    }
    #endregion
}
