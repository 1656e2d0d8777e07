/*
 * Wraps an OLE DB command together with the connection it runs on. A connection is opened when a
 * command runs and closed after each execution, unless a transaction begun through this wrapper is
 * pending. Each execute helper first reaches VerifyConnection, directly or through
 * ExecuteArrayList, which creates or replaces the connection from ConnectionString. The helper
 * then runs the command and turns the result into a DataSet, a table, a typed scalar or a typed
 * array. The objTransaction field, set by BeginTransaction and cleared by Commit or Rollback, is
 * the shared state that decides whether Close and the helpers leave the connection open. The
 * static overloads build a short-lived wrapper from the config-file connection string, run one
 * helper and dispose it, except the reader overloads, which hand the open connection to the
 * returned reader.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using Privovik.Data.OleDbClient.Properties;

namespace Privovik.Data.OleDbClient
{
    public class OleDbCommand : IDisposable
    {

        #region Variables globales de la clase
        /// <summary>
        /// Set only by BeginTransaction. While it is non-null, Close throws and the execute helpers
        /// skip closing, so several commands share one open connection until Commit or Rollback.
        /// </summary>
        private OleDbTransaction objTransaction = null;
        /// <summary>
        /// Starts empty; each constructor fills it through SetConnectionString, and the overloads
        /// that take a connection string then replace it with the caller's value.
        /// </summary>
        private string strConnection = string.Empty;

        /// <summary>
        /// The command owns its connection: Dispose disposes it, including one assigned through the
        /// Connection setter.
        /// </summary>
        private System.Data.OleDb.OleDbCommand objCommand = new System.Data.OleDb.OleDbCommand();
        #endregion

        #region Constructor

        /// <summary>
        /// Uses the config-file connection string; CommandText must be set before any execute
        /// helper is called.
        /// </summary>
        public OleDbCommand()
        {
            SetConnectionString();
        }


        public OleDbCommand(string Conexion)
        {
            SetConnectionString();
            // Replaces the value SetConnectionString just stored, so the argument wins even when
            // the config file declares connection strings.
            strConnection = Conexion;
        }


        public OleDbCommand(string Conexion, string Command)
        {
            SetConnectionString();

            strConnection = Conexion;
            objCommand.CommandText = Command;
        }


        /// <summary>
        /// This overload leaves ConnectionString as SetConnectionString set it: the first
        /// connection string of the config file, unless a subclass override supplies another.
        /// </summary>
        public OleDbCommand(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            SetConnectionString();

            objCommand.CommandType = CmdType;
            objCommand.CommandText = CommandText;
            if (Params != null)
                foreach (OleDbParameter p in Params) objCommand.Parameters.Add(p);
        }


        /// <summary>
        /// Runs only when neither Dispose nor GC.SuppressFinalize has been called on this instance.
        /// Close errors are swallowed because an exception escaping a finalizer ends the process;
        /// Dispose then releases the transaction and the connection.
        /// </summary>
        ~OleDbCommand()
        {
            if (objCommand.Connection != null)
                if (objCommand.Connection.State != ConnectionState.Closed)
                    try { objCommand.Connection.Close(); }
                    catch { }

            Dispose();
        }
        #endregion


        #region IDisposable Members

        /// <summary>
        /// The pending transaction is disposed before the connection it belongs to, then the
        /// connection, then the command.
        /// </summary>
        public void Dispose()
        {
            if (this.objTransaction != null)
                this.objTransaction.Dispose();

            if (objCommand != null)
            {
                if (objCommand.Connection != null)
                    objCommand.Connection.Dispose();
                objCommand.Dispose();
            }
        }

        #endregion

        #region Configuración de la cadena de conexión

        /// <summary>
        /// Takes the first connection string of the application's own config file, not one
        /// inherited from the machine-level configuration.
        /// </summary>
        public virtual void SetConnectionString()
        {
            // IsPresent is true only for entries declared in the application's own config file, so
            // inherited machine-level entries are skipped and the first declared entry wins.
            foreach (System.Configuration.ConnectionStringSettings objSettings in System.Configuration.ConfigurationManager.ConnectionStrings)
                if (objSettings.ElementInformation.IsPresent)
                {
                    ConnectionString = objSettings.ConnectionString;
                    return;
                }
            // Reached when the application's file declares none: the first entry of the merged
            // collection is used, which can come from machine-level configuration.
            ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[0].ConnectionString;
        }

        #endregion


        #region Métodos

        /// <summary>
        /// Closing with a transaction pending would end that transaction's connection. The
        /// connection object stays attached to the command, so VerifyConnection later replaces it
        /// with a new one.
        /// </summary>
        public void Close()
        {
            if (objTransaction != null)
                throw new DataException(Resources.CloseDBWithTransaction);

            if (objCommand.Connection != null) objCommand.Connection.Close();
        }



        /// <summary>
        /// Makes sure the command has an open connection before it runs. A missing connection is
        /// created from ConnectionString and opened; one that is not open is replaced by a new
        /// connection rather than reopened.
        /// </summary>
        public void VerifyConnection()
        {
            if (objCommand.Connection == null)
            {
                objCommand.Connection = new System.Data.OleDb.OleDbConnection(ConnectionString);
                objCommand.Connection.Close();
                objCommand.Connection.Open();
            }
            else
            {
                // Any state other than Open leads here, for example Closed after Close() or Broken
                // after a failure.
                if (objCommand.Connection.State != ConnectionState.Open)
                {
                    // A transaction is tied to the connection it began on, so a replacement could
                    // not carry it. This checks the command's Transaction, so one set through the
                    // Transaction property also blocks reconnection.
                    if (objCommand.Transaction != null)
                        throw new Exception(Resources.ConnectionError);
                    else
                    {
                        objCommand.Connection = new System.Data.OleDb.OleDbConnection(ConnectionString);
                        objCommand.Connection.Close();
                        objCommand.Connection.Open();
                    }
                }

            }
        }


        #endregion


        #region Propiedades públicas
        /// <summary>
        /// Getting the command opens its connection as a side effect, so a caller can run it
        /// directly. The wrapper then no longer decides when that connection closes.
        /// </summary>
        public System.Data.OleDb.OleDbCommand Command
        {
            get
            {
                VerifyConnection();
                return objCommand;
            }
        }


        public string ConnectionString { get { return strConnection; } set { strConnection = value; } }


        /// <summary>
        /// Sets only the command's transaction, not objTransaction. IsTransactioned therefore stays
        /// false, and the helpers still close the connection after each execution.
        /// </summary>
        public OleDbTransaction Transaction
        {
            get { return objCommand.Transaction; }
            set { objCommand.Transaction = value; }
        }


        public CommandType CommandType
        {
            get { return objCommand.CommandType; }
            set { objCommand.CommandType = value; }
        }


        public string CommandText
        {
            get { return objCommand.CommandText; }
            set { objCommand.CommandText = value; }
        }


        public OleDbParameterCollection Parameters
        {
            get { return objCommand.Parameters; }
        }


        /// <summary>
        /// The getter opens or replaces the connection first; the setter attaches the given
        /// connection, which Dispose will later dispose.
        /// </summary>
        public OleDbConnection Connection
        {
            get
            {
                VerifyConnection();
                return objCommand.Connection;
            }
            set { objCommand.Connection = value; }
        }


        /// <summary>
        /// True only between BeginTransaction and Commit or Rollback.
        /// </summary>
        public bool IsTransactioned
        {
            get { return (objTransaction != null); }
        }
        #endregion


        #region Métodos públicos

        #region Transaction

        /// <summary>
        /// An OLE DB transaction begins on an open connection, hence VerifyConnection first. The
        /// transaction is stored in both places so the command enlists in it and Close and the
        /// helpers see it.
        /// </summary>
        public void BeginTransaction()
        {
            VerifyConnection();

            objTransaction = objCommand.Connection.BeginTransaction();
            objCommand.Transaction = objTransaction;
        }

        public void BeginTransaction(IsolationLevel IsolationLevel)
        {
            VerifyConnection();

            objTransaction = objCommand.Connection.BeginTransaction(IsolationLevel);
            objCommand.Transaction = objTransaction;
        }


        /// <summary>
        /// Requires a prior BeginTransaction, since objTransaction is null otherwise. Clearing both
        /// references leaves the connection open; the next helper run outside a transaction closes
        /// it.
        /// </summary>
        public void Commit()
        {
            objTransaction.Commit();

            objTransaction = null;
            objCommand.Transaction = null;
        }


        /// <summary>
        /// Same precondition and cleanup as Commit. After this, helpers close the connection again
        /// after each execution.
        /// </summary>
        public void Rollback()
        {
            objTransaction.Rollback();

            objTransaction = null;
            objCommand.Transaction = null;
        }
        #endregion


        #region Ejecución Comandos

        #region Propiedad

        /// <summary>
        /// Outside a transaction the connection closes after every call, so repeated calls on one
        /// instance each get a new connection from VerifyConnection. Inside one it stays open for
        /// the next command. Returns the provider's affected-row count.
        /// </summary>
        public int ExecuteNonQuery()
        {
            VerifyConnection();

            int r = objCommand.ExecuteNonQuery();
            if (objTransaction == null)
                Close();

            return r;
        }

        /// <param name="behavior">Opciones de ejecución de la propiedad CommandText</param>
        public OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            VerifyConnection();

            return objCommand.ExecuteReader(behavior);
        }

        /// <summary>
        /// Default behavior: the connection stays open after the reader closes, until Close or
        /// Dispose is called.
        /// </summary>
        public OleDbDataReader ExecuteReader()
        {
            VerifyConnection();

            return objCommand.ExecuteReader();
        }


        public DataSet ExecuteDataSet()
        {
            VerifyConnection();

            DataSet ds = new DataSet();
            // An adapter leaves an already-open connection open after Fill, hence the explicit
            // Close below.
            OleDbDataAdapter da = new OleDbDataAdapter(objCommand);
            da.Fill(ds);
            da.Dispose();
            if (objTransaction == null) Close();
            return ds;
        }

        /// <summary>
        /// Fills the first result set into an unnamed table.
        /// </summary>
        public DataTable ExecuteDataTable()
        {
            VerifyConnection();

            DataTable dt = new DataTable();
            OleDbDataAdapter da = new OleDbDataAdapter(objCommand);
            da.Fill(dt);
            da.Dispose();
            if (objTransaction == null) Close();
            return dt;
        }
        public DataTable ExecuteDataTable(string TableName)
        {
            VerifyConnection();

            // The name is set before Fill, and Fill keeps the name of the table it is given.
            DataTable dt = new DataTable(TableName);
            OleDbDataAdapter da = new OleDbDataAdapter(objCommand);
            da.Fill(dt);
            da.Dispose();
            if (objTransaction == null) Close();
            return dt;
        }

        public object ExecuteScalar()
        {
            VerifyConnection();

            // Returns the first column of the first row: null when there are no rows, DBNull when
            // the value is SQL NULL. Neither case is converted here.
            object ob = objCommand.ExecuteScalar();
            if (objTransaction == null) Close();
            return ob;
        }
        /// <summary>
        /// No row gives false. This helper never calls Close; outside a transaction the reader's
        /// CloseConnection closes the connection when the using block ends.
        /// </summary>
        public bool ExecuteBoolean()
        {
            VerifyConnection();

            // Outside a transaction, CloseConnection closes the connection when the reader closes.
            using (IDataReader dr = objCommand.ExecuteReader(objTransaction == null ? CommandBehavior.CloseConnection : CommandBehavior.Default))
            {
                // Only column 0 of the first row is read; later rows are ignored.
                if (dr.Read()) return dr.GetBoolean(0);
                return false;
            }
        }
        public DateTime? ExecuteNDateTime()
        {
            VerifyConnection();

            object ob = objCommand.ExecuteScalar();

            if (objTransaction == null) Close();

            // No rows and SQL NULL both give null; any other value goes through
            // Convert.ToDateTime.
            if (ob == null || ob == DBNull.Value)
                return null;


            return Convert.ToDateTime(ob);
        }
        public short ExecuteInt16()
        {
            VerifyConnection();

            object ob = objCommand.ExecuteScalar();
            if (objTransaction == null) Close();
            // Convert.ToInt16 turns a null (no rows) into 0, so no rows and SQL NULL both give 0.
            // A value outside -32768..32767, for example 40000, makes Convert throw
            // OverflowException.
            return (ob != DBNull.Value) ? Convert.ToInt16(ob) : (short)0;
        }
        public Int16[] ExecuteArrayInt16()
        {
            // Takes column 0 of every row. ArrayList.CopyTo does not convert elements, so each
            // value must already be a boxed Int16 and not NULL, or the copy throws.
            ArrayList arr = ExecuteArrayList();
            Int16[] reti = new Int16[arr.Count];
            arr.CopyTo(reti);

            return reti;
        }
        public int ExecuteInt32()
        {
            VerifyConnection();

            object ob = objCommand.ExecuteScalar();
            if (objTransaction == null) Close();
            // For example, an empty result set makes ExecuteScalar return null, and
            // Convert.ToInt32(null) gives 0, so this 0 looks the same as a stored 0. ExecuteNInt32
            // tells the two apart.
            return (ob != DBNull.Value) ? Convert.ToInt32(ob) : 0;
        }
        public Int32? ExecuteNInt32()
        {
            VerifyConnection();

            object ob = objCommand.ExecuteScalar();
            if (objTransaction == null) Close();
            // Unlike ExecuteInt32, no rows and SQL NULL give null instead of 0.
            if (ob == null || ob == DBNull.Value)
                return null;

            return Convert.ToInt32(ob);
        }
        /// <summary>
        /// Uses SingleResult, and outside a transaction CloseConnection, so the connection closes
        /// with the reader as the other helpers close it.
        /// </summary>
        public bool? ExecuteNBool()
        {
            VerifyConnection();

            // The nullable cast gives both branches of the conditional the type bool?. No row or a
            // NULL first column yields null.
            using (IDataReader dr = objCommand.ExecuteReader(objTransaction == null ? CommandBehavior.SingleResult | CommandBehavior.CloseConnection : CommandBehavior.SingleResult))
                return (dr.Read() && !dr.IsDBNull(0)) ? (bool?)dr.GetBoolean(0) : null;
        }
        public int[] ExecuteArrayInt32()
        {
            ArrayList arr = ExecuteArrayList();
            // As with the Int16 array, each element must already be a boxed Int32 for CopyTo to
            // succeed.
            Int32[] reti = new Int32[arr.Count];
            arr.CopyTo(reti);

            return reti;
        }
        public Int64 ExecuteInt64()
        {
            VerifyConnection();

            object ob = objCommand.ExecuteScalar();
            if (objTransaction == null) Close();
            return (ob != DBNull.Value) ? Convert.ToInt64(ob) : 0;
        }
        public Int64[] ExecuteArrayInt64()
        {
            ArrayList arr = ExecuteArrayList();
            Int64[] reti = new Int64[arr.Count];
            arr.CopyTo(reti);

            return reti;
        }

        public decimal ExecuteDecimal()
        {
            VerifyConnection();

            object ob = objCommand.ExecuteScalar();
            if (objTransaction == null) Close();
            return (ob != DBNull.Value) ? Convert.ToDecimal(ob) : 0;
        }
        public decimal[] ExecuteArrayDecimal()
        {
            ArrayList arr = ExecuteArrayList();
            decimal[] reti = new decimal[arr.Count];
            arr.CopyTo(reti);

            return reti;
        }
        public double ExecuteDouble()
        {
            VerifyConnection();

            object ob = objCommand.ExecuteScalar();
            if (objTransaction == null) Close();
            return (ob != DBNull.Value) ? Convert.ToDouble(ob) : 0;
        }
        public double[] ExecuteArrayDouble()
        {
            ArrayList arr = ExecuteArrayList();
            double[] reti = new double[arr.Count];
            arr.CopyTo(reti);

            return reti;
        }
        public byte ExecuteByte()
        {
            VerifyConnection();

            object ob = objCommand.ExecuteScalar();
            if (objTransaction == null) Close();
            // Values outside 0..255 make Convert.ToByte throw OverflowException.
            return (ob != DBNull.Value) ? Convert.ToByte(ob) : (byte)0;
        }
        public byte[] ExecuteArrayByte()
        {
            ArrayList arr = ExecuteArrayList();
            byte[] reti = new byte[arr.Count];
            arr.CopyTo(reti);

            return reti;
        }
        /// <summary>
        /// Returns one binary value, the first column of the first row, or null when there is no
        /// row or the value is NULL. The cast requires a binary column.
        /// </summary>
        public byte[] ExecuteBytes()
        {
            VerifyConnection();

            byte[] ret = null;
            // SingleResult without CloseConnection leaves the connection open, so Close below
            // closes it outside a transaction.
            using (OleDbDataReader drd = objCommand.ExecuteReader(CommandBehavior.SingleResult))
            {
                if (drd.Read() && drd[0] != DBNull.Value) ret = (byte[])drd[0];
                drd.Close();
            }

            if (objTransaction == null) Close();

            return ret;
        }
        public string ExecuteString()
        {
            VerifyConnection();

            object ob = objCommand.ExecuteScalar();
            if (objTransaction == null) Close();
            // No rows (a null result) and a SQL NULL (DBNull) both give null.
            return (ob == null || ob == DBNull.Value) ? null : ob.ToString();
        }
        public string[] ExecuteArrayString()
        {
            ArrayList arr = ExecuteArrayList();
            string[] reti = new string[arr.Count];
            arr.CopyTo(reti);

            return reti;
        }

        /// <summary>
        /// Shared by every ExecuteArray helper. It collects column 0 of each row in order and
        /// ignores other columns; for example, rows holding 1, NULL and 3 give [1, null, 3].
        /// </summary>
        private ArrayList ExecuteArrayList()
        {
            VerifyConnection();

            // The connection is closed below, and only outside a transaction.
            OleDbDataReader drd = objCommand.ExecuteReader();
            ArrayList arr = new ArrayList();
            // A NULL is kept as null, which a string array can hold.
            while (drd.Read()) { arr.Add(drd.IsDBNull(0) ? null : drd[0]); }
            drd.Close();
            if (objTransaction == null) Close();
            return arr;
        }

        #endregion

        #region Static

        /// <summary>
        /// Executes a non query to the DB
        /// </summary>
        /// <param name="CommandText">Command to be executed</param>
        /// <param name="CmdType">Command type</param>
        /// <param name="Params">Array of parameters</param>
        public static int ExecuteNonQuery(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            // Each static overload of this shape builds a wrapper with the config-file connection
            // string and runs one instance helper. The using block disposes the wrapper and its
            // connection even if the helper throws.
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteNonQuery();
        }


        /// <summary>
        /// The wrapper is neither disposed nor finalized here. The connection stays open until
        /// the reader is closed with CloseConnection.
        /// </summary>
        public static OleDbDataReader ExecuteReader(CommandBehavior behavior, string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params);
            OleDbDataReader drd = Comm.ExecuteReader(behavior);
            // Once the wrapper is unreachable, its finalizer would close and dispose the
            // connection the returned reader still uses; suppressing finalization prevents that.
            GC.SuppressFinalize(Comm);
            return drd;
        }


        public static OleDbDataReader ExecuteReader(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            // The connection closes with the reader, as no wrapper is left to close it.
            OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params);
            OleDbDataReader drd = Comm.ExecuteReader(CommandBehavior.CloseConnection);
            GC.SuppressFinalize(Comm);
            return drd;
        }

        /// <summary>
        /// Every result set returned becomes one table of the DataSet.
        /// </summary>
        public static DataSet ExecuteDataSet(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteDataSet();
        }

        public static DataTable ExecuteDataTable(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteDataTable();
        }

        public static DataTable ExecuteDataTable(string TableName, string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteDataTable(TableName);
        }

        public static object ExecuteScalar(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteScalar();
        }

        public static bool ExecuteBoolean(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteBoolean();
        }


        public static Int16 ExecuteInt16(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteInt16();
        }

        public static Int16[] ExecuteArrayInt16(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteArrayInt16();
        }

        public static int ExecuteInt32(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteInt32();
        }

        /// <summary>
        /// Keeps no rows and SQL NULL apart from a stored 0 by returning null.
        /// </summary>
        public static Int32? ExecuteNInt32(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteNInt32();
        }

        public static bool? ExecuteNBool(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteNBool();
        }

        public static Int32[] ExecuteArrayInt32(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteArrayInt32();
        }

        public static Int64 ExecuteInt64(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteInt64();
        }

        public static Int64[] ExecuteArrayInt64(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteArrayInt64();
        }
        public static decimal ExecuteDecimal(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteDecimal();
        }

        public static decimal[] ExecuteArrayDecimal(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteArrayDecimal();
        }

        public static double ExecuteDouble(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteDouble();
        }

        public static double[] ExecuteArrayDouble(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteArrayDouble();
        }

        public static byte ExecuteByte(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteByte();
        }

        public static byte[] ExecuteArrayByte(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteArrayByte();
        }


        /// <summary>
        /// Returns a single binary value, whereas ExecuteArrayByte returns one byte per row.
        /// </summary>
        public static byte[] ExecuteBytes(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteBytes();
        }

        public static string ExecuteString(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteString();
        }


        public static string[] ExecuteArrayString(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteArrayString();
        }

        /// <summary>
        /// Returns the untyped list of first-column values, with NULLs kept as null elements.
        /// </summary>
        private static ArrayList ExecuteArrayList(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
        {
            using (OleDbCommand Comm = new OleDbCommand(CommandText, CmdType, Params))
                return Comm.ExecuteArrayList();
        }

        #endregion

        #endregion

        #endregion
    }
}
