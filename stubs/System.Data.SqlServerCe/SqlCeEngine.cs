// Stand-in for SQL Server Compact's SqlCeEngine (System.Data.SqlServerCe): CreateDatabase makes the
// empty database file that the connection string names, and fails if it exists, as SQL CE does.
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe {
    public sealed class SqlCeEngine {
        private readonly SqlCeConnection _target = new SqlCeConnection();

        public SqlCeEngine(string connectionString) {
            _target.ConnectionString = connectionString;
        }

        public void CreateDatabase() {
            string path = Path.GetFullPath(_target.DataSource);
            if (File.Exists(path)) {
                throw new SqlCeException("The database file already exists: " + path, null);
            }
            var builder = new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadWriteCreate, Pooling = false };
            using (var inner = new SqliteConnection(builder.ToString())) {
                try {
                    inner.Open();
                } catch (SqliteException e) {
                    throw new SqlCeException(e.Message, e);
                }
            }
        }
    }
}
