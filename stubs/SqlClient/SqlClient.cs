// Stand-in for SQL Server (System.Data.SqlClient): connection, command, parameters and transaction handed on to a SQLite file.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : IDisposable
    {
        private static readonly object SchemaGate = new object();

        public SqlConnection(string connectionString)
        {
            var file = new SqlConnectionStringBuilder(connectionString).DataSource;
            Inner = new SqliteConnection("Data Source=" + file + ";Pooling=False;BinaryGUID=False;Journal Mode=Default");
        }

        internal SqliteConnection Inner { get; }

        /// <summary>
        /// Unlike SqlClient, which only opens a server link, this stub also sets a busy timeout and
        /// WAL journaling, and on a database without tables runs every *.schema.sql script from the
        /// Sql folder in ordinal name order.
        /// </summary>
        public void Open()
        {
            Inner.Open();
            Run("PRAGMA busy_timeout = 30000; PRAGMA journal_mode = WAL;");
            lock (SchemaGate)
            {
                using (var count = new SqliteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table'", Inner))
                {
                    if (Convert.ToInt64(count.ExecuteScalar()) > 0)
                    {
                        return;
                    }
                }
                foreach (var file in Directory.GetFiles(SqlFolder(), "*.schema.sql").OrderBy(f => f, StringComparer.Ordinal))
                {
                    Run(File.ReadAllText(file));
                }
            }
        }

        public void Close() => Inner.Close();

        public void Dispose() => Inner.Dispose();

        public SqlTransaction BeginTransaction() => new SqlTransaction(this, Inner.BeginTransaction());

        internal static string SqlFolder()
        {
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var folder = Path.Combine(baseDirectory, "Sql");
            return Directory.Exists(folder) ? folder : Path.Combine(baseDirectory, "bin", "Sql");
        }

        private void Run(string sql)
        {
            using (var command = new SqliteCommand(sql, Inner))
            {
                command.ExecuteNonQuery();
            }
        }
    }

    public sealed class SqlTransaction : IDisposable
    {
        internal SqlTransaction(SqlConnection connection, SqliteTransaction inner)
        {
            Connection = connection;
            Inner = inner;
        }

        public SqlConnection Connection { get; }

        internal SqliteTransaction Inner { get; }

        public void Commit() => Inner.Commit();

        public void Rollback() => Inner.Rollback();

        public void Dispose() => Inner.Dispose();
    }

    public sealed class SqlCommand : IDisposable
    {
        private readonly string commandText;
        private readonly SqlConnection connection;
        private readonly SqlTransaction transaction;
        private SqliteCommand inner;

        public SqlCommand(string commandText, SqlConnection connection, SqlTransaction transaction = null)
        {
            this.commandText = commandText;
            this.connection = connection;
            this.transaction = transaction;
        }

        public CommandType CommandType { get; set; } = CommandType.Text;

        public SqlParameterCollection Parameters { get; } = new SqlParameterCollection();

        public int ExecuteNonQuery() => Prepare().ExecuteNonQuery();

        public IDataReader ExecuteReader() => Prepare().ExecuteReader();

        public void Dispose() => inner?.Dispose();

        /// <summary>
        /// Unlike SqlClient, a stored procedure name here picks a .sql file by its last
        /// dot-separated part, brackets trimmed, and structured parameters are not sent with the
        /// call: their rows replace all rows of the table named by TypeName first.
        /// </summary>
        private SqliteCommand Prepare()
        {
            var sql = CommandType == CommandType.StoredProcedure
                ? File.ReadAllText(Path.Combine(SqlConnection.SqlFolder(), PlainName(commandText) + ".sql"))
                : commandText;
            foreach (var parameter in Parameters.Items.Where(p => p.SqlDbType == SqlDbType.Structured))
            {
                FillTable(PlainName(parameter.TypeName), (DataTable)parameter.Value);
            }
            inner?.Dispose();
            inner = new SqliteCommand(sql, connection.Inner, transaction?.Inner);
            foreach (var parameter in Parameters.Items.Where(p => p.SqlDbType != SqlDbType.Structured))
            {
                var value = parameter.Value is Guid ? parameter.Value.ToString() : parameter.Value ?? DBNull.Value;
                inner.Parameters.Add(new SqliteParameter(parameter.ParameterName, value));
            }
            return inner;
        }

        private void FillTable(string table, DataTable rows)
        {
            var own = transaction == null ? connection.Inner.BeginTransaction() : null;
            try
            {
                FillRows(table, rows, transaction?.Inner ?? own);
                own?.Commit();
            }
            finally
            {
                own?.Dispose();
            }
        }

        private void FillRows(string table, DataTable rows, SqliteTransaction current)
        {
            var columns = rows.Columns.Cast<DataColumn>().ToList();
            var insert = "INSERT INTO [" + table + "] (" + string.Join(", ", columns.Select(c => "[" + c.ColumnName + "]"))
                + ") VALUES (" + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
            using (var delete = new SqliteCommand("DELETE FROM [" + table + "]", connection.Inner, current))
            {
                delete.ExecuteNonQuery();
            }
            foreach (DataRow row in rows.Rows)
            {
                using (var command = new SqliteCommand(insert, connection.Inner, current))
                {
                    for (var i = 0; i < columns.Count; i++)
                    {
                        command.Parameters.Add(new SqliteParameter("@p" + i, row[i]));
                    }
                    command.ExecuteNonQuery();
                }
            }
        }

        private static string PlainName(string name) => name.Split('.').Last().Trim('[', ']');
    }

    public sealed class SqlParameter
    {
        public SqlParameter(string parameterName, SqlDbType dbType)
        {
            ParameterName = parameterName;
            SqlDbType = dbType;
        }

        public string ParameterName { get; set; }

        public SqlDbType SqlDbType { get; set; }

        public object Value { get; set; }

        public string TypeName { get; set; }
    }

    public sealed class SqlParameterCollection
    {
        internal List<SqlParameter> Items { get; } = new List<SqlParameter>();

        public SqlParameter Add(SqlParameter parameter)
        {
            Items.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// SqlClient infers the type from the value; this stub always sets Variant, so a DataTable
        /// added here is not handled as structured.
        /// </summary>
        public SqlParameter AddWithValue(string parameterName, object value) => Add(new SqlParameter(parameterName, SqlDbType.Variant) { Value = value });
    }
}
