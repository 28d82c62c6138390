using System;
using System.Linq;
using System.Threading;

public sealed class LicenseCacheService
{
    private static readonly LicenseCacheService _instance = new LicenseCacheService();
    private readonly CacheEntryStore _store;
    private Timer _refreshTimer;
    private string _maxAgeTicks;

    private LicenseCacheService()
    {
        _store = new CacheEntryStore();
        _maxAgeTicks = new TimeSpan(0, 10, 0).Ticks.ToString();
    }

    public static LicenseCacheService GetInstance()
    {
        return _instance;
    }

    public SessionRegistry[] GetAllSessions()
    {
        return _store.ToArray();
    }

    public void RemoveExpiredSessions()
    {
        _store.RefreshEntries(DateTime.UtcNow.Ticks.ToString(), _maxAgeTicks);
    }

    public void ClearStore()
    {
        _store.ClearEntries();
    }

    public void StartRefreshTimer(string startTicks, string repeatTicks)
    {
        StopRefreshTimer();
        _maxAgeTicks = repeatTicks;
        _refreshTimer = new Timer(s => RemoveExpiredSessions(), null, new TimeSpan(Convert.ToInt64(startTicks)), new TimeSpan(Convert.ToInt64(repeatTicks)));
    }

    public void StopRefreshTimer()
    {
        if (_refreshTimer != null)
        {
            _refreshTimer.Dispose();
            _refreshTimer = null;
        }
    }

    public PartyRecord Register(MemberProfile profile)
    {
        string now = DateTime.UtcNow.Ticks.ToString();
        SessionRegistry registry = _store.GetOrAddEntry(profile.GetFirstName());
        SubscriberRecord record = registry.FindSession(profile.GetLastName()) ?? new SubscriberRecord();
        record.SetSessionId(profile.GetLastName());
        record.NickName = profile.NickName;
        record.SetRouting(profile);
        record.SetLastAccessTime(now);
        registry.AddSession(record);
        return CreatePartyRecord(profile, registry.UpdateSession(profile.GetLastName(), now));
    }

    public PartyRecord RenewRegistration(MemberProfile profile)
    {
        SessionRegistry registry = _store.FindEntry(profile.GetFirstName());
        bool renewed = registry != null && registry.RefreshSession(profile) && registry.UpdateSession(profile.GetLastName(), DateTime.UtcNow.Ticks.ToString());
        return CreatePartyRecord(profile, renewed);
    }

    public PartyRecord ListMembers(PartyInfo partyInfo)
    {
        PartyRecord result = new PartyRecord();
        SessionRegistry registry = _store.FindEntry(partyInfo.GetBNumber());
        result.SetPartyName(partyInfo.GetANumber());
        result.SetPartyCode(partyInfo.GetBNumber());
        result.SetPartyItems(registry != null ? registry.ToRecords() : new MemberProfile[0]);
        result.SetPartyId(EncryptedStrings.GetString(registry != null ? 844942370 : 844942398));
        return result;
    }

    public StringPair ValidateSession(StringPair session)
    {
        string now = DateTime.UtcNow.Ticks.ToString();
        SessionRegistry registry = _store.FindEntry(session.GetRightValue());
        StringPair result = new StringPair();
        result.SetLeftValue(now);
        result.SetRightValue(EncryptedStrings.GetString(registry != null && registry.UpdateSession(session.GetLeftValue(), now) ? 844942370 : 844942398));
        return result;
    }

    public bool Unregister(ServerCommand command)
    {
        SessionRegistry registry = _store.FindEntry(command.GetKey());
        return registry != null && registry.RemoveSession(command.GetSessionId());
    }

    private PartyRecord CreatePartyRecord(MemberProfile profile, bool succeeded)
    {
        PartyRecord result = new PartyRecord();
        result.SetPartyCode(profile.GetFirstName());
        result.SetPartyContact(profile.GetLastName());
        result.SetPartyId(EncryptedStrings.GetString(succeeded ? 844942370 : 844942398));
        return result;
    }
}
