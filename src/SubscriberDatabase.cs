using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlServerCe;
using System.Data;

public sealed class SubscriberDatabase
{
    #region Private Methods

    private DataTableHolder profileTableAdpater;

    private string sqlCEConnectionString;

    #endregion


    #region Constructors

    public SubscriberDatabase()
    {
        this.profileTableAdpater = new DataTableHolder();

        this.sqlCEConnectionString = EncryptedStrings.GetString(844929529);
    }

    #endregion Constructors

    #region Interface Methods
    public void Refresh()
    {
        this.TryFillClientProfileTable();
    }

    public DataTable GetTableCopy()
    {
        return this.profileTableAdpater.GetTable().Copy();
    }

    public bool SaveSubscriber(UserProfile theClientProfileConfig)
    {
        DatabaseHelper sqlCE4Manager = new DatabaseHelper();
        Dictionary<int, SqlCeParameter> sqlParameters = null;
        string sqlString = EncryptedStrings.GetString(844929490);
        string sqlStatement = String.Empty;
        bool returnValue = false;
        int resultRowsAffected = -1;

        try
        {
            int n = 0;
            sqlStatement = String.Format(EncryptedStrings.GetString(844925947), EscapeSqlLiteral(theClientProfileConfig.NickName));

            object oScalarResult = sqlCE4Manager.ExecuteScalar(sqlString, sqlParameters, sqlStatement, sqlCEConnectionString);

            if (oScalarResult != null)
            {
                resultRowsAffected = Convert.ToInt32(oScalarResult);
            }

            if (resultRowsAffected > 0)
            {
                string returnSqlStatement = EncryptedStrings.GetString(844924991);

                sqlStatement = String.Format(returnSqlStatement, new object[] { EscapeSqlLiteral(theClientProfileConfig.NickName), n.ToString(), EscapeSqlLiteral(theClientProfileConfig.GetLocalAddress()), EscapeSqlLiteral(theClientProfileConfig.GetLocalPort()), EscapeSqlLiteral(theClientProfileConfig.GetChannelId()), EscapeSqlLiteral(theClientProfileConfig.GetPublicHost()), EscapeSqlLiteral(theClientProfileConfig.GetPublicPort()), EscapeSqlLiteral(theClientProfileConfig.GetIV()), EscapeSqlLiteral(theClientProfileConfig.GetRegistrationToken()) });
                returnValue = sqlCE4Manager.ExecuteNonQuery(sqlString, sqlParameters, sqlStatement, sqlCEConnectionString) > 0;
            }
            else
            {
                string returnSqlStatement = EncryptedStrings.GetString(844925136);

                sqlStatement = String.Format(returnSqlStatement, new object[] { EscapeSqlLiteral(theClientProfileConfig.NickName), n.ToString(), EscapeSqlLiteral(theClientProfileConfig.GetLocalAddress()), EscapeSqlLiteral(theClientProfileConfig.GetLocalPort()), EscapeSqlLiteral(theClientProfileConfig.GetChannelId()), EscapeSqlLiteral(theClientProfileConfig.GetPublicHost()), EscapeSqlLiteral(theClientProfileConfig.GetPublicPort()), EscapeSqlLiteral(theClientProfileConfig.GetIV()), EscapeSqlLiteral(theClientProfileConfig.GetRegistrationToken()) });
                returnValue = sqlCE4Manager.ExecuteNonQuery(sqlString, sqlParameters, sqlStatement, sqlCEConnectionString) > 0;
            }
        }
        catch (SqlCeException sqlCeErrorInfo)
        {
            string errorInfo = string.Format(EncryptedStrings.GetString(844929866), sqlCeErrorInfo.Message, sqlCeErrorInfo.InnerException != null ? sqlCeErrorInfo.InnerException.Message : string.Empty);

            string.Format(EncryptedStrings.GetString(844925436), errorInfo);

            returnValue = false;
        }
        catch (Exception generalErrorInfo)
        {
            string errorInfo = string.Format(EncryptedStrings.GetString(844929866), generalErrorInfo.Message, generalErrorInfo.InnerException != null ? generalErrorInfo.InnerException.Message : string.Empty);

            string.Format(EncryptedStrings.GetString(844925436), errorInfo);

            returnValue = false;
        }

        return returnValue;
    }

    public UserProfile FindSubscriber(string theGivenUserName)
    {
        UserProfile clientProfileConfigMatchedResult = null;
        DataTable tablePersister;
        bool returnFoundStatus = false;

        DatabaseHelper sqlCE4Manager = new DatabaseHelper();
        Dictionary<int, SqlCeParameter> sqlParameters = null;
        string sqlString = EncryptedStrings.GetString(844929490);
        string sqlStatement = string.Empty;
        tablePersister = null;
        returnFoundStatus = false;

        sqlStatement = String.Format(EncryptedStrings.GetString(844926524), EscapeSqlLiteral(theGivenUserName));

        try
        {
            returnFoundStatus = sqlCE4Manager.FillDataTable(sqlString, sqlParameters, sqlStatement, ref tablePersister, sqlCEConnectionString);

            if (returnFoundStatus && tablePersister != null && tablePersister.Rows.Count > 0)
            {
                var consistentEnumerableRowCollection = tablePersister.AsEnumerable();

                var returnConsistentRowRecord = consistentEnumerableRowCollection.Select(LoadRowClientProfileFromCurrentDataInstance).First();

                UserProfile matchedProfile = new UserProfile();
                matchedProfile.NickName = theGivenUserName;
                matchedProfile.SetChannelId(returnConsistentRowRecord.GetItem6());
                matchedProfile.SetLocalAddress(returnConsistentRowRecord.GetItem3());
                matchedProfile.SetLocalPort(returnConsistentRowRecord.GetItem2());
                matchedProfile.SetPublicHost(returnConsistentRowRecord.GetItem5());
                matchedProfile.SetPublicPort(returnConsistentRowRecord.GetItem4());
                matchedProfile.SetIV(returnConsistentRowRecord.GetItem7());
                matchedProfile.SetRegistrationToken(returnConsistentRowRecord.GetItem8());
                clientProfileConfigMatchedResult = matchedProfile;
            }

        }
        catch (SqlCeException sqlCeErrorInfo)
        {
            string errorInfo = string.Format(EncryptedStrings.GetString(844929866), sqlCeErrorInfo.Message, sqlCeErrorInfo.InnerException != null ? sqlCeErrorInfo.InnerException.Message : string.Empty);

            string.Format(EncryptedStrings.GetString(844926601), errorInfo);

            returnFoundStatus = false;
        }
        catch (Exception generalErrorInfo)
        {
            string errorInfo = string.Format(EncryptedStrings.GetString(844929866), generalErrorInfo.Message, generalErrorInfo.InnerException != null ? generalErrorInfo.InnerException.Message : string.Empty);

            string.Format(EncryptedStrings.GetString(844926601), errorInfo);

            returnFoundStatus = false;
        }

        return clientProfileConfigMatchedResult;
    }

    public int DeleteSubscriber(UserProfile theClientProfileConfig)
    {
        DatabaseHelper sqlCE4Manager = new DatabaseHelper();
        Dictionary<int, SqlCeParameter> sqlParameters = null;
        string sqlString = EncryptedStrings.GetString(844929490);
        string sqlStatement = string.Empty;
        int returnRowsAffected = -1;

        try
        {
            sqlStatement = String.Format(EncryptedStrings.GetString(844926771), EscapeSqlLiteral(theClientProfileConfig.NickName));

            returnRowsAffected = sqlCE4Manager.ExecuteNonQuery(sqlString, sqlParameters, sqlStatement, sqlCEConnectionString);

        }
        catch (SqlCeException sqlCeErrorInfo)
        {
            string errorInfo = string.Format(EncryptedStrings.GetString(844929866), sqlCeErrorInfo.Message, sqlCeErrorInfo.InnerException != null ? sqlCeErrorInfo.InnerException.Message : string.Empty);

            string.Format(EncryptedStrings.GetString(844926732), errorInfo);

            returnRowsAffected = -1;
        }
        catch (Exception generalErrorInfo)
        {
            string errorInfo = string.Format(EncryptedStrings.GetString(844929866), generalErrorInfo.Message, generalErrorInfo.InnerException != null ? generalErrorInfo.InnerException.Message : string.Empty);

            string.Format(EncryptedStrings.GetString(844926732), errorInfo);

            returnRowsAffected = -1;
        }

        return returnRowsAffected;
    }

    public int DeleteAllSubscribers()
    {
        DatabaseHelper sqlCE4Manager = new DatabaseHelper();
        Dictionary<int, SqlCeParameter> sqlParameters = null;
        string sqlString = EncryptedStrings.GetString(844929490);
        int returnRowsAffected = -1;

        try
        {
            returnRowsAffected = sqlCE4Manager.ExecuteNonQuery(sqlString, sqlParameters, EncryptedStrings.GetString(844926795), sqlCEConnectionString);

        }
        catch (SqlCeException sqlCeErrorInfo)
        {
            string errorInfo = string.Format(EncryptedStrings.GetString(844929866), sqlCeErrorInfo.Message, sqlCeErrorInfo.InnerException != null ? sqlCeErrorInfo.InnerException.Message : string.Empty);

            string.Format(EncryptedStrings.GetString(844926895), errorInfo);

            returnRowsAffected = -1;
        }
        catch (Exception generalErrorInfo)
        {
            string errorInfo = string.Format(EncryptedStrings.GetString(844929866), generalErrorInfo.Message, generalErrorInfo.InnerException != null ? generalErrorInfo.InnerException.Message : string.Empty);

            string.Format(EncryptedStrings.GetString(844926941), errorInfo);

            returnRowsAffected = -1;
        }

        return returnRowsAffected;
    }
    #endregion Interface Methods 


    #region Action Methods
    private bool TryFillClientProfileTable()
    {
        DatabaseHelper sqlCE4Manager = new DatabaseHelper();
        Dictionary<int, SqlCeParameter> sqlParameters = null;
        string sqlString = EncryptedStrings.GetString(844929490);
        DataTable tablePersister = new DataTable();
        bool returnValue = false;

        try
        {
            returnValue = sqlCE4Manager.FillDataTable(sqlString, sqlParameters, EncryptedStrings.GetString(844925956), ref tablePersister, sqlCEConnectionString);
            if (tablePersister != null)
            {
                this.profileTableAdpater.SetTable(tablePersister.Copy());

                returnValue = this.profileTableAdpater.GetTable().Rows.Count > 0 && this.profileTableAdpater.GetTable().Rows.Count == tablePersister.Rows.Count ? true : false;
            }
        }
        catch (SqlCeException sqlCeErrorInfo)
        {
            string errorInfo = string.Format(EncryptedStrings.GetString(844929866), sqlCeErrorInfo.Message, sqlCeErrorInfo.InnerException != null ? sqlCeErrorInfo.InnerException.Message : string.Empty);

            string.Format(EncryptedStrings.GetString(844926074), errorInfo);

            returnValue = false;
        }
        catch (Exception generalErrorInfo)
        {
            string errorInfo = string.Format(EncryptedStrings.GetString(844929866), generalErrorInfo.Message, generalErrorInfo.InnerException != null ? generalErrorInfo.InnerException.Message : string.Empty);

            string.Format(EncryptedStrings.GetString(844926074), errorInfo);

            returnValue = false;
        }

        return returnValue;
    }

    /// <summary>
    /// Loads the row client profile from current data instance.
    /// </summary>
    /// <param name="sourceDataMapper">The source data mapper.</param>
    /// <returns></returns>
    private static OctetTuple<int, string, string, string, string, string, string, string> LoadRowClientProfileFromCurrentDataInstance(DataRow sourceDataMapper)
    {
        return new OctetTuple<int, string, string, string, string, string, string, string>(sourceDataMapper.Field<int>(EncryptedStrings.GetString(844926121)), sourceDataMapper.Field<string>(EncryptedStrings.GetString(844926085)), sourceDataMapper.Field<string>(EncryptedStrings.GetString(844926204)), sourceDataMapper.Field<string>(EncryptedStrings.GetString(844926164)), sourceDataMapper.Field<string>(EncryptedStrings.GetString(844926159)), sourceDataMapper.Field<string>(EncryptedStrings.GetString(844926247)), sourceDataMapper.Field<string>(EncryptedStrings.GetString(844926228)), sourceDataMapper.Field<string>(EncryptedStrings.GetString(844926234)));
    }

    private static string EscapeSqlLiteral(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }
    #endregion Action Methods
}
