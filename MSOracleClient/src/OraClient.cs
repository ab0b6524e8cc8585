using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using System.Linq;
using System.Text;

namespace MSOracleClient
{
    /// <summary>
    /// Low level access to the Oracle DBs through direct connect.
    /// </summary>
    public class OraClient : IDisposable
    {
        #region Private fields
        /// <summary>
        /// Null until Connect runs or a caller assigns Connection; most instance methods
        /// dereference it without checking, so they must not be called before one of those.
        /// </summary>
        private OracleConnection connection = null;
        /// <summary>
        /// When false, Dispose leaves the connection open and keeps the reference, so a connection
        /// handed in from outside stays usable by its owner.
        /// </summary>
        private bool disposeConnection = true;
        #endregion

        /// <summary>
        /// Default constructor.
        /// </summary>
        public OraClient()
        { }

        /// <summary>
        /// Finalizer, cleans any prepared connections.
        /// </summary>
        ~OraClient()
        {
            // Runs on the finalizer thread, where the connection may already have been finalized;
            // Dispose swallows errors from Close for that reason.
            Dispose();
        }

        /// <summary>
        /// Main entry point for establishing a connection to an Oracle Data Source.
        /// </summary>
        /// <param name="serverName">The Oracle server host address.</param>
        /// <param name="userName">The main Oracle account name.</param>
        /// <param name="password">The main Oracle account password.</param>
        /// <returns>True on success.</returns>
        public virtual bool Connect(string serverName, string userName, string password)
        {
            if (connection == null)
            {
                connection = new OracleConnection();
            }
            else
            {
                // Reusing the same OracleConnection object means it must be closed before its
                // ConnectionString can be replaced.
                if (connection.State == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
            OracleConnectionStringBuilder builder = new OracleConnectionStringBuilder();
            builder.IntegratedSecurity = false;
            builder.DataSource = serverName;
            builder.UserID = userName;
            builder.Password = password;
            // Keeps the password readable through ConnectionString after opening; the instance
            // Schematize rebuilds the string to get the user id back out.
            builder.PersistSecurityInfo = true;
            builder.Pooling = true;
            this.connection.ConnectionString = builder.ConnectionString;
            this.connection.Open();
            // Open throws on failure, so this returns false only if the state changes between Open
            // and this check.
            return (connection.State == ConnectionState.Open);
        }

        /// <summary>
        /// By default, this class will dispose its connection handle on destruction. 
        /// Set this property to false if you created the underlying <see cref="OracleConnection"/> and passed it into this instance.
        /// </summary>
        public virtual bool DisposeConnection { get { return disposeConnection; } set { disposeConnection = value; } }

        /// <summary>
        /// The underlying MS Oracle Connection handle.
        /// </summary>
        public virtual OracleConnection Connection { get { return connection; } set { connection = value; } }

        /// <summary>
        /// Convenience method that schematizes an object name using the connected user as the connected schema.
        /// </summary>
        /// <param name="schema">The original schema passed by the application.</param>
        /// <param name="schemaObject">The original name of the schema object passed by the application.</param>
        /// <returns>Valid prefixed object name or NULL if the connected user is the same as the passed schema.</returns>
        public string Schematize(string schema, string schemaObject)
        {
            // Takes the connected user from the connection string, so Schematize only works after
            // Connect or after a Connection with a full string is assigned.
            OracleConnectionStringBuilder builder = new OracleConnectionStringBuilder(this.connection.ConnectionString);
            return Schematize(builder.UserID, schema, schemaObject);
        }

        /// <summary>
        /// Executes a text query via an OracleCommand against the underlying Oracle SQL parser.
        /// </summary>
        /// <param name="commandText">A valid SQL select stamtement.</param>
        /// <param name="size">Estimated size of the returned array.</param>
        /// <param name="addNull">If true, results array cells will be set to null otherwise results will be an empty string.</param>
        /// <remarks>This method will throw an exception if the query string is not a valid SQL select statement.</remarks>
        /// <returns>Returns an array of strings containing the individual rows from the query result. In addition, strings may be null or empty.</returns>
        public string[] ExecuteQuery(string commandText, int size = 10, bool addNull = false)
        {
            string[] result = null;
            using (OracleCommand command = new OracleCommand(commandText, this.connection))
            {
                using(OracleDataReader reader = command.ExecuteReader())
                {
                    // Only the first column is read; further columns are ignored and a non-string
                    // column makes GetString throw.
                    if(reader != null)
                    {
                        List<string> stringList = new List<string>(size);
                        while (reader.Read())
                        {
                            if (reader.IsDBNull(0))
                            {
                                // A NULL cell keeps its row: null with addNull, else an empty string.
                                stringList.Add(addNull ? null : String.Empty);
                            }
                            else
                            {
                                stringList.Add(reader.GetString(0));
                            }
                        }
                        // The result is never null once the reader exists; no rows give an empty
                        // array.
                        result = stringList.ToArray<string>();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Convenience method that converts null references to <see cref="System.DBNull.Value"/>.
        /// </summary>
        /// <param name="data">Any data</param>
        /// <remarks>Actually this method should be a static extension method to the Object parent class, 
        /// so may be available to any client calling either C# or VB applications.</remarks>
        /// <returns>The original data or DBNull if the data was null.</returns>
        public static object NullToDBNull(object data)
        {
            object result = data;
            if (data == null)
            {
                result = DBNull.Value;
            }
            else if (data is String)
            {
                // An empty string counts as NULL here, matching Oracle, which stores '' as NULL.
                if (((String)data).Length == 0)
                {
                    result = DBNull.Value;
                }
            }
            return result;
        }

        #region Static/Shared methods

        /// <summary>
        /// Static method that schematizes an object name.
        /// </summary>
        /// <param name="user">The connected user.</param>
        /// <param name="schema">The original schema passed by the application.</param>
        /// <param name="schemaObject">The original name of the schema object passed by the application.</param>
        /// <returns>Valid prefixed object name or NULL if the connected user is the same as the passed schema.</returns>
        public static string Schematize(string user, string schema, string schemaObject)
        {
            string prefixedObject = null;
            if (schemaObject != null)
            {
                // Comparison ignores case because Oracle user and schema names are normally stored
                // upper case, e.g. user "SCOTT" and schema "scott" give the bare object name.
                if (schema != null && !schema.Equals(user, StringComparison.InvariantCultureIgnoreCase))
                {
                    // A different schema gives "schema.object", e.g. ("APP", "HR", "EMP") returns
                    // "HR.EMP".
                    prefixedObject = String.Format("{0}.{1}", schema, schemaObject);
                }
                else
                {
                    prefixedObject = schemaObject;
                }
            }
            return prefixedObject;
        }

        /// <summary>
        /// Read the bytes from a file and place them in a buffer.
        /// </summary>
        /// <param name="filename">Name of file to read the bytes from.</param>
        /// <returns>Byte array containing the binary data of the file.</returns>
        /// <remarks>Not this is a rough version that reads the file as a whole which works for files that are not several gigabyts in size.</remarks>
        public static byte[] ReadFile(string filename)
        {
            byte[] buffer = null;
            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                // The cast limits files to int.MaxValue bytes; larger lengths wrap to a negative
                // value, and then no buffer is allocated.
                int length = (int)stream.Length;
                // An empty file returns null rather than a zero-length array.
                if (length > 0)
                {
                    buffer = new byte[length];
                    stream.Read(buffer, 0, length);
                }
            }
            return buffer;
        }

        /// <summary>
        /// Places data from a file directly into an Oracle LOB (Blob/Clob).
        /// </summary>
        /// <param name="lob">The target long object.</param>
        /// <param name="filename">The source of the data.</param>
        /// <returns>Number written to the LOB or the file is empty.</returns>
        public static int WriteFileLob(OracleLob lob, string filename)
        {
            // -1 is returned when reading or writing throws, since all exceptions are swallowed;
            // an empty file reaches WriteLob with null and gives 0.
            int byteCount = -1;
            try
            {
                byteCount = OraClient.WriteLob(lob, OraClient.ReadFile(filename));
            }
            catch{ }
            return byteCount;
        }

        /// <summary>
        /// Places string data into a LOB (Clob/NClob).
        /// </summary>
        /// <param name="lob">The target long object.</param>
        /// <param name="data">The source of the data.</param>
        /// <returns>Number bytes written to the LOB/source.</returns>
        public static int WriteLob(OracleLob lob, string data)
        {
            int byteCount = 0;
            // Truncates first, so existing content is cleared even when data is null or empty.
            lob.SetLength(0);
            if (!String.IsNullOrEmpty(data))
            {
                // UTF-16 little endian with no byte order mark, two bytes per char; "abc" writes 6
                // bytes.
                byte[] bytes = new UnicodeEncoding().GetBytes(data);
                byteCount = bytes.Length;
                lob.Write(bytes, 0, byteCount);
            }
            return byteCount;
        }

        /// <summary>
        /// Places binary data into a LOB (Blob/Clob).
        /// </summary>
        /// <param name="lob">The target long object.</param>
        /// <param name="data">Binary source data.</param>
        public static int WriteLob(OracleLob lob, byte[] data)
        {
            int byteCount = 0;
            lob.SetLength(0);
            if (data != null)
            {
                // byteCount is assigned inside the call so the returned count equals the bytes
                // written.
                lob.Write(data, 0, byteCount = data.Length);
            }
            return byteCount;
        }

        /// <summary>
        /// Reads binary LOB contents incrementally into a .NET Stream.
        /// </summary>
        /// <param name="lob">The source long object.</param>
        /// <param name="stream">Binary sink.</param>
        /// <param name="chunkSize">Number of bytes read from a LOB source per iteration.</param>
        /// <returns>Total number of bytes read from the lob.</returns>
        public static long ReadLob(OracleLob lob, Stream stream, int chunkSize = 512)
        {
            long totalCount = 0;
            int byteCount = 0;
            // chunkSize must be positive; the loop ends when Read returns 0 at the end of the LOB.
            byte[] bytes = new byte[chunkSize];
            while ((byteCount = lob.Read(bytes, 0, chunkSize)) > 0)
            {
                stream.Write(bytes, 0, byteCount);
                totalCount += byteCount;
            }
            return totalCount;
        }

        /// <summary>
        /// Reads text LOB contents incrementally into a .NET TextWriter.
        /// </summary>
        /// <param name="lob">The source long object.</param>
        /// <param name="writer">Text sink.</param>
        /// <param name="chunkSize">Number of text chars read from a LOB source per iteration.</param>
        /// <returns>Total number of bytes read from the lob.</returns>
        public static long ReadLob(OracleLob lob, TextWriter writer, int chunkSize = 512)
        {
            long totalCount = 0;
            int byteCount = 0;
            // Counts are in chars, not bytes, despite the names; the total is the number of chars
            // written.
            char[] bytes = new char[chunkSize];
            // Decodes the LOB as UTF-16, matching what WriteLob(string) writes. Disposing the
            // reader also disposes the LOB stream.
            using (StreamReader reader = new StreamReader(lob, System.Text.Encoding.Unicode))
            {
                while ((byteCount = reader.Read(bytes, 0, chunkSize)) > 0)
                {
                    writer.Write(bytes, 0, byteCount);
                    totalCount += byteCount;
                }
            }
            return totalCount;
        }

        /// <summary>
        /// Converts the typical Oracle representation of Boolean data to a .NET bool.
        /// </summary>
        /// <param name="yOrN">Must be either 'N', 'Y' or null string.</param>
        /// <returns>True if yOrN equals 'Y' otherwise false, even if it's a null string.</returns>
        public static bool CVynToBool(string yOrN)
        {
            // Culture-aware comparison, while CVynToNullableBool uses the invariant culture; any
            // value other than "Y" or "y" is false.
            return !String.IsNullOrEmpty(yOrN) && yOrN.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Converts the typical Oracle representation of Boolean data to a Nullable of bool.
        /// </summary>
        /// <param name="yOrN">Must be either 'N', 'Y' or null string.</param>
        /// <returns>Null if yOrN is null otherwise False if yOrN equals 'N' otherwise True.</returns>
        public static bool? CVynToNullableBool(string yOrN)
        {
            bool? result = null;
            if (String.IsNullOrEmpty(yOrN))
            {
                result = null;
            }
            else if (yOrN.Equals("Y", StringComparison.InvariantCultureIgnoreCase))
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Converts a .NET Boolean to native Oracle representation of Booleans.
        /// </summary>
        /// <param name="bValue">Boolean value to be converted.</param>
        /// <returns>Returns "N" if bValue is False otherwise "Y".</returns>
        public static string CVboolToYN(bool bValue)
        {
            return bValue ? "Y" : "N";
        }

        /// <summary>
        /// Converts a .NET Boolean to native Oracle representation of Booleans.
        /// </summary>
        /// <param name="bValue">Boolean value to be converted.</param>
        /// <returns><see cref="DBNull.Value"/> if bValue is null otherwise "N" or "Y".</returns>
        public static object CVboolToYN(bool? bValue)
        {
            object result = DBNull.Value;
            if (bValue != null)
            {
                // Null maps to DBNull.Value so it can be bound directly as a parameter value.
                result = (bool)bValue ? "Y" : "N";
            }
            return result;
        }

        /// <summary>
        /// Applies the single quote escape character to any singe character in the passed string.
        /// </summary>
        /// <param name="query">Original string data assumed to be a string literal used in an SQL statement.</param>
        /// <returns>Ouput string data either single quote escaped or original.</returns>
        public static string QuoteEscape(string query)
        {
            string result = query;
            if (!String.IsNullOrEmpty(query))
            {
                // Doubles each single quote as Oracle literals require, e.g. O'Neil becomes
                // O''Neil; null and empty pass through unchanged.
                result = query.Replace("'", "''");
            }
            return result;
        }

        /// <summary>
        /// Converts any non ISO based character to a backslashed representation.
        /// </summary>
        /// <param name="data">Original string object.</param>
        /// <param name="quoteEscape">If true, escapes original single quote char with another single quote.</param>
        /// <param name="quoteEnclose">If true, surrounds the resulting string with single quotes.</param>
        /// <returns>Result as described above or the original string.</returns>
        public static string Unistr(string data, bool quoteEscape = true, bool quoteEnclose = true)
        {
            string result = data;
            bool bChanged = false;
            if (!String.IsNullOrEmpty(data))
            {
                if (quoteEscape)
                {
                    // Escaping happens before the unistr wrapping, so the quotes inside
                    // unistr('...') are already doubled.
                    data = data.Replace("'", "''");
                }

                StringBuilder builder = new StringBuilder("unistr('");
                foreach (char c in data)
                {
                    // Chars above 0xff become \XXXX UTF-16 escapes as unistr expects, e.g. '€'
                    // (0x20AC) becomes \20AC.
                    if (c > 0xff)
                    {
                        builder.AppendFormat("\\{0:X4}", (int)c);
                        bChanged = true;
                        continue;
                    }
                    // unistr reads a backslash as an escape, so a literal one is doubled.
                    if (c == '\\')
                    {
                        builder.Append(c);
                    }
                    builder.Append(c);
                }
                builder.Append("')");
                // only change result if we must, otherwise just keep the original
                if (bChanged)
                {
                    result = builder.ToString();
                }
            }
            // these characters are less than 0xff and we need them to be quoted
            if (quoteEnclose && !bChanged)
            {
                result = String.Format("'{0}'", data);
            }
            return result;
        }

        #endregion

        #region LOB Handling
        /// <summary>
        /// Creates a transaction using a connection and assigns it to a command.
        /// </summary>
        /// <param name="command">The command that is "transactioned".</param>
        /// <returns>The OracleTransaction object representing the transaction.</returns>
        public OracleTransaction SetTransaction(OracleCommand command)
        {
            // Throws if the connection is not open or if a transaction is already active on it.
            OracleTransaction transaction = this.connection.BeginTransaction();
            command.Transaction = transaction;
            return transaction;
        }

        /// <summary>
        /// Creates a temporary LOB using a transaction. You run must SetTransaction before calling this.
        /// </summary>
        /// <param name="transaction">The transaction object returned from SetTransaction.</param>
        /// <param name="type">Type of Blob (BLOB, CLOB, NCLOB) to create.</param>
        /// <returns></returns>
        public OracleLob CreateTemporaryLob(OracleTransaction transaction, OracleType type)
        {
            string prefix = null;
            switch (type)
            {
                case OracleType.Blob:
                    prefix = "b";
                    break;
                case OracleType.Clob:
                    prefix = "c";
                    break;
                case OracleType.NClob:
                    prefix = "nc";
                    break;
                // Types other than Blob, Clob and NClob return null, so callers must check the
                // result.
                default:
                    // return nothing
                    return null;
            }
            OracleCommand command = this.connection.CreateCommand();
            command.Transaction = transaction;
            // The prefix builds the PL/SQL type name blob, clob or nclob. A temporary LOB needs
            // the transaction so it stays valid until commit or rollback.
            command.CommandText = string.Format("declare xx {0}lob; begin dbms_lob.createtemporary(xx, false, 0); :tempblob := xx; end;", prefix);
            command.Parameters.Add(new OracleParameter("tempblob", type)).Direction = ParameterDirection.Output;
            // The command is not disposed here, since the returned LOB comes from its output
            // parameter.
            command.ExecuteNonQuery();
            return (OracleLob)command.Parameters[0].Value;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Closes and releases the connection if this instance owns it.
        /// </summary>
        public virtual void Dispose()
        {
            if (this.disposeConnection && this.connection != null)
            {
                if (this.connection.State == ConnectionState.Open)
                {
                    try
                    {
                        this.connection.Close();
                    }
                    catch (Exception){ }
                }
                // Dropping the reference means a later Connect creates a new OracleConnection.
                this.connection = null;
            }
        }
        #endregion
    }
}
