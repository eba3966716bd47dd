// Stand-in for the Apewer library, which no registry here serves: its MySQL access, handed on to MySqlConnector.
using MySqlConnector;
using System;
using System.Data;
using System.Globalization;

namespace Apewer.Source
{
    /// <summary>
    /// MySql runs each statement through a MySqlConnector data adapter without SSL and records a
    /// MySqlException's text in Query instead of throwing. Query maps DBNull to empty text, zero or
    /// a null date.
    /// </summary>
    public class MySql : IDisposable
    {
        private readonly MySqlConnection _connection;

        public MySql(string host, string database, string user, string password)
        {
            var builder = new MySqlConnectionStringBuilder { Server = host, Database = database, UserID = user, Password = password, SslMode = MySqlSslMode.None };
            _connection = new MySqlConnection(builder.ConnectionString);
        }

        public Query Query(string sql)
        {
            var query = new Query();
            try
            {
                using (var adapter = new MySqlDataAdapter(sql, _connection)) adapter.Fill(query.Table);
                query.Success = true;
            }
            catch (MySqlException ex)
            {
                query.Message = ex.Message;
            }
            return query;
        }

        public void Dispose() => _connection.Dispose();
    }

    public class Query : IDisposable
    {
        internal DataTable Table { get; } = new DataTable();

        public bool Success { get; internal set; }

        public string Message { get; internal set; }

        public int Rows => Table.Rows.Count;

        private object Value(int row, string column) => Table.Rows[row][column] is DBNull ? null : Table.Rows[row][column];

        public string Text(int row, string column) => Convert.ToString(Value(row, column), CultureInfo.InvariantCulture);

        public DateTime? DateTime(int row, string column) => Value(row, column) is object value ? Convert.ToDateTime(value, CultureInfo.InvariantCulture) : (DateTime?)null;

        public double Double(int row, string column) => Convert.ToDouble(Value(row, column) ?? 0, CultureInfo.InvariantCulture);

        public void Dispose() => Table.Dispose();
    }

    public class SqlException : Exception
    {
        public SqlException(Query query) : base(query.Message) { }
    }
}
