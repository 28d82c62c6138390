using System.Data;

public sealed class DefaultTableHolder
{
    private DataTable table;

    public DefaultTableHolder()
    {
        table = new DataTable();
    }

    public DataTable GetDefaultTable()
    {
        return table;
    }

    public void SetDefaultTable(DataTable value)
    {
        if (table != null && table != value)
        {
            table.Clear();
        }
        table = value;
    }
}
