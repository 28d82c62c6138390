// Stand-in for SQL Server Compact's SqlCeCommand (System.Data.SqlServerCe): runs the program's
// SQL CE text on Microsoft.Data.Sqlite after SqlCeDialect has translated what SQLite lacks.
// Stored procedures do not exist in SQL CE either: they fail as there.
using System;
using System.Data;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe {
    public sealed class SqlCeCommand : IDisposable {
        private readonly SqlCeParameterCollection _parameters = new SqlCeParameterCollection();

        public SqlCeCommand() {
            CommandType = CommandType.Text;
        }

        public SqlCeConnection Connection { get; set; }

        public CommandType CommandType { get; set; }

        public string CommandText { get; set; }

        public SqlCeParameterCollection Parameters {
            get { return _parameters; }
        }

        public int ExecuteNonQuery() {
            using (SqliteCommand cmd = CreateEngineCommand()) {
                try {
                    return cmd.ExecuteNonQuery();
                } catch (SqliteException e) {
                    throw new SqlCeException(e.Message, e);
                }
            }
        }

        public object ExecuteScalar() {
            using (SqliteCommand cmd = CreateEngineCommand()) {
                try {
                    return cmd.ExecuteScalar();
                } catch (SqliteException e) {
                    throw new SqlCeException(e.Message, e);
                }
            }
        }

        public SqlCeDataReader ExecuteReader(CommandBehavior behavior) {
            SqliteCommand cmd = CreateEngineCommand();
            try {
                SqlCeDataReader reader = new SqlCeDataReader(cmd.ExecuteReader(CommandBehavior.Default), cmd);
                if ((behavior & CommandBehavior.CloseConnection) != 0) {
                    reader.CloseOnDispose(Connection);
                }
                return reader;
            } catch (SqliteException e) {
                cmd.Dispose();
                throw new SqlCeException(e.Message, e);
            }
        }

        internal SqliteCommand CreateEngineCommand() {
            if (CommandType == CommandType.StoredProcedure) {
                throw new SqlCeException("SQL Server Compact does not support stored procedures: " + CommandText, null);
            }
            if (Connection == null || Connection.Inner == null) {
                throw new InvalidOperationException("The command needs an open connection.");
            }
            SqliteCommand cmd = Connection.Inner.CreateCommand();
            cmd.CommandText = SqlCeDialect.ToSqlite(CommandText);
            foreach (SqlCeParameter p in _parameters.Items) {
                cmd.Parameters.AddWithValue(p.ParameterName, p.Value ?? DBNull.Value);
            }
            return cmd;
        }

        public void Dispose() {
        }
    }
}
