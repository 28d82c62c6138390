using System;
using System.Collections.Concurrent;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using static TestHelpers;
using ReadinessCheck = DALTEDOR.Desktop.PrivateMessenger.ViewModel.ReadinessCheck;
using ResolverAdmin = DALTEDOR.Desktop.PrivateMessenger.ViewModel.ResolverAdmin;

// The database tests of every class share the process's current directory: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs on a fresh database in its own temp folder: the connection string names a file
// relative to the current directory, and DatabaseHelper creates its tables from Schema.sql.
[Collection("CurrentDirectory")]
public class StorageTests : IDisposable {
    private readonly string _oldDirectory = Directory.GetCurrentDirectory();
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "pm-storage-" + Guid.NewGuid().ToString("N"));

    public StorageTests() {
        Directory.CreateDirectory(_folder);
        Directory.SetCurrentDirectory(_folder);
    }

    public void Dispose() {
        Directory.SetCurrentDirectory(_oldDirectory);
        try { Directory.Delete(_folder, true); } catch (IOException) { }
    }

    [Fact]
    public void SettingSavedThroughSettingsStoreReadsBack() {
        Assert.True(new SettingsStore().SaveSetting("RetryCount", "7"));
        Assert.True(new SettingsStore().SaveSetting("RetryCount", "4"));
        Assert.Equal("4", new SettingsStore().GetSettingText("RetryCount"));
        Assert.Equal(4, new SettingsStore().ReadIntOrOne());
    }

    [Fact]
    public void UnknownSettingGivesTheProgramDefault() {
        var store = new SettingsStore();
        Assert.Equal(string.Empty, store.GetSettingText("NoSuchKey"));
        Assert.Equal(1, store.ReadIntOrOne());
        Assert.Equal(-1, store.ReadSizeOrMinusOne());
        Assert.True(store.ReadVisibleFlagDefaultOn());
        Assert.Equal("true", store.GetSettingText("IsUsingInternet"));
    }

    [Fact]
    public void FlagReadsAsStored() {
        var store = new SettingsStore();
        store.SaveSetting("RequireLogin", "False");
        Assert.False(store.ReadFlag());
        store.SaveSetting("RequireLogin", "true");
        Assert.True(store.ReadFlag());
    }

    [Fact]
    public void RowCacheReplacesExistingRowAndAnswersEmptyForMissingKey() {
        var cache = new RowCache();
        cache.Upsert("Rfc2898Salt", "c2FsdA==");
        cache.Upsert("Rfc2898Salt", "bmV3");
        Assert.Equal("bmV3", new RowCache().Find("Rfc2898Salt"));
        Assert.Equal(string.Empty, cache.Find("Missing"));
    }

    [Fact]
    public void ContactWrittenBySubscriberDatabaseReadsBack() {
        var profile = new UserProfile();
        profile.NickName = "O'Brien";
        profile.SetLocalAddress("local-address");
        profile.SetLocalPort("local-port");
        profile.SetChannelId("channel");
        profile.SetPublicHost("public-host");
        profile.SetPublicPort("public-port");
        profile.SetIV("0A0B");
        profile.SetRegistrationToken("token");
        Assert.True(new SubscriberDatabase().SaveSubscriber(profile));
        profile.SetChannelId("channel-2");
        Assert.True(new SubscriberDatabase().SaveSubscriber(profile));

        var db = new SubscriberDatabase();
        db.Refresh();
        DataTable table = db.GetTableCopy();
        Assert.Equal(new[] { "O'Brien" }, table.AsEnumerable().Select(r => r.Field<string>("BPartyNickName")).ToArray());

        UserProfile found = db.FindSubscriber("O'Brien");
        Assert.Equal("local-address", found.GetLocalAddress());
        Assert.Equal("local-port", found.GetLocalPort());
        Assert.Equal("channel-2", found.GetChannelId());
        Assert.Equal("public-host", found.GetPublicHost());
        Assert.Equal("public-port", found.GetPublicPort());
        Assert.Equal("0A0B", found.GetIV());
        Assert.Equal("token", found.GetRegistrationToken());
    }

    [Fact]
    public void CacheRepositorySelectByKeySelectsThatConnection() {
        var repository = new CacheRepository();
        repository.UpdateIfExists("Ethernet", "192.168.1.10", string.Empty);
        repository.UpdateIfExists("Wi-Fi", "10.0.0.5", "203.0.113.9");
        Assert.True(repository.SelectByKey("Wi-Fi"));
        Assert.Equal("Wi-Fi", repository.ReadSelectedKey());
        Assert.Equal("10.0.0.5", repository.GetStringValue("Wi-Fi"));
        Assert.Equal("203.0.113.9", repository.GetTextByKey("Wi-Fi"));
        Assert.True(repository.SelectByKey("Ethernet"));
        Assert.Equal("Ethernet", repository.ReadSelectedKey());
        Assert.False(repository.SelectByKey("Unknown"));
        Assert.Equal(2, repository.CountRows());
    }

    [Fact]
    public void ErrorLogReadAndClearedAsReadinessCheckDoes() {
        long ticks = new DateTime(2024, 5, 1, 12, 0, 0).Ticks;
        new DatabaseHelper().ExecuteNonQuery(EncryptedStrings.GetString(844929490), null,
            "INSERT INTO MSG_MESSAGE (MSG_TIME_, MSG_NICK_NAME_, MSG_TEXT_, MSG_READ_) VALUES ('" + ticks + "', N'alice', N'link down', 'N')",
            EncryptedStrings.GetString(844929529));

        var log = new LocalDatabase();
        log.Refresh();
        DataRow row = log.GetCache().Rows.Cast<DataRow>().Single();
        Assert.Equal(ticks, Convert.ToInt64(Convert.ToString(row[1])));
        Assert.Equal("alice", (string)row[2]);
        Assert.Equal("link down", (string)row[3]);

        Assert.Equal(1, new LocalDatabase().DeleteAllMessages());
        log.Refresh();
        Assert.Equal(0, log.GetCache().Rows.Count);
    }

    [Fact]
    public void SqlErrorSurfacesAsDataAccessException() {
        var helper = new DatabaseHelper();
        Assert.Throws<DataAccessException>(() => helper.ExecuteScalar(EncryptedStrings.GetString(844929490), null,
            "SELECT NoSuchColumn FROM AppSettings", EncryptedStrings.GetString(844929529)));
        Assert.Throws<DataAccessException>(() => helper.ExecuteNonQuery("MessageManager.PM", null,
            "DELETE FROM AppSettings", EncryptedStrings.GetString(844929529)));
    }

    [Fact]
    public void FirstUseCreatesTheDatabaseFile() {
        Assert.False(File.Exists("PrivateMessenger.sdf"));
        Assert.True(new SettingsStore().SaveSetting("RetryCount", "3"));
        Assert.Equal("3", new SettingsStore().GetSettingText("RetryCount"));
    }

    [Fact]
    public void SubscriberListRefreshedAfterDeleteIsEmpty() {
        var profile = new UserProfile();
        profile.NickName = "alice";
        var db = new SubscriberDatabase();
        Assert.True(db.SaveSubscriber(profile));
        db.Refresh();
        Assert.Equal(1, db.GetTableCopy().Rows.Count);
        Assert.Equal(1, db.DeleteSubscriber(profile));
        db.Refresh();
        Assert.Equal(0, db.GetTableCopy().Rows.Count);
    }

    [Fact]
    public void AddressServiceReplyGivesTheAddressOrNothing() {
        // As ThreadConditionChecks looks up a NIC's external address (ReadinessCheck is built without its WPF constructor).
        TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        ReadinessCheck check = Unconstructed<ReadinessCheck>(("ipaddress", "127.0.0.1"));
        foreach (var (body, address) in new[] { ("<html><body>Current IP Address: 203.0.113.9</body></html>", "203.0.113.9"), ("Service busy", string.Empty) }) {
            Task reply = Task.Run(() => {
                using (TcpClient client = server.AcceptTcpClient()) {
                    NetworkStream stream = client.GetStream();
                    stream.Read(new byte[4096], 0, 4096);
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nConnection: close\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
                    stream.Write(answer, 0, answer.Length);
                }
            });
            string found = (string)CallPrivate(check, "ReadAddressFrom", new Uri("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/"));
            reply.Wait();
            Assert.Equal(address, found);
        }
        server.Stop();
    }

    [Fact]
    public void MemberNotifiedOnItsLocalAddressWhenItsPublicAddressIsClosed() {
        // The member as the resolver stores it: addresses encrypted under the resolver's key, the IV in hex.
        byte[] key = new byte[32];
        AesKeyAndIV context = new AesKeyAndIV();
        context.SetKey(key);
        context.SetIV(new byte[16]);
        TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        int closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        TcpListener member = new TcpListener(IPAddress.Loopback, 0);
        member.Start();
        AesCipher cipher = new AesCipher();
        UserProfile profile = new UserProfile();
        profile.NickName = "bob";
        profile.SetChannelId("channel");
        profile.SetLocalAddress(cipher.EncryptString("127.0.0.1", context));
        profile.SetLocalPort(cipher.EncryptString(((IPEndPoint)member.LocalEndpoint).Port.ToString(), context));
        profile.SetPublicHost(cipher.EncryptString("127.0.0.1", context));
        profile.SetPublicPort(cipher.EncryptString(closedPort.ToString(), context));
        profile.SetIV(Convert.ToHexString(context.GetIV()));
        Assert.True(new SubscriberDatabase().SaveSubscriber(profile));
        new SettingsStore().SaveSetting("ListenerAddress", "127.0.0.1");
        new SettingsStore().SaveSetting("IsUsingNearbyAddress", "true");
        // The resolver's notify thread, with the fields it reads (its constructor needs WPF).
        ResolverAdmin resolver = Unconstructed<ResolverAdmin>(("_responseText", new ConcurrentQueue<string>()), ("_cipherKey", key));
        CallRecord call = new CallRecord();
        call.APartyNickName = "alice";
        call.BPartyNickName = "bob";
        call.SetChannelId("N");
        call.SetStatusCode("register");
        call.SetRequestContents("register");
        call.SetPayload("new member");
        Task notify = Task.Run(() => CallPrivate(resolver, "NotifySubscriber", call));
        Task<TcpClient> accepted = member.AcceptTcpClientAsync();
        string received = string.Empty;
        if (accepted.Wait(5000)) {
            using (TcpClient client = accepted.Result) {
                client.ReceiveTimeout = 5000;
                byte[] buffer = new byte[10000];
                received = Encoding.UTF8.GetString(buffer, 0, client.GetStream().Read(buffer, 0, buffer.Length));
            }
        }
        Assert.True(notify.Wait(5000));
        member.Stop();
        Assert.Contains("new member", received);
    }
}
