// Stand-in for SQL Server, not SQL Server itself: one client connection. It answers PRELOGIN and
// LOGIN7 as a TDS 7.2 server of version 9.00, runs SQL batches, RPCs (sp_executesql and stored
// procedures, which are PostgreSQL functions) and transaction requests on one PostgreSQL
// connection, and writes the results back as TDS tokens.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn
{
    internal sealed class TdsSession
    {
        #region Constants

        private const byte TOKEN_DONE = 0xFD;
        private const byte TOKEN_DONEPROC = 0xFE;
        private const byte TOKEN_DONEINPROC = 0xFF;
        private const ushort DONE_MORE = 0x01;
        private const ushort DONE_ERROR = 0x02;
        private const ushort DONE_COUNT = 0x10;
        private const ushort DONE_ATTN = 0x20;
        private const ushort CMD_SELECT = 0xC1;
        private const byte TYPE_INTN = 0x26;
        private const byte TYPE_BITN = 0x68;
        private const byte TYPE_FLTN = 0x6D;
        private const byte TYPE_DECIMALN = 0x6A;
        private const byte TYPE_DATETIMN = 0x6F;
        private const byte TYPE_GUID = 0x24;
        private const byte TYPE_NVARCHAR = 0xE7;
        private const byte TYPE_VARBINARY = 0xA5;
        private const int PACKET_SIZE = 4096;

        // SQL_Latin1_General_CP1_CI_AS
        private static readonly byte[] objCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime dtmBase = new DateTime(1900, 1, 1);

        #endregion

        private readonly TcpClient objClient;
        private readonly NetworkStream objStream;
        private readonly string strPostgres;
        private NpgsqlConnection objConnection;
        private NpgsqlTransaction objTransaction;
        private string strLoginDatabase;
        private long lngTransactionId;

        private sealed class Column
        {
            public string Name;
            public byte Type;
            public int Length;
            public byte Scale;
            public uint Table;
            public short Attribute;
        }

        public TdsSession(TcpClient client, string postgres)
        {
            objClient = client;
            objStream = client.GetStream();
            strPostgres = postgres;
        }

        #region Messages

        public void Run()
        {
            try
            {
                byte bytType;
                byte bytStatus;
                byte[] objMessage;
                while ((objMessage = ReadMessage(out bytType, out bytStatus)) != null)
                {
                    BinaryWriter objOut = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                    // RESETCONNECTION or RESETCONNECTIONSKIPTRAN: a pooled connection is reused.
                    if ((bytStatus & 0x18) != 0)
                    {
                        // Both reset bits take this path, so an open transaction is rolled back
                        // even for RESETCONNECTIONSKIPTRAN, which SQL Server leaves running.
                        // Temporary tables and settings on the PostgreSQL connection survive a
                        // reset, whereas SQL Server clears the session.
                        ResetConnection();
                    }
                    try
                    {
                        switch (bytType)
                        {
                            case 0x12:
                                // The client's PRELOGIN options are not read, and every client
                                // gets the same fixed answer.
                                PreLogin(objOut);
                                break;
                            case 0x10:
                                Login(objMessage, objOut);
                                break;
                            case 0x01:
                                Batch(objMessage, objOut);
                                break;
                            case 0x03:
                                Rpc(objMessage, objOut);
                                break;
                            case 0x0E:
                                TransactionManager(objMessage, objOut);
                                break;
                            case 0x06:
                                // Each request here finishes before the next message is read, so
                                // an attention has nothing to cancel and is acknowledged at once,
                                // whereas SQL Server stops the running request.
                                WriteDone(objOut, TOKEN_DONE, DONE_ATTN, 0, 0);
                                break;
                            default:
                                throw new NotSupportedException("TDS packet type " + bytType + " is not supported by the stand-in.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Every failure, whether from PostgreSQL or from here, goes out as one
                        // error with WriteError's fixed number, state and class, not with SQL
                        // Server's own error numbers.
                        WriteError(objOut, ex is PostgresException objPg ? objPg.MessageText : ex.Message);
                        WriteDone(objOut, bytType == 0x03 ? TOKEN_DONEPROC : TOKEN_DONE, DONE_ERROR, 0, 0);
                    }
                    WriteMessage(((MemoryStream)objOut.BaseStream).ToArray());
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                objConnection?.Dispose();
                objClient.Dispose();
            }
        }

        private byte[] ReadMessage(out byte bytType, out byte bytStatus)
        {
            MemoryStream objBody = new MemoryStream();
            byte[] objHeader = new byte[8];
            bytType = 0;
            bytStatus = 0;
            do
            {
                if (objStream.ReadAtLeast(objHeader, 8, false) < 8)
                {
                    return null;
                }
                bytType = objHeader[0];
                bytStatus |= objHeader[1];
                byte[] objData = new byte[((objHeader[2] << 8) | objHeader[3]) - 8];
                objStream.ReadExactly(objData);
                objBody.Write(objData);
            }
            while ((objHeader[1] & 0x01) == 0);
            return objBody.ToArray();
        }

        private void WriteMessage(byte[] objData)
        {
            int intOffset = 0;
            byte bytPacket = 1;
            do
            {
                // Packets are cut at PACKET_SIZE whatever packet size the login asked for, whereas
                // SQL Server uses the negotiated size.
                int intChunk = Math.Min(PACKET_SIZE - 8, objData.Length - intOffset);
                byte[] objPacket = new byte[intChunk + 8];
                objPacket[0] = 0x04;
                objPacket[1] = (byte)(intOffset + intChunk == objData.Length ? 1 : 0);
                objPacket[2] = (byte)((intChunk + 8) >> 8);
                objPacket[3] = (byte)(intChunk + 8);
                objPacket[6] = bytPacket++;
                Buffer.BlockCopy(objData, intOffset, objPacket, 8, intChunk);
                objStream.Write(objPacket);
                intOffset += intChunk;
            }
            while (intOffset < objData.Length);
        }

        #endregion

        #region Login and session

        private void PreLogin(BinaryWriter objOut)
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, terminator.
            byte[] objOptions = { 0, 1, 2, 3, 4 };
            byte[] objLengths = { 6, 1, 1, 4, 1 };
            int intOffset = objOptions.Length * 5 + 1;
            for (int i = 0; i < objOptions.Length; i++)
            {
                objOut.Write(objOptions[i]);
                objOut.Write((byte)(intOffset >> 8));
                objOut.Write((byte)intOffset);
                objOut.Write((byte)0);
                objOut.Write(objLengths[i]);
                intOffset += objLengths[i];
            }
            objOut.Write((byte)0xFF);
            objOut.Write(new byte[] { 9, 0, 0x13, 0x88, 0, 0 });
            objOut.Write((byte)2);
            objOut.Write((byte)0);
            objOut.Write(0);
            objOut.Write((byte)0);
        }

        private void Login(byte[] objMessage, BinaryWriter objOut)
        {
            // Only the database name is taken from LOGIN7. The user name and password are not
            // checked, unlike SQL Server, which authenticates the login.
            int intOffset = BitConverter.ToUInt16(objMessage, 68);
            int intLength = BitConverter.ToUInt16(objMessage, 70);
            strLoginDatabase = Encoding.Unicode.GetString(objMessage, intOffset, intLength * 2);
            if (strLoginDatabase.Length == 0)
            {
                // An empty name falls back to the Database in the Npgsql string, or to postgres,
                // rather than to a login's default database.
                strLoginDatabase = new NpgsqlConnectionStringBuilder(strPostgres).Database ?? "postgres";
            }
            OpenDatabase(strLoginDatabase);

            byte[] objName = Encoding.Unicode.GetBytes("Microsoft SQL Server");
            objOut.Write((byte)0xAD);
            objOut.Write((ushort)(1 + 4 + 1 + objName.Length + 4));
            objOut.Write((byte)1);
            objOut.Write(new byte[] { 0x72, 0x09, 0x00, 0x02 });
            objOut.Write((byte)(objName.Length / 2));
            objOut.Write(objName);
            objOut.Write(new byte[] { 9, 0, 0x13, 0x88 });
            WriteEnvChange(objOut, 1, Encoding.Unicode.GetBytes(strLoginDatabase), new byte[0], 2);
            WriteEnvChange(objOut, 7, objCollation, new byte[0]);
            WriteDone(objOut, TOKEN_DONE, 0, 0, 0);
        }

        /// <summary>
        /// A T-SQL database is the PostgreSQL database of the same name, folded to lower case.
        /// User tables go to schema dbo and the catalog shim lives in sys.
        /// </summary>
        private void OpenDatabase(string strDatabase)
        {
            NpgsqlConnectionStringBuilder objBuilder = new NpgsqlConnectionStringBuilder(strPostgres)
            {
                Database = strDatabase.ToLowerInvariant(),
                SearchPath = "dbo,sys,public"
            };
            NpgsqlConnection objNew = new NpgsqlConnection(objBuilder.ConnectionString);
            objNew.Open();
            objConnection?.Dispose();
            objConnection = objNew;
            objTransaction = null;
        }

        private void ResetConnection()
        {
            if (objTransaction != null)
            {
                objTransaction.Rollback();
                objTransaction = null;
            }
            if (!string.Equals(objConnection?.Database, strLoginDatabase.ToLowerInvariant(), StringComparison.Ordinal))
            {
                OpenDatabase(strLoginDatabase);
            }
        }

        private void TransactionManager(byte[] objMessage, BinaryWriter objOut)
        {
            int intPosition = BitConverter.ToInt32(objMessage, 0);
            ushort intRequest = BitConverter.ToUInt16(objMessage, intPosition);
            byte[] objDescriptor = BitConverter.GetBytes(lngTransactionId);
            switch (intRequest)
            {
                case 5:
                    IsolationLevel[] objLevels = { IsolationLevel.ReadCommitted, IsolationLevel.ReadUncommitted, IsolationLevel.ReadCommitted, IsolationLevel.RepeatableRead, IsolationLevel.Serializable, IsolationLevel.Snapshot };
                    // Index 0 gives ReadCommitted, whereas in TDS it asks to keep the session's
                    // current level.
                    objTransaction = objConnection.BeginTransaction(objLevels[objMessage[intPosition + 2]]);
                    objDescriptor = BitConverter.GetBytes(++lngTransactionId);
                    WriteEnvChange(objOut, 8, objDescriptor, new byte[0]);
                    break;
                case 7:
                    objTransaction.Commit();
                    objTransaction = null;
                    WriteEnvChange(objOut, 9, new byte[0], objDescriptor);
                    break;
                case 8:
                    objTransaction?.Rollback();
                    objTransaction = null;
                    WriteEnvChange(objOut, 10, new byte[0], objDescriptor);
                    break;
                default:
                    // Only begin, commit and rollback are handled; any other request, such as a
                    // save point, comes back as an error.
                    throw new NotSupportedException("Transaction request " + intRequest + " is not supported by the stand-in.");
            }
            WriteDone(objOut, TOKEN_DONE, 0, 0, 0);
        }

        #endregion

        #region Requests

        private void Batch(byte[] objMessage, BinaryWriter objOut)
        {
            int intHeaders = BitConverter.ToInt32(objMessage, 0);
            string strSql = Encoding.Unicode.GetString(objMessage, intHeaders, objMessage.Length - intHeaders);
            // SqlConnection.ChangeDatabase sends "use [name]".
            Match objUse = Regex.Match(strSql, @"^\s*use\s+(\[(?<n>(?:[^\]]|\]\])+)\]|(?<n>\w+))\s*;?\s*$", RegexOptions.IgnoreCase);
            if (objUse.Success)
            {
                string strDatabase = objUse.Groups["n"].Value.Replace("]]", "]");
                OpenDatabase(strDatabase);
                WriteEnvChange(objOut, 1, Encoding.Unicode.GetBytes(strDatabase), new byte[0], 2);
                WriteDone(objOut, TOKEN_DONE, 0, 0, 0);
                return;
            }
            Execute(Translator.Translate(strSql), new List<NpgsqlParameter>(), objOut, false, null);
        }

        private void Rpc(byte[] objMessage, BinaryWriter objOut)
        {
            BinaryReader objReader = new BinaryReader(new MemoryStream(objMessage), Encoding.Unicode);
            objReader.BaseStream.Position = objReader.ReadInt32();
            ushort intNameLength = objReader.ReadUInt16();
            string strProcedure = null;
            if (intNameLength == 0xFFFF)
            {
                ushort intProcId = objReader.ReadUInt16();
                if (intProcId != 10)
                {
                    // Only the one numbered procedure run below as sp_executesql is accepted,
                    // whereas SQL Server also takes others by id, such as its prepare procedures.
                    throw new NotSupportedException("Procedure id " + intProcId + " is not supported by the stand-in.");
                }
            }
            else
            {
                strProcedure = Encoding.Unicode.GetString(objReader.ReadBytes(intNameLength * 2));
            }
            objReader.ReadUInt16();

            List<NpgsqlParameter> objParameters = new List<NpgsqlParameter>();
            while (objReader.BaseStream.Position < objReader.BaseStream.Length)
            {
                string strName = Encoding.Unicode.GetString(objReader.ReadBytes(objReader.ReadByte() * 2)).TrimStart('@');
                // The status flags are skipped, so an OUTPUT parameter is sent like an input and
                // no value comes back for it, whereas SQL Server returns it after the call.
                objReader.ReadByte();
                NpgsqlDbType enuType;
                object objValue = ReadValue(objReader, out enuType);
                objParameters.Add(new NpgsqlParameter(strName, enuType) { Value = objValue });
            }

            if (strProcedure == null)
            {
                // sp_executesql: statement, declarations, then the values.
                string strSql = (string)objParameters[0].Value;
                // The declarations are dropped, so each parameter keeps the type its TDS value
                // carries rather than the declared type.
                objParameters.RemoveRange(0, Math.Min(2, objParameters.Count));
                Execute(Translator.Translate(strSql), objParameters, objOut, true, null);
            }
            else
            {
                // A stored procedure is a PostgreSQL function called with named arguments.
                StringBuilder objSql = new StringBuilder("SELECT * FROM ").Append(Translator.Translate(strProcedure)).Append('(');
                for (int i = 0; i < objParameters.Count; i++)
                {
                    objSql.Append(i == 0 ? "" : ", ").Append(objParameters[i].ParameterName).Append(" => @").Append(objParameters[i].ParameterName);
                }
                string strFunction = Translator.Translate(strProcedure);
                strFunction = strFunction.Substring(strFunction.LastIndexOf('.') + 1).Trim('"').ToLowerInvariant();
                Execute(objSql.Append(')').ToString(), objParameters, objOut, true, strFunction);
            }
        }

        /// <summary>
        /// Runs one request on PostgreSQL and writes its result sets, row counts and, for a
        /// stored procedure, its return status. A function that returns one integer gives that
        /// integer as the return status instead of a result set.
        /// </summary>
        private void Execute(string strSql, List<NpgsqlParameter> objParameters, BinaryWriter objOut, bool blnRpc, string strFunction)
        {
            int intReturnStatus = 0;
            int intRecords;
            using (NpgsqlCommand objCommand = new NpgsqlCommand(strSql, objConnection, objTransaction))
            {
                objCommand.Parameters.AddRange(objParameters.ToArray());
                List<Column[]> objResultColumns = new List<Column[]>();
                List<List<object[]>> objResultRows = new List<List<object[]>>();
                using (NpgsqlDataReader objReader = objCommand.ExecuteReader())
                {
                    do
                    {
                        if (objReader.FieldCount == 0)
                        {
                            continue;
                        }
                        List<object[]> objRows = new List<object[]>();
                        while (objReader.Read())
                        {
                            object[] objRow = new object[objReader.FieldCount];
                            objReader.GetValues(objRow);
                            objRows.Add(objRow);
                        }
                        if (strFunction != null && objReader.FieldCount == 1 && objReader.GetName(0) == strFunction)
                        {
                            if (objReader.GetDataTypeName(0) == "void")
                            {
                                continue;
                            }
                            if (objRows.Count == 1 && (objRows[0][0] is int || objRows[0][0] is short || objRows[0][0] is long))
                            {
                                intReturnStatus = Convert.ToInt32(objRows[0][0]);
                                continue;
                            }
                        }
                        objResultColumns.Add(Describe(objReader, objRows));
                        objResultRows.Add(objRows);
                    }
                    while (objReader.NextResult());
                    intRecords = objReader.RecordsAffected;
                }
                // Result sets are written only after the whole request has run, with every row
                // held in memory until then. A request that fails partway returns only the error,
                // whereas SQL Server would already have sent the earlier results.
                for (int i = 0; i < objResultColumns.Count; i++)
                {
                    FindTinyInts(objResultColumns[i]);
                    WriteColumns(objOut, objResultColumns[i]);
                    foreach (object[] objRow in objResultRows[i])
                    {
                        WriteRow(objOut, objResultColumns[i], objRow);
                    }
                    WriteDone(objOut, blnRpc ? TOKEN_DONEINPROC : TOKEN_DONE, DONE_MORE | DONE_COUNT, CMD_SELECT, objResultRows[i].Count);
                }
            }
            // Npgsql's RecordsAffected covers the whole request, so a batch of several statements
            // gets one DONE with the total, whereas SQL Server sends a DONE for each statement.
            ushort intCount = intRecords >= 0 ? DONE_COUNT : (ushort)0;
            if (blnRpc)
            {
                WriteDone(objOut, TOKEN_DONEINPROC, (ushort)(DONE_MORE | intCount), 0, intRecords);
                if (strFunction != null)
                {
                    objOut.Write((byte)0x79);
                    objOut.Write(intReturnStatus);
                }
                WriteDone(objOut, TOKEN_DONEPROC, 0, 0, 0);
            }
            else
            {
                WriteDone(objOut, TOKEN_DONE, intCount, 0, intRecords);
            }
        }

        #endregion

        #region Parameter values

        /// <summary>
        /// Reads one RPC parameter: TYPE_INFO then the value. A NULL keeps its declared type.
        /// </summary>
        private static object ReadValue(BinaryReader objReader, out NpgsqlDbType enuType)
        {
            byte bytType = objReader.ReadByte();
            byte bytLength;
            switch (bytType)
            {
                case TYPE_INTN:
                    bytLength = objReader.ReadByte();
                    enuType = bytLength == 8 ? NpgsqlDbType.Bigint : bytLength == 4 ? NpgsqlDbType.Integer : NpgsqlDbType.Smallint;
                    switch (objReader.ReadByte())
                    {
                        case 1:
                            return (short)objReader.ReadByte();
                        case 2:
                            return objReader.ReadInt16();
                        case 4:
                            return objReader.ReadInt32();
                        case 8:
                            return objReader.ReadInt64();
                        default:
                            return DBNull.Value;
                    }
                case TYPE_BITN:
                    objReader.ReadByte();
                    enuType = NpgsqlDbType.Boolean;
                    return objReader.ReadByte() == 0 ? DBNull.Value : (object)(objReader.ReadByte() != 0);
                case TYPE_FLTN:
                    bytLength = objReader.ReadByte();
                    enuType = bytLength == 4 ? NpgsqlDbType.Real : NpgsqlDbType.Double;
                    switch (objReader.ReadByte())
                    {
                        case 4:
                            return objReader.ReadSingle();
                        case 8:
                            return objReader.ReadDouble();
                        default:
                            return DBNull.Value;
                    }
                case TYPE_DECIMALN:
                case 0x6C:
                    objReader.ReadByte();
                    objReader.ReadByte();
                    byte bytScale = objReader.ReadByte();
                    enuType = NpgsqlDbType.Numeric;
                    bytLength = objReader.ReadByte();
                    if (bytLength == 0)
                    {
                        return DBNull.Value;
                    }
                    bool blnPositive = objReader.ReadByte() == 1;
                    byte[] objMagnitude = new byte[16];
                    objReader.ReadBytes(bytLength - 1).CopyTo(objMagnitude, 0);
                    return new decimal(BitConverter.ToInt32(objMagnitude, 0), BitConverter.ToInt32(objMagnitude, 4), BitConverter.ToInt32(objMagnitude, 8), !blnPositive, bytScale);
                case TYPE_DATETIMN:
                    objReader.ReadByte();
                    enuType = NpgsqlDbType.Timestamp;
                    bytLength = objReader.ReadByte();
                    if (bytLength == 0)
                    {
                        return DBNull.Value;
                    }
                    if (bytLength == 4)
                    {
                        return dtmBase.AddDays(objReader.ReadUInt16()).AddMinutes(objReader.ReadUInt16());
                    }
                    return dtmBase.AddDays(objReader.ReadInt32()).AddTicks((long)Math.Round(objReader.ReadUInt32() * 10000000.0 / 300 / 10000) * 10000);
                case TYPE_GUID:
                    objReader.ReadByte();
                    enuType = NpgsqlDbType.Uuid;
                    bytLength = objReader.ReadByte();
                    return bytLength == 0 ? DBNull.Value : (object)new Guid(objReader.ReadBytes(16));
                case TYPE_NVARCHAR:
                case 0xEF:
                case 0xA7:
                case 0xAF:
                    enuType = NpgsqlDbType.Text;
                    ushort intMaximum = objReader.ReadUInt16();
                    objReader.ReadBytes(5);
                    byte[] objText = intMaximum == 0xFFFF ? ReadPlp(objReader) : ReadShortBytes(objReader);
                    if (objText == null)
                    {
                        return DBNull.Value;
                    }
                    // The collation bytes skipped above are not used: these two types are always
                    // decoded as Latin-1, whereas SQL Server uses the code page that the collation
                    // names.
                    return bytType == TYPE_NVARCHAR || bytType == 0xEF ? Encoding.Unicode.GetString(objText) : Encoding.Latin1.GetString(objText);
                case TYPE_VARBINARY:
                case 0xAD:
                    enuType = NpgsqlDbType.Bytea;
                    byte[] objBytes = objReader.ReadUInt16() == 0xFFFF ? ReadPlp(objReader) : ReadShortBytes(objReader);
                    return (object)objBytes ?? DBNull.Value;
                case 0xF1:
                    enuType = NpgsqlDbType.Xml;
                    if (objReader.ReadByte() == 1)
                    {
                        objReader.ReadBytes(objReader.ReadByte() * 2);
                        objReader.ReadBytes(objReader.ReadByte() * 2);
                        objReader.ReadBytes(objReader.ReadUInt16() * 2);
                    }
                    byte[] objXml = ReadPlp(objReader);
                    if (objXml == null)
                    {
                        return DBNull.Value;
                    }
                    // UTF-16 with a byte order mark; the declaration names an encoding that
                    // PostgreSQL's xml input does not take from text.
                    return Regex.Replace(Encoding.Unicode.GetString(objXml).TrimStart('\uFEFF'), @"^<\?xml[^>]*\?>", string.Empty);
                default:
                    throw new NotSupportedException("Parameter type 0x" + bytType.ToString("X2") + " is not supported by the stand-in.");
            }
        }

        private static byte[] ReadShortBytes(BinaryReader objReader)
        {
            ushort intLength = objReader.ReadUInt16();
            return intLength == 0xFFFF ? null : objReader.ReadBytes(intLength);
        }

        private static byte[] ReadPlp(BinaryReader objReader)
        {
            if (objReader.ReadUInt64() == ulong.MaxValue)
            {
                return null;
            }
            MemoryStream objData = new MemoryStream();
            for (uint intChunk = objReader.ReadUInt32(); intChunk != 0; intChunk = objReader.ReadUInt32())
            {
                objData.Write(objReader.ReadBytes((int)intChunk));
            }
            return objData.ToArray();
        }

        #endregion

        #region Results

        /// <summary>
        /// Chooses the TDS type of each column from its PostgreSQL type; text and bytea become
        /// MAX types when a value is longer than the plain type holds.
        /// </summary>
        private Column[] Describe(NpgsqlDataReader objReader, List<object[]> objRows)
        {
            Column[] objColumns = new Column[objReader.FieldCount];
            for (int i = 0; i < objColumns.Length; i++)
            {
                // Any type not matched below is sent as nvarchar holding its invariant-culture
                // text, and text columns are always nvarchar, whereas SQL Server reports each
                // column's declared type, such as varchar.
                Column objColumn = new Column { Name = objReader.GetName(i), Type = TYPE_NVARCHAR, Length = 8000 };
                Type objType = objReader.GetFieldType(i);
                if (objType == typeof(short))
                {
                    objColumn.Type = TYPE_INTN;
                    objColumn.Length = 2;
                    Npgsql.Schema.NpgsqlDbColumn objSchema = objReader.GetColumnSchema()[i];
                    objColumn.Table = objSchema.TableOID;
                    objColumn.Attribute = objSchema.ColumnAttributeNumber ?? 0;
                }
                else if (objType == typeof(int) || objType == typeof(long))
                {
                    objColumn.Type = TYPE_INTN;
                    objColumn.Length = objType == typeof(int) ? 4 : 8;
                }
                else if (objType == typeof(bool))
                {
                    objColumn.Type = TYPE_BITN;
                    objColumn.Length = 1;
                }
                else if (objType == typeof(float) || objType == typeof(double))
                {
                    objColumn.Type = TYPE_FLTN;
                    objColumn.Length = objType == typeof(float) ? 4 : 8;
                }
                else if (objType == typeof(decimal))
                {
                    objColumn.Type = TYPE_DECIMALN;
                    // Precision is always 38, and the scale is the largest scale among the
                    // returned values rather than the declared one. For example, 1.5 and 2.25 give
                    // scale 2, and 1.5 is then sent as 150.
                    objColumn.Length = 17;
                    foreach (object[] objRow in objRows)
                    {
                        if (objRow[i] is decimal decValue)
                        {
                            objColumn.Scale = Math.Max(objColumn.Scale, decValue.Scale);
                        }
                    }
                }
                else if (objType == typeof(DateTime))
                {
                    // Every DateTime goes out as datetime, whose time is counted in
                    // three-hundredths of a second. For example, 10:00:00.0123 is sent as 4 ticks
                    // and reaches the client as about 10:00:00.013.
                    objColumn.Type = TYPE_DATETIMN;
                    objColumn.Length = 8;
                }
                else if (objType == typeof(Guid))
                {
                    objColumn.Type = TYPE_GUID;
                    objColumn.Length = 16;
                }
                else if (objType == typeof(byte[]))
                {
                    objColumn.Type = TYPE_VARBINARY;
                }
                foreach (object[] objRow in objRows)
                {
                    if (objColumn.Type == TYPE_NVARCHAR && objRow[i] != DBNull.Value)
                    {
                        objRow[i] = Convert.ToString(objRow[i], CultureInfo.InvariantCulture);
                    }
                    // One text longer than 4000 characters, or one byte array longer than 8000
                    // bytes, turns the whole column into a MAX type for this result set, so the
                    // reported type depends on the data rather than on the declaration.
                    if ((objRow[i] is string strValue && strValue.Length > 4000) || (objRow[i] is byte[] objValue && objValue.Length > 8000))
                    {
                        objColumn.Length = 0xFFFF;
                    }
                }
                objColumns[i] = objColumn;
            }
            return objColumns;
        }

        /// <summary>
        /// PostgreSQL reports a domain's base type, so a smallint taken from a table column is
        /// looked up: a column of the catalog script's tinyint domain is sent as tinyint.
        /// </summary>
        private void FindTinyInts(Column[] objColumns)
        {
            foreach (Column objColumn in objColumns)
            {
                if (objColumn.Table != 0)
                {
                    using (NpgsqlCommand objCommand = new NpgsqlCommand("SELECT count(*) FROM pg_attribute WHERE attrelid = @t AND attnum = @a AND atttypid = 'sys.tinyint'::regtype", objConnection, objTransaction))
                    {
                        objCommand.Parameters.AddWithValue("t", NpgsqlDbType.Oid, objColumn.Table);
                        objCommand.Parameters.AddWithValue("a", objColumn.Attribute);
                        objColumn.Length = (long)objCommand.ExecuteScalar() > 0 ? 1 : 2;
                    }
                }
            }
        }

        private static void WriteColumns(BinaryWriter objOut, Column[] objColumns)
        {
            objOut.Write((byte)0x81);
            objOut.Write((ushort)objColumns.Length);
            foreach (Column objColumn in objColumns)
            {
                objOut.Write(0);
                objOut.Write((ushort)0x0001);
                objOut.Write(objColumn.Type);
                if (objColumn.Type == TYPE_NVARCHAR || objColumn.Type == TYPE_VARBINARY)
                {
                    objOut.Write((ushort)objColumn.Length);
                    if (objColumn.Type == TYPE_NVARCHAR)
                    {
                        objOut.Write(objCollation);
                    }
                }
                else
                {
                    objOut.Write((byte)objColumn.Length);
                    if (objColumn.Type == TYPE_DECIMALN)
                    {
                        objOut.Write((byte)38);
                        objOut.Write(objColumn.Scale);
                    }
                }
                WriteShortText(objOut, objColumn.Name);
            }
        }

        private static void WriteRow(BinaryWriter objOut, Column[] objColumns, object[] objRow)
        {
            objOut.Write((byte)0xD1);
            for (int i = 0; i < objColumns.Length; i++)
            {
                Column objColumn = objColumns[i];
                object objValue = objRow[i];
                if (objColumn.Type == TYPE_NVARCHAR || objColumn.Type == TYPE_VARBINARY)
                {
                    byte[] objBytes = objValue == DBNull.Value ? null : objValue as byte[] ?? Encoding.Unicode.GetBytes((string)objValue);
                    if (objColumn.Length == 0xFFFF)
                    {
                        objOut.Write(objBytes == null ? ulong.MaxValue : (ulong)objBytes.Length);
                        if (objBytes != null)
                        {
                            if (objBytes.Length > 0)
                            {
                                objOut.Write(objBytes.Length);
                                objOut.Write(objBytes);
                            }
                            objOut.Write(0);
                        }
                    }
                    else
                    {
                        objOut.Write(objBytes == null ? (ushort)0xFFFF : (ushort)objBytes.Length);
                        objOut.Write(objBytes ?? new byte[0]);
                    }
                    continue;
                }
                if (objValue == DBNull.Value)
                {
                    objOut.Write((byte)0);
                    continue;
                }
                objOut.Write((byte)objColumn.Length);
                switch (objColumn.Type)
                {
                    case TYPE_INTN:
                        long lngValue = Convert.ToInt64(objValue);
                        objOut.Write(BitConverter.GetBytes(lngValue), 0, objColumn.Length);
                        break;
                    case TYPE_BITN:
                        objOut.Write((bool)objValue ? (byte)1 : (byte)0);
                        break;
                    case TYPE_FLTN:
                        if (objColumn.Length == 4)
                        {
                            objOut.Write((float)objValue);
                        }
                        else
                        {
                            objOut.Write((double)objValue);
                        }
                        break;
                    case TYPE_DECIMALN:
                        decimal decValue = (decimal)objValue;
                        int[] objBits = decimal.GetBits(decValue);
                        BigInteger objMagnitude = ((BigInteger)(uint)objBits[2] << 64) | ((BigInteger)(uint)objBits[1] << 32) | (uint)objBits[0];
                        objMagnitude *= BigInteger.Pow(10, objColumn.Scale - decValue.Scale);
                        byte[] objDigits = new byte[16];
                        objMagnitude.ToByteArray(true).CopyTo(objDigits, 0);
                        objOut.Write(decValue < 0 ? (byte)0 : (byte)1);
                        objOut.Write(objDigits);
                        break;
                    case TYPE_DATETIMN:
                        DateTime dtmValue = (DateTime)objValue;
                        int intDays = (dtmValue.Date - dtmBase).Days;
                        long lngTicks = (long)Math.Round(dtmValue.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                        if (lngTicks >= 300L * 86400)
                        {
                            intDays++;
                            lngTicks = 0;
                        }
                        objOut.Write(intDays);
                        objOut.Write((uint)lngTicks);
                        break;
                    case TYPE_GUID:
                        objOut.Write(((Guid)objValue).ToByteArray());
                        break;
                }
            }
        }

        #endregion

        #region Tokens

        private static void WriteShortText(BinaryWriter objOut, string strText)
        {
            objOut.Write((byte)strText.Length);
            objOut.Write(Encoding.Unicode.GetBytes(strText));
        }

        private static void WriteDone(BinaryWriter objOut, byte bytToken, ushort intStatus, ushort intCommand, long lngCount)
        {
            objOut.Write(bytToken);
            objOut.Write(intStatus);
            objOut.Write(intCommand);
            objOut.Write(Math.Max(lngCount, 0));
        }

        /// <summary>
        /// The values are B_VARBYTE, or B_VARCHAR when intUnit is 2 (a length in characters).
        /// </summary>
        private static void WriteEnvChange(BinaryWriter objOut, byte bytType, byte[] objNew, byte[] objOld, int intUnit = 1)
        {
            objOut.Write((byte)0xE3);
            objOut.Write((ushort)(3 + objNew.Length + objOld.Length));
            objOut.Write(bytType);
            objOut.Write((byte)(objNew.Length / intUnit));
            objOut.Write(objNew);
            objOut.Write((byte)(objOld.Length / intUnit));
            objOut.Write(objOld);
        }

        private static void WriteError(BinaryWriter objOut, string strMessage)
        {
            byte[] objText = Encoding.Unicode.GetBytes(strMessage);
            objOut.Write((byte)0xAA);
            objOut.Write((ushort)(4 + 1 + 1 + 2 + objText.Length + 1 + 1 + 4));
            objOut.Write(50000);
            objOut.Write((byte)1);
            objOut.Write((byte)16);
            objOut.Write((ushort)strMessage.Length);
            objOut.Write(objText);
            objOut.Write((byte)0);
            objOut.Write((byte)0);
            objOut.Write(0);
        }

        #endregion
    }
}
