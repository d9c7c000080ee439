// Stand-in for System.Data.SqlClient (SqlConnection, SqlCommand, SqlParameter: the members CalviVel calls).
// The real client speaks only to SQL Server; this one hands on to Npgsql against the same PostgreSQL
// database, so the stored procedures that the controllers call run there (as PostgreSQL procedures).
using System;
using System.Data;
using System.Threading.Tasks;
using Npgsql;

namespace System.Data.SqlClient
{
    public class SqlConnection : IDisposable
    {
        internal NpgsqlConnection Inner { get; }
        public SqlConnection(string connectionString) { Inner = new NpgsqlConnection(connectionString); }
        public ConnectionState State => Inner.State;
        public void Open() => Inner.Open();
        public Task OpenAsync() => Inner.OpenAsync();
        public void Close() => Inner.Close();
        public void Dispose() => Inner.Dispose();
    }

    public class SqlParameter
    {
        public string ParameterName { get; set; }
        public SqlDbType SqlDbType { get; set; }
        public object Value { get; set; }
    }

    public class SqlParameterCollection
    {
        private readonly NpgsqlCommand command;
        internal SqlParameterCollection(NpgsqlCommand cmd) { command = cmd; }
        public SqlParameter Add(SqlParameter parameter)
        {
            // PostgreSQL names procedure arguments without SQL Server's '@'.
            command.Parameters.Add(new NpgsqlParameter(parameter.ParameterName.TrimStart('@').ToLower(), parameter.Value ?? DBNull.Value));
            return parameter;
        }
    }

    public class SqlCommand : IDisposable
    {
        private readonly NpgsqlCommand inner;
        public SqlCommand(string cmdText, SqlConnection connection)
        {
            inner = new NpgsqlCommand(cmdText, connection.Inner);
            Parameters = new SqlParameterCollection(inner);
        }
        public CommandType CommandType { get => inner.CommandType; set => inner.CommandType = value; }
        public SqlParameterCollection Parameters { get; }
        public int ExecuteNonQuery() => inner.ExecuteNonQuery();
        public Task<int> ExecuteNonQueryAsync() => inner.ExecuteNonQueryAsync();
        public void Dispose() => inner.Dispose();
    }
}
