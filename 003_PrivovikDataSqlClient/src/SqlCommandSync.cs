using System;
using System.Configuration;
using System.Data.SqlClient;

namespace Privovik.Data.SqlClient
{
    public partial class SqlCommand
    {
        /// <summary>
        /// Null or empty selects the first configured connection string. Otherwise the named entry
        /// is used, and an unknown name makes the lookup throw.
        /// </summary>
        internal static string GetConnectionString(string connection = null)
        {
            if (String.IsNullOrEmpty(connection))
            {
                return ConfigurationManager.ConnectionStrings[0].ConnectionString;
            }
            else
            {
                return ConfigurationManager.ConnectionStrings[connection].ConnectionString;
            }
        }
    }
}
