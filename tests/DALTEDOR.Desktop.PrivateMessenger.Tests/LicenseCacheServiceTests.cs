using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using DALTEDOR.Desktop.PrivateMessenger.ViewModel;
using Xunit;
using static TestHelpers;

public class LicenseCacheServiceTests {
    private static MemberProfile Profile(string keyHash, string token, string nickName, string lanAddress) {
        MemberProfile profile = new MemberProfile();
        profile.SetFirstName(keyHash);
        profile.SetLastName(token);
        profile.NickName = nickName;
        profile.SetCity(lanAddress);
        profile.SetRegion("enc-port");
        profile.SetPostalCode("enc-host");
        profile.SetCountry("enc-host-port");
        profile.SetAddress("00112233445566778899aabbccddeeff");
        return profile;
    }

    private static PartyRecord Resolve(string keyHash) {
        PartyInfo partyInfo = new PartyInfo();
        partyInfo.SetBNumber(keyHash);
        partyInfo.SetANumber(EncryptedStrings.GetString(844942390));
        partyInfo.SetRank(5);
        return LicenseCacheService.GetInstance().ListMembers(partyInfo);
    }

    private static string NewHash() {
        return Guid.NewGuid().ToString("N");
    }

    [Fact]
    public void ResolveListsOnlyTheClientsRegisteredUnderTheSameKeyHash() {
        LicenseCacheService service = LicenseCacheService.GetInstance();
        string groupA = NewHash();
        string groupB = NewHash();

        PartyRecord registered = service.Register(Profile(groupA, "tokenA1", "alice", "enc-lan-a1"));
        service.Register(Profile(groupA, "tokenA2", "bob", "enc-lan-a2"));
        service.Register(Profile(groupB, "tokenB1", "carol", "enc-lan-b1"));

        Assert.Equal("ok", registered.GetPartyId());
        Assert.Equal(groupA, registered.GetPartyCode());
        Assert.Equal("tokenA1", registered.GetPartyContact());

        PartyRecord resolved = Resolve(groupA);
        Assert.Equal("ok", resolved.GetPartyId());
        MemberProfile[] members = resolved.GetPartyItems().OrderBy(p => p.GetLastName()).ToArray();
        Assert.Equal(new[] { "tokenA1", "tokenA2" }, members.Select(p => p.GetLastName()).ToArray());
        Assert.Equal(new[] { "alice", "bob" }, members.Select(p => p.NickName).ToArray());
        Assert.All(members, p => Assert.Equal(groupA, p.GetFirstName()));
        Assert.Equal("enc-lan-a2", members[1].GetCity());
        Assert.Equal("00112233445566778899aabbccddeeff", members[1].GetAddress());
    }

    [Fact]
    public void RegisteringTheSameTokenAgainReplacesItsEntry() {
        LicenseCacheService service = LicenseCacheService.GetInstance();
        string group = NewHash();
        service.Register(Profile(group, "token1", "alice", "enc-lan-old"));

        PartyRecord again = service.Register(Profile(group, "token1", "alice", "enc-lan-new"));

        Assert.Equal("ok", again.GetPartyId());
        MemberProfile member = Assert.Single(Resolve(group).GetPartyItems());
        Assert.Equal("enc-lan-new", member.GetCity());
    }

    [Fact]
    public void ResolveOfAnUnknownKeyHashFailsWithNoClients() {
        PartyRecord resolved = Resolve(NewHash());

        Assert.Equal("fail", resolved.GetPartyId());
        Assert.Empty(resolved.GetPartyItems());
    }

    [Fact]
    public void RefreshAnswersServerTicksAndFailsForAnUnknownToken() {
        LicenseCacheService service = LicenseCacheService.GetInstance();
        string group = NewHash();
        service.Register(Profile(group, "token1", "alice", "enc-lan"));
        long before = DateTime.UtcNow.Ticks;

        StringPair known = new StringPair();
        known.SetLeftValue("token1");
        known.SetRightValue(group);
        StringPair refreshed = service.ValidateSession(known);

        StringPair unknown = new StringPair();
        unknown.SetLeftValue("other-token");
        unknown.SetRightValue(group);

        Assert.Equal("ok", refreshed.GetRightValue());
        Assert.InRange(Convert.ToInt64(refreshed.GetLeftValue()), before, DateTime.UtcNow.Ticks);
        Assert.Equal("fail", service.ValidateSession(unknown).GetRightValue());
    }

    [Fact]
    public void RenewReplacesTheAddressesOfARegisteredClientOnly() {
        LicenseCacheService service = LicenseCacheService.GetInstance();
        string group = NewHash();
        service.Register(Profile(group, "token1", "alice", "enc-lan-old"));

        PartyRecord renewed = service.RenewRegistration(Profile(group, "token1", "alice", "enc-lan-new"));
        PartyRecord stranger = service.RenewRegistration(Profile(group, "token2", "mallory", "enc-lan-x"));

        Assert.Equal("ok", renewed.GetPartyId());
        Assert.Equal("fail", stranger.GetPartyId());
        MemberProfile member = Assert.Single(Resolve(group).GetPartyItems());
        Assert.Equal("token1", member.GetLastName());
        Assert.Equal("enc-lan-new", member.GetCity());
    }

    [Fact]
    public void RefreshTimerCleanupExpiresAStaleClientAndKeepsARefreshedOne() {
        LicenseCacheService service = LicenseCacheService.GetInstance();
        string group = NewHash();
        service.Register(Profile(group, "stale", "alice", "enc-lan-a"));
        service.Register(Profile(group, "fresh", "bob", "enc-lan-b"));
        try {
            // first cleanup after 3 s, then every 2 s; a client is stale once 2 s pass without a refresh
            service.StartRefreshTimer(TimeSpan.FromSeconds(3).Ticks.ToString(), TimeSpan.FromSeconds(2).Ticks.ToString());
            Thread.Sleep(2000);
            StringPair touch = new StringPair();
            touch.SetLeftValue("fresh");
            touch.SetRightValue(group);
            service.ValidateSession(touch);
            Assert.Equal(2, Resolve(group).GetPartyItems().Length);

            Thread.Sleep(2000);

            MemberProfile member = Assert.Single(Resolve(group).GetPartyItems());
            Assert.Equal("fresh", member.GetLastName());
        } finally {
            service.StopRefreshTimer();
        }
    }

    [Fact]
    public void UnregisterWithAWrongTokenIsRefusedAndKeepsTheClient() {
        LicenseCacheService service = LicenseCacheService.GetInstance();
        string group = NewHash();
        service.Register(Profile(group, "token1", "alice", "enc-lan"));

        ServerCommand wrong = new ServerCommand();
        wrong.SetKey(group);
        wrong.SetSessionId("not-the-token");
        ServerCommand right = new ServerCommand();
        right.SetKey(group);
        right.SetSessionId("token1");

        Assert.False(service.Unregister(wrong));
        Assert.Single(Resolve(group).GetPartyItems());
        Assert.True(service.Unregister(right));
        Assert.Empty(Resolve(group).GetPartyItems());
    }

    [Fact]
    public void ResolverAnswersAnUnregisterRequestOnItsConnection() {
        string group = NewHash();
        LicenseCacheService.GetInstance().Register(Profile(group, "token1", "alice", "enc-lan"));
        // The request as ListenerAdmin.Unregister frames it.
        CallDetails details = new CallDetails();
        details.SetTarget(new XElement(E(844893894),
            new XElement(E(844893991), group),
            new XElement(E(844942694), "token1"),
            new XElement(E(844894053), E(844905695))).ToString());
        details.SetStatusCode(E(844905695));
        // The resolver's connection handler, with the fields it reads (its constructor needs WPF).
        ResolverAdmin resolver = Unconstructed<ResolverAdmin>(("_responseText", new ConcurrentQueue<string>()), ("_eventswriteLock", new Mutex()));
        Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        listener.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        listener.Listen(1);
        Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        client.Connect(listener.LocalEndPoint);
        client.Send(Encoding.UTF8.GetBytes(new XmlMessageBuilder().BuildRequestXml(details)));
        CallPrivate(resolver, "ResolverListener", listener.Accept());
        byte[] buffer = new byte[10000];
        int read = client.Receive(buffer);
        client.Close();
        listener.Close();

        XElement reply = XElement.Parse(Encoding.UTF8.GetString(buffer, 0, read));
        Assert.Equal(E(844905695), (string)reply.Descendants(E(844911887)).First());
        Assert.Equal("True", (string)reply.Descendants(E(844893210)).First());
        Assert.Empty(Resolve(group).GetPartyItems());
    }

    [Fact]
    public void ResolveListsSessionsWhileOthersComeAndGo() {
        LicenseCacheService service = LicenseCacheService.GetInstance();
        string group = NewHash();
        service.Register(Profile(group, "steady", "alice", "enc-lan"));
        bool stop = false;
        Thread churn = new Thread(() => {
            for (int i = 0; !stop; i++) {
                service.Register(Profile(group, "t" + (i % 8), "bob", "enc-lan"));
                ServerCommand command = new ServerCommand();
                command.SetKey(group);
                command.SetSessionId("t" + ((i + 4) % 8));
                service.Unregister(command);
            }
        });
        churn.Start();
        try {
            for (int i = 0; i < 20000; i++) {
                Assert.Contains(Resolve(group).GetPartyItems(), p => p.GetLastName() == "steady");
            }
        } finally {
            stop = true;
            churn.Join();
        }
    }
}
