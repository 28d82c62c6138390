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
    private string _Kind;
    private string _Payload;
    private MemberProfile _Routing;
    private string _Duration;

    #endregion

    #region Constructors
    public SubscriberRecord()
    {
    }
    #endregion Constructors

    #region Interfaces
    public string GetKind()
    {
        return _Kind;
    }

    public void SetKind(string value)
    {
        _Kind = value;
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

    public string GetDuration()
    {
        return _Duration;
    }

    public void SetDuration(string value)
    {
        _Duration = value;
    }

    public void AssignDuration(string value)
    {
        SetDuration(value);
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
        theCurrentClone.SetKind(this.GetKind());
        theCurrentClone.SetPayload(this.GetPayload());
        theCurrentClone.SetDuration(this.GetDuration());

        return theCurrentClone;
    }

    internal void SubtractFiveSeconds()
    {
        TimeSpan TickCount = new TimeSpan(0, 0, 5);
        long KSaveLoginTime = Convert.ToInt64(this.GetDuration());
        this.SetDuration((KSaveLoginTime - TickCount.Ticks).ToString());
    }
    #endregion
}
