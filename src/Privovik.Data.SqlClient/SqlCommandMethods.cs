/*
 * Adds the execute methods and helpers of the command wrapper. Instance methods open the
 * connection through VerifyConnection and run the inner command. Most then call Close unless a
 * transaction from BeginTransaction or the wrapping constructor is active, so outside a
 * transaction the connection ends closed; the reader-returning methods, BeginExecuteNonQuery and
 * ExecuteNonQueryAsync leave it open. Typed scalar methods convert the first column of the first
 * row, and list methods read column 0 of every row. Static overloads build a wrapper from the
 * configured connection string, run one instance method and dispose it. Further static helpers
 * build XML lists as SqlXml and full-text CONTAINS conditions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace Privovik.Data.SqlClient
{
    public partial class SqlCommand : IDisposable
    {
        #region Methods

        #region  Async Connections and Transactions

        /// <summary>
        /// Nothing here ends the operation or closes the connection; the returned IAsyncResult
        /// belongs to the inner command.
        /// </summary>
        public IAsyncResult BeginExecuteNonQuery()
        {
            VerifyConnection();

            return objCommand.BeginExecuteNonQuery();
        }

        public IAsyncResult BeginExecuteNonQuery(AsyncCallback callback, object objectState)
        {
            VerifyConnection();

            return objCommand.BeginExecuteNonQuery(callback, objectState);
        }

        #endregion

        #region Async Execute Commands

        /// <summary>
        /// Unlike ExecuteNonQuery, this does not close the connection when the command finishes,
        /// even outside a transaction.
        /// </summary>
        public async Task<int> ExecuteNonQueryAsync()
        {
            VerifyConnection();

            return await objCommand.ExecuteNonQueryAsync();
        }

        public async Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken)
        {
            VerifyConnection();

            return await objCommand.ExecuteNonQueryAsync(cancellationToken);
        }

        /// <summary>
        /// The returned reader keeps the connection open. It closes along with the reader only when
        /// the behavior passed includes CloseConnection; otherwise Close or Dispose on the wrapper
        /// closes it.
        /// </summary>
        public async Task<SqlDataReader> ExecuteReaderAsync()
        {
            VerifyConnection();

            return await objCommand.ExecuteReaderAsync();
        }

        public async Task<SqlDataReader> ExecuteReaderAsync(CommandBehavior behavior, CancellationToken cancellationToken)
        {
            VerifyConnection();

            return await objCommand.ExecuteReaderAsync(behavior, cancellationToken);
        }

        public async Task<SqlDataReader> ExecuteReaderAsync(CancellationToken cancellationToken)
        {
            VerifyConnection();

            return await objCommand.ExecuteReaderAsync(cancellationToken);
        }

        public async Task<SqlDataReader> ExecuteReaderAsync(CommandBehavior behavior)
        {
            VerifyConnection();

            return await objCommand.ExecuteReaderAsync(behavior);
        }

        #endregion

        #region Async Execute Data Commands

        /// <summary>
        /// Renames the result tables by position after the fill. Extra names are ignored, and extra
        /// tables keep the adapter's names: names ("Orders") with two result sets give Orders and
        /// Table1.
        /// </summary>
        public async Task<DataSet> ExecuteDataSetAsync(params string[] tablesName)
        {
            DataSet objDS = await ExecuteDataSetAsync();
            if (objDS != null)
            {
                for (int i = 0; i < tablesName.Length && i < objDS.Tables.Count; i++)
                {
                    objDS.Tables[i].TableName = tablesName[i];
                }
            }
            return objDS;
        }

        public async Task<DataSet> ExecuteDataSetAsync(CancellationToken cancellationToken, params string[] tablesName)
        {
            DataSet objDS = await ExecuteDataSetAsync(cancellationToken);
            if (objDS != null)
            {
                for (int i = 0; i < tablesName.Length && i < objDS.Tables.Count; i++)
                {
                    objDS.Tables[i].TableName = tablesName[i];
                }
            }
            return objDS;
        }

        /// <summary>
        /// The synchronous Fill runs on a thread-pool thread through Task.Run, and the close runs
        /// inside that same task, so the connection is already closed when the await completes. If
        /// Fill throws, Close is skipped and the exception surfaces at the await.
        /// </summary>
        public async Task<DataSet> ExecuteDataSetAsync()
        {
            DataSet objDS = new DataSet();

            await Task.Run(() =>
            {
                VerifyConnection();

                using (SqlDataAdapter objDataAdapter = new SqlDataAdapter(objCommand))
                {
                    objDataAdapter.Fill(objDS);
                }

                if (this.objTransaction == null)
                {
                    Close();
                }
            });
            return objDS;
        }

        /// <summary>
        /// The token goes only to Task.Run, so it can stop the work before it starts but cannot
        /// interrupt a Fill that is already running.
        /// </summary>
        public async Task<DataSet> ExecuteDataSetAsync(CancellationToken cancellationToken)
        {
            DataSet objDS = new DataSet();

            await Task.Run(() =>
            {
                VerifyConnection();

                using (SqlDataAdapter objDataAdapter = new SqlDataAdapter(objCommand))
                {
                    objDataAdapter.Fill(objDS);
                }

                if (this.objTransaction == null)
                {
                    Close();
                }
            }, cancellationToken);

            return objDS;
        }

        /// <summary>
        /// Filling a DataTable loads only the first result set.
        /// </summary>
        public async Task<DataTable> ExecuteDataTableAsync()
        {
            DataTable objTable = new DataTable();

            await Task.Run(() =>
            {
                VerifyConnection();

                using (SqlDataAdapter objDataAdapter = new SqlDataAdapter(objCommand))
                {
                    objDataAdapter.Fill(objTable);
                }

                if (this.objTransaction == null)
                {
                    Close();
                }
            });
            return objTable;
        }

        public async Task<DataTable> ExecuteDataTableAsync(CancellationToken cancellationToken)
        {
            DataTable objTable = new DataTable();

            await Task.Run(() =>
            {
                VerifyConnection();

                using (SqlDataAdapter objDataAdapter = new SqlDataAdapter(objCommand))
                {
                    objDataAdapter.Fill(objTable);
                }

                if (this.objTransaction == null)
                {
                    Close();
                }
            }, cancellationToken);

            return objTable;
        }

        /// <summary>
        /// The table keeps the given name; the fill and close steps are the same as in the unnamed
        /// overload.
        /// </summary>
        public async Task<DataTable> ExecuteDataTableAsync(string tableName)
        {
            DataTable objTable = new DataTable(tableName);

            await Task.Run(() =>
            {
                VerifyConnection();

                using (SqlDataAdapter objDataAdapter = new SqlDataAdapter(objCommand))
                {
                    objDataAdapter.Fill(objTable);
                }

                if (this.objTransaction == null)
                {
                    Close();
                }
            });

            return objTable;
        }

        /// <summary>
        /// As in the other token overloads, cancellation takes effect only before the task starts.
        /// </summary>
        public async Task<DataTable> ExecuteDataTableAsync(string tableName, CancellationToken cancellationToken)
        {
            DataTable objTable = new DataTable(tableName);

            await Task.Run(() =>
            {
                VerifyConnection();

                using (SqlDataAdapter objDataAdapter = new SqlDataAdapter(objCommand))
                {
                    objDataAdapter.Fill(objTable);
                }

                if (this.objTransaction == null)
                {
                    Close();
                }
            }, cancellationToken);

            return objTable;
        }

        #endregion

        #region Async Execute Scalar Commands

        /// <summary>
        /// Close runs only after a successful await; if the command faults, the connection stays
        /// open until the wrapper is closed or disposed.
        /// </summary>
        public async Task<object> ExecuteScalarAsync()
        {
            VerifyConnection();
            object objRet = await objCommand.ExecuteScalarAsync();
            if (this.objTransaction == null)
            {
                Close();
            }
            return objRet;
        }

        public async Task<object> ExecuteScalarAsync(CancellationToken cancellationToken)
        {
            VerifyConnection();
            object objRet = await objCommand.ExecuteScalarAsync(cancellationToken);
            if (this.objTransaction == null)
            {
                Close();
            }
            return objRet;
        }

        /// <summary>
        /// The as cast gives null for no row, for SQL NULL and for any non-string value. An int
        /// column therefore yields null here, where ExecuteString would give its text.
        /// </summary>
        public async Task<string> ExecuteStringAsync()
        {
            VerifyConnection();
            object objRet = await objCommand.ExecuteScalarAsync();
            if (this.objTransaction == null)
            {
                Close();
            }
            return objRet as string;
        }

        public async Task<string> ExecuteStringAsync(CancellationToken cancellationToken)
        {
            VerifyConnection();
            object objRet = await objCommand.ExecuteScalarAsync(cancellationToken);
            if (this.objTransaction == null)
            {
                Close();
            }
            return objRet as string;
        }

        #endregion

        #region Execute Return Value Commands

        /// <summary>
        /// Returns the ReturnValue parameter already present, if any, so repeated calls add no
        /// duplicate; a new one is added unnamed. Its Value is filled once the command runs.
        /// </summary>
        public SqlParameter AddReturnParameter()
        {
            foreach (SqlParameter param in Parameters)
            {
                if (param.Direction == ParameterDirection.ReturnValue)
                {
                    return param;
                }
            }

            return objCommand.Parameters.Add(new SqlParameter { Direction = ParameterDirection.ReturnValue });
        }

        /// <summary>
        /// Reuses or adds a ReturnValue parameter, runs the command as a non-query and reads that
        /// parameter afterwards. The result is the return status, not any result set.
        /// </summary>
        public object ExecuteReturnValue()
        {
            VerifyConnection();

            SqlParameter objParRet = null;
            foreach (SqlParameter par in Parameters)
            {
                if (par.Direction == ParameterDirection.ReturnValue)
                {
                    objParRet = par;
                    break;
                }
            }
            if (objParRet == null)
            {
                objParRet = new SqlParameter { Direction = ParameterDirection.ReturnValue };
                objCommand.Parameters.Add(objParRet);
            }
            objCommand.ExecuteNonQuery();
            if (this.objTransaction == null)
            {
                Close();
            }
            return objParRet.Value;
        }

        /// <summary>
        /// Convert.ToInt32 turns a null Value into 0 and throws InvalidCastException on DBNull.
        /// </summary>
        public int ExecuteReturnInt32()
        {
            return Convert.ToInt32(ExecuteReturnValue());
        }

        /// <summary>
        /// The wrapper reads its connection string from configuration and is disposed after the
        /// call.
        /// </summary>
        public static int ExecuteReturnInt32(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteReturnInt32();
            }
        }

        /// <summary>
        /// Uses the same conversion as ExecuteReturnInt32, with a 64-bit result.
        /// </summary>
        public long ExecuteReturnInt64()
        {
            return Convert.ToInt64(ExecuteReturnValue());
        }

        public static long ExecuteReturnInt64(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteReturnInt64();
            }
        }

        /// <summary>
        /// Convert.ToInt16 throws OverflowException for return values outside -32768 to 32767, such
        /// as 40000.
        /// </summary>
        public short ExecuteReturnInt16()
        {
            return Convert.ToInt16(ExecuteReturnValue());
        }

        /// <summary>
        /// The declared return type widens the 16-bit result to long.
        /// </summary>
        public static long ExecuteReturnInt16(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteReturnInt16();
            }
        }

        #endregion

        #region Query commands

        /// <summary>
        /// Returns the inner command's affected-row count; the connection is closed afterwards only
        /// outside a transaction.
        /// </summary>
        public int ExecuteNonQuery()
        {
            VerifyConnection();

            int intRet = objCommand.ExecuteNonQuery();
            if (this.objTransaction == null)
            {
                Close();
            }
            return intRet;
        }

        /// <summary>
        /// Splits CommandText on GO lines. Matching is case-sensitive and needs a newline before
        /// GO, so a leading GO or a lowercase go does not split: "A\nGO\nB" runs A and then B.
        /// </summary>
        public void ExecuteNonQueries()
        {
            ExecuteNonQueries(new string[] { "\nGO\r\n", "\nGO\n" });
        }

        public void ExecuteNonQueries(string separator)
        {
            ExecuteNonQueries(new string[] { separator });
        }

        /// <summary>
        /// Each piece runs through ExecuteNonQuery. Outside a transaction the connection closes
        /// after every piece, and VerifyConnection opens a new one for the next; inside a
        /// transaction all pieces share one connection. RemoveEmptyEntries drops only empty pieces,
        /// so a piece made only of whitespace is still executed.
        /// </summary>
        public void ExecuteNonQueries(string[] separators)
        {
            VerifyConnection();
            String strInitialCommandText = CommandText;
            try
            {
                foreach (String strCommandText in strInitialCommandText.Split(separators, StringSplitOptions.RemoveEmptyEntries))
                {
                    this.CommandText = strCommandText;
                    this.ExecuteNonQuery();
                }
            }
            catch
            {
                // CommandText is restored on failure, and after success below.
                CommandText = strInitialCommandText;
                throw;
            }
            CommandText = strInitialCommandText;
            if (objTransaction == null)
            {
                Close();
            }
        }

        /// <summary>
        /// The reader holds the connection open. The caller must close the reader, and the
        /// connection closes with it only when behavior includes CloseConnection.
        /// </summary>
        public SqlDataReader ExecuteReader(CommandBehavior behavior)
        {
            VerifyConnection();

            return objCommand.ExecuteReader(behavior);
        }

        /// <summary>
        /// Closing this reader leaves the connection open until Close or Dispose on the wrapper.
        /// </summary>
        public SqlDataReader ExecuteReader()
        {
            VerifyConnection();

            return objCommand.ExecuteReader();
        }

        /// <summary>
        /// Renames tables by position in the same way as the async overload; extra names are
        /// ignored.
        /// </summary>
        public DataSet ExecuteDataSet(params string[] tablesName)
        {
            DataSet objDS = ExecuteDataSet();
            if (objDS != null)
            {
                for (int i = 0; i < tablesName.Length && i < objDS.Tables.Count; i++)
                {
                    objDS.Tables[i].TableName = tablesName[i];
                }
            }
            return objDS;
        }

        /// <summary>
        /// Fill adds one table per result set, named Table, Table1 and so on.
        /// </summary>
        public DataSet ExecuteDataSet()
        {
            VerifyConnection();

            DataSet objDS = new DataSet();
            SqlDataAdapter objDataAdapter = new SqlDataAdapter(objCommand);

            objDataAdapter.Fill(objDS);
            objDataAdapter.Dispose();
            if (this.objTransaction == null)
            {
                Close();
            }
            return objDS;
        }

        /// <summary>
        /// Only the first result set is loaded.
        /// </summary>
        public DataTable ExecuteDataTable()
        {
            VerifyConnection();

            DataTable objDT = new DataTable();
            using (SqlDataAdapter objDataAdapter = new SqlDataAdapter(objCommand))
            {
                objDataAdapter.Fill(objDT);
            }
            if (this.objTransaction == null)
            {
                Close();
            }
            return objDT;
        }

        public DataTable ExecuteDataTable(string tableName)
        {
            VerifyConnection();

            DataTable objDT = new DataTable(tableName);
            using (SqlDataAdapter objDataAdapter = new SqlDataAdapter(objCommand))
            {
                objDataAdapter.Fill(objDT);
            }
            if (this.objTransaction == null)
            {
                Close();
            }
            return objDT;
        }

        /// <summary>
        /// Returns the first row of the first result set, or null when there is none; any further
        /// rows are dropped.
        /// </summary>
        public DataRow ExecuteDataRow()
        {
            VerifyConnection();

            DataRow objRet = null;
            using (DataTable objDT = new DataTable())
            {
                using (SqlDataAdapter objDataAdapter = new SqlDataAdapter(objCommand))
                {
                    objDataAdapter.Fill(objDT);
                }
                if (objDT.Rows.Count > 0)
                {
                    objRet = objDT.Rows[0];
                }
            }
            if (this.objTransaction == null)
            {
                Close();
            }
            return objRet;
        }

        /// <summary>
        /// Returns the first column of the first row: null when no row comes back, DBNull.Value
        /// when that value is SQL NULL.
        /// </summary>
        public object ExecuteScalar()
        {
            VerifyConnection();

            object objRet = objCommand.ExecuteScalar();
            if (this.objTransaction == null)
            {
                Close();
            }
            return objRet;
        }

        public bool ExecuteBoolean()
        {
            VerifyConnection();

            // Outside a transaction, CloseConnection closes the connection when the reader closes.
            // No row gives false. A DBNull in the first column makes GetBoolean throw.
            using (SqlDataReader objReader = objCommand.ExecuteReader(this.objTransaction == null ? CommandBehavior.CloseConnection : CommandBehavior.Default))
            {
                // Only the first row is read. GetBoolean needs a bit column and throws
                // InvalidCastException for other types.
                if (objReader.Read())
                {
                    return objReader.GetBoolean(0);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Convert.ToDateTime gives DateTime.MinValue when no row comes back and throws
        /// InvalidCastException for SQL NULL.
        /// </summary>
        public DateTime ExecuteDateTime()
        {
            VerifyConnection();

            object objRet = objCommand.ExecuteScalar();
            if (this.objTransaction == null)
            {
                Close();
            }
            return Convert.ToDateTime(objRet);
        }

        /// <summary>
        /// No row and SQL NULL both give null; any other value goes through Convert.ToDateTime.
        /// </summary>
        public DateTime? ExecuteNDateTime()
        {
            VerifyConnection();

            object objRet = objCommand.ExecuteScalar();
            if (this.objTransaction == null)
            {
                Close();
            }
            if (objRet == null || objRet == DBNull.Value)
            {
                return null;
            }
            return Convert.ToDateTime(objRet);
        }

        /// <summary>
        /// SQL NULL gives 0 through the check below, and no row also gives 0, because
        /// Convert.ToInt16 maps null to 0. A value outside the Int16 range, such as 40000, throws
        /// OverflowException.
        /// </summary>
        public Int16 ExecuteInt16()
        {
            VerifyConnection();

            object objRet = objCommand.ExecuteScalar();
            if (this.objTransaction == null)
            {
                Close();
            }
            if (objRet != DBNull.Value)
            {
                return Convert.ToInt16(objRet);
            }
            else
            {
                return 0;
            }
        }

        public Int16[] ExecuteArrayInt16()
        {
            return ExecuListInt16().ToArray();
        }

        /// <summary>
        /// GetInt16 does no conversion: the column must be smallint, and SQL NULL throws
        /// SqlNullValueException. The using closes the reader before Close runs.
        /// </summary>
        public List<Int16> ExecuListInt16()
        {
            VerifyConnection();

            List<Int16> objList = new List<Int16>();
            using (SqlDataReader objReader = objCommand.ExecuteReader())
            {
                while (objReader.Read())
                {
                    objList.Add(objReader.GetInt16(0));
                }
            }
            if (this.objTransaction == null)
            {
                Close();
            }
            return objList;
        }

        /// <summary>
        /// No row and SQL NULL give 0. Convert.ToInt32 rounds non-integral values to the nearest
        /// even number: a decimal 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        public Int32 ExecuteInt32()
        {
            VerifyConnection();

            object objRet = objCommand.ExecuteScalar();
            if (this.objTransaction == null)
            {
                Close();
            }
            if (objRet != DBNull.Value)
            {
                return Convert.ToInt32(objRet);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// No row and SQL NULL give null instead of the 0 that ExecuteInt32 returns.
        /// </summary>
        public Int32? ExecuteNInt32()
        {
            VerifyConnection();

            object objRet = objCommand.ExecuteScalar();
            if (this.objTransaction == null)
            {
                Close();
            }
            if (objRet == null || objRet == DBNull.Value)
            {
                return null;
            }
            return Convert.ToInt32(objRet);
        }

        /// <summary>
        /// Reads only the first row of a single result set. No row or SQL NULL gives null, and
        /// GetSqlBoolean needs a bit column.
        /// </summary>
        public bool? ExecuteNBool()
        {
            VerifyConnection();

            // Outside a transaction, CloseConnection closes the connection when the reader closes.
            using (SqlDataReader objReader = objCommand.ExecuteReader(this.objTransaction == null ? CommandBehavior.SingleResult | CommandBehavior.CloseConnection : CommandBehavior.SingleResult))
            {
                if (objReader.Read() && !objReader.IsDBNull(0))
                {
                    return objReader.GetSqlBoolean(0).IsTrue;
                }
                else
                {
                    return null;
                }
            }
        }

        public Int32[] ExecuteArrayInt32()
        {
            return ExecuteListInt32().ToArray();
        }

        /// <summary>
        /// GetInt32 needs an int column; a bigint or smallint column throws InvalidCastException
        /// instead of being converted.
        /// </summary>
        public List<Int32> ExecuteListInt32()
        {
            VerifyConnection();

            List<Int32> objList = new List<Int32>();
            using (SqlDataReader objReader = objCommand.ExecuteReader())
            {
                while (objReader.Read())
                {
                    objList.Add(objReader.GetInt32(0));
                }
            }
            if (this.objTransaction == null)
            {
                Close();
            }
            return objList;
        }

        /// <summary>
        /// No row and SQL NULL give 0L, as in ExecuteInt32.
        /// </summary>
        public Int64 ExecuteInt64()
        {
            VerifyConnection();

            object objRet = objCommand.ExecuteScalar();
            if (this.objTransaction == null)
            {
                Close();
            }
            if (objRet != DBNull.Value)
            {
                return Convert.ToInt64(objRet);
            }
            else
            {
                return 0L;
            }
        }

        /// <summary>
        /// No row and SQL NULL give null; any other value goes through Convert.ToInt64.
        /// </summary>
        public Int64? ExecuteNInt64()
        {
            VerifyConnection();

            object objRet = objCommand.ExecuteScalar();
            if (this.objTransaction == null)
            {
                Close();
            }
            if (objRet == null || objRet == DBNull.Value)
            {
                return null;
            }
            return Convert.ToInt64(objRet);
        }

        public Int64[] ExecuteArrayInt64()
        {
            return ExecuteListInt64().ToArray();
        }

        /// <summary>
        /// GetInt64 needs a bigint column, and SQL NULL throws.
        /// </summary>
        public List<Int64> ExecuteListInt64()
        {
            VerifyConnection();

            List<Int64> objList = new List<Int64>();
            using (SqlDataReader objReader = objCommand.ExecuteReader())
            {
                while (objReader.Read())
                {
                    objList.Add(objReader.GetInt64(0));
                }
            }
            if (this.objTransaction == null)
            {
                Close();
            }
            return objList;
        }

        public DateTime[] ExecuteArrayDateTime()
        {
            return ExecuteListDateTime().ToArray();
        }

        /// <summary>
        /// GetDateTime reads each row's first column; SQL NULL throws SqlNullValueException.
        /// </summary>
        public List<DateTime> ExecuteListDateTime()
        {
            VerifyConnection();

            List<DateTime> objList = new List<DateTime>();
            using (SqlDataReader objReader = objCommand.ExecuteReader())
            {
                while (objReader.Read())
                {
                    objList.Add(objReader.GetDateTime(0));
                }
            }
            if (this.objTransaction == null)
            {
                Close();
            }
            return objList;
        }

        public Guid[] ExecuteArrayGuid()
        {
            return ExecuteListGuid().ToArray();
        }

        /// <summary>
        /// GetGuid needs a uniqueidentifier column, and SQL NULL throws.
        /// </summary>
        public List<Guid> ExecuteListGuid()
        {
            VerifyConnection();

            List<Guid> objList = new List<Guid>();
            using (SqlDataReader objReader = objCommand.ExecuteReader())
            {
                while (objReader.Read())
                {
                    objList.Add(objReader.GetGuid(0));
                }
            }
            if (this.objTransaction == null)
            {
                Close();
            }
            return objList;
        }

        /// <summary>
        /// The cast unboxes objRet directly. No row (null) throws NullReferenceException and SQL
        /// NULL throws InvalidCastException; ExecuteNGuid returns null for both.
        /// </summary>
        public Guid ExecuteGuid()
        {
            VerifyConnection();

            object objRet = objCommand.ExecuteScalar();
            if (this.objTransaction == null)
            {
                Close();
            }
            return (Guid)objRet;
        }

        /// <summary>
        /// No row and SQL NULL give null; otherwise the boxed Guid is unboxed unchanged.
        /// </summary>
        public Guid? ExecuteNGuid()
        {
            VerifyConnection();

            object objRet = objCommand.ExecuteScalar();
            if (this.objTransaction == null)
            {
                Close();
            }
            if (objRet == null || objRet == DBNull.Value)
            {
                return null;
            }
            return (Guid?)objRet;
        }

        /// <summary>
        /// No row and SQL NULL both give zero; Convert.ToDecimal converts other numeric types.
        /// </summary>
        public Decimal ExecuteDecimal()
        {
            VerifyConnection();
            object objRet = objCommand.ExecuteScalar();
            if (this.objTransaction == null)
            {
                Close();
            }
            if (objRet != DBNull.Value)
            {
                return Convert.ToDecimal(objRet);
            }
            else
            {
                return decimal.Zero;
            }
        }

        public Decimal? ExecuteNDecimal()
        {
            VerifyConnection();
            object objRet = objCommand.ExecuteScalar();
            if (this.objTransaction == null)
            {
                Close();
            }
            if (objRet == null || objRet == DBNull.Value)
            {
                return null;
            }
            return Convert.ToDecimal(objRet);
        }

        public decimal[] ExecuteArrayDecimal()
        {
            return ExecutListDecimal().ToArray();
        }

        /// <summary>
        /// GetDecimal needs a decimal-typed column, and SQL NULL throws.
        /// </summary>
        public List<decimal> ExecutListDecimal()
        {
            VerifyConnection();

            List<decimal> objList = new List<decimal>();
            using (SqlDataReader objReader = objCommand.ExecuteReader())
            {
                while (objReader.Read())
                {
                    objList.Add(objReader.GetDecimal(0));
                }
            }
            if (this.objTransaction == null)
            {
                Close();
            }
            return objList;
        }

        public double ExecuteDouble()
        {
            VerifyConnection();
            object objRet = objCommand.ExecuteScalar();
            if (this.objTransaction == null)
            {
                Close();
            }
            if (objRet != DBNull.Value)
            {
                return Convert.ToDouble(objRet);
            }
            else
            {
                return 0;
            }
        }

        public double? ExecuteNDouble()
        {
            VerifyConnection();
            object objRet = objCommand.ExecuteScalar();
            if (this.objTransaction == null)
            {
                Close();
            }
            if (objRet == null || objRet == DBNull.Value)
            {
                return null;
            }
            return Convert.ToDouble(objRet);
        }

        public double[] ExecuteArrayDouble()
        {
            return ExecuteListDouble().ToArray();
        }

        /// <summary>
        /// GetDouble needs a float column, and SQL NULL throws.
        /// </summary>
        public List<double> ExecuteListDouble()
        {
            VerifyConnection();

            List<Double> objList = new List<Double>();
            using (SqlDataReader objReader = objCommand.ExecuteReader())
            {
                while (objReader.Read())
                {
                    objList.Add(objReader.GetDouble(0));
                }
            }
            if (this.objTransaction == null)
            {
                Close();
            }
            return objList;
        }

        /// <summary>
        /// No row and SQL NULL give 0. Convert.ToByte throws OverflowException outside 0 to 255,
        /// for example for 300 or -1.
        /// </summary>
        public byte ExecuteByte()
        {
            VerifyConnection();

            object objRet = objCommand.ExecuteScalar();
            if (this.objTransaction == null)
            {
                Close();
            }
            if (objRet != DBNull.Value)
            {
                return Convert.ToByte(objRet);
            }
            else
            {
                return 0;
            }
        }

        public byte[] ExecuteArrayByte()
        {
            return ExecuteListByte().ToArray();
        }

        /// <summary>
        /// Reads one tinyint value per row, unlike ExecuteBytes, which returns a single binary
        /// value.
        /// </summary>
        public List<byte> ExecuteListByte()
        {
            VerifyConnection();

            List<byte> objList = new List<byte>();
            using (SqlDataReader objReader = objCommand.ExecuteReader())
            {
                while (objReader.Read())
                {
                    objList.Add(objReader.GetByte(0));
                }
            }
            if (this.objTransaction == null)
            {
                Close();
            }
            return objList;
        }

        /// <summary>
        /// Returns the binary value in the first column of the first row, or null for no row or SQL
        /// NULL. A non-binary column makes the cast throw InvalidCastException.
        /// </summary>
        public byte[] ExecuteBytes()
        {
            VerifyConnection();

            byte[] objRet = null;

            using (SqlDataReader objReader = objCommand.ExecuteReader(CommandBehavior.SingleResult))
            {
                if (objReader.Read() && objReader[0] != DBNull.Value)
                {
                    objRet = (byte[])objReader[0];
                }
                objReader.Close();
            }
            if (this.objTransaction == null)
            {
                Close();
            }
            return objRet;
        }

        /// <summary>
        /// ToString turns any type into text, so an int 42 gives "42". SQL NULL gives an empty
        /// string, because DBNull.ToString returns one, while no row gives null.
        /// </summary>
        public String ExecuteString()
        {
            VerifyConnection();

            object objRet = objCommand.ExecuteScalar();
            if (this.objTransaction == null)
            {
                Close();
            }
            if (objRet == null) { return null; }
            return objRet.ToString();
        }

        public String[] ExecuteArrayString()
        {
            return ExecuteListString().ToArray();
        }

        /// <summary>
        /// GetString needs a character column and throws on SQL NULL.
        /// </summary>
        public List<String> ExecuteListString()
        {
            VerifyConnection();

            List<String> objList = new List<String>();
            using (SqlDataReader objReader = objCommand.ExecuteReader())
            {
                while (objReader.Read())
                {
                    objList.Add(objReader.GetString(0));
                }
            }
            if (this.objTransaction == null)
            {
                Close();
            }
            return objList;
        }

        /// <summary>
        /// Convert.ChangeType converts between IConvertible types, so a bigint 7 with T int gives
        /// 7. A nullable T throws InvalidCastException, and so do no row or SQL NULL when T is a
        /// value type.
        /// </summary>
        public T ExecuteScalar<T>()
        {
            VerifyConnection();

            object objRet = objCommand.ExecuteScalar();
            if (this.objTransaction == null)
            {
                Close();
            }
            return (T)Convert.ChangeType(objRet, typeof(T));
        }

        /// <summary>
        /// Columns 0 and 1 are cast directly, so K and V must match the column types exactly. A
        /// repeated key makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public Dictionary<K, V> ExecuteDictionary<K, V>()
        {
            VerifyConnection();

            Dictionary<K, V> dict = new Dictionary<K, V>();
            using (SqlDataReader objReader = objCommand.ExecuteReader())
            {
                while (objReader.Read())
                {
                    dict.Add((K)objReader[0], (V)objReader[1]);
                }
            }
            if (this.objTransaction == null)
            {
                Close();
            }
            return dict;
        }

        /// <summary>
        /// StringDictionary keys ignore case, so rows keyed "Abc" and "abc" collide and Add throws
        /// ArgumentException. Both columns must hold non-NULL strings.
        /// </summary>
        public StringDictionary ExecuteStringDictionary()
        {
            VerifyConnection();

            StringDictionary dict = new StringDictionary();
            using (SqlDataReader objReader = objCommand.ExecuteReader())
            {
                while (objReader.Read())
                {
                    dict.Add(objReader.GetString(0), objReader.GetString(1));
                }
            }
            if (this.objTransaction == null)
            {
                Close();
            }
            return dict;
        }

        /// <summary>
        /// The cast unboxes column 0 as T, so T must match the column type exactly: an int column
        /// read as long throws InvalidCastException.
        /// </summary>
        public List<T> ExecuteList<T>()
        {
            VerifyConnection();

            List<T> objList = new List<T>();
            using (SqlDataReader objReader = objCommand.ExecuteReader())
            {
                while (objReader.Read())
                {
                    objList.Add((T)objReader[0]);
                }
            }
            if (this.objTransaction == null)
            {
                Close();
            }
            return objList;
        }

        #endregion

        #region Static Methods

        // XML

        public static SqlXml GetSqlXmlFormated(System.Collections.IEnumerable list, string format)
        {
            // Builds an element l in memory with one child i per item, whose text is
            // string.Format(format, item): format "{0:D3}" with 5 gives 005. The stream is rewound
            // and passed to SqlXml.
            MemoryStream stream = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(stream))
            {
                writer.WriteStartElement("l");
                foreach (Object p in list)
                {
                    writer.WriteElementString("i", string.Format(format, p));
                }
                writer.WriteEndElement();
                stream.Position = 0;
                return new SqlXml(stream);
            }
        }

        /// <summary>
        /// Writes the text as UTF-8 without a byte-order mark. leaveOpen keeps the stream usable
        /// after the writer is disposed and flushed, and the stream is then rewound for SqlXml.
        /// </summary>
        public static SqlXml GetSqlXml(string xml)
        {
            MemoryStream stream = new MemoryStream();
            using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
            {
                writer.Write(xml);
            }
            stream.Position = 0;
            return new SqlXml(stream);
        }

        /// <summary>
        /// Each item's text comes from ToString(), so a null item throws NullReferenceException.
        /// </summary>
        public static SqlXml GetSqlXml(System.Collections.IEnumerable list)
        {
            MemoryStream stream = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(stream))
            {
                writer.WriteStartElement("l");
                foreach (Object p in list)
                {
                    writer.WriteElementString("i", p.ToString());
                }
                writer.WriteEndElement();
                stream.Position = 0;
                return new SqlXml(stream);
            }
        }

        /// <summary>
        /// Here each item is the format string and args fill its placeholders, the reverse of
        /// GetSqlXmlFormated: item "id-{0}" with args (7) gives id-7.
        /// </summary>
        public static SqlXml GetSqlXml(System.Collections.IEnumerable list, params Object[] args)
        {
            MemoryStream stream = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(stream))
            {
                writer.WriteStartElement("l");
                foreach (Object p in list)
                {
                    writer.WriteElementString("i", string.Format(p.ToString(), args));
                }
                writer.WriteEndElement();
                stream.Position = 0;
                return new SqlXml(stream);
            }
        }

        /// <summary>
        /// Works as the previous overload, with formatProvider applied to the formatting of args.
        /// </summary>
        public static SqlXml GetSqlXml(System.Collections.IEnumerable list, IFormatProvider formatProvider, params Object[] args)
        {
            MemoryStream stream = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(stream))
            {
                writer.WriteStartElement("l");
                foreach (Object p in list)
                {
                    writer.WriteElementString("i", string.Format(formatProvider, p.ToString(), args));
                }
                writer.WriteEndElement();
                stream.Position = 0;
                return new SqlXml(stream);
            }
        }

        /// <summary>
        /// Splitting on a single char keeps the empty pieces between repeated separators; the
        /// builder drops them.
        /// </summary>
        public static string MakeContainsSearchCondition(string words, char wordSeparator, FTSOperators @operator, bool searchPrefix)
        {
            return MakeContainsSearchCondition(words.Split(wordSeparator), @operator, searchPrefix);
        }

        public static string MakeContainsSearchCondition(string words, char[] wordSeparators, FTSOperators @operator, bool searchPrefix)
        {
            return MakeContainsSearchCondition(words.Split(wordSeparators), @operator, searchPrefix);
        }

        /// <summary>
        /// Trims and cleans each word, keeps only words with a letter or digit, wraps each kept
        /// word in quotes and puts the operator between kept words. For example, ["red ", "o'neil",
        /// "--"] with OR and a prefix search gives "red*"OR"o neil*".
        /// </summary>
        public static string MakeContainsSearchCondition(string[] words, FTSOperators @operator, bool searchPrefix)
        {
            string strNexo;
            if (searchPrefix)
            {
                // The * goes before the closing quote, which makes each term a prefix match: red
                // becomes "red*".
                strNexo = "*\"";
            }
            else
            {
                strNexo = "\"";
            }
            bool blnFirst = true;
            string strWord;
            StringBuilder objRet = new StringBuilder();

            foreach (string strCurrentWord in words)
            {
                // Apostrophes and quotes become spaces, so a word cannot end its quoted term
                // early; o'neil becomes "o neil".
                strWord = strCurrentWord.Trim().Replace("'", " ").Replace("\"", " ");

                if (strWord != string.Empty)
                {
                    bool blnAdd = false;
                    // Words with no letter or digit, such as "--", are dropped.
                    for (int i = 0; i < strWord.Length && !blnAdd; i++)
                    {
                        if (Char.IsLetterOrDigit(strWord[i])) blnAdd = true;
                    }

                    if (blnAdd)
                    {
                        if (blnFirst)
                        {
                            blnFirst = false;
                        }
                        else
                        {
                            // The operator's enum name is appended with no spaces around it: red
                            // and car with AND give "red"AND"car".
                            objRet.Append(@operator.ToString());
                        }
                        objRet.Append('"');
                        objRet.Append(strWord);
                        objRet.Append(strNexo);
                    }
                }
            }

            // Empty input, or input whose words were all dropped, gives an empty string.
            return objRet.ToString();
        }

        public static string MakeContainsNearSearchCondition(string words, char wordSeparator, int maximumDistance = 0, bool matchOrder = false)
        {
            return MakeContainsNearSearchCondition(words.Split(wordSeparator), maximumDistance, matchOrder);
        }

        public static string MakeContainsNearSearchCondition(string words, char[] wordSeparators, int maximumDistance = 0, bool matchOrder = false)
        {
            return MakeContainsNearSearchCondition(words.Split(wordSeparators), maximumDistance, matchOrder);
        }

        /// <summary>
        /// Output has the form NEAR (("w1","w2"), distance, order).
        /// </summary>
        public static string MakeContainsNearSearchCondition(string[] words, int maximumDistance = 0, bool matchOrder = false)
        {
            // The single-word check counts array elements before any filtering. So ["red",""]
            // still takes the NEAR form with one term, and an empty array gives NEAR ((), MAX,
            // FALSE). A real single word returns just "red", with no prefix star.
            if (words.Length == 1)
            {
                return MakeContainsSearchCondition(words, FTSOperators.AND, false);
            }

            bool blnFirst = true;
            string strWord;
            StringBuilder objRet = new StringBuilder("NEAR ((");

            foreach (string strCurrentWord in words)
            {
                // Unlike MakeContainsSearchCondition, quotes and apostrophes are removed, not
                // turned into spaces: o'neil becomes oneil.
                strWord = strCurrentWord.Trim().Replace("'", string.Empty).Replace("\"", string.Empty);

                if (strWord != string.Empty)
                {
                    bool blnAdd = false;
                    for (int i = 0; i < strWord.Length && !blnAdd; i++)
                    {
                        if (Char.IsLetterOrDigit(strWord[i])) blnAdd = true;
                    }

                    if (blnAdd)
                    {
                        if (blnFirst)
                        {
                            blnFirst = false;
                        }
                        else
                        {
                            objRet.Append(',');
                        }
                        objRet.Append('"');
                        objRet.Append(strWord);
                        objRet.Append('"');
                    }
                }
            }
            objRet.Append("), ");
            // 0 writes MAX, and any other value is written as given. For example, red and car with
            // distance 5 and matchOrder true give NEAR (("red","car"), 5, TRUE).
            if (maximumDistance == 0)
            {
                objRet.Append("MAX");
            }
            else
            {
                objRet.Append(maximumDistance);
            }
            if (matchOrder)
            {
                objRet.Append(", TRUE)");
            }
            else
            {
                objRet.Append(", FALSE)");
            }

            return objRet.ToString();
        }

        /// <summary>
        /// The wrapper built from configuration is disposed after the call, which also disposes its
        /// connection.
        /// </summary>
        public static int ExecuteNonQuery(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteNonQuery();
            }
        }

        public static SqlDataReader ExecuteReader(CommandBehavior behavior, string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            // The wrapper is neither disposed nor finalized here. The connection stays open until
            // the reader is closed with CloseConnection.
            SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params);
            SqlDataReader objReader = objCommand.ExecuteReader(behavior);
            GC.SuppressFinalize(objCommand);
            return objReader;
        }

        public static SqlDataReader ExecuteReader(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            // The connection closes with the reader, as no wrapper is left to close it.
            SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params);
            SqlDataReader objReader = objCommand.ExecuteReader(CommandBehavior.CloseConnection);
            GC.SuppressFinalize(objCommand);
            return objReader;
        }

        /// <summary>
        /// The tables keep the adapter's default names, because this overload passes none.
        /// </summary>
        public static DataSet ExecuteDataSet(string commandText, CommandType CmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, CmdType, @params))
            {
                return objCommand.ExecuteDataSet();
            }
        }

        public static DataTable ExecuteDataTable(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteDataTable();
            }
        }

        public static DataTable ExecuteDataTable(string tableName, string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteDataTable(tableName);
            }
        }

        public static Object ExecuteScalar(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteScalar();
            }
        }

        /// <summary>
        /// The read goes through a reader with CloseConnection, and the wrapper is disposed
        /// afterwards.
        /// </summary>
        public static bool ExecuteBoolean(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteBoolean();
            }
        }

        public static Int16 ExecuteInt16(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteInt16();
            }
        }

        public static Int16[] ExecuteArrayInt16(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteArrayInt16();
            }
        }

        public static Int32 ExecuteInt32(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteInt32();
            }
        }

        public static Int32? ExecuteNInt32(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteNInt32();
            }
        }

        public static Boolean? ExecuteNBool(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteNBool();
            }
        }

        public static Int32[] ExecuteArrayInt32(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteArrayInt32();
            }
        }

        public static Int64 ExecuteInt64(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteInt64();
            }
        }

        public static Int64[] ExecuteArrayInt64(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteArrayInt64();
            }
        }

        public static DateTime[] ExecuteArrayDateTime(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteArrayDateTime();
            }
        }

        public static Guid[] ExecuteArrayGuid(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteArrayGuid();
            }
        }

        public static Decimal ExecuteDecimal(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteDecimal();
            }
        }

        public static decimal[] ExecuteArrayDecimal(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteArrayDecimal();
            }
        }

        public static double ExecuteDouble(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteDouble();
            }
        }

        public static double[] ExecuteArrayDouble(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteArrayDouble();
            }
        }

        public static Byte ExecuteByte(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteByte();
            }
        }

        public static Byte[] ExecuteArrayByte(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteArrayByte();
            }
        }

        /// <summary>
        /// Returns null when no row comes back or the value is SQL NULL.
        /// </summary>
        public static byte[] ExecuteBytes(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteBytes();
            }
        }

        /// <summary>
        /// SQL NULL gives an empty string and no row gives null, as in the instance method.
        /// </summary>
        public static String ExecuteString(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteString();
            }
        }

        public static String[] ExecuteArrayString(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteArrayString();
            }
        }

        public static StringDictionary ExecuteStringDictionary(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteStringDictionary();
            }
        }

        public static Dictionary<K, V> ExecuteDictionary<K, V>(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return objCommand.ExecuteDictionary<K, V>();
            }
        }

        /// <summary>
        /// The using waits for the awaited fill before disposing the wrapper, so the connection is
        /// released only after the task completes.
        /// </summary>
        public static async Task<DataSet> ExecuteDataSetAsync(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return await objCommand.ExecuteDataSetAsync();
            }
        }

        /// <summary>
        /// The token goes to the instance overload and has effect only before the task's work
        /// starts.
        /// </summary>
        public static async Task<DataSet> ExecuteDataSetAsync(string commandText, CommandType cmdType, CancellationToken cancellationToken, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return await objCommand.ExecuteDataSetAsync(cancellationToken);
            }
        }

        public static async Task<DataTable> ExecuteDataTableAsync(string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return await objCommand.ExecuteDataTableAsync();
            }
        }

        public static async Task<DataTable> ExecuteDataTableAsync(string commandText, CommandType cmdType, CancellationToken cancellationToken, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return await objCommand.ExecuteDataTableAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Fills a table with the given name, then disposes the wrapper after the await.
        /// </summary>
        public static async Task<DataTable> ExecuteDataTableAsync(string tableName, string commandText, CommandType cmdType, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return await objCommand.ExecuteDataTableAsync(tableName);
            }
        }

        public static async Task<DataTable> ExecuteDataTableAsync(string tableName, string commandText, CommandType cmdType, CancellationToken cancellationToken, params SqlParameter[] @params)
        {
            using (SqlCommand objCommand = new SqlCommand(commandText, cmdType, @params))
            {
                return await objCommand.ExecuteDataTableAsync(tableName, cancellationToken);
            }
        }

        #endregion
        #endregion
    }
}
