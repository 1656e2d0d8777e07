// Stand-in for OLE DB, not OLE DB itself: a command, its positional (?) parameters and the
// adapter, handed on to System.Data.Odbc.
using System.Collections.Generic;
using System.Data.Odbc;

namespace System.Data.OleDb
{
    public sealed class OleDbParameter
    {
        public OleDbParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public string ParameterName { get; set; }

        public object Value { get; set; }
    }

    public sealed class OleDbParameterCollection
    {
        private readonly List<OleDbParameter> objItems = new List<OleDbParameter>();

        public OleDbParameter Add(OleDbParameter value)
        {
            objItems.Add(value);
            return value;
        }

        internal void CopyTo(OdbcParameterCollection objTarget)
        {
            objTarget.Clear();
            foreach (OleDbParameter objParameter in objItems)
            {
                objTarget.Add(new OdbcParameter(objParameter.ParameterName, objParameter.Value ?? DBNull.Value));
            }
        }
    }

    public sealed class OleDbCommand : IDisposable
    {
        private OleDbConnection objConnection;
        private OleDbTransaction objTransaction;

        internal OdbcCommand Inner { get; } = new OdbcCommand();

        public string CommandText
        {
            get { return Inner.CommandText; }
            set { Inner.CommandText = value; }
        }

        public CommandType CommandType
        {
            get { return Inner.CommandType; }
            set { Inner.CommandType = value; }
        }

        public OleDbConnection Connection
        {
            get { return objConnection; }
            set
            {
                objConnection = value;
                Inner.Connection = value?.Inner;
            }
        }

        public OleDbTransaction Transaction
        {
            get { return objTransaction; }
            set
            {
                objTransaction = value;
                Inner.Transaction = value?.Inner;
            }
        }

        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        /// <summary>
        /// Binds the parameters, in order, to the ODBC command before it runs.
        /// </summary>
        internal OdbcCommand Prepared()
        {
            Parameters.CopyTo(Inner.Parameters);
            return Inner;
        }

        public int ExecuteNonQuery()
        {
            return Prepared().ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            return Prepared().ExecuteScalar();
        }

        public OleDbDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        /// <summary>
        /// Unlike the real OleDbCommand, which passes the behavior on as given, this always adds
        /// KeyInfo. The reader it returns may also run extra queries on the same connection before
        /// the first row is read.
        /// </summary>
        public OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            // KeyInfo makes the driver name each column's base table, which the reader looks up.
            return new OleDbDataReader(Prepared().ExecuteReader(behavior | CommandBehavior.KeyInfo), Inner);
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public sealed class OleDbDataAdapter : IDisposable
    {
        private readonly OleDbCommand objCommand;

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            objCommand = selectCommand;
        }

        public int Fill(DataSet dataSet)
        {
            using (OdbcDataAdapter objAdapter = new OdbcDataAdapter(objCommand.Prepared()))
            {
                return objAdapter.Fill(dataSet);
            }
        }

        public int Fill(DataTable dataTable)
        {
            using (OdbcDataAdapter objAdapter = new OdbcDataAdapter(objCommand.Prepared()))
            {
                return objAdapter.Fill(dataTable);
            }
        }

        public void Dispose()
        {
        }
    }
}
