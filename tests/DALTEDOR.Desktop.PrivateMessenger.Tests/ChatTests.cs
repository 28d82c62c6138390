using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using DALTEDOR.Desktop.PrivateMessenger.ViewModel;
using Xunit;
using static TestHelpers;

public class ChatTests {
    private static AesKeyAndIV NewContext(byte[] key) {
        AesKeyAndIV context = new AesKeyAndIV();
        context.SetKey(key);
        RandomNumberGenerator.Fill(context.GetIV());
        return context;
    }

    // Builds, encrypts and frames a chat message as the senders' SentText setters do.
    private static string BuildRequest(string text, AesKeyAndIV sender, int noteId, int statusCodeId) {
        XmlMessageBuilder builder = new XmlMessageBuilder();
        CallRecord record = new CallRecord();
        record.SetChannelId(Guid.NewGuid().ToString());
        record.BPartyNickName = "bob";
        record.APartyNickName = "alice";
        record.SetPayload(new AesCipher().EncryptString(text, sender));
        record.SetRequestContents(E(noteId));
        record.SetStatusCode(E(statusCodeId));
        record.SetInitVector(builder.ToHexString(sender.GetIV()));
        CallDetails details;
        new XmlRecordConverter().ConvertXmlBody(record, out details);
        return builder.BuildRequestXml(details);
    }

    [Fact]
    public void QuickChatMessageReadsBackOnlyUnderTheSessionKey() {
        const string text = "Meet at noon";
        AesKeyAndIV sender = NewContext(RandomNumberGenerator.GetBytes(32));
        AesCipher cipher = new AesCipher();
        string received = BuildRequest(text, sender, 844902085, 844905695);

        // Receiver as DoTheListening checks, reads and decrypts it.
        Assert.Matches(new Regex(@"^<requesttime>(.*)<\/requesttime>$"), received);
        XElement message = XElement.Parse(received);
        Assert.Equal(E(844902085), (string)message.Descendants("RequestContents").First());
        Assert.Equal(E(844905695), (string)message.Descendants("IncomingIPAddress").First());
        CallRecord acceptant;
        Assert.True(new XmlRecordConverter().TryParseXmlRecord(message, out acceptant));
        Assert.Equal("alice", acceptant.APartyNickName);
        AesKeyAndIV reader = new AesKeyAndIV();
        reader.SetKey(sender.GetKey());
        reader.SetIV(ParseHex((string)message.Descendants(E(844943176)).First()));
        string payload = (string)message.Descendants(E(844943133)).First();
        Assert.Equal(text, cipher.DecryptString(payload, reader));

        reader.SetKey(RandomNumberGenerator.GetBytes(32));
        Assert.NotEqual(text, cipher.DecryptString(payload, reader));
    }

    [Fact]
    public void GroupChatMessageRoutedByTheListenerReadsBackOnlyUnderTheDataKey() {
        const string text = "Status report at five";
        byte[] dataKey = RandomNumberGenerator.GetBytes(32);
        AesCipher cipher = new AesCipher();
        string request = BuildRequest(text, NewContext(dataKey), 844942390, 844942359);

        // Listener as ProcessIncomingRequest routes a chat message to an open GroupChat (framing: EnvelopeTests).
        XElement requestXml = XElement.Parse(request);
        CallRecord routed;
        new XmlRecordConverter().TryParseXmlRecord(requestXml, out routed);
        XElement message = XElement.Parse(routed.ToXml());
        message.RemoveAttributes();

        // GroupChat as DispatchLoggingOutput reads and decrypts it.
        string payload = (string)message.Descendants(E(844943133)).First();
        Assert.Equal("alice", (string)message.Descendants(E(844943107)).First());
        AesKeyAndIV reader = new AesKeyAndIV();
        reader.SetIV(ParseHex((string)message.Descendants(E(844943176)).First()));
        reader.SetKey(dataKey);
        Assert.Equal(text, cipher.DecryptString(payload, reader));

        reader.SetKey(RandomNumberGenerator.GetBytes(32));
        Assert.NotEqual(text, cipher.DecryptString(payload, reader));
    }

    [Fact]
    public void QuickChatNearbyAddressAndStartShareTheRunningListener() {
        // The view model with the fields Start and the nearby-address setter read (its constructor needs WPF).
        BackgroundWorker listener = new BackgroundWorker();
        ManualResetEventSlim started = new ManualResetEventSlim(), release = new ManualResetEventSlim();
        int runs = 0;
        listener.DoWork += (sender, e) => { Interlocked.Increment(ref runs); started.Set(); release.Wait(5000); };
        QuickChat chat = Unconstructed<QuickChat>(("_listener", listener), ("_flags", new ConcurrentDictionary<string, bool>()));

        CallPrivate(chat, "StartButtonClicked", null, EventArgs.Empty);
        Assert.True(started.Wait(5000));
        chat.IsUsingNearbyAddress = true;
        CallPrivate(chat, "StartButtonClicked", null, EventArgs.Empty);
        release.Set();

        Assert.True(SpinWait.SpinUntil(() => !listener.IsBusy, 5000));
        Assert.Equal(1, runs);
    }
}
