using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DALTEDOR.Desktop.PrivateMessenger.Licensing;
using Xunit;

public class LicensingTests {
    // Any Base32 text: a public key nobody holds the private part of
    private const string PublicKeyText = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789A";
    // Well-formed in the template's layout, but not signed by anyone
    private const string UnsignedKey = "ABCDE-FGHJK-LMNPQ-RSTUV-WXYZ2-34567";

    private static LicenseRequest CreateTemplate() {
        LicenseRequest template = ((IRecordProvider)new ReportLayoutFactory()).CreateLicenseRequest();
        template.SetUnitName(PublicKeyText);
        return template;
    }

    private static int FreePort() {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    [Fact]
    public void ActivationAgainstStandInIsRefused() {
        int port = FreePort();
        LicenseServer server = new LicenseServer(port);
        server.Start();
        try {
            LicenseActivation activation = new LicenseActivation("http://127.0.0.1:" + port + "/Activate.aspx", CreateTemplate(),
                UnsignedKey, Encoding.UTF8.GetBytes("0123456789abcdef0123456789abcdef01234567"), 1);
            WebException refusal = Assert.Throws<WebException>(() => activation.TryActivate("HW-TEST-0001"));
            Assert.Contains(ActivationStatus.Unauthorized.ToString(), refusal.Message);
            Assert.Null(activation.GetActivationKey());
        } finally {
            server.Stop();
        }
    }

    [Theory]
    [InlineData(null)]
    [InlineData("ABCDE-FGHJK")]
    [InlineData(UnsignedKey)]
    public void StoredActivationKeyMissingMalformedOrTamperedIsRefused(string activationKey) {
        LicenseActivation check = new LicenseActivation(CreateTemplate(), UnsignedKey,
            Encoding.UTF8.GetBytes("0123456789abcdef0123456789abcdef01234567"), "HW-TEST-0001", activationKey);
        Assert.False(check.Validate());
        Assert.Equal(LICENSE_STATUS.InvalidActivationKey, check.GetStatus());
    }

    [Fact]
    public void TemplateLayoutRoundTripsThroughFieldPacker() {
        LicenseRequest template = CreateTemplate();
        string[] names = { EncryptedStrings.GetString(844944432), EncryptedStrings.GetString(844943278), EncryptedStrings.GetString(844943024) };
        int[] values = { 0xA5, 0x3C, 0x2ABC };
        int bits = template.GetGroupCount() * template.GetGroupLength() * (int)template.GetEncoding();
        BitBuffer body = new BitBuffer();
        body.Allocate(bits);
        for (int i = 0; i < names.Length; i++) {
            Segment field = (Segment)template.DataFields[names[i]];
            body.SeekTo(field.GetOffset());
            body.WriteBits(BitConverter.GetBytes(values[i]), field.GetLength());
        }
        byte[] bytes = body.GetBuffer();
        byte last = bytes[bytes.Length - 1];
        byte reversed = 0;
        for (int bit = 0; bit < 8; bit++) {
            reversed |= (byte)((last >> bit & 1) << 7 - bit);
        }
        bytes[bytes.Length - 1] = reversed;
        string chars = Base32Codec.Encode(bytes, 0, bytes.Length).Substring(0, bits / 5);
        StringBuilder text = new StringBuilder();
        for (int group = 0; group < template.GetGroupCount(); group++) {
            if (group > 0) {
                text.Append(template.GetSeparator());
            }
            text.Append(chars, group * template.GetGroupLength(), template.GetGroupLength());
        }
        Assert.Equal(35, text.Length);

        FieldPacker packer = new FieldPacker(template, text.ToString());
        for (int i = 0; i < names.Length; i++) {
            Assert.Equal(values[i], packer.ReadBodyInt(names[i]));
        }
    }
}
