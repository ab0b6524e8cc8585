// Stand-in for System.Data.OracleClient, which Mono lacks and no Oracle client can replace here.
// It holds only what MSOracleClient calls and hands the SQL unchanged to a local PostgreSQL
// through Npgsql; the one PL/SQL block the code sends (dbms_lob.createtemporary) is answered here.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Npgsql;

namespace System.Data.OracleClient
{
    public enum OracleType { Blob, Clob, NClob, VarChar }

    public sealed class OracleConnectionStringBuilder : DbConnectionStringBuilder
    {
        public OracleConnectionStringBuilder() { }
        public OracleConnectionStringBuilder(string connectionString) { ConnectionString = connectionString; }

        /// <summary>Easy-connect form host[:port][/service]; the service names the PostgreSQL database.</summary>
        public string DataSource { get { return Text("Data Source"); } set { this["Data Source"] = value; } }
        public string UserID { get { return Text("User ID"); } set { this["User ID"] = value; } }
        public string Password { get { return Text("Password"); } set { this["Password"] = value; } }
        public bool IntegratedSecurity { get { return Flag("Integrated Security"); } set { this["Integrated Security"] = value; } }
        public bool PersistSecurityInfo { get { return Flag("Persist Security Info"); } set { this["Persist Security Info"] = value; } }
        /// <summary>
        /// A missing Pooling key gives false in this stub, while the real
        /// OracleConnectionStringBuilder defaults Pooling to true; Open here therefore turns Npgsql
        /// pooling off unless the string sets it.
        /// </summary>
        public bool Pooling { get { return Flag("Pooling"); } set { this["Pooling"] = value; } }

        private string Text(string key) { object value; return TryGetValue(key, out value) ? Convert.ToString(value) : ""; }
        private bool Flag(string key) { object value; return TryGetValue(key, out value) && Convert.ToBoolean(value); }
    }

    public sealed class OracleConnection
    {
        private NpgsqlConnection connection;

        public string ConnectionString { get; set; }
        public ConnectionState State { get { return connection == null ? ConnectionState.Closed : connection.State; } }
        internal NpgsqlConnection Npgsql { get { return connection; } }

        public void Open()
        {
            OracleConnectionStringBuilder oracle = new OracleConnectionStringBuilder(ConnectionString);
            Match source = Regex.Match(oracle.DataSource, @"^([^:/]+)(?::(\d+))?(?:/(.+))?$");
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder();
            builder.Host = source.Groups[1].Value;
            if (source.Groups[2].Success) builder.Port = int.Parse(source.Groups[2].Value);
            if (source.Groups[3].Success) builder.Database = source.Groups[3].Value;
            builder.Username = oracle.UserID;
            builder.Password = oracle.Password;
            builder.Pooling = oracle.Pooling;
            connection = new NpgsqlConnection(builder.ConnectionString);
            connection.Open();
        }

        public void Close() { if (connection != null) connection.Close(); }
        public OracleTransaction BeginTransaction() { return new OracleTransaction(connection.BeginTransaction()); }
        public OracleCommand CreateCommand() { return new OracleCommand(null, this); }
    }

    public sealed class OracleTransaction
    {
        internal OracleTransaction(NpgsqlTransaction transaction) { Npgsql = transaction; }
        internal NpgsqlTransaction Npgsql { get; private set; }
    }

    public sealed class OracleCommand : IDisposable
    {
        private readonly OracleConnection connection;

        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            this.connection = connection;
            Parameters = new OracleParameterCollection();
        }

        public string CommandText { get; set; }
        public OracleTransaction Transaction { get; set; }
        public OracleParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            if (CommandText.IndexOf("dbms_lob.createtemporary", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // PostgreSQL has no temporary LOB: a new, empty one in memory is bound to the output parameter.
                OracleParameter output = Parameters.Items.Find(p => p.Direction == ParameterDirection.Output);
                output.Value = new OracleLob(output.OracleType);
                return -1;
            }
            using (NpgsqlCommand command = ToNpgsql())
            {
                return command.ExecuteNonQuery();
            }
        }

        public OracleDataReader ExecuteReader() { return new OracleDataReader(ToNpgsql().ExecuteReader()); }
        public void Dispose() { }

        /// <summary>
        /// No parameters are bound to the Npgsql command in this stub, unlike the real
        /// OracleCommand, which sends its Parameters with the statement.
        /// </summary>
        private NpgsqlCommand ToNpgsql()
        {
            return new NpgsqlCommand(CommandText, connection.Npgsql, Transaction == null ? null : Transaction.Npgsql);
        }
    }

    public sealed class OracleParameter
    {
        /// <summary>
        /// The name is ignored in this stub, whereas the real OracleParameter keeps it as
        /// ParameterName.
        /// </summary>
        public OracleParameter(string name, OracleType oracleType) { OracleType = oracleType; }
        public OracleType OracleType { get; private set; }
        public ParameterDirection Direction { get; set; }
        public object Value { get; set; }
    }

    public sealed class OracleParameterCollection
    {
        internal readonly List<OracleParameter> Items = new List<OracleParameter>();
        public OracleParameter this[int index] { get { return Items[index]; } }
        public OracleParameter Add(OracleParameter parameter) { Items.Add(parameter); return parameter; }
    }

    public sealed class OracleDataReader : IDisposable
    {
        private readonly NpgsqlDataReader reader;
        internal OracleDataReader(NpgsqlDataReader reader) { this.reader = reader; }
        public bool Read() { return reader.Read(); }
        public bool IsDBNull(int i) { return reader.IsDBNull(i); }
        public string GetString(int i) { return reader.GetString(i); }
        public void Dispose() { reader.Dispose(); }
    }

    /// <summary>A temporary LOB, held in memory as the bytes of a stream.</summary>
    public sealed class OracleLob : MemoryStream
    {
        internal OracleLob(OracleType lobType) { LobType = lobType; }
        public OracleType LobType { get; private set; }
    }
}
