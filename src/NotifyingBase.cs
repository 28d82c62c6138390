using System;
using System.ComponentModel;
using System.Diagnostics;

public class NotifyingBase : INotifyPropertyChanged
{
    private bool throwOnInvalidName;

    protected NotifyingBase()
    {
    }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
        {
            PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName);
            handler(this, args);
        }
    }

    [Conditional("DEBUG")]
    [DebuggerStepThrough]
    public void VerifyPropertyName(string propertyName)
    {
        if (string.IsNullOrEmpty(propertyName))
        {
            return;
        }
        if (TypeDescriptor.GetProperties(this)[propertyName] == null)
        {
            string message = string.Format(EncryptedStrings.GetString(844944903), propertyName);
            if (ShouldThrowOnInvalidName())
            {
                throw new ArgumentException(message);
            }
        }
    }

    protected bool ShouldThrowOnInvalidName()
    {
        return throwOnInvalidName;
    }

    public event PropertyChangedEventHandler PropertyChanged;
}
