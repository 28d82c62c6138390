public sealed class TextHolder
{
    private string _Text;

    public string Text
    {
        get { return this._Text; }
        set { this._Text = value; }
    }
}
