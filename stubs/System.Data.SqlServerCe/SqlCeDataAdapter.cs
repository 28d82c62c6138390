// Stand-in for SQL Server Compact's SqlCeDataAdapter (System.Data.SqlServerCe): Fill loads the
// rows of SelectCommand into a DataTable, each column typed from its declared SQL CE type
// (INT read back as Int32, as SQL CE does, where SQLite itself gives Int64).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe {
    public sealed class SqlCeDataAdapter : IDisposable {
        public SqlCeCommand SelectCommand { get; set; }

        public int Fill(DataTable dataTable) {
            using (SqliteCommand cmd = SelectCommand.CreateEngineCommand()) {
                try {
                    using (SqliteDataReader reader = cmd.ExecuteReader()) {
                        int count = reader.FieldCount;
                        var rows = new List<object[]>();
                        while (reader.Read()) {
                            var values = new object[count];
                            reader.GetValues(values);
                            rows.Add(values);
                        }
                        var types = new Type[count];
                        var names = new string[count];
                        for (int i = 0; i < count; i++) {
                            types[i] = DeclaredType(reader.GetDataTypeName(i));
                            if (types[i] == null) {
                                foreach (object[] row in rows) {
                                    if (!(row[i] is DBNull)) {
                                        types[i] = row[i].GetType();
                                        break;
                                    }
                                }
                            }
                            names[i] = reader.GetName(i);
                            if (!dataTable.Columns.Contains(names[i])) {
                                dataTable.Columns.Add(names[i], types[i] ?? typeof(string));
                            }
                            types[i] = dataTable.Columns[names[i]].DataType;
                        }
                        foreach (object[] values in rows) {
                            DataRow row = dataTable.NewRow();
                            for (int i = 0; i < count; i++) {
                                object value = values[i];
                                if (!(value is DBNull) && value.GetType() != types[i] && value is IConvertible) {
                                    value = Convert.ChangeType(value, types[i], CultureInfo.InvariantCulture);
                                }
                                row[names[i]] = value;
                            }
                            dataTable.Rows.Add(row);
                        }
                        return rows.Count;
                    }
                } catch (SqliteException e) {
                    throw new SqlCeException(e.Message, e);
                }
            }
        }

        // The engine names the declared type of a table column; for an expression it names the
        // storage class of the value ("INTEGER", "REAL", "TEXT", "BLOB"), so "INTEGER" is left to the
        // value's own type (the schema declares INT for Int32 columns).
        private static Type DeclaredType(string declared) {
            switch ((declared ?? string.Empty).Trim().ToUpperInvariant()) {
                case "INT":
                    return typeof(int);
                case "BIGINT":
                    return typeof(long);
                case "NVARCHAR":
                case "NCHAR":
                case "NTEXT":
                case "VARCHAR":
                case "TEXT":
                    return typeof(string);
                case "BIT":
                    return typeof(bool);
                case "DATETIME":
                    return typeof(DateTime);
                case "FLOAT":
                case "REAL":
                    return typeof(double);
                default:
                    return null;
            }
        }

        public void Dispose() {
        }
    }
}
