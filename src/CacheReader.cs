using System;
using System.Data;

public sealed class CacheReader
{
    #region Instance Methods
    private DefaultTableHolder _objConfig = null;
    private string _connectionString = string.Empty;
    public CacheReader()
    {
        _objConfig = new DefaultTableHolder();
        _connectionString = EncryptedStrings.GetString(844929529);
    }
    public void Load()
    {
        LoadConfigTable();
    }
    public DataTable GetTable()
    {
        return _objConfig.GetDefaultTable().Copy();
    }
    public string GetServerName()
    {
        string myResult = string.Empty;
        object ResultValue;
        DatabaseHelper _myDbHelperBase = new DatabaseHelper();
        System.Collections.Generic.Dictionary<int, System.Data.SqlServerCe.SqlCeParameter> _myDbParameters = null;
        string myDatabase = EncryptedStrings.GetString(844929490);
        string myQuery = "SELECT GLOBAL_CONFIG_VALUE_ AS GLOBAL_CONFIG_VALUE_ FROM PM_GLOBAL_CONFIG_ WHERE GLOBAL_CONFIG_NAME_ LIKE 'server' ";
        try
        {
            ResultValue = _myDbHelperBase.ExecuteScalar(myDatabase, _myDbParameters, myQuery, _connectionString);
            if (ResultValue != null)
                myResult = Convert.ToString(ResultValue).ToLower();
        }
        catch (System.Data.SqlServerCe.SqlCeException)
        {
            myResult = string.Empty;
        }
        catch (Exception)
        {
            myResult = string.Empty;
        }
        return myResult;
    }
    public string GetPort()
    {
        string myResult = string.Empty;
        object ResultValue;
        DatabaseHelper _myDbHelperBase = new DatabaseHelper();
        System.Collections.Generic.Dictionary<int, System.Data.SqlServerCe.SqlCeParameter> _myDbParameters = null;
        string myDatabase = EncryptedStrings.GetString(844929490);
        string myQuery = "SELECT GLOBAL_CONFIG_VALUE_ AS GLOBAL_CONFIG_VALUE_ FROM PM_GLOBAL_CONFIG_ WHERE GLOBAL_CONFIG_NAME_ LIKE 'port' ";
        try
        {
            ResultValue = _myDbHelperBase.ExecuteScalar(myDatabase, _myDbParameters, myQuery, _connectionString);
            if (ResultValue != null)
                myResult = Convert.ToString(ResultValue).ToLower();
        }
        catch (System.Data.SqlServerCe.SqlCeException)
        {
            myResult = string.Empty;
        }
        catch (Exception)
        {
            myResult = string.Empty;
        }
        return myResult;
    }
    public string GetUserName()
    {
        string myResult = string.Empty;
        object ResultValue;
        DatabaseHelper _myDbHelperBase = new DatabaseHelper();
        System.Collections.Generic.Dictionary<int, System.Data.SqlServerCe.SqlCeParameter> _myDbParameters = null;
        string myDatabase = EncryptedStrings.GetString(844929490);
        string myQuery = "SELECT GLOBAL_CONFIG_VALUE_ as GLOBAL_CONFIG_VALUE_ FROM PM_GLOBAL_CONFIG_ WHERE GLOBAL_CONFIG_NAME_ LIKE 'userKey' ";
        try
        {
            ResultValue = _myDbHelperBase.ExecuteScalar(myDatabase, _myDbParameters, myQuery, _connectionString);
            if (ResultValue != null)
                myResult = Convert.ToString(ResultValue).ToLower();
        }
        catch (System.Data.SqlServerCe.SqlCeException)
        {
            myResult = string.Empty;
        }
        catch (Exception)
        {
            myResult = string.Empty;
        }
        return myResult;
    }
    public string GetCombinedInfo()
    {
        string myResult = string.Empty;
        string _myPort = string.Empty;
        string _myUserKey = string.Empty;
        object ResultValue;
        DatabaseHelper _myDbHelperBase = new DatabaseHelper();
        System.Collections.Generic.Dictionary<int, System.Data.SqlServerCe.SqlCeParameter> _myDbParameters = null;
        string myDatabase = EncryptedStrings.GetString(844929490);
        string myQuery = string.Empty;
        try
        {
            myQuery = "SELECT GLOBAL_CONFIG_VALUE_ AS GLOBAL_CONFIG_VALUE_ FROM PM_GLOBAL_CONFIG_ WHERE GLOBAL_CONFIG_NAME_ LIKE 'port' ";
            ResultValue = _myDbHelperBase.ExecuteScalar(myDatabase, _myDbParameters, myQuery, _connectionString);
            if (ResultValue != null)
                _myPort = Convert.ToString(ResultValue).ToLower();

            myQuery = "SELECT GLOBAL_CONFIG_VALUE_ as GLOBAL_CONFIG_VALUE_ FROM PM_GLOBAL_CONFIG_ WHERE GLOBAL_CONFIG_NAME_ LIKE 'userKey' ";
            ResultValue = _myDbHelperBase.ExecuteScalar(myDatabase, _myDbParameters, myQuery, _connectionString);
            if (ResultValue != null)
                _myUserKey = Convert.ToString(ResultValue).ToLower();

            if (!string.IsNullOrEmpty(_myPort) && !string.IsNullOrEmpty(_myUserKey))
                myResult = string.Format("http://{0}:{1}/", _myPort, _myUserKey);

        }
        catch (System.Data.SqlServerCe.SqlCeException)
        {
            myResult = string.Empty;
        }
        catch (Exception)
        {
            myResult = string.Empty;
        }
        return myResult;
    }
    public string GetNickName()
    {

        string myResult = string.Empty;
        object ResultValue;
        DatabaseHelper _myDbHelperBase = new DatabaseHelper();
        System.Collections.Generic.Dictionary<int, System.Data.SqlServerCe.SqlCeParameter> _myDbParameters = null;
        string myDatabase = EncryptedStrings.GetString(844929490);
        string myQuery = "SELECT GLOBAL_CONFIG_VALUE_ AS GLOBAL_CONFIG_VALUE_ FROM PM_GLOBAL_CONFIG_ WHERE GLOBAL_CONFIG_NAME_ LIKE 'password' ";
        try
        {
            ResultValue = _myDbHelperBase.ExecuteScalar(myDatabase, _myDbParameters, myQuery, _connectionString);
            if (ResultValue != null)
                myResult = Convert.ToString(ResultValue).ToLower();
        }
        catch (System.Data.SqlServerCe.SqlCeException)
        {
            myResult = string.Empty;
        }
        catch (Exception)
        {
            myResult = string.Empty;
        }
        return myResult;
    }
    public int SaveRecord(ConnectionProfile myConfig)
    {
        int myResult;
        string myQuery;
        DatabaseHelper _myDbHelperBase = new DatabaseHelper();
        System.Collections.Generic.Dictionary<int, System.Data.SqlServerCe.SqlCeParameter> _myDbParameters = null;
        string myDatabase = EncryptedStrings.GetString(844929490);
        myQuery = string.Empty;
        int myCreatedValue = 0;
        const string SQL = "INSERT INTO PM_GLOBAL_CONFIG_ ( GLOBAL_CONFIG_NAME_, GLOBAL_CONFIG_VALUE_, GLOBAL_CONFIG_DESCRIPTION_, GLOBAL_CONFIG_DATE_CREATED_, GLOBAL_CONFIG_UPDATED_ ) " +
                  "VALUES ('{0}', '{1}', '{2}', {3}, '{4}')";
        myQuery = string.Format(SQL, "password", EscapeSqlValue(myConfig.NickName), EscapeSqlValue(myConfig.GetRegionName()), myCreatedValue.ToString(), EscapeSqlValue(myConfig.GetCloudName()));
        myResult = -1;

        try
        {
            myResult = _myDbHelperBase.ExecuteNonQuery(myDatabase, _myDbParameters, myQuery, _connectionString);

        }
        catch (System.Data.SqlServerCe.SqlCeException)
        {
            myResult = -1;
        }
        catch (Exception)
        {
            myResult = -1;
        }
        return myResult;
    }
    public int InitializeAndSave(ConnectionProfile myConfig)
    {
        DeleteAllRecords();
        return SaveRecord(myConfig);
    }
    public int DeleteRecord(ConnectionProfile myConfig)
    {
        int myResult;
        string myQuery;
        DatabaseHelper _myDbHelperBase = new DatabaseHelper();
        System.Collections.Generic.Dictionary<int, System.Data.SqlServerCe.SqlCeParameter> _myDbParameters = null;
        string myDatabase = EncryptedStrings.GetString(844929490);
        myQuery = string.Empty;
        myResult = -1;
        myQuery = string.Format("Delete from PM_GLOBAL_CONFIG_ where GLOBAL_CONFIG_NAME_  LIKE \'{0}\'", EscapeSqlValue(myConfig.GetCloudName()));
        try
        {
            myResult = _myDbHelperBase.ExecuteNonQuery(myDatabase, _myDbParameters, myQuery, _connectionString);
        }
        catch (System.Data.SqlServerCe.SqlCeException)
        {
            myResult = -1;
        }
        catch (Exception)
        {
            myResult = -1;
        }
        return myResult;
    }
    public int DeleteAllRecords()
    {
        int myResult;
        string myQuery;
        DatabaseHelper _myDbHelperBase = new DatabaseHelper();
        System.Collections.Generic.Dictionary<int, System.Data.SqlServerCe.SqlCeParameter> _myDbParameters = null;
        string myDatabase = EncryptedStrings.GetString(844929490);
        myQuery = string.Empty;
        myResult = -1;
        myQuery = string.Format("Delete from PM_GLOBAL_CONFIG_");
        try
        {
            myResult = _myDbHelperBase.ExecuteNonQuery(myDatabase, _myDbParameters, myQuery, _connectionString);
        }
        catch (System.Data.SqlServerCe.SqlCeException)
        {
            myResult = -1;
        }
        catch (Exception)
        {
            myResult = -1;
        }
        return myResult;
    }
    private bool LoadConfigTable()
    {
        DataTable myData = new DataTable();
        bool myResult;
        DatabaseHelper _myDbHelperBase = new DatabaseHelper();
        System.Collections.Generic.Dictionary<int, System.Data.SqlServerCe.SqlCeParameter> _myDbParameters = null;
        string myDatabase = EncryptedStrings.GetString(844929490);
        string myQuery = "SELECT TOP 1 * FROM MSG_MESSAGE WHERE 1 = 1";
        myResult = false;
        try
        {
            _myDbHelperBase.FillDataTable(myDatabase, _myDbParameters, myQuery, ref myData, _connectionString);
            if (myData != null && myData.Rows.Count > 0)
            {
                _objConfig.SetDefaultTable(myData.Copy());
                myResult = (_objConfig.GetDefaultTable().Rows.Count > 0 && _objConfig.GetDefaultTable().Rows.Count == myData.Rows.Count) ? true : false;
            }

        }
        catch (System.Data.SqlServerCe.SqlCeException)
        {
            myResult = false;
        }
        catch (Exception)
        {
            myResult = false;
        }
        return myResult;
    }
    private static string EscapeSqlValue(object myValue)
    {
        return Convert.ToString(myValue).Replace("'", "''");
    }
    #endregion
}
