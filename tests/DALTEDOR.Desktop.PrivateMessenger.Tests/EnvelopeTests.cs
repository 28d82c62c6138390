using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;
using static TestHelpers;

public class EnvelopeTests {
    private static string First(XElement root, int nameId) {
        return (string)root.Descendants(E(nameId)).First();
    }

    [Fact]
    public void ChatRecordEnvelopePassesFramingAndParsesBack() {
        // As GroupChat sends a chat line and ListenerAdmin receives it.
        CallRecord record = new CallRecord();
        record.SetChannelId("channel-7");
        record.SetSessionId("session-42");
        record.APartyNickName = "alice";
        record.BPartyNickName = "bob";
        record.SetPayload("q2Vx+/cipher==");
        record.SetRequestContents(E(844942390));
        record.SetStatusCode(E(844942359));
        record.SetInitVector("00 11 22 33 44 55 66 77 88 99 aa bb cc dd ee ff ");
        CallDetails details;
        new XmlRecordConverter().ConvertXmlBody(record, out details);
        XmlMessageBuilder builder = new XmlMessageBuilder();
        builder.SetSessionId("0f 0e 0d 0c 0b 0a 09 08 07 06 05 04 03 02 01 00 ");
        string frame = builder.BuildRequestXml(details);

        Assert.Matches(new Regex(E(844905471)), frame);
        XElement received = XElement.Parse(frame);
        Assert.Equal(E(844942390), First(received, 844943189));
        Assert.Equal(E(844942359), First(received, 844943193));
        Assert.Equal("session-42", First(received, 844943167));
        Assert.Equal("channel-7", First(received, 844943148));
        CallRecord parsed;
        Assert.True(new XmlRecordConverter().TryParseXmlRecord(received, out parsed));
        Assert.Equal("q2Vx+/cipher==", parsed.GetPayload());
        Assert.Equal("alice", parsed.APartyNickName);
        Assert.Equal("bob", parsed.BPartyNickName);
        Assert.Equal("00 11 22 33 44 55 66 77 88 99 aa bb cc dd ee ff ", parsed.GetInitVector());
    }

    [Fact]
    public void PublicKeyExchangeEnvelopeKeepsSplicedKeyFields() {
        // As the PK test / member sends its public key (payload spliced in as XML) and ListenerAdmin reads it.
        XElement keyMessage = new XElement(E(844951420),
            new XElement(E(844951394), "member"),
            new XElement(E(844955184), "ENCRYPTED-PK"),
            new XElement(E(844951385), "aa bb "));
        CallRecord record = new CallRecord();
        record.SetChannelId("channel-7");
        record.SetSessionId(E(844951371));
        record.APartyNickName = "member";
        record.BPartyNickName = "keymaster";
        record.SetPayload(keyMessage.ToString());
        record.SetRequestContents(E(844942662));
        record.SetStatusCode(E(844942359));
        record.SetInitVector("aa bb ");
        CallDetails details;
        new XmlRecordConverter().ConvertXmlPayload(record, out details);
        string frame = new XmlMessageBuilder().BuildRequestXml(details);

        Assert.Matches(new Regex(E(844905471)), frame);
        XElement received = XElement.Parse(frame);
        Assert.Equal(E(844942662), First(received, 844943189));
        Assert.Equal("member", First(received, 844951394));
        Assert.Equal("ENCRYPTED-PK", First(received, 844955184));
        Assert.Equal("aa bb ", First(received, 844951385));
    }
}
