public sealed class CallDetails
{
    private string _session_id;
    private string _channel_id;
    private string _target;
    private string _a_party_nickname;
    private string _b_party_nickname;
    private string _note;
    private string _status_code;

    public CallDetails()
    {
    }

    public string GetSessionId()
    {
        return this._session_id;
    }
    public void SetSessionId(string session_id)
    {
        this._session_id = session_id;
    }

    public string GetChannelId()
    {
        return this._channel_id;
    }
    public void SetChannelId(string channel_id)
    {
        this._channel_id = channel_id;
    }

    public string GetTarget()
    {
        return this._target;
    }
    public void SetTarget(string target)
    {
        this._target = target;
    }

    /// <summary>
    /// 전송자 닉네임 겟터
    /// </summary>
    public string APartyNickName
    {
        get { return this._a_party_nickname; }
        set { this._a_party_nickname = value; }
    }
    /// <summary>
    /// 수신자 닉네임 겟터
    /// </summary>
    public string BPartyNickName
    {
        get { return this._b_party_nickname; }
        set { this._b_party_nickname = value; }
    }

    public string GetNote()
    {
        return this._note;
    }
    public void SetNote(string note)
    {
        this._note = note;
    }

    public string GetStatusCode()
    {
        return this._status_code;
    }
    public void SetStatusCode(string status_code)
    {
        this._status_code = status_code;
    }

}
