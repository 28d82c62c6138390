// Stand-in for SQL Server Compact's SqlCeParameter and SqlCeParameterCollection
// (System.Data.SqlServerCe): a named value bound to the Microsoft.Data.Sqlite command.
using System;
using System.Collections.Generic;

namespace System.Data.SqlServerCe {
    public sealed class SqlCeParameter {
        public string ParameterName { get; set; }

        public object Value { get; set; }
    }

    public sealed class SqlCeParameterCollection {
        private readonly List<SqlCeParameter> _items = new List<SqlCeParameter>();

        internal IEnumerable<SqlCeParameter> Items {
            get { return _items; }
        }

        public SqlCeParameter Add(SqlCeParameter value) {
            _items.Add(value);
            return value;
        }
    }
}
