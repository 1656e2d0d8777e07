// Stand-in for OLE DB, not OLE DB itself: a reader over the ODBC driver's reader. A table
// column declared with a type named tinyint is read as a byte (DBTYPE_UI1), as OLE DB reads
// SQL_TINYINT; PostgreSQL's driver reports such a column as its base type, smallint.
using System.Collections;
using System.Data.Common;
using System.Data.Odbc;

namespace System.Data.OleDb
{
    /// <summary>
    /// GetSchemaTable is not overridden here, so it throws NotSupportedException from DbDataReader,
    /// whereas OLE DB's reader returns a schema table.
    /// </summary>
    public sealed class OleDbDataReader : DbDataReader
    {
        private readonly OdbcDataReader objInner;
        private readonly bool[] objTinyInts;

        internal OleDbDataReader(OdbcDataReader inner, OdbcCommand command)
        {
            objInner = inner;
            objTinyInts = new bool[inner.FieldCount];
            DataTable objSchema = null;
            for (int i = 0; i < objTinyInts.Length; i++)
            {
                if (inner.GetFieldType(i) != typeof(short))
                {
                    continue;
                }
                objSchema = objSchema ?? inner.GetSchemaTable();
                DataRow objColumn = objSchema.Rows[i];
                using (OdbcCommand objLookup = new OdbcCommand("SELECT count(*) FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid JOIN pg_namespace n ON n.oid = c.relnamespace JOIN pg_type t ON t.oid = a.atttypid WHERE t.typname = 'tinyint' AND n.nspname = ? AND c.relname = ? AND a.attname = ?", command.Connection, command.Transaction))
                {
                    objLookup.Parameters.Add(new OdbcParameter("schema", objColumn["BaseSchemaName"]));
                    objLookup.Parameters.Add(new OdbcParameter("table", objColumn["BaseTableName"]));
                    objLookup.Parameters.Add(new OdbcParameter("column", objColumn["BaseColumnName"]));
                    objTinyInts[i] = Convert.ToInt64(objLookup.ExecuteScalar()) > 0;
                }
            }
        }

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override int Depth => objInner.Depth;
        public override int FieldCount => objInner.FieldCount;
        public override bool HasRows => objInner.HasRows;
        public override bool IsClosed => objInner.IsClosed;
        public override int RecordsAffected => objInner.RecordsAffected;
        public override bool GetBoolean(int ordinal) => objInner.GetBoolean(ordinal);
        /// <summary>
        /// Any value that Convert.ToByte accepts is read here, such as a smallint up to 255,
        /// whereas OLE DB's GetByte refuses a column that is not a byte column.
        /// </summary>
        public override byte GetByte(int ordinal) => Convert.ToByte(objInner.GetValue(ordinal));
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => objInner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => objInner.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => objInner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => objInner.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => objInner.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => objInner.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => objInner.GetDouble(ordinal);
        /// <summary>
        /// The enumerator walks the ODBC reader, so its records give a tinyint column as Int16 and
        /// not as the byte that GetValue gives here.
        /// </summary>
        public override IEnumerator GetEnumerator() => objInner.GetEnumerator();
        public override Type GetFieldType(int ordinal) => objTinyInts[ordinal] ? typeof(byte) : objInner.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => objInner.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => objInner.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => objInner.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => objInner.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => objInner.GetInt64(ordinal);
        public override string GetName(int ordinal) => objInner.GetName(ordinal);
        public override int GetOrdinal(string name) => objInner.GetOrdinal(name);
        public override string GetString(int ordinal) => objInner.GetString(ordinal);
        public override object GetValue(int ordinal) => objTinyInts[ordinal] && !objInner.IsDBNull(ordinal) ? Convert.ToByte(objInner.GetValue(ordinal)) : objInner.GetValue(ordinal);

        public override int GetValues(object[] values)
        {
            int intCount = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < intCount; i++)
            {
                values[i] = GetValue(i);
            }
            return intCount;
        }

        public override bool IsDBNull(int ordinal) => objInner.IsDBNull(ordinal);
        public override bool NextResult() => objInner.NextResult();
        public override bool Read() => objInner.Read();
        public override void Close() => objInner.Close();
    }
}
