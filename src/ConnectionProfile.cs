using System;

public sealed class ConnectionProfile
{
    #region Instance Methods
    private string _cloudName = string.Empty;
    private string _keyName = string.Empty;
    private string _regionName = string.Empty;
    public string NickName { get; set; }
    public string GetCloudName()
    {
        return _cloudName;
    }
    public void SetCloudName(string value)
    {
        _cloudName = value;
    }
    public void SetKeyName(string value)
    {
        _keyName = value;
    }
    public string GetRegionName()
    {
        return _regionName;
    }
    public void SetRegionName(string value)
    {
        _regionName = value;
    }
    #endregion
}
