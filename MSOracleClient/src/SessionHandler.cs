using System;
using System.Data.OracleClient;

namespace MSOracleClient
{
    /// <summary>
    /// Session handler, adds-on to the OraClient casting low level access, because every session must have a schema and user Id.
    /// </summary>
    public class SessionHandler : OraClient
    {
        #region Shared Instance
        /// <summary>
        /// One instance per process, shared by every caller; nothing here locks it, so concurrent
        /// first calls may each create one.
        /// </summary>
        private static SessionHandler sessionHandler = null;

        /// <summary>
        /// Creates a new or retrieves the shared single instance of this session handler.
        /// </summary>
        /// <param name="connection">First, required if not provided by successive calls.</param>
        /// <param name="forceReconnect">Forces connection to specified source and/or user per the connect string.</param>
        /// <returns>A intialized instance that properly communicates with the underlying Oracle data namespace.</returns>
        public static SessionHandler SharedInstance(string connection, bool forceReconnect = false)
        {
            SessionHandler handler = sessionHandler;
            if (handler == null)
            {
                // no instance yet
                handler = new SessionHandler();
                // A new instance always has to connect, whatever the caller passed.
                forceReconnect = true;
            }
            // assume the connection is different than the caller wants
            if (forceReconnect)
            {
                // Reinitializing closes and reopens the shared connection, which affects every
                // holder of the shared instance.
                handler.Initialize(connection);
            }
            // Shared only once Initialize has returned, so a first connect that throws is tried
            // again by the next call.
            return sessionHandler = handler;
        }

        /// <summary>
        /// Creates a new or retrieves the shared single instance of this session handler.
        /// </summary>
        /// <param name="server">First, required if not provided by successive calls.</param>
        /// <param name="user">First, required if not provided by successive calls.</param>
        /// <param name="pwd">First, required if not provided by successive calls.</param>
        /// <param name="schema">First, required if not provided by successive calls.</param>
        /// <param name="userId">First, required if not provided by successive calls.</param>
        /// <param name="forceReconnect">Forces connection to specified source and/or user per the connect string.</param>
        /// <returns>A intialized instance that properly communicates with the underlying Oracle data namespace.</returns>
        public static SessionHandler SharedInstance(string server, string user, string pwd, string schema, string userId, bool forceReconnect = false)
        {
            SessionHandler handler = sessionHandler;
            if (handler == null)
            {
                handler = new SessionHandler();
                // A new instance always has to connect, whatever the caller passed.
                forceReconnect = true;
            }
            if (forceReconnect)
            {
                handler.Initialize(server, user, pwd, schema, userId);
            }
            // Shared only once Initialize has returned, as above.
            return sessionHandler = handler;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// The current schema to use for working with all registry tables.
        /// </summary>
        public string Schema { get; set; }

        /// <summary>
        /// The fixed string representing the current user.
        /// </summary>
        public string UserId { get; set; }
        #endregion

        #region Initialization
        /// <summary>
        /// Prepare this to communicate.
        /// </summary>
        /// <param name="server">Host address.</param>
        /// <param name="user">Local user to connnect as.</param>
        /// <param name="pwd">Password of local user.</param>
        /// <param name="schema">Schema of user.</param>
        /// <param name="userId">String representing the current user.</param>
        public virtual void Initialize(string server, string user, string pwd, string schema, string userId = null)
        {
            // Connect throws on failure before Schema and UserId are set, so they keep their
            // previous values.
            Connect(server, user, pwd);
            this.Schema = schema;
            this.UserId = userId;
        }

        /// <summary>
        /// Acceptible for a single connect string, which is an array joined with '|'.
        /// </summary>
        /// <param name="connectString">4 or 5 [AllItems]</param>
        /// <remarks>[AllItems]<c>[0] Host|[1] User|[2] Password|[3] Schema|[4] UserId</c><seealso cref="Initialize(string,string,string,string,string)"/></remarks>
        public virtual void Initialize(string connectString)
        {
            if (!String.IsNullOrEmpty(connectString))
            {
                // special delimiter for c# flattened array of string
                string[] array = connectString.Split(new[] { '|' });
                // Counts other than 4 or 5 are ignored without error, leaving the connection and
                // properties unchanged; a password containing '|' changes the count.
                switch (array.Length)
                {
                    case 4:
                        // With four items UserId becomes null.
                        Initialize(array[0], array[1], array[2], array[3]);
                        break;
                    case 5:
                        Initialize(array[0], array[1], array[2], array[3], array[4]);
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Convenience method that injects the current schema into an sql string that needs a schema to locate tables.
        /// </summary>
        /// <param name="stm">SQL select that has a format placeholder.</param>
        /// <returns>SQL select statement with the placeholder replaced with a schema.</returns>
        public virtual string GetSelect(string stm)
        {
            // Every {0} in stm becomes the schema, so other literal braces in the SQL must be
            // doubled, e.g. "select * from {0}.T" gives "select * from HR.T".
            return string.Format(stm, this.Schema);
        }
    }
}
