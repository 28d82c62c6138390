using System.Data;

public sealed class TableHolder
{
    private DataTable table;

    public TableHolder()
    {
    }

    public DataTable GetTable()
    {
        return table;
    }

    public void SetTable(DataTable value)
    {
        if (table != null)
        {
            table.Clear();
        }
        table = value;
    }
}
