using System.Data.SqlClient;

namespace Privovik.Data.SqlClient
{
    /// <summary>
    /// Contains extensions methods for reading a SqlDataReader.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Returns a value from current row of a data reader.
        /// </summary>
        /// <typeparam name="T">Type of the value to return.</typeparam>
        /// <param name="reader">Data record reader.</param>
        /// <param name="columnName">Name of the column to read.</param>
        public static T Get<T>(this SqlDataReader reader, string columnName)
        {
            // GetOrdinal resolves the name once so the null check and the read use the same
            // column; it throws if no column has that name.
            int ordinal = reader.GetOrdinal(columnName);
            return (!reader.IsDBNull(ordinal) ?
                reader.GetFieldValue<T>(ordinal) : default(T));
        }

        /// <summary>
        /// Returns a value from current row of a data reader.
        /// </summary>
        /// <typeparam name="T">Type of the value to return.</typeparam>
        /// <param name="reader">Data record reader.</param>
        /// <param name="columnNumber">Zero based number of the column to read. Ex: 0, 1, 2...</param>
        public static T Get<T>(this SqlDataReader reader, int columnNumber)
        {
            // A database null yields default(T), so for a non-nullable value type like int a null
            // and a real zero both come back as 0; use int? to tell them apart.
            return (!reader.IsDBNull(columnNumber) ?
                reader.GetFieldValue<T>(columnNumber) : default(T));
        }
    }
}
