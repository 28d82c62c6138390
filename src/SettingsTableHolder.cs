using System.Data;

/// <summary>
/// DataTable 보관 클래스
/// </summary>
public sealed class SettingsTableHolder
{
    private DataTable internalDataTable;

    public SettingsTableHolder()
    {

    }

    /// <summary>
    /// 보관 중인 DataTable 반환
    /// </summary>
    /// <returns></returns>
    public DataTable GetTable()
    {
        return this.internalDataTable;
    }

    /// <summary>
    /// 기존 DataTable Clear 후 새 DataTable 세팅
    /// </summary>
    /// <param name="value"></param>
    public void SetTable(DataTable value)
    {
        if (this.internalDataTable != null)
        {
            this.internalDataTable.Clear();
        }

        this.internalDataTable = value;
    }
}
