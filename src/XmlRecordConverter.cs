using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

/// <summary>
/// Converts call records between their XML form and the detail entity
/// </summary>
public sealed class XmlRecordConverter
{
    public XmlRecordConverter()
    {
    }

    public bool ConvertXmlBody(CallRecord record, out CallDetails details)
    {
        XElement root = XElement.Parse(record.ToXml());
        root.RemoveAttributes();
        string body = root.ToString();
        details = new CallDetails();
        details.SetChannelId(record.GetChannelId());
        details.SetSessionId(record.GetSessionId());
        details.APartyNickName = record.APartyNickName;
        details.BPartyNickName = record.BPartyNickName;
        details.SetTarget(string.Format(EncryptedStrings.GetString(844942603), body));
        details.SetStatusCode(record.GetStatusCode());
        details.SetNote(record.GetRequestContents());
        return false;
    }

    public bool ConvertXmlPayload(CallRecord record, out CallDetails details)
    {
        XElement root = XElement.Parse(record.ToExpandedXml());
        root.RemoveAttributes();
        string body = root.ToString();
        details = new CallDetails();
        details.SetChannelId(record.GetChannelId());
        details.SetSessionId(record.GetSessionId());
        details.APartyNickName = record.APartyNickName;
        details.BPartyNickName = record.BPartyNickName;
        details.SetTarget(string.Format(EncryptedStrings.GetString(844942603), body));
        details.SetStatusCode(record.GetStatusCode());
        details.SetNote(record.GetRequestContents());
        return false;
    }

    public bool ParseXmlRecord(string xml, out CallDetails details)
    {
        XElement root = XElement.Parse(xml);
        IEnumerable<XElement> messageBodyElements = root.Descendants(EncryptedStrings.GetString(844942694));
        string messageBody = (string)(from item in messageBodyElements select item).First();
        details = new CallDetails();

        IEnumerable<XElement> channelElements = root.Descendants(EncryptedStrings.GetString(844943148));
        details.SetChannelId((string)(from item in channelElements select item).First());

        IEnumerable<XElement> sessionElements = root.Descendants(EncryptedStrings.GetString(844943167));
        details.SetSessionId((string)(from item in sessionElements select item).First());

        IEnumerable<XElement> aPartyNickNameElements = root.Descendants(EncryptedStrings.GetString(844943107));
        details.APartyNickName = (string)(from item in aPartyNickNameElements select item).First();

        IEnumerable<XElement> bPartyNickNameElements = root.Descendants(EncryptedStrings.GetString(844943230));
        details.BPartyNickName = (string)(from item in bPartyNickNameElements select item).First();

        details.SetTarget(string.Format(EncryptedStrings.GetString(844942603), xml));

        IEnumerable<XElement> statusElements = root.Descendants(EncryptedStrings.GetString(844943193));
        details.SetStatusCode((string)(from item in statusElements select item).First());

        IEnumerable<XElement> noteElements = root.Descendants(EncryptedStrings.GetString(844943189));
        details.SetNote((string)(from item in noteElements select item).First());

        return false;
    }

    public bool ToXmlRecord(CallDetails details, out CallRecord record)
    {
        record = new CallRecord();
        record.SetChannelId(details.GetChannelId());
        record.SetSessionId(details.GetSessionId());
        record.APartyNickName = details.APartyNickName;
        record.BPartyNickName = details.BPartyNickName;
        record.SetPayload(details.GetTarget());
        record.SetStatusCode(details.GetStatusCode());
        record.SetRequestContents(details.GetNote());
        return false;
    }

    public bool TryParseXmlRecord(XElement element, out CallRecord record)
    {
        bool result = false;
        record = new CallRecord();
        try
        {
            IEnumerable<XElement> durationElements = element.Descendants(EncryptedStrings.GetString(844943189));
            record.SetRequestContents((string)(from item in durationElements select item).First());

            IEnumerable<XElement> startTimeElements = element.Descendants(EncryptedStrings.GetString(844943193));
            record.SetStatusCode((string)(from item in startTimeElements select item).First());

            IEnumerable<XElement> payloadElements = element.Descendants(EncryptedStrings.GetString(844943133));
            record.SetPayload((string)(from item in payloadElements select item).First());

            IEnumerable<XElement> identifierElements = element.Descendants(EncryptedStrings.GetString(844943167));
            record.SetSessionId((string)(from item in identifierElements select item).First());

            IEnumerable<XElement> kindElements = element.Descendants(EncryptedStrings.GetString(844943148));
            record.SetChannelId((string)(from item in kindElements select item).First());

            IEnumerable<XElement> aPartyNickNameElements = element.Descendants(EncryptedStrings.GetString(844943107));
            record.APartyNickName = (string)(from item in aPartyNickNameElements select item).First();

            IEnumerable<XElement> bPartyNickNameElements = element.Descendants(EncryptedStrings.GetString(844943230));
            record.BPartyNickName = (string)(from item in bPartyNickNameElements select item).First();

            IEnumerable<XElement> endTimeElements = element.Descendants(EncryptedStrings.GetString(844943176));
            record.SetInitVector((string)(from item in endTimeElements select item).First());

            result = true;
        }
        catch (Exception ex)
        {
            record.SetRequestContents(EncryptedStrings.GetString(844942685));
            record.SetStatusCode(EncryptedStrings.GetString(844942662));
            record.SetPayload(ex.Message);
        }
        return result;
    }
}
