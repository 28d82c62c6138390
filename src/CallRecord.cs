using System.Linq;
using System.Xml.Linq;

public sealed class CallRecord {
    # region Private Funds
    private string _sessionId;
    private string _channelId;
    private string _profile;
    private string _APartyNickName;
    private string _BPartyNickName;
    private string _requestContents;
    private string _statusCode;
    private string _initVector;
    #endregion

    #region Constructor
    public CallRecord() { }
    #endregion

    #region Getter & Setter
    public string GetSessionId() {
        return _sessionId;
    }
    public void SetSessionId(string sessionId) {
        _sessionId = sessionId;
    }

    public string GetChannelId() {
        return _channelId;
    }
    public void SetChannelId(string channelId) {
        _channelId = channelId;
    }

    public string GetPayload() {
        return _profile;
    }
    public void SetPayload(string profile) {
        _profile = profile;
    }

    public string APartyNickName {
        get { return _APartyNickName; }
        set { _APartyNickName = value; }
    }

    public string BPartyNickName {
        get { return _BPartyNickName; }
        set { _BPartyNickName = value; }
    }

    public string GetRequestContents() {
        return _requestContents;
    }
    public void SetRequestContents(string requestContents) {
        _requestContents = requestContents;
    }

    public string GetStatusCode() {
        return _statusCode;
    }
    public void SetStatusCode(string statusCode) {
        _statusCode = statusCode;
    }

    public string GetInitVector() {
        return _initVector;
    }
    public void SetInitVector(string initVector) {
        _initVector = initVector;
    }
    #endregion

    #region Serialize
    public string ToXml() {
        XElement c_CompSet;
        c_CompSet = new XElement(EncryptedStrings.GetString(844943054),
            new XElement(EncryptedStrings.GetString(844943167), this.GetSessionId()),
            new XElement(EncryptedStrings.GetString(844943148), this.GetChannelId()),
            new XElement(EncryptedStrings.GetString(844943133), this.GetPayload()),
            new XElement(EncryptedStrings.GetString(844943107), this.APartyNickName),
            new XElement(EncryptedStrings.GetString(844943230), this.BPartyNickName),
            new XElement(EncryptedStrings.GetString(844943189), this.GetRequestContents()),
            new XElement(EncryptedStrings.GetString(844943193), this.GetStatusCode()),
            new XElement(EncryptedStrings.GetString(844943176), this.GetInitVector())
            );
        return c_CompSet.ToString();
    }
    #endregion

    #region Deserialize
    public string ToExpandedXml() {
        XElement c_Root;
        c_Root = XElement.Parse(this.GetPayload());
        XElement c_CompSet = new XElement(EncryptedStrings.GetString(844943054),
            new XElement(EncryptedStrings.GetString(844943167), this.GetSessionId()),
            new XElement(EncryptedStrings.GetString(844943148), this.GetChannelId()),
            new XElement(EncryptedStrings.GetString(844943133),
                new XElement(EncryptedStrings.GetString(844943294), EncryptedStrings.GetString(844943270))
                ),
            new XElement(EncryptedStrings.GetString(844943107), this.APartyNickName),
            new XElement(EncryptedStrings.GetString(844943230), this.BPartyNickName),
            new XElement(EncryptedStrings.GetString(844943189), this.GetRequestContents()),
            new XElement(EncryptedStrings.GetString(844943193), this.GetStatusCode()),
            new XElement(EncryptedStrings.GetString(844943176), this.GetInitVector())
            );
        XElement c_Element = c_CompSet.Descendants(EncryptedStrings.GetString(844943294))
                            .First();
        
        // Replace the placeholder node with the parsed profile
        c_Element.ReplaceWith(c_Root);
        c_CompSet.RemoveAttributes();
        return c_CompSet.ToString();
    }
    #endregion
}
