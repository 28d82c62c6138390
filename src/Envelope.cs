/// <summary>
/// 채팅 메시지 패킷을 텍스트화하여 서버에 보내고 읽을수 있도록 하는 클래스다.
/// </summary>
public sealed class Envelope
{
    /// <summary>
    /// 보낸 시간
    /// </summary>
    private string _sendDate;
    /// <summary>
    /// 채팅 문자열
    /// </summary>
    private string _msg;
    /// <summary>
    /// 발신자 로스터
    /// </summary>
    private MemberProfile roster_info_;
    /// <summary>
    /// 수신자 닉네임
    /// </summary>
    private string _orgEmail;

    public Envelope()
    {
    }

    /// <summary>
    /// 보낸 시간 겟터
    /// </summary>
    public string GetFrom()
    {
        return _sendDate;
    }
    /// <summary>
    /// 보낸 시간 셋터
    /// </summary>
    /// <param name="value"></param>
    public void SetFrom(string value)
    {
        _sendDate = value;
    }

    /// <summary>
    /// 채팅 문자열 겟터
    /// </summary>
    public string GetTo()
    {
        return _msg;
    }
    /// <summary>
    /// 채팅 문자열 셋터
    /// </summary>
    /// <param name="value"></param>
    public void SetTo(string value)
    {
        _msg = value;
    }

    /// <summary>
    /// 발신자 로스터 겟터
    /// </summary>
    public MemberProfile GetPayload()
    {
        return roster_info_;
    }
    /// <summary>
    /// 발신자 로스터 셋터
    /// </summary>
    /// <param name="value"></param>
    public void SetPayload(MemberProfile value)
    {
        roster_info_ = value;
    }

    /// <summary>
    /// 수신자 닉네임 겟터
    /// </summary>
    public string GetLabel()
    {
        return _orgEmail;
    }
    /// <summary>
    /// 수신자 닉네임 셋터
    /// </summary>
    /// <param name="value"></param>
    public void SetLabel(string value)
    {
        _orgEmail = value;
    }


}
