using System;

public abstract class ViewModelBase : NotifyingBase, IDisposable
{
    private string displayName;

    protected ViewModelBase()
    {
    }

    public string DisplayName
    {
        get
        {
            return displayName;
        }
        protected set
        {
            displayName = value;
            OnPropertyChanged("DisplayName");
        }
    }

    protected T GetService<T>() where T : class
    {
        return ServiceLocator.Instance.Resolve<T>();
    }

    protected static byte[] ParseHexBytes(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return null;
        }
        string hex = text.Replace(" ", string.Empty);
        if (hex.Length == 0 || hex.Length % 2 != 0)
        {
            return null;
        }
        byte[] bytes = new byte[hex.Length / 2];
        for (int i = 0; i < bytes.Length; i++)
        {
            if (!Uri.IsHexDigit(hex[2 * i]) || !Uri.IsHexDigit(hex[2 * i + 1]))
            {
                return null;
            }
            bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
        }
        return bytes;
    }

    public void Dispose()
    {
        Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
}
