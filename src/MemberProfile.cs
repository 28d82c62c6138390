/// <summary>
/// 사용자 프로필 모델 클래스
/// </summary>
public sealed class MemberProfile
{
    /// <summary>
    /// First name
    /// </summary>
    private string _firstName;

    /// <summary>
    /// Last name
    /// </summary>
    private string _lastName;

    /// <summary>
    /// Nick name
    /// </summary>
    private string _NickName;

    /// <summary>
    /// Address
    /// </summary>
    private string _address;

    /// <summary>
    /// City
    /// </summary>
    private string _city;

    /// <summary>
    /// Region
    /// </summary>
    private string _region;

    /// <summary>
    /// Postal code
    /// </summary>
    private string _postalCode;

    /// <summary>
    /// Country
    /// </summary>
    private string _country;

    /// <summary>
    /// 생성자
    /// </summary>
    public MemberProfile()
    {

    }

    /// <summary>
    /// First name 값 반환
    /// </summary>
    /// <returns></returns>
    public string GetFirstName()
    {
        return this._firstName;
    }

    /// <summary>
    /// First name 값 세팅
    /// </summary>
    /// <param name="value"></param>
    public void SetFirstName(string value)
    {
        this._firstName = value;
    }

    public string GetLastName()
    {
        return this._lastName;
    }

    public void SetLastName(string value)
    {
        this._lastName = value;
    }

    /// <summary>
    /// Nick name 값
    /// </summary>
    public string NickName
    {
        get
        {
            return this._NickName;
        }
        set
        {
            this._NickName = value;
        }
    }

    public string GetAddress()
    {
        return this._address;
    }

    public void SetAddress(string value)
    {
        this._address = value;
    }

    public string GetCity()
    {
        return this._city;
    }

    public void SetCity(string value)
    {
        this._city = value;
    }

    public string GetRegion()
    {
        return this._region;
    }

    public void SetRegion(string value)
    {
        this._region = value;
    }

    public string GetPostalCode()
    {
        return this._postalCode;
    }

    public void SetPostalCode(string value)
    {
        this._postalCode = value;
    }

    public string GetCountry()
    {
        return this._country;
    }

    public void SetCountry(string value)
    {
        this._country = value;
    }
}
