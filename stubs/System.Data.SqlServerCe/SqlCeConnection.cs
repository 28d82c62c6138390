// Stand-in for SQL Server Compact's SqlCeConnection (System.Data.SqlServerCe), which no registry
// serves: reads a SQL CE connection string and opens the named file through Microsoft.Data.Sqlite.
// As in SQL CE, Open fails on a missing file: SqlCeEngine.CreateDatabase makes it.
// The Password (and the other SQL CE-only keys) are ignored: the file is a plain SQLite database.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe {
    public sealed class SqlCeConnection : IDisposable {
        private static readonly object _walLock = new object();
        private static readonly HashSet<string> _walFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private string _connectionString = string.Empty;
        private string _dataSource;
        private int _lockTimeout = 30000;
        private SqliteConnection _inner;

        public string ConnectionString {
            get { return _connectionString; }
            set {
                string dataSource = null;
                int lockTimeout = 30000;
                foreach (string part in (value ?? string.Empty).Split(';')) {
                    if (part.Trim().Length == 0) {
                        continue;
                    }
                    int eq = part.IndexOf('=');
                    if (eq < 0) {
                        throw new ArgumentException("Format of the initialization string does not conform to specification starting at '" + part.Trim() + "'.");
                    }
                    string key = part.Substring(0, eq).Trim().ToLowerInvariant();
                    string val = part.Substring(eq + 1).Trim().Trim('"', '\'');
                    if (key == "data source" || key == "datasource") {
                        dataSource = val;
                    } else if (key == "default lock timeout") {
                        lockTimeout = int.Parse(val);
                    }
                }
                if (string.IsNullOrEmpty(dataSource)) {
                    throw new ArgumentException("The connection string names no Data Source.");
                }
                if (dataSource.StartsWith("|DataDirectory|", StringComparison.OrdinalIgnoreCase)) {
                    string dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppContext.BaseDirectory;
                    dataSource = Path.Combine(dir, dataSource.Substring("|DataDirectory|".Length).TrimStart('\\', '/'));
                }
                _dataSource = dataSource;
                _lockTimeout = lockTimeout;
                _connectionString = value;
            }
        }

        public string DataSource {
            get { return _dataSource; }
        }

        internal SqliteConnection Inner {
            get { return _inner; }
        }

        public void Open() {
            if (_dataSource == null) {
                throw new InvalidOperationException("The ConnectionString property has not been initialized.");
            }
            string path = Path.GetFullPath(_dataSource);
            var builder = new SqliteConnectionStringBuilder {
                DataSource = path,
                Mode = SqliteOpenMode.ReadWrite,
                Pooling = false,
                DefaultTimeout = Math.Max(1, _lockTimeout / 1000)
            };
            var inner = new SqliteConnection(builder.ToString());
            try {
                inner.Open();
                using (SqliteCommand pragma = inner.CreateCommand()) {
                    pragma.CommandText = "PRAGMA busy_timeout = " + _lockTimeout + ";";
                    pragma.ExecuteNonQuery();
                }
                lock (_walLock) {
                    if (!_walFiles.Contains(path)) {
                        using (SqliteCommand pragma = inner.CreateCommand()) {
                            pragma.CommandText = "PRAGMA journal_mode = WAL;";
                            pragma.ExecuteNonQuery();
                        }
                        _walFiles.Add(path);
                    }
                }
            } catch (SqliteException e) {
                inner.Dispose();
                throw new SqlCeException(e.Message, e);
            }
            _inner = inner;
        }

        public void Close() {
            if (_inner != null) {
                _inner.Dispose();
                _inner = null;
            }
        }

        public void Dispose() {
            Close();
        }
    }
}
