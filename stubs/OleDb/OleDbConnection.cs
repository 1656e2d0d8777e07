// Stand-in for OLE DB, not OLE DB itself: the provider for ODBC drivers (Provider=MSDASQL).
// The Provider key is taken off the connection string and the rest goes to System.Data.Odbc;
// any other provider fails as OLE DB fails for a provider that is not registered.
using System.Data.Odbc;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : IDisposable
    {
        private readonly string strProvider;

        internal OdbcConnection Inner { get; }

        public OleDbConnection(string connectionString)
        {
            OdbcConnectionStringBuilder objBuilder = new OdbcConnectionStringBuilder(connectionString);
            strProvider = objBuilder.TryGetValue("Provider", out object objProvider) ? objProvider.ToString() : string.Empty;
            objBuilder.Remove("Provider");
            Inner = new OdbcConnection(objBuilder.ConnectionString);
        }

        public ConnectionState State
        {
            get { return Inner.State; }
        }

        public void Open()
        {
            if (!strProvider.Split('.')[0].Equals("MSDASQL", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("The '" + strProvider + "' provider is not registered on the local machine.");
            }
            Inner.Open();
        }

        public void Close()
        {
            Inner.Close();
        }

        public OleDbTransaction BeginTransaction()
        {
            return new OleDbTransaction(Inner.BeginTransaction());
        }

        public OleDbTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            return new OleDbTransaction(Inner.BeginTransaction(isolationLevel));
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public sealed class OleDbTransaction : IDisposable
    {
        internal OdbcTransaction Inner { get; }

        internal OleDbTransaction(OdbcTransaction transaction)
        {
            Inner = transaction;
        }

        public void Commit()
        {
            Inner.Commit();
        }

        public void Rollback()
        {
            Inner.Rollback();
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }
}
