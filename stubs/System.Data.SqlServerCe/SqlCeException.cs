// Stand-in for SQL Server Compact's SqlCeException (System.Data.SqlServerCe): the error the
// SqlCe* stand-ins raise, the engine's (Microsoft.Data.Sqlite) error as InnerException.
using System;
using System.Data.Common;

namespace System.Data.SqlServerCe {
    public sealed class SqlCeException : DbException {
        public SqlCeException(string message, Exception innerException)
            : base(message, innerException) {
        }
    }
}
