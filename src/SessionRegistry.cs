using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.Concurrent;
using System.Collections;

public sealed class SessionRegistry : IEnumerable<SubscriberRecord>
{
    private readonly ConcurrentDictionary<string, SubscriberRecord> _items;
    private string _nickName;
    private string _own_id;
    private string _last_access_time;

    private string getHashtag()
    {
        return EncryptedStrings.GetString(844943309);
    }

    public SessionRegistry(string ownerId)
    {
        SetOwnerId(ownerId);
        SetTimestamp(DateTime.UtcNow.Ticks.ToString());
        _items = new ConcurrentDictionary<string, SubscriberRecord>();
    }

    public string NickName
    {
        get
        {
            return _nickName;
        }
        set
        {
            _nickName = value;
        }
    }

    public string GetOwnerId()
    {
        return _own_id;
    }
    public void SetOwnerId(string own_id)
    {
        this._own_id = own_id;
    }
    public string GetTimestamp()
    {
        return _last_access_time;
    }
    public void SetTimestamp(string last_access_time)
    {
        this._last_access_time = last_access_time;
    }
    public ConcurrentDictionary<string, SubscriberRecord> GetSessions()
    {
        return _items;
    }
    internal bool RemoveSession(string id)
    {
        SubscriberRecord removed = null;
        return _items.TryRemove(id, out removed);
    }
    internal void BackdateTimestamp()
    {
        TimeSpan time_value = new TimeSpan(0, 0, 5);
        long this_time = Convert.ToInt64(GetTimestamp());
        SetTimestamp((this_time - time_value.Ticks).ToString());
    }
    public bool UpdateSession(string id, string _last_access_time)
    {
        SetTimestamp(_last_access_time);
        SubscriberRecord item;
        bool res = false;
        if (_items.ContainsKey(id))
        {
            if (_items.TryGetValue(id, out item))
            {
                item.AssignLastAccessTime(_last_access_time);
                res = true;
            }
        }
        return res;
    }
    public bool RemoveExpiredSessions(string now_time, string max_age)
    {
        bool res = true;
        IEnumerable<string> removedId =
            from item in _items
            where (Convert.ToInt64(now_time) - Convert.ToInt64(item.Value.GetLastAccessTime())) > Convert.ToInt64(max_age)
            select item.Key;

        foreach (var itemKey in removedId.ToArray())
        {
            SubscriberRecord removedItem = null;
            if (!_items.TryRemove(itemKey, out removedItem))
            {
                res = false;
            }
        }

        return res;
    }
    public SubscriberRecord FindSession(string id)
    {
        SubscriberRecord item = null;
        _items.TryGetValue(id, out item);
        return item;
    }

    public bool AddSession(SubscriberRecord item)
    {
        return _items.TryAdd(item.GetSessionId(), item);
    }
    public bool RefreshSession(MemberProfile new_roster_item)
    {
        bool res = false;
        SubscriberRecord item;
        if (_items.TryGetValue(new_roster_item.GetLastName(), out item))
        {
            item.SetRouting(null);
            item.SetRouting(new_roster_item);
            res = true;
        }
        return res;
    }

    public MemberProfile[] ToRecords()
    {
        KeyValuePair<string, SubscriberRecord>[] snapshot = _items.ToArray();
        MemberProfile[] item_list = new MemberProfile[snapshot.Length];
        System.Collections.Generic.IEnumerator<KeyValuePair<string, SubscriberRecord>> enu = ((IEnumerable<KeyValuePair<string, SubscriberRecord>>)snapshot).GetEnumerator();

        for (int ref_index = 0; ref_index < snapshot.Length; ref_index++)
        {
            enu.MoveNext();
            MemberProfile record = new MemberProfile();
            record.NickName = enu.Current.Value.NickName;
            record.SetLastName(enu.Current.Value.GetSessionId());
            record.SetCity(enu.Current.Value.GetRouting().GetCity());
            record.SetRegion(enu.Current.Value.GetRouting().GetRegion());
            record.SetPostalCode(enu.Current.Value.GetRouting().GetPostalCode());
            record.SetCountry(enu.Current.Value.GetRouting().GetCountry());
            record.SetAddress(enu.Current.Value.GetRouting().GetAddress());
            record.SetFirstName(GetOwnerId());
            item_list[ref_index] = record;
        }
        return item_list;
    }
    public MemberProfile[] SampleRecords(int get_num)
    {
        MemberProfile[] usersInEnumerator = null;
        if (get_num >= _items.Count)
        {
            usersInEnumerator = (from item in _items.Values select item.GetRouting()).ToArray();
        }
        else
        {
            Random ran = new Random();
                                        //여기서 개수 조정'
            usersInEnumerator = (from item in _items.Values select item.GetRouting()).OrderBy(profile => ran.Next()).Take(get_num).ToArray();
        }
        return usersInEnumerator;
    }
    public SessionRegistry CopyRegistry()
    {
        SessionRegistry instance_result = new SessionRegistry(GetOwnerId());
        instance_result.SetTimestamp(GetTimestamp());
        foreach (KeyValuePair<string, SubscriberRecord> item in _items)
        {
            instance_result._items.TryAdd(item.Key, item.Value.Copy());
        }
        return instance_result;
    }
    public void ClearSessions()
    {
        _items.Clear();
    }

    public IEnumerator<SubscriberRecord> GetEnumerator()
    {
        return _items.Values.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
