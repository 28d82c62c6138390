/*
 * Reads and writes individual settings in a SQL Server Compact database and keeps a DataTable
 * snapshot of the settings for callers. Each public method creates its own DatabaseHelper and
 * passes it SQL text taken from EncryptedStrings along with the connection name resolved in the
 * constructor. It then turns the returned object into a string, Int32, Boolean or TimeSpan. When
 * the query returns null, many readers call SaveSetting to store a default and then return that
 * default, so a first read can also write a row. Exceptions inside each try block are caught and
 * turned into a fixed fallback value instead of being rethrown. Refresh runs LoadTable, the only
 * code here that replaces the cached table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Two pieces of state are shared by every member: the cached settings table and the connection
/// name. Everything else is created per call, so the methods don't depend on one another's call
/// order. The one exception is GetCachedTable, which reflects whatever the last LoadTable stored.
/// </summary>
public sealed class SettingsStore
{
   /// <summary>
   /// Owns the cached settings table. LoadTable stores a copy into it and GetCachedTable hands out
   /// a further copy, so callers always get their own table rather than the instance returned by
   /// GetTable.
   /// </summary>
   private SettingsTableHolder tableHolder;
   /// <summary>
   /// Resolved once in the constructor and passed as the last argument of every DatabaseHelper
   /// call, so all queries from one instance use the same connection name.
   /// </summary>
   private string connectionName;

   /// <summary>
   /// Creates the holder and resolves the connection name, but reads nothing from the database. The
   /// cache keeps whatever state SettingsTableHolder starts with until Refresh is called.
   /// </summary>
   public SettingsStore()
   {
      this.tableHolder = new SettingsTableHolder();
      this.connectionName = EncryptedStrings.GetString(844929529);
   }

   /// <summary>
   /// Reloads the cache through LoadTable. The Boolean that LoadTable returns is not passed on, so
   /// a caller can't tell from this call whether the load found any rows.
   /// </summary>
   public void Refresh()
   {
      this.LoadTable();
   }

   /// <summary>
   /// Copy gives the caller a table it can edit, sort or filter without touching the snapshot held
   /// for later callers. The data is only as current as the last LoadTable that reached SetTable.
   /// </summary>
   public DataTable GetCachedTable()
   {
      return this.tableHolder.GetTable().Copy();
   }

   /// <summary>
   /// Prepares text for use inside a single-quoted SQL literal by doubling each apostrophe, so it's
   /// becomes it''s. Null stays null, and string.Format then inserts an empty string in its place.
   /// </summary>
   private static string EscapeSql(string text)
   {
      return text == null ? null : text.Replace("'", "''");
   }

   /// <summary>
   /// Upserts one key/value pair. A first query counts rows for the key, then either an update or
   /// an insert runs, and the result is true only when that statement reports more than zero
   /// affected rows. Errors inside the try block give false. Key.Length and value.Length are read
   /// before the try, so a null key or value raises NullReferenceException to the caller.
   /// </summary>
   public Boolean SaveSetting(String key, String value)
   {
       string sSql;
       Boolean result = false;
       // Keys longer than 90 characters are cut to their first 90. A 120-character key is
       // therefore stored under its 90-character prefix, and two long keys sharing that prefix
       // address the same row.
       if (key.Length > 90)
       {
           key = key.Substring(0, 90);
       }

       // Values are cut to 1000 characters before escaping. Doubling apostrophes afterwards can
       // make the SQL literal longer than 1000 characters.
       if (value.Length > 1000)
       {
           value = value.Substring(0, 1000);
       }

       try
       {
           DatabaseHelper oclsDBUtils = new DatabaseHelper();
           // No SqlCeParameter objects are used; values reach the SQL only through string.Format
           // after EscapeSql.
           Dictionary<Int32, SqlCeParameter> parameters = null;
           // This string goes to every helper call next to the SQL text, and the same id is used
           // by every method in the class.
           String funcName = EncryptedStrings.GetString(844929490);
           sSql = string.Empty;

           sSql = string.Format(EncryptedStrings.GetString(844926321), EscapeSql(key));
           // Starting at -1 means a null scalar result takes the insert branch, exactly as a count
           // of zero would.
           Int32 cnt = -1;

           object obj = oclsDBUtils.ExecuteScalar(funcName, parameters, sSql, this.connectionName);
           if (obj != null)
           {
               // Convert.ToInt32 accepts a boxed number or numeric text. A value it can't convert
               // throws, and the catch blocks below turn that into false.
               cnt = Convert.ToInt32(obj);
           }

           // Any positive count, including more than one, takes the update path. The update
           // template receives the value first and the key second, while the insert template below
           // receives the key first, so each template expects its own argument order.
           if (cnt > 0)
           {
               sSql = string.Format(EncryptedStrings.GetString(844926283), EscapeSql(value), EscapeSql(key));
               // True only for a positive affected-row count, so an update that touches nothing
               // reports false.
               result = ((oclsDBUtils.ExecuteNonQuery(funcName, parameters, sSql, this.connectionName) > 0) ? true : false);
           }
           else
           {
               sSql = string.Format(EncryptedStrings.GetString(844926345), EscapeSql(key), EscapeSql(value));
               result = ((oclsDBUtils.ExecuteNonQuery(funcName, parameters, sSql, this.connectionName) > 0) ? true : false);
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           // Both catch blocks build a message from the exception and its inner exception, where
           // the null-conditional gives null when there is no inner exception. The caller sees
           // only the Boolean result.
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844926409), s1);
           result = false;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844923516), s1);
           result = false;
       }

       return result;
   }

   /// <summary>
   /// Runs a delete for the escaped key and returns the count ExecuteNonQuery reports, or -1 when
   /// an exception is caught. So -1 marks failure, while any other number comes straight from the
   /// helper.
   /// </summary>
   public Int32 RemoveSetting(String key)
   {
       Int32 result;

       string sSql;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       sSql = string.Empty;
       result = -1;

       try
       {
           // The key is escaped but not truncated here. A key that SaveSetting stored under its
           // 90-character prefix is only matched if the caller passes that prefix.
           sSql = string.Format(EncryptedStrings.GetString(844923556), EscapeSql(key));
           result = oclsDBUtils.ExecuteNonQuery(funcName, parameters, sSql, this.connectionName);
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844923639), s1);
           result = -1;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844923699), s1);
           result = -1;
       }

       return result;
   }

   /// <summary>
   /// Looks up one setting by key and returns it as text. A null scalar result and any caught
   /// exception both give String.Empty, so a stored empty string can't be told apart from a missing
   /// key or a failure.
   /// </summary>
   public String GetSettingText(String key)
   {
       String result = String.Empty;

       string sSql;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       sSql = string.Empty;

       try
       {
           // Like RemoveSetting, the key goes in escaped but not cut to 90 characters.
           sSql = string.Format(EncryptedStrings.GetString(844923760), EscapeSql(key));
           object obj = oclsDBUtils.ExecuteScalar(funcName, parameters, sSql, this.connectionName);
           if (obj != null)
           {
               result = Convert.ToString(obj);
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844923721), s1);
           result = String.Empty;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844923789), s1);
           result = String.Empty;
       }

       return result;
   }

   /// <summary>
   /// Runs a fixed query with no key argument and returns its value as an Int32. The fallback is 1
   /// for a null, non-matching, unparsable or failing read. Unlike the flag readers, it never
   /// writes a default.
   /// </summary>
   public Int32 ReadIntOrOne()
   {
       Int32 result = 1;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844923866), this.connectionName);
           // The text must first match the pattern shared by every integer reader here, then pass
           // Int32.TryParse. A digit string too large for Int32, such as 3000000000, fails
           // TryParse and leaves the fallback in place.
           if ((obj != null) && Regex.IsMatch(Convert.ToString(obj), EncryptedStrings.GetString(844930259)))
           {
               Int32 val = 0;
               if (Int32.TryParse(Convert.ToString(obj), out val))
               {
                   result = val;
               }
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844922904), s1);
           result = 1;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844922971), s1);
           result = 1;
       }

       return result;
   }

   /// <summary>
   /// Same checks as ReadIntOrOne but with its own query and -1 as the fallback. A stored -1 and a
   /// failed read therefore look the same to the caller.
   /// </summary>
   public Int32 ReadIntOrMinusOne()
   {
       Int32 result = -1;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844923039), this.connectionName);
           if ((obj != null) && Regex.IsMatch(Convert.ToString(obj), EncryptedStrings.GetString(844930259)))
           {
               Int32 val = 0;
               if (Int32.TryParse(Convert.ToString(obj), out val))
               {
                   result = val;
               }
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844923097), s1);
           result = -1;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844923137), s1);
           result = -1;
       }

       return result;
   }

   /// <summary>
   /// Reads a Boolean setting and stores a default when it is missing. A non-null value is
   /// lowercased and compared with one fixed string: equal means false, and anything else, even an
   /// empty string, means true. A null result makes the method save that same comparison string
   /// through SaveSetting and return false.
   /// </summary>
   public Boolean ReadFlag()
   {
       Boolean result = false;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844923202), this.connectionName);
           if (obj != null)
           {
               // ToLower makes the comparison ignore case, so a stored value differing only in
               // capitals still maps to false.
               result = (Convert.ToString(obj).ToLower() == EncryptedStrings.GetString(844923266) ? false : true);
           }
           else
           {
               // SaveSetting's own Boolean is ignored, so the method returns false whether or not
               // the default row was written.
               SaveSetting(EncryptedStrings.GetString(844923274), EncryptedStrings.GetString(844923266));
               result = false;
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844923367), s1);
           result = false;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844924448), s1);
           result = false;
       }

       return result;
   }

   /// <summary>
   /// Same comparison as ReadFlag, but a null result stores the string shared by the other
   /// default-on readers and returns true. Exceptions still give false, so an error reads as off
   /// even though the seeded default is on.
   /// </summary>
   public Boolean ReadFlagDefaultOn()
   {
       Boolean result = false;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844924518), this.connectionName);
           if (obj != null)
           {
               result = (Convert.ToString(obj).ToLower() == EncryptedStrings.GetString(844923266) ? false : true);
           }
           else
           {
               SaveSetting(EncryptedStrings.GetString(844924565), EncryptedStrings.GetString(844924661));
               result = true;
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844924669), s1);
           result = false;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844924717), s1);
           result = false;
       }

       return result;
   }

   /// <summary>
   /// Same read-or-seed logic as ReadFlag with its own query and key. A missing value stores the
   /// comparison string and returns false, and errors also give false.
   /// </summary>
   public Boolean ReadFlagDefaultOff()
   {
       Boolean result = false;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844924758), this.connectionName);
           if (obj != null)
           {
               result = (Convert.ToString(obj).ToLower() == EncryptedStrings.GetString(844923266) ? false : true);
           }
           else
           {
               SaveSetting(EncryptedStrings.GetString(844924828), EncryptedStrings.GetString(844923266));
               result = false;
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844924919), s1);
           result = false;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844923966), s1);
           result = false;
       }

       return result;
   }

   /// <summary>
   /// Returns one text setting from a fixed query, or String.Empty on a null result or error.
   /// Nothing is seeded when the value is missing.
   /// </summary>
   public String ReadText()
   {
       String result = String.Empty;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844924026), this.connectionName);
           if (obj != null)
           {
               result = Convert.ToString(obj);
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844924070), s1);
           result = String.Empty;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844924143), s1);
           result = String.Empty;
       }

       return result;
   }

   /// <summary>
   /// Integer reader with the same pattern-then-TryParse checks and -1 fallback as
   /// ReadIntOrMinusOne, differing only in its query and message ids.
   /// </summary>
   public Int32 ReadIntegerOrMinusOne()
   {
       Int32 result = -1;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844924201), this.connectionName);
           if ((obj != null) && Regex.IsMatch(Convert.ToString(obj), EncryptedStrings.GetString(844930259)))
           {
               Int32 val = 0;
               if (Int32.TryParse(Convert.ToString(obj), out val))
               {
                   result = val;
               }
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844924247), s1);
           result = -1;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844924318), s1);
           result = -1;
       }

       return result;
   }

   /// <summary>
   /// Plain text reader with the same null and error handling as ReadText: the stored text is
   /// returned as is, and String.Empty covers both a missing value and a failure.
   /// </summary>
   public String ReadLabel()
   {
       String result = String.Empty;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844924378), this.connectionName);
           if (obj != null)
           {
               result = Convert.ToString(obj);
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844937753), s1);
           result = String.Empty;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844937817), s1);
           result = String.Empty;
       }

       return result;
   }

   /// <summary>
   /// Another plain text reader: Convert.ToString gives the stored text unchanged, and nothing is
   /// written when the query returns null.
   /// </summary>
   public String ReadTitle()
   {
       String result = String.Empty;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844937874), this.connectionName);
           if (obj != null)
           {
               result = Convert.ToString(obj);
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844937921), s1);
           result = String.Empty;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844938097), s1);
           result = String.Empty;
       }

       return result;
   }

   /// <summary>
   /// Plain text reader with its own query. Callers that need to tell an empty setting from a
   /// failed read can't do so through this method.
   /// </summary>
   public String ReadFooter()
   {
       String result = String.Empty;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844938170), this.connectionName);
           if (obj != null)
           {
               result = Convert.ToString(obj);
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844938238), s1);
           result = String.Empty;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844937279), s1);
           result = String.Empty;
       }

       return result;
   }

   /// <summary>
   /// Plain text reader with its own query. Its general catch formats with the same template id
   /// that ReadPrefix uses in its general catch.
   /// </summary>
   public String ReadHeader()
   {
       String result = String.Empty;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844937329), this.connectionName);
           if (obj != null)
           {
               result = Convert.ToString(obj);
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844937395), s1);
           result = String.Empty;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844937470), s1);
           result = String.Empty;
       }

       return result;
   }

   /// <summary>
   /// Plain text reader. Its SQL error path has its own template, while its general error path
   /// shares ReadHeader's template.
   /// </summary>
   public String ReadPrefix()
   {
       String result = String.Empty;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844937534), this.connectionName);
           if (obj != null)
           {
               result = Convert.ToString(obj);
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844937586), s1);
           result = String.Empty;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844937470), s1);
           result = String.Empty;
       }

       return result;
   }

   /// <summary>
   /// Boolean reader seeded with the comparison string, so a missing value is stored and read as
   /// false. Any other stored text reads as true.
   /// </summary>
   public Boolean ReadVisibleFlag()
   {
       Boolean result = false;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844937638), this.connectionName);
           if (obj != null)
           {
               result = (Convert.ToString(obj).ToLower() == EncryptedStrings.GetString(844923266) ? false : true);
           }
           else
           {
               SaveSetting(EncryptedStrings.GetString(844937711), EncryptedStrings.GetString(844923266));
               result = false;
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844937665), s1);
           result = false;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844938763), s1);
           result = false;
       }

       return result;
   }

   /// <summary>
   /// Default-on variant of ReadVisibleFlag: a missing value is stored as the shared default-on
   /// string and the method returns true, but exceptions give false.
   /// </summary>
   public Boolean ReadVisibleFlagDefaultOn()
   {
       Boolean result = false;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844938934), this.connectionName);
           if (obj != null)
           {
               result = (Convert.ToString(obj).ToLower() == EncryptedStrings.GetString(844923266) ? false : true);
           }
           else
           {
               SaveSetting(EncryptedStrings.GetString(844938995), EncryptedStrings.GetString(844924661));
               result = true;
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844938985), s1);
           result = false;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844939031), s1);
           result = false;
       }

       return result;
   }

   /// <summary>
   /// Read-or-seed flag that defaults to false. Like the other flag readers, only the one
   /// comparison string maps to false.
   /// </summary>
   public Boolean ReadEnabledFlag()
   {
       Boolean result = false;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844939094), this.connectionName);
           if (obj != null)
           {
               result = (Convert.ToString(obj).ToLower() == EncryptedStrings.GetString(844923266) ? false : true);
           }
           else
           {
               SaveSetting(EncryptedStrings.GetString(844939138), EncryptedStrings.GetString(844923266));
               result = false;
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844939243), s1);
           result = false;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844938240), s1);
           result = false;
       }

       return result;
   }

   /// <summary>
   /// Unlike the other readers that store the default-on string, this one seeds a missing value
   /// with the same string the comparison treats as false, and then returns false.
   /// </summary>
   public Boolean ReadEnabledFlagDefaultOn()
   {
       Boolean result = false;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844938418), this.connectionName);
           if (obj != null)
           {
               result = (Convert.ToString(obj).ToLower() == EncryptedStrings.GetString(844923266) ? false : true);
           }
           else
           {
               SaveSetting(EncryptedStrings.GetString(844938495), EncryptedStrings.GetString(844923266));
               result = false;
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844938453), s1);
           result = false;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844938515), s1);
           result = false;
       }

       return result;
   }

   /// <summary>
   /// Read-or-seed flag defaulting to false. The first read on an empty store writes a row through
   /// SaveSetting before returning.
   /// </summary>
   public Boolean ReadSortFlag()
   {
       Boolean result = false;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844938578), this.connectionName);
           if (obj != null)
           {
               result = (Convert.ToString(obj).ToLower() == EncryptedStrings.GetString(844923266) ? false : true);
           }
           else
           {
               SaveSetting(EncryptedStrings.GetString(844938633), EncryptedStrings.GetString(844923266));
               result = false;
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844938705), s1);
           result = false;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844935689), s1);
           result = false;
       }

       return result;
   }

   /// <summary>
   /// Read-or-seed flag defaulting to false, with its own query and key ids.
   /// </summary>
   public Boolean ReadGroupFlag()
   {
       Boolean result = false;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844935866), this.connectionName);
           if (obj != null)
           {
               result = (Convert.ToString(obj).ToLower() == EncryptedStrings.GetString(844923266) ? false : true);
           }
           else
           {
               SaveSetting(EncryptedStrings.GetString(844935906), EncryptedStrings.GetString(844923266));
               result = false;
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844935879), s1);
           result = false;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844935944), s1);
           result = false;
       }

       return result;
   }

   /// <summary>
   /// Default-on flag: a null result stores the shared default-on string and returns true, while an
   /// error returns false.
   /// </summary>
   public Boolean ReadGroupFlagDefaultOn()
   {
       Boolean result = false;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844936118), this.connectionName);
           if (obj != null)
           {
               result = (Convert.ToString(obj).ToLower() == EncryptedStrings.GetString(844923266) ? false : true);
           }
           else
           {
               SaveSetting(EncryptedStrings.GetString(844936189), EncryptedStrings.GetString(844924661));
               result = true;
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844936149), s1);
           result = false;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844935197), s1);
           result = false;
       }

       return result;
   }

   /// <summary>
   /// Read-or-seed flag defaulting to false. Any stored text other than the comparison string reads
   /// as true.
   /// </summary>
   public Boolean ReadMarkerFlag()
   {
       Boolean result = false;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844935262), this.connectionName);
           if (obj != null)
           {
               result = (Convert.ToString(obj).ToLower() == EncryptedStrings.GetString(844923266) ? false : true);
           }
           else
           {
               SaveSetting(EncryptedStrings.GetString(844935326), EncryptedStrings.GetString(844923266));
               result = false;
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844935307), s1);
           result = false;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844935476), s1);
           result = false;
       }

       return result;
   }

   /// <summary>
   /// Read-or-seed flag defaulting to false, with the same structure as ReadFlag.
   /// </summary>
   public Boolean ReadStyleFlag()
   {
       Boolean result = false;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844935434), this.connectionName);
           if (obj != null)
           {
               result = (Convert.ToString(obj).ToLower() == EncryptedStrings.GetString(844923266) ? false : true);
           }
           else
           {
               SaveSetting(EncryptedStrings.GetString(844935498), EncryptedStrings.GetString(844923266));
               result = false;
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844935591), s1);
           result = false;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844935648), s1);
           result = false;
       }

       return result;
   }

   /// <summary>
   /// Default-on flag: a missing value is seeded with the shared default-on string and the method
   /// returns true. Exceptions give false.
   /// </summary>
   public Boolean ReadLockFlagDefaultOn()
   {
       Boolean result = false;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844936742), this.connectionName);
           if (obj != null)
           {
               result = (Convert.ToString(obj).ToLower() == EncryptedStrings.GetString(844923266) ? false : true);
           }
           else
           {
               SaveSetting(EncryptedStrings.GetString(844936802), EncryptedStrings.GetString(844924661));
               result = true;
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844936795), s1);
           result = false;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844936844), s1);
           result = false;
       }

       return result;
   }

   /// <summary>
   /// Read-or-seed flag defaulting to false, except that it casts the scalar with (String) instead
   /// of calling Convert.ToString.
   /// </summary>
   public Boolean ReadLockFlag()
   {
       Boolean result = false;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844936906), this.connectionName);
           if (obj != null)
           {
               // The direct cast means a non-string scalar, such as a boxed number, throws
               // InvalidCastException, which the general catch turns into false. The other flag
               // readers would compare the number's text instead.
               String text = (String)obj;
               result = (text.ToLower() == EncryptedStrings.GetString(844923266) ? false : true);
           }
           else
           {
               SaveSetting(EncryptedStrings.GetString(844936971), EncryptedStrings.GetString(844923266));
               result = false;
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844937061), s1);
           result = false;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844937127), s1);
           result = false;
       }

       return result;
   }

   /// <summary>
   /// Plain text reader with its own query: it returns the stored text unchanged, or String.Empty
   /// on a null result or error.
   /// </summary>
   public String ReadColor()
   {
       String result = String.Empty;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844937210), this.connectionName);
           if (obj != null)
           {
               result = Convert.ToString(obj);
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844936242), s1);
           result = String.Empty;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844936318), s1);
           result = String.Empty;
       }

       return result;
   }

   /// <summary>
   /// Plain text reader. No default is written, so a missing value keeps returning String.Empty
   /// until something else stores it.
   /// </summary>
   public String ReadFontName()
   {
       String result = String.Empty;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844936383), this.connectionName);
           if (obj != null)
           {
               result = Convert.ToString(obj);
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844936438), s1);
           result = String.Empty;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844936497), s1);
           result = String.Empty;
       }

       return result;
   }

   /// <summary>
   /// Plain text reader with String.Empty as the result for a missing value and for any caught
   /// exception.
   /// </summary>
   public String ReadUnitName()
   {
       String result = String.Empty;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844936565), this.connectionName);
           if (obj != null)
           {
               result = Convert.ToString(obj);
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844936527), s1);
           result = String.Empty;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844936591), s1);
           result = String.Empty;
       }

       return result;
   }

   /// <summary>
   /// Text reader that lowercases what it finds. When the value is missing, it stores a default
   /// through SaveSetting and returns that default exactly as EncryptedStrings gives it, without
   /// ToLower. Errors give String.Empty.
   /// </summary>
   public String ReadCaseText()
   {
       String result = String.Empty;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844936640), this.connectionName);
           if (obj != null)
           {
               result = Convert.ToString(obj).ToLower();
           }
           else
           {
               SaveSetting(EncryptedStrings.GetString(844933632), EncryptedStrings.GetString(844933757));
               result = EncryptedStrings.GetString(844933757);
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844933735), s1);
           result = String.Empty;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844933792), s1);
           result = String.Empty;
       }

       return result;
   }

   /// <summary>
   /// Returns the stored text lowercased, or String.Empty on a null result or error. No default is
   /// seeded.
   /// </summary>
   public String ReadLowerText()
   {
       String result = String.Empty;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844933862), this.connectionName);
           if (obj != null)
           {
               result = Convert.ToString(obj).ToLower();
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844933933), s1);
           result = String.Empty;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844933982), s1);
           result = String.Empty;
       }

       return result;
   }

   /// <summary>
   /// Same as ReadLowerText with its own query: the text is lowercased, and nothing is written when
   /// the value is missing.
   /// </summary>
   public String ReadKeyText()
   {
       String result = String.Empty;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844934028), this.connectionName);
           if (obj != null)
           {
               result = Convert.ToString(obj).ToLower();
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844934091), s1);
           result = String.Empty;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844933246), s1);
           result = String.Empty;
       }

       return result;
   }

   /// <summary>
   /// Plain text reader that returns the stored text without changing its case.
   /// </summary>
   public String ReadTag()
   {
       String result = String.Empty;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844933286), this.connectionName);
           if (obj != null)
           {
               result = Convert.ToString(obj);
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844933353), s1);
           result = String.Empty;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844933396), s1);
           result = String.Empty;
       }

       return result;
   }

   /// <summary>
   /// Integer reader with a -1 fallback. A value that fails the shared pattern or Int32.TryParse
   /// leaves -1, just as a null result or an exception does.
   /// </summary>
   public Int32 ReadLimitOrMinusOne()
   {
       Int32 result = -1;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844933460), this.connectionName);
           if (obj != null && Regex.IsMatch(Convert.ToString(obj), EncryptedStrings.GetString(844930259)))
           {
             Int32 val = 0;
             if (Int32.TryParse(Convert.ToString(obj), out val))
             {
                 result = val;
             }
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844933524), s1);
           result = -1;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844933598), s1);
           result = -1;
       }

       return result;
   }

   /// <summary>
   /// Integer reader with the same checks and -1 fallback as ReadLimitOrMinusOne, using its own
   /// query.
   /// </summary>
   public Int32 ReadSizeOrMinusOne()
   {
       Int32 result = -1;

       object obj;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844934661), this.connectionName);
           if (obj != null && Regex.IsMatch(Convert.ToString(obj), EncryptedStrings.GetString(844930259)))
           {
             Int32 val = 0;
             if (Int32.TryParse(Convert.ToString(obj), out val))
             {
                 result = val;
             }
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844934725), s1);
           result = -1;
       }
       catch (Exception ex)
       {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844934799), s1);
           result = -1;
       }

       return result;
   }

   /// <summary>
   /// Parses a stored duration written as three delimiter-separated integers: hours, minutes,
   /// seconds. A missing value stores a default and returns 0 hours, 12 minutes, 0 seconds. Any
   /// exception, including too few fields or non-numeric parts, returns TimeSpan.MinValue.
   /// </summary>
   public System.TimeSpan ReadTimeSpanOrTwelve()
   {
       System.TimeSpan result;

       object obj;
       String[] parts;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       result = TimeSpan.MinValue;

       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844934858), this.connectionName);
           if (obj != null)
           {
               // Convert.ToChar on a string needs exactly one character, otherwise it throws and
               // the general catch returns TimeSpan.MinValue.
               Char[] delimiter = new Char[] {Convert.ToChar(EncryptedStrings.GetString(844935031))};
               parts = Convert.ToString(obj).Split(delimiter);
               // Fields map to hours, minutes and seconds in order, and any fields after the third
               // are ignored. Fields 1, 30 and 0 give 01:30:00, and the constructor normalises
               // overflow, so 0, 90 and 0 also give 01:30:00. Fewer than three fields raise
               // IndexOutOfRangeException.
               result = new System.TimeSpan(Convert.ToInt32(parts[0]), Convert.ToInt32(parts[1]), Convert.ToInt32(parts[2]));
           }
           else
           {
               SaveSetting(EncryptedStrings.GetString(844935039), EncryptedStrings.GetString(844934997));
               // Returns directly instead of assigning result, unlike the 10- and 9-minute
               // readers. The effect is the same: a 12-minute TimeSpan after SaveSetting runs.
               return new System.TimeSpan(0, 12, 0);
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           String s = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           string nmessage = string.Format(EncryptedStrings.GetString(844935000), s);
           result = TimeSpan.MinValue;
       }
       catch (Exception ex)
       {
           String s = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           string nmessage = string.Format(EncryptedStrings.GetString(844935000), s);
           result = TimeSpan.MinValue;
       }
       return result;
   }

   /// <summary>
   /// Same three-field parse as ReadTimeSpanOrTwelve with its own query. A missing value stores a
   /// default and returns 10 minutes, and errors return TimeSpan.MinValue.
   /// </summary>
   public System.TimeSpan ReadTimeSpanOrTen()
   {
       System.TimeSpan result;

       object obj;
       String[] parts;
       DatabaseHelper oclsDBUtils = new DatabaseHelper();
       Dictionary<Int32, SqlCeParameter> parameters = null;
       String funcName = EncryptedStrings.GetString(844929490);
       result = TimeSpan.MinValue;

       try
       {
           obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844935067), this.connectionName);
           if (obj != null)
           {
               Char[] delimiter = new Char[] {Convert.ToChar(EncryptedStrings.GetString(844935031))};
               parts = Convert.ToString(obj).Split(delimiter);
               result = new System.TimeSpan(Convert.ToInt32(parts[0]), Convert.ToInt32(parts[1]), Convert.ToInt32(parts[2]));
           }
           else
           {
              SaveSetting(EncryptedStrings.GetString(844935107), EncryptedStrings.GetString(844934180));
              result = new System.TimeSpan(0, 10, 0);
           }
       }
       catch (SqlCeException sqlCeEx)
       {
           string s = string.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844934187), s);
           result = TimeSpan.MinValue;
       }
       catch (Exception ex)
       {
           String s = string.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844934236), s);
           result = TimeSpan.MinValue;
       }

       return result;
   }

   /// <summary>
   /// Forwards to ReadTimeSpanOrNine, so both names read and seed the same setting.
   /// </summary>
   public System.TimeSpan ReadTimeSpan()
   {
       return this.ReadTimeSpanOrNine();
   }

    /// <summary>
    /// Same three-field parse with its own query. A missing value stores a default and returns 0
    /// hours, 9 minutes, 0 seconds, and errors return TimeSpan.MinValue.
    /// </summary>
    public System.TimeSpan ReadTimeSpanOrNine()
    {
        System.TimeSpan result;

        object obj;
        String[] parts;
        DatabaseHelper oclsDBUtils = new DatabaseHelper();
        Dictionary<Int32, SqlCeParameter> parameters = null;
        String funcName = EncryptedStrings.GetString(844929490);
        result = TimeSpan.MinValue;

        try
        {
            obj = oclsDBUtils.ExecuteScalar(funcName, parameters, EncryptedStrings.GetString(844934298), this.connectionName);
            if (obj != null)
            {
                Char[] delimiter = new Char[] { Convert.ToChar(EncryptedStrings.GetString(844935031))};
                parts = Convert.ToString(obj).Split(delimiter);
                result = new System.TimeSpan(Convert.ToInt32(parts[0]), Convert.ToInt32(parts[1]), Convert.ToInt32(parts[2]));
            }
            else
            {
                SaveSetting(EncryptedStrings.GetString(844934339), EncryptedStrings.GetString(844934437));
                result = new System.TimeSpan(0, 9, 0);
            }
        }
        catch (SqlCeException sqlCeEx)
        {
            string s = string.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
            String nmessage = string.Format(EncryptedStrings.GetString(844934441), s);
            result = TimeSpan.MinValue;
        }
        catch (Exception ex)
        {
            string s = string.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
            String nmessage = string.Format(EncryptedStrings.GetString(844934491), s);
            result = TimeSpan.MinValue;
        }

        return result;
    }

    /// <summary>
    /// Fills a DataTable from a fixed query and stores a copy in the holder. It returns true only
    /// when the stored copy has at least one row and as many rows as the filled table. An exception
    /// thrown while filling leaves the earlier cached table in place.
    /// </summary>
    private Boolean LoadTable()
    {
        // FillDataTable takes this table by ref, so the helper may fill this instance or assign
        // another. The null check below covers a null coming back.
        System.Data.DataTable dataTable = new System.Data.DataTable();

        Boolean result;
        DatabaseHelper oclsDBUtils = new DatabaseHelper();
        Dictionary<Int32, SqlCeParameter> parameters = null;
        String funcName = EncryptedStrings.GetString(844929490);
        result = false;

        try
        {
            oclsDBUtils.FillDataTable(funcName, parameters, EncryptedStrings.GetString(844934542), ref dataTable, this.connectionName);
            if (dataTable != null)
            {
                // Storing a copy keeps later changes to the local table out of the cache.
                this.tableHolder.SetTable(dataTable.Copy());
                // Comparing the holder's row count with the source count checks that the stored
                // copy matches. An empty result still replaces the cache but returns false, so
                // false can mean either "no rows" or "failed".
                result = (this.tableHolder.GetTable().Rows.Count > 0 && this.tableHolder.GetTable().Rows.Count == dataTable.Rows.Count ? true : false);
            }
        }
        catch (SqlCeException sqlCeEx)
        {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), sqlCeEx.Message, sqlCeEx.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844934638), s1);
           result = false;
        }
        catch (Exception ex)
        {
           String s1 = String.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException?.Message);
           String nmessage = string.Format(EncryptedStrings.GetString(844934638), s1);
           result = false;
        }
       return result;
   }
}
