/*
 * Data access for stored messages in a SQL Server Compact database, with a copy of the message
 * rows cached in memory. The connection string and every SQL text are looked up through
 * EncryptedStrings by numeric key, and each command runs through a new DatabaseHelper. Refresh
 * empties the cache and refills it through FillMessageTable, and GetCache hands out copies of it.
 * Failures in the public methods are written to exception_log.txt in the working directory and
 * reported as false or -1 instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;

/// <summary>
/// DB 접근 Data Access 클래스
/// </summary>
public sealed class LocalDatabase
{
    /// <summary>
    /// Cache of the last fetched message rows; only Refresh and FillMessageTable change it.
    /// </summary>
    DataTableHolder m_signletonDataTable;

    private string m_ConnectionString;

    /// <summary>
    /// 생성자
    /// </summary>
    public LocalDatabase()
    {
        this.m_signletonDataTable = new DataTableHolder();

        // Read once per instance and passed to every command.
        this.m_ConnectionString = EncryptedStrings.GetString(844929529);
    }

    /// <summary>
    /// 정적 생성자
    /// </summary>
    static LocalDatabase()
    {
        
    }

    /// <summary>
    /// DataTableHolder Clear 수행 및 DB Binding 데이타 Fetch를 통한 DataTableHolder 객체 Data Binding 작업
    /// </summary>
    public void Refresh()
    {
        // Clearing first means the cache stays empty when the refill fetches no rows or fails,
        // because FillMessageTable only replaces it when rows come back; its result is ignored
        // here.
        this.m_signletonDataTable.GetTable().Clear();
        this.FillMessageTable();
    }

    /// <summary>
    /// DataTableHolder 객체의 Data Copy 본 반환 처리
    /// </summary>
    /// <returns>Copy본 data</returns>
    public DataTable GetCache()
    {
        // Callers get an independent copy, so their changes never reach the cache.
        return this.m_signletonDataTable.GetTable().Copy();
    }

    /// <summary>
    /// 메시지 전송
    /// </summary>
    /// <param name="nickName">Nick name</param>
    /// <param name="message">Send message</param>
    /// <returns></returns>
    public bool InsertMessage(string nickName, string message)
    {
        bool resultValue = false;
        
        // Over-long values are cut to 90 and 3990 characters. A null nickName or message throws
        // here, before the try, so that exception reaches the caller.
        if (nickName.Length > 90)
        {
            nickName = nickName.Substring(0, 90);
        }
        if (message.Length > 3990)
        {
            message = message.Substring(0, 3990);
        }

        try
        {
            // Local time in 100-nanosecond ticks, written as a decimal string.
            string curTime = System.DateTime.Now.Ticks.ToString(); //현재 시간 

            DatabaseHelper sqlConn = new DatabaseHelper();
            
            string mySql = EncryptedStrings.GetString(844929490);
            string sqlCmd=string.Empty;

            // Builds the value list: tick string, nickname, message and the literal 'N'. Single
            // quotes are doubled so the text stays inside its quoted literal, e.g. O'Neil becomes
            // O''Neil, and the N prefix marks the text as Unicode.
            sqlCmd = string.Format(" ('{0}', N'{1}', N'{2}', 'N') ", curTime, nickName.Replace("'", "''"), message.Replace("'", "''"));

            // Success means at least one row was affected.
            resultValue = (sqlConn.ExecuteNonQuery(mySql, null, sqlCmd, this.m_ConnectionString) > 0) ? true : false;
        }
        catch (SqlCeException sqlCeException)
        {
            var exceptionMessage = string.Format("Exception message => {0} / Exception Inner message => {1}"
                , sqlCeException.Message
                , sqlCeException.InnerException != null ? sqlCeException.InnerException.Message : string.Empty);
            var logMessage = string.Format("[ SendMessageProcess ] ERROR LOG : {0}", exceptionMessage);
            // A failure to write the log is rethrown by SaveExceptionLogToText, so it escapes this
            // catch.
            this.SaveExceptionLogToText(logMessage, "DbDataDALSignleton.cs");
            resultValue = false;
        }
        catch (Exception ex)
        {
            var exceptionMessage = string.Format("Exception message => {0} / Exception Inner message => {1}"
                , ex.Message
                , ex.InnerException != null ? ex.InnerException.Message : string.Empty);
            // The log format for general exceptions comes from the same encrypted string table.
            var logMessage = string.Format(EncryptedStrings.GetString(844930724), exceptionMessage);
            this.SaveExceptionLogToText(logMessage, "DbDataDALSignleton.cs");
            resultValue = false;
        }

        return resultValue;
    }

    /// <summary>
    /// 쿼리 실행 결과 계수 가져오기
    /// </summary>
    public int DeleteAllMessages()
    {
        int resultValue;
        DatabaseHelper sqlConn = new DatabaseHelper();

        Dictionary<int, SqlCeParameter> myParams = null;
        string mySql = EncryptedStrings.GetString(844929490);
        
        // -1 marks failure, so a return of 0 means the command ran but affected no rows.
        resultValue = -1;
        
        try
        {
            resultValue = sqlConn.ExecuteNonQuery(mySql, myParams, EncryptedStrings.GetString(844930809), this.m_ConnectionString);
        }
        catch (SqlCeException sqlCeException)
        {
            var exceptionMessage = string.Format("Exception message => {0} / Exception Inner message => {1}"
                , sqlCeException.Message
                , sqlCeException.InnerException != null ? sqlCeException.InnerException.Message : string.Empty);
            var logMessage = string.Format("[ GetReceiveCountProcess ] SQL CE EXCEPTION LOG : {0}", exceptionMessage);
            this.SaveExceptionLogToText(logMessage, "DbDataDALSignleton.cs");
            resultValue = -1;
        }
        catch (Exception ex)
        {
            var exceptionMessage = string.Format("Exception message => {0} / Exception Inner message => {1}"
                , ex.Message
                , ex.InnerException != null ? ex.InnerException.Message : string.Empty);
            var logMessage = string.Format("[ GetReceiveCountProcess ] EXCEPTION LOG : {0}", exceptionMessage);
            this.SaveExceptionLogToText(logMessage, "DbDataDALSignleton.cs");
            resultValue = -1;
        }

        return resultValue;
    }

    /// <summary>
    /// 전달 값을 넣은 쿼리 실행 결과 계수 가져오기
    /// </summary>
    /// <param name="messageTime"></param>
    /// <returns></returns>
    public int MarkMessageRead(string messageTime)
    {
        int resultValue;
        string sqlCmd;
        DatabaseHelper sqlConn = new DatabaseHelper();

        Dictionary<int, SqlCeParameter> myParams = null;
        string mySql = EncryptedStrings.GetString(844929490);
        sqlCmd = string.Empty;

        resultValue = -1;
        
        try
        {
            // A null messageTime is treated as empty, and quotes are doubled as in InsertMessage.
            sqlCmd = string.Format(EncryptedStrings.GetString(844930903), (messageTime ?? string.Empty).Replace("'", "''"));
            resultValue = sqlConn.ExecuteNonQuery(mySql, myParams, sqlCmd, this.m_ConnectionString);
        }
        catch (SqlCeException sqlCeException)
        {
            var exceptionMessage = string.Format("Exception message => {0} / Exception Inner message => {1}"
                , sqlCeException.Message
                , sqlCeException.InnerException != null ? sqlCeException.InnerException.Message : string.Empty);
            var logMessage = string.Format("[ GetReceiveReadCountProcess ] SQL CE EXCEPTION LOG : {0}", exceptionMessage);
            this.SaveExceptionLogToText(logMessage, "DbDataDALSignleton.cs");
            resultValue = -1;
        }
        catch (Exception ex)
        {
            var exceptionMessage = string.Format("Exception message => {0} / Exception Inner message => {1}"
                , ex.Message
                , ex.InnerException != null ? ex.InnerException.Message : string.Empty);
            var logMessage = string.Format("[ GetReceiveReadCountProcess ] EXCEPTION LOG : {0}", exceptionMessage);
            this.SaveExceptionLogToText(logMessage, "DbDataDALSignleton.cs");
            resultValue = -1;
        }

        return resultValue;
    }

    /// <summary>
    /// DataTableHolder 객체 Data Binding 처리
    /// </summary>
    private bool FillMessageTable()
    {
        DataTable myDataTable = new DataTable();
        bool resultValue;

        DatabaseHelper sqlConn = new DatabaseHelper();

        Dictionary<int, SqlCeParameter> myParams = null;
        string mySql = EncryptedStrings.GetString(844929490);

        resultValue = false;

        try
        {
            // Fills the local table with the rows returned by the select text.
            sqlConn.FillDataTable(mySql, myParams, EncryptedStrings.GetString(844930110), ref myDataTable, this.m_ConnectionString);

            // The holder is only replaced when rows came back; an empty result leaves it as it was
            // and returns false.
            if ((null != myDataTable) && (myDataTable.Rows.Count > 0))
            {
                // A copy goes to the holder, so the local table is not shared with it.
                this.m_signletonDataTable.SetTable(myDataTable.Copy());
                // True only when the holder now has the same positive row count as the fetch, e.g.
                // 5 fetched and 5 held.
                var rowsCountCompareResult = (this.m_signletonDataTable.GetTable().Rows.Count > 0 && this.m_signletonDataTable.GetTable().Rows.Count == myDataTable.Rows.Count)
                    ? 1
                    : 0;
                resultValue = rowsCountCompareResult == 1;
            }
        }
        catch (SqlCeException sqlCeException)
        {
            this.SaveExceptionLogToText(string.Format("[ FillFriendList ] SQL CE EXCEPTION LOG : Exception message => {0}", sqlCeException.Message), "DbDataDALSignleton.cs");
            resultValue = false;
        }
        catch (Exception ex)
        {
            this.SaveExceptionLogToText(string.Format("[ FillFriendList ] EXCEPTION LOG : Exception message => {0}", ex.Message), "DbDataDALSignleton.cs");
            resultValue = false;
        }

        return resultValue;
    }

    /// <summary>
    /// 예외 처리 로그 출력
    /// </summary>
    /// <param name="message"></param>
    /// <param name="callerClassName"></param>
    /// <returns></returns>
    private bool SaveExceptionLogToText(string message, string callerClassName)
    {
        System.Text.StringBuilder logMessageBuilder;
        string curPath;
        DateTime curDateTime = DateTime.Now;

        // Entries go to exception_log.txt in the process's current working directory. Each entry
        // ends without a line break, so the next one starts on the same line.
        curPath = Directory.GetCurrentDirectory();
        logMessageBuilder = new System.Text.StringBuilder();
        logMessageBuilder.AppendFormat("Exception occured the class : {0}", callerClassName);
        logMessageBuilder.AppendFormat("Exception occured time : {0}", curDateTime);
        logMessageBuilder.AppendFormat("\r\n{0}", message);

        string fileFullPath = string.Format("{0}\\{1}", curPath, "exception_log.txt");

        try
        {
            if (Directory.Exists(curPath) == false)
            {
                Directory.CreateDirectory(curPath);
            }

            File.AppendAllText(fileFullPath, logMessageBuilder.ToString());
        }
        catch (Exception ex)
        {
            // Any file error is rethrown as a plain Exception carrying the message and stack
            // trace, so a failed log write surfaces from the catch blocks of the public methods
            // instead of their false or -1 result.
            throw new Exception(string.Format("Messaging Desktop App 예외 처리 로그 출력 예외 메시지 => {0} / 예외 스택 트레이스 => {1}", ex.Message, ex.StackTrace));
        }
        
        return true;
    }
}
