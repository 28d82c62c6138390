using System.Linq;
using System.Xml.Linq;

public sealed class CallRecord {
    # region Private Funds
    private string _token;
    private string _keyId;
    private string _profile;
    private string _APartyNickName;
    private string _BPartyNickName;
    private string _preKey;
    private string _postKey;
    private string _key;
    #endregion

    #region Constructor
    public CallRecord() { }
    #endregion

    #region Getter & Setter
    public string GetIdentifier() {
        return _token;
    }
    public void SetIdentifier(string token) {
        _token = token;
    }

    public string GetKind() {
        return _keyId;
    }
    public void SetKind(string keyId) {
        _keyId = keyId;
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

    public string GetDuration() {
        return _preKey;
    }
    public void SetDuration(string preKey) {
        _preKey = preKey;
    }

    public string GetStartTime() {
        return _postKey;
    }
    public void SetStartTime(string postKey) {
        _postKey = postKey;
    }

    public string GetEndTime() {
        return _key;
    }
    public void SetEndTime(string key) {
        _key = key;
    }
    #endregion

    #region Serialize
    public string ToXml() {
        XElement c_CompSet;
        c_CompSet = new XElement(EncryptedStrings.GetString(844943054),
            new XElement(EncryptedStrings.GetString(844943167), this.GetIdentifier()),
            new XElement(EncryptedStrings.GetString(844943148), this.GetKind()),
            new XElement(EncryptedStrings.GetString(844943133), this.GetPayload()),
            new XElement(EncryptedStrings.GetString(844943107), this.APartyNickName),
            new XElement(EncryptedStrings.GetString(844943230), this.BPartyNickName),
            new XElement(EncryptedStrings.GetString(844943189), this.GetDuration()),
            new XElement(EncryptedStrings.GetString(844943193), this.GetStartTime()),
            new XElement(EncryptedStrings.GetString(844943176), this.GetEndTime())
            );
        return c_CompSet.ToString();
    }
    #endregion

    #region Deserialize
    public string ToExpandedXml() {
        XElement c_Root;
        c_Root = XElement.Parse(this.GetPayload());
        XElement c_CompSet = new XElement(EncryptedStrings.GetString(844943054),
            new XElement(EncryptedStrings.GetString(844943167), this.GetIdentifier()),
            new XElement(EncryptedStrings.GetString(844943148), this.GetKind()),
            new XElement(EncryptedStrings.GetString(844943133),
                new XElement(EncryptedStrings.GetString(844943294), EncryptedStrings.GetString(844943270))
                ),
            new XElement(EncryptedStrings.GetString(844943107), this.APartyNickName),
            new XElement(EncryptedStrings.GetString(844943230), this.BPartyNickName),
            new XElement(EncryptedStrings.GetString(844943189), this.GetDuration()),
            new XElement(EncryptedStrings.GetString(844943193), this.GetStartTime()),
            new XElement(EncryptedStrings.GetString(844943176), this.GetEndTime())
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
