// Stand-in for SQL Server Compact's SqlCeDataReader (System.Data.SqlServerCe): holds the
// Microsoft.Data.Sqlite reader of SqlCeCommand.ExecuteReader until disposed.
using System;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe {
    public sealed class SqlCeDataReader : IDisposable {
        private readonly SqliteDataReader _reader;
        private readonly SqliteCommand _command;
        private SqlCeConnection _closeOnDispose;

        internal SqlCeDataReader(SqliteDataReader reader, SqliteCommand command) {
            _reader = reader;
            _command = command;
        }

        internal void CloseOnDispose(SqlCeConnection connection) {
            _closeOnDispose = connection;
        }

        public void Dispose() {
            _reader.Dispose();
            _command.Dispose();
            if (_closeOnDispose != null) {
                _closeOnDispose.Close();
            }
        }
    }
}
