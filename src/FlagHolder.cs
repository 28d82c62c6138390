using System.Security.Cryptography;

public sealed class FlagHolder
{
    private bool _bSoundMute;

    public FlagHolder()
    {

    }

    public bool GetFlag()
    {
        return this._bSoundMute;
    }

    public void SetFlag(bool _b_new)
    {
        this._bSoundMute = _b_new;
    }
}
