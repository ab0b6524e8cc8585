/*
 * xUnit tests for OraClient and SessionHandler that run against the database given in the
 * ANREQUEST_DB environment variable. That value is split on '|' by Part. Connected opens a fresh
 * OraClient on the first three parts, and most tests dispose it through using. Parallel runs are
 * off for the assembly, so the static shared SessionHandler is never touched by two tests at once;
 * one test here clears it, and AnRequestTests also uses it.
 */
using System;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using System.Reflection;
using MSOracleClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class MSOracleClientTests
    {
        /// <summary>The stand-in database as a SessionHandler connect string: host|user|password|schema|userId.</summary>
        internal static readonly string ConnectString = Environment.GetEnvironmentVariable("ANREQUEST_DB");
        /// <summary>
        /// For "h|u|p|s|id", Part(3) is "s". If the variable is unset, ConnectString is null and
        /// every call here throws.
        /// </summary>
        internal static string Part(int index) { return ConnectString.Split('|')[index]; }

        private static OraClient Connected()
        {
            OraClient client = new OraClient();
            Assert.True(client.Connect(Part(0), Part(1), Part(2)));
            return client;
        }

        [Fact]
        public void ConnectOpensAndDisposeClosesUnlessKept()
        {
            OraClient client = Connected();
            OracleConnection connection = client.Connection;
            // A second Connect on an already connected client is expected to keep the same
            // OracleConnection object.
            Assert.True(client.Connect(Part(0), Part(1), Part(2)));
            Assert.Same(connection, client.Connection);
            // With DisposeConnection false, Dispose leaves the connection open. Setting it back
            // and disposing again closes the connection and clears Connection, so Dispose can run
            // twice on one client.
            client.DisposeConnection = false;
            client.Dispose();
            Assert.Equal(ConnectionState.Open, connection.State);
            client.DisposeConnection = true;
            client.Dispose();
            Assert.Equal(ConnectionState.Closed, connection.State);
            Assert.Null(client.Connection);
        }

        [Fact]
        public void ExecuteQueryReturnsTheFirstColumn()
        {
            using (OraClient client = Connected())
            {
                // Only the first column is returned, so the constant 1 is dropped, and ORDER BY
                // puts a before b.
                Assert.Equal(new[] { "a", "b" }, client.ExecuteQuery("select x, 1 from (values ('b'), ('a')) t(x) order by x"));
            }
        }

        [Fact]
        public void ExecuteQueryKeepsNullRows()
        {
            const string sql = "select x from (values (1, null), (2, 'x')) t(k, x) order by k";
            using (OraClient client = Connected())
            {
                // The null row comes first by k. By default ExecuteQuery turns it into an empty
                // string, while addNull: true keeps it as null.
                Assert.Equal(new[] { "", "x" }, client.ExecuteQuery(sql));
                Assert.Equal(new[] { null, "x" }, client.ExecuteQuery(sql, addNull: true));
            }
        }

        [Fact]
        public void SchematizePrefixesOnlyAnotherSchema()
        {
            using (OraClient client = Connected())
            {
                // The upper-cased login user is expected to count as the client's own schema, so
                // no prefix is added.
                Assert.Equal("T", client.Schematize(Part(1).ToUpper(), "T"));
                Assert.Equal("HR.T", client.Schematize("HR", "T"));
            }
            // The static overload takes the current schema first. A null target schema leaves the
            // name bare, and a null name gives null.
            Assert.Equal("EMP", OraClient.Schematize("SCOTT", null, "EMP"));
            Assert.Null(OraClient.Schematize("SCOTT", "HR", null));
        }

        [Fact]
        public void TemporaryLobsRoundTrip()
        {
            using (OraClient client = Connected())
            {
                OracleCommand command = client.Connection.CreateCommand();
                // SetTransaction is expected to begin a transaction and attach it to the command.
                // A non-LOB type such as VarChar yields no LOB.
                OracleTransaction transaction = client.SetTransaction(command);
                Assert.Same(transaction, command.Transaction);
                Assert.Null(client.CreateTemporaryLob(transaction, OracleType.VarChar));

                OracleLob blob = client.CreateTemporaryLob(transaction, OracleType.Blob);
                byte[] bytes = { 0, 1, 255 };
                Assert.Equal(3, OraClient.WriteLob(blob, bytes));
                blob.Position = 0;
                MemoryStream sink = new MemoryStream();
                Assert.Equal(3, OraClient.ReadLob(blob, sink, 2));
                Assert.Equal(bytes, sink.ToArray());

                // GetTempFileName leaves an empty file, so ReadFile gives null and WriteFileLob
                // writes 0 bytes, leaving the LOB empty with the earlier three bytes gone. After
                // the file is filled it writes 3, and once the file is deleted it gives -1.
                string file = Path.GetTempFileName();
                Assert.Null(OraClient.ReadFile(file));
                Assert.Equal(0, OraClient.WriteFileLob(blob, file));
                Assert.Equal(0, blob.Length);
                File.WriteAllBytes(file, bytes);
                Assert.Equal(bytes, OraClient.ReadFile(file));
                Assert.Equal(3, OraClient.WriteFileLob(blob, file));
                File.Delete(file);
                Assert.Equal(-1, OraClient.WriteFileLob(blob, file));

                foreach (OracleType type in new[] { OracleType.Clob, OracleType.NClob })
                {
                    OracleLob clob = client.CreateTemporaryLob(transaction, type);
                    // WriteLob is expected to report 10, which is the five characters at two bytes
                    // each. ReadLob then reports 5, the characters read back.
                    Assert.Equal(10, OraClient.WriteLob(clob, "x\u20AC'y\u00E9"));
                    clob.Position = 0;
                    StringWriter writer = new StringWriter();
                    Assert.Equal(5, OraClient.ReadLob(clob, writer, 3));
                    Assert.Equal("x\u20AC'y\u00E9", writer.ToString());
                }
            }
        }

        [Fact]
        public void ValueHelpers()
        {
            Assert.Same(DBNull.Value, OraClient.NullToDBNull(null));
            // An empty string counts as null here, as it does for CVynToNullableBool below.
            Assert.Same(DBNull.Value, OraClient.NullToDBNull(""));
            Assert.Equal("a", OraClient.NullToDBNull("a"));
            Assert.Equal(0, OraClient.NullToDBNull(0));
            Assert.True(OraClient.CVynToBool("y"));
            Assert.False(OraClient.CVynToBool("N"));
            Assert.False(OraClient.CVynToBool(null));
            Assert.Null(OraClient.CVynToNullableBool(""));
            Assert.True(OraClient.CVynToNullableBool("y"));
            // An unrecognized value such as x gives false, not null.
            Assert.False(OraClient.CVynToNullableBool("x"));
            Assert.Equal("Y", OraClient.CVboolToYN(true));
            Assert.Equal("N", OraClient.CVboolToYN(false));
            Assert.Equal("N", OraClient.CVboolToYN((bool?)false));
            Assert.Same(DBNull.Value, OraClient.CVboolToYN((bool?)null));
        }

        [Fact]
        public void SqlLiteralHelpers()
        {
            Assert.Equal("O''Neil", OraClient.QuoteEscape("O'Neil"));
            Assert.Null(OraClient.QuoteEscape(null));
            // By default the result is wrapped in quotes with inner quotes doubled; the two false
            // flags drop both.
            Assert.Equal("'O''Neil'", OraClient.Unistr("O'Neil"));
            Assert.Equal("O'Neil", OraClient.Unistr("O'Neil", false, false));
            // Here € (U+20AC) becomes \20AC inside unistr(...) while é stays literal.
            Assert.Equal("unistr('O''\\20ACe\u00E9')", OraClient.Unistr("O'\u20ACe\u00E9"));
        }

        [Fact]
        public void SharedSessionReconnectsOnlyWhenForced()
        {
            string fourItems = string.Join("|", ConnectString.Split('|'), 0, 4);
            // Clears the private static sessionHandler field by reflection, so the test starts
            // without a shared session whatever ran before.
            typeof(SessionHandler).GetField("sessionHandler", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Creating the first session on an unreachable host:port is expected to throw.
            Assert.ThrowsAny<Exception>(() => SessionHandler.SharedInstance("127.0.0.1:1|u|p|HR|me"));
            Assert.Equal(ConnectionState.Open, SessionHandler.SharedInstance(ConnectString).Connection.State);
            SessionHandler session = SessionHandler.SharedInstance(ConnectString, true);
            Assert.Equal(ConnectionState.Open, session.Connection.State);
            Assert.Equal(Part(3), session.Schema);
            Assert.Equal(Part(4), session.UserId);
            // A four-part string without force reuses the session and keeps its user id. With
            // force it reconnects and, having no fifth part, leaves UserId null.
            Assert.Same(session, SessionHandler.SharedInstance(fourItems));
            Assert.Equal(Part(4), session.UserId);
            SessionHandler.SharedInstance(fourItems, true);
            Assert.Null(session.UserId);
            // A forced two-part string is expected to leave the schema as it was, and so is a
            // forced reconnect that fails.
            SessionHandler.SharedInstance("a|b", true);
            Assert.Equal(Part(3), session.Schema);
            Assert.ThrowsAny<Exception>(() => SessionHandler.SharedInstance("127.0.0.1:1|u|p|HR|me", true));
            Assert.Equal(Part(3), session.Schema);
            // The six-argument overload sets schema HR, so GetSelect fills {0} with it.
            SessionHandler.SharedInstance(Part(0), Part(1), Part(2), "HR", "me", true);
            Assert.Equal(ConnectionState.Open, session.Connection.State);
            Assert.Equal("me", session.UserId);
            Assert.Equal("select * from HR.T", session.GetSelect("select * from {0}.T"));
        }
    }
}
