/*
 * Wraps an ADO.NET SqlCommand together with the connection string it opens connections from, and
 * tracks whether a transaction begun through the wrapper is active. Constructors take the
 * connection string from the configuration file or from an argument, or adopt a caller's
 * connection and transaction. VerifyConnection builds and opens a connection on demand, and the
 * Command and Connection getters, the transaction methods and the execute methods call it first.
 * objTransaction decides whether executes close the connection afterwards and whether Close may
 * run, and Commit and Rollback clear it. Dispose releases the transaction and connection only when
 * the wrapper created them.
 */
using Privovik.Data.SqlClient.Resources;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace Privovik.Data.SqlClient
{
    public partial class SqlCommand : IDisposable
    {
        /// <summary>
        /// Non-null while a transaction begun through BeginTransaction, or handed to the wrapping
        /// constructor, is active. Execute methods close the connection only while it is null, and
        /// Close throws while it is set. Assigning the Transaction property does not change it.
        /// </summary>
        private SqlTransaction objTransaction = null;
        /// <summary>
        /// Created without a connection; its Connection stays null until VerifyConnection or the
        /// Connection setter assigns one.
        /// </summary>
        private System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand();
        /// <summary>
        /// Set by the constructors that wrap a caller's connection and transaction. Dispose and the
        /// finalizer then leave both to the caller.
        /// </summary>
        private bool blnCallerConnection = false;

        /// <summary>
        /// Tells the constructor that takes a source how to read its connection argument: as a
        /// configuration entry name or as the connection string itself.
        /// </summary>
        public enum ConnectionStringSource
        {
            ConfigurationFile = 0,
            Parameter = 1,
        }

        /// <summary>
        /// MakeContainsSearchCondition writes the member name itself as text between terms.
        /// </summary>
        public enum FTSOperators
        {
            AND = 0,
            OR = 1,
            NEAR = 2
        }

        public string ConnectionString { get; set; } = string.Empty;

        #region Constructores
        /// <summary>
        /// Reads the connection string through the virtual SetConnectionString; no connection is
        /// opened until VerifyConnection runs.
        /// </summary>
        public SqlCommand()
        {
            SetConnectionString();
        }

        [Obsolete("Use el nuevo constructor SqlCommand(ConnectionStringSource, Connection)")]
        public SqlCommand(string connection)
        {
            ConnectionString = connection;
        }

        /// <summary>
        /// A source value outside the two members leaves ConnectionString empty. With
        /// ConfigurationFile, a null or empty name falls back to the first entry of the
        /// application's configuration file.
        /// </summary>
        public SqlCommand(ConnectionStringSource source, string connection, params string[] format)
        {
            if (source == ConnectionStringSource.ConfigurationFile)
            {
                ConnectionString = GetConnectionString(connection);
            }
            else if (source == ConnectionStringSource.Parameter)
            {
                ConnectionString = connection;
            }

            if (format != null && format.Length > 0)
            {
                // This runs only when format arguments are given, and any literal braces in the
                // connection string must then be escaped. For example, "Server={0};Database={1}"
                // with ("db1", "Sales") gives "Server=db1;Database=Sales".
                ConnectionString = string.Format(ConnectionString, format);
            }
        }

        public SqlCommand(SqlConnection connection, SqlTransaction transaction, string commandText, CommandType cmdType)
        {
            // This wraps a caller-owned connection and transaction. Executes leave the connection
            // open, because objTransaction is set here, and Dispose leaves both to the caller.
            this.objCommand = new System.Data.SqlClient.SqlCommand(commandText, connection, transaction) { CommandType = cmdType };
            // A null transaction leaves objTransaction null, so executes then close the caller's
            // connection after each run.
            this.objTransaction = transaction;
            this.blnCallerConnection = true;
        }

        /// <summary>
        /// transaction must be non-null, because its Connection is read before the body runs; the
        /// wrapper then joins that connection and transaction.
        /// </summary>
        public SqlCommand(SqlTransaction transaction, string commandText, CommandType cmdType)
            : this(transaction.Connection, transaction, commandText, cmdType)
        { }

        /// <summary>
        /// SetConnectionString runs first, and the argument then replaces its result.
        /// </summary>
        public SqlCommand(string connection, string command)
        {
            SetConnectionString();
            ConnectionString = connection;
            objCommand.CommandText = command;
        }

        /// <summary>
        /// The static Execute helpers build their wrapper with this constructor. The connection
        /// string comes from configuration, and the parameters are added in the order given; a null
        /// array adds none.
        /// </summary>
        public SqlCommand(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            SetConnectionString();

            objCommand.CommandType = cmdType;
            objCommand.CommandText = commandText;
            if (@params != null)
            {
                foreach (SqlParameter parameter in @params)
                {
                    objCommand.Parameters.Add(parameter);
                }
            }
        }

        ~SqlCommand()
        {
            // The finalizer closes any open connection of its own before disposing, and swallows
            // errors from the close.
            if (!blnCallerConnection && (objCommand.Connection != null) && (objCommand.Connection.State != ConnectionState.Closed))
            {
                try
                {
                    objCommand.Connection.Close();
                }
                catch
                {
                }
            }

            Dispose();
        }

        /// <summary>
        /// The transaction and connection are disposed only when the wrapper owns them, and the
        /// inner command is always disposed. SuppressFinalize keeps the finalizer from running
        /// Dispose a second time.
        /// </summary>
        public void Dispose()
        {
            if (objTransaction != null && !blnCallerConnection)
            {
                objTransaction.Dispose();
            }

            if (objCommand != null)
            {
                if (objCommand.Connection != null && !blnCallerConnection)
                {
                    objCommand.Connection.Dispose();
                }

                objCommand.Dispose();
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Virtual and called from constructors, so an override runs before the body of a subclass
        /// constructor.
        /// </summary>
        public virtual void SetConnectionString()
        {
            ConnectionString = GetConnectionString();
        }

        /// <summary>
        /// Throws while a transaction begun or wrapped here is active, so Commit or Rollback must
        /// come first. When no connection exists yet, nothing happens.
        /// </summary>
        public void Close()
        {
            if (objTransaction != null)
            {
                throw new DataException(Exceptions.CloseDBWithTransaction);
            }
            if (objCommand.Connection != null)
            {
                objCommand.Connection.Close();
            }
        }

        /// <summary>
        /// Every execute path calls this first. With no connection it creates one and opens it. It
        /// replaces a connection that is not open with a new one built from ConnectionString,
        /// unless a transaction is attached, because that transaction is tied to the old
        /// connection. When Database is set, it switches to that database on every call.
        /// </summary>
        public void VerifyConnection()
        {
            if (objCommand.Connection == null)
            {
                objCommand.Connection = new SqlConnection(ConnectionString);
                objCommand.Connection.Close();
                objCommand.Connection.Open();
            }
            else if (objCommand.Connection.State != ConnectionState.Open) // Si tiene una conexion cerrada.
            {
                if (objCommand.Transaction != null)
                {
                    throw new Exception(Exceptions.ConnectionError);
                }

                objCommand.Connection = new SqlConnection(ConnectionString);
                objCommand.Connection.Close();
                objCommand.Connection.Open();
            }

            if (!String.IsNullOrEmpty(Database))
            {
                objCommand.Connection.ChangeDatabase(Database);
            }
        }

        /// <summary>
        /// Reading it opens the connection as a side effect, so the inner command comes back ready
        /// to run.
        /// </summary>
        public System.Data.SqlClient.SqlCommand Command
        {
            get 
            {
                VerifyConnection();
                return objCommand;
            }
        }

        public string Database { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Setting it changes only the inner command's transaction. objTransaction, IsTransactioned
        /// and the close-after-execute checks are not affected.
        /// </summary>
        public SqlTransaction Transaction
        {
            get
            {
                return this.objCommand.Transaction;
            }
            set
            {
                this.objCommand.Transaction = value;
            }
        }

        public CommandType CommandType
        {
            get
            {
                return this.objCommand.CommandType;
            }
            set
            {
                this.objCommand.CommandType = value;
            }
        }

        public string CommandText
        {
            get
            {
                return this.objCommand.CommandText;
            }
            set
            {
                this.objCommand.CommandText = value;
            }
        }

        public SqlParameterCollection Parameters
        {
            get
            {
                return this.objCommand.Parameters;
            }
        }

        /// <summary>
        /// The getter opens a connection when needed, and the setter assigns one without opening
        /// it. If an assigned connection is not open and has no transaction attached,
        /// VerifyConnection later replaces it.
        /// </summary>
        public SqlConnection Connection
        {
            get
            {
                VerifyConnection();
                return this.objCommand.Connection;
            }
            set
            {
                this.objCommand.Connection = value;
            }
        }

        public bool IsTransactioned
        {
            get
            {
                return objTransaction != null;
            }
        }

        #endregion

        #region Transactions

        /// <summary>
        /// VerifyConnection runs first, so the transaction starts on an open connection. Both
        /// fields are set, so executes leave the connection open until Commit or Rollback.
        /// </summary>
        public void BeginTransaction()
        {
            VerifyConnection();

            objTransaction = objCommand.Connection.BeginTransaction();
            objCommand.Transaction = objTransaction;
        }

        public void BeginTransaction(IsolationLevel isolationLevel)
        {
            VerifyConnection();

            objTransaction = objCommand.Connection.BeginTransaction(isolationLevel);
            objCommand.Transaction = objTransaction;
        }

        /// <summary>
        /// Throws NullReferenceException when no transaction is active. Clearing both fields lets
        /// the next execute outside a transaction close the connection; this method leaves the
        /// connection open.
        /// </summary>
        public void Commit()
        {
            this.objTransaction.Commit();
            this.objTransaction = null;
            this.objCommand.Transaction = null;
        }

        public void Rollback()
        {
            this.objTransaction.Rollback();
            this.objTransaction = null;
            this.objCommand.Transaction = null;
        }
        #endregion
    }
}
