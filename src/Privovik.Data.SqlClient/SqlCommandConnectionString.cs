using System;
using System.Configuration;
using System.Data.SqlClient;

namespace Privovik.Data.SqlClient
{
    public partial class SqlCommand
    {
        /// <summary>
        /// Null or empty selects the first connection string of the application's own config file,
        /// not one inherited from the machine-level configuration. Otherwise the named entry is
        /// used, and an unknown name makes the lookup throw.
        /// </summary>
        internal static string GetConnectionString(string connection = null)
        {
            if (String.IsNullOrEmpty(connection))
            {
                foreach (ConnectionStringSettings objSettings in ConfigurationManager.ConnectionStrings)
                {
                    if (objSettings.ElementInformation.IsPresent)
                    {
                        return objSettings.ConnectionString;
                    }
                }
                return ConfigurationManager.ConnectionStrings[0].ConnectionString;
            }
            else
            {
                return ConfigurationManager.ConnectionStrings[connection].ConnectionString;
            }
        }
    }
}
