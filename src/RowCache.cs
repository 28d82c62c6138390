using System;

public sealed class RowCache
{
    private SettingsStore store;

    public RowCache()
    {
        this.store = new SettingsStore();
    }

    public Boolean Upsert(String key, String value)
    {
        return this.store.SaveSetting(key, value);
    }

    public String Find(String key)
    {
        return this.store.GetSettingText(key);
    }

    public String GetMode()
    {
        return this.Find(EncryptedStrings.GetString(844892486));
    }

    public Boolean IsLocked()
    {
        return this.IsSet(EncryptedStrings.GetString(844953308));
    }

    public Boolean IsReadOnly()
    {
        return this.IsSet(EncryptedStrings.GetString(844892396));
    }

    public Boolean IsVisible()
    {
        return this.IsSet(EncryptedStrings.GetString(844953576));
    }

    public Boolean IsDirty()
    {
        return this.IsSet("DeveloperKey");
    }

    private Boolean IsSet(String key)
    {
        String text = this.Find(key);
        return text.Length > 0 && text.ToLower() != EncryptedStrings.GetString(844923266);
    }
}
