public sealed class PartyInfo
{
    private string aNumber;
    private string bNumber;
    private string nickName;
    private int rank;

    public PartyInfo()
    {
    }

    public string GetANumber()
    {
        return aNumber;
    }

    public void SetANumber(string value)
    {
        aNumber = value;
    }

    public string GetBNumber()
    {
        return bNumber;
    }

    public void SetBNumber(string value)
    {
        bNumber = value;
    }

    public string NickName
    {
        get
        {
            return nickName;
        }
        set
        {
            nickName = value;
        }
    }

    public int GetRank()
    {
        return rank;
    }

    public void SetRank(int value)
    {
        rank = value;
    }
}
