// SQL Server stand-in: one client connection. Reads TDS messages, runs the SQL they carry on SQLite
// and answers with TDS tokens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    internal class TdsSession
    {
        private const byte SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;
        private static readonly byte[] Descriptor = { 1, 0, 0, 0, 0, 0, 0, 0 };

        private TcpClient l_Client;
        private NetworkStream l_Stream;
        private SqliteConnection l_Connection;
        private SqliteTransaction l_Transaction;
        private TdsWriter l_Writer = new TdsWriter();

        public TdsSession(TcpClient p_Client, string p_DatabaseFile)
        {
            l_Client = p_Client;
            l_Stream = p_Client.GetStream();
            l_Connection = new SqliteConnection("Data Source=" + p_DatabaseFile);
        }

        public void Run()
        {
            try
            {
                l_Connection.Open();
                byte l_Type;
                byte[] l_Message;
                while ((l_Message = ReadMessage(out l_Type)) != null)
                {
                    if (l_Type == PreLogin)
                        AnswerPreLogin();
                    else if (l_Type == Login7)
                        AnswerLogin();
                    else if (l_Type == SqlBatch)
                        AnswerBatch(l_Message);
                    else if (l_Type == Rpc)
                        AnswerRpc(l_Message);
                    else if (l_Type == TransactionManager)
                        AnswerTransaction(l_Message);
                    else if (l_Type == Attention)
                        l_Writer.DoneToken(TdsWriter.Done, 0x20, 0, 0);
                    l_Writer.Send(l_Stream);
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            finally
            {
                if (l_Transaction != null)
                    l_Transaction.Dispose();
                l_Connection.Dispose();
                l_Client.Dispose();
            }
        }

        /// <summary>
        /// Collects packets up to the one marked end of message; null when the client closed.
        /// </summary>
        private byte[] ReadMessage(out byte p_Type)
        {
            MemoryStream l_Message = new MemoryStream();
            byte[] l_Header = new byte[8];
            p_Type = 0;
            do
            {
                if (l_Stream.ReadAtLeast(l_Header, 8, false) < 8)
                    return null;
                p_Type = l_Header[0];
                byte[] l_Data = new byte[((l_Header[2] << 8) | l_Header[3]) - 8];
                l_Stream.ReadExactly(l_Data, 0, l_Data.Length);
                l_Message.Write(l_Data, 0, l_Data.Length);
            } while ((l_Header[1] & 0x01) == 0);
            return l_Message.ToArray();
        }

        /// <summary>
        /// The client's PRELOGIN options are not read, so every client gets the same fixed option
        /// list, whereas SQL Server shapes its answer to what the client asked for, such as
        /// encryption.
        /// </summary>
        private void AnswerPreLogin()
        {
            BinaryWriter l_Out = l_Writer.Out;
            byte[] l_Tokens = { 0, 1, 2, 3, 4 };
            byte[] l_Lengths = { 6, 1, 1, 0, 1 };
            ushort l_Offset = 26;
            for (int i = 0; i < l_Tokens.Length; i++)
            {
                l_Out.Write(l_Tokens[i]);
                l_Out.Write((byte)(l_Offset >> 8));
                l_Out.Write((byte)l_Offset);
                l_Out.Write((byte)0);
                l_Out.Write(l_Lengths[i]);
                l_Offset += l_Lengths[i];
            }
            l_Out.Write((byte)0xFF);
            l_Out.Write(new byte[] { 16, 0, 0, 0, 0, 0 });
            l_Out.Write((byte)0x02);
            l_Out.Write((byte)0x00);
            l_Out.Write((byte)0x00);
        }

        /// <summary>
        /// The LOGIN7 message is not read, so any user name and password are accepted, unlike SQL
        /// Server, which checks the login and can refuse it.
        /// </summary>
        private void AnswerLogin()
        {
            l_Writer.EnvChange(7, TdsWriter.BVarByte(TdsWriter.Collation), new byte[] { 0 });
            l_Writer.EnvChange(1, TdsWriter.BVarChar("master"), TdsWriter.BVarChar("master"));
            l_Writer.EnvChange(4, TdsWriter.BVarChar("4096"), TdsWriter.BVarChar("4096"));
            l_Writer.LoginAck();
            l_Writer.DoneToken(TdsWriter.Done, 0, 0, 0);
        }

        private void AnswerTransaction(byte[] p_Message)
        {
            BinaryReader l_In = AfterHeaders(p_Message);
            ushort l_Request = l_In.ReadUInt16();
            // Only begin, commit and rollback are acted on, the isolation level and transaction
            // name are ignored, and every transaction gets the same fixed descriptor, whereas SQL
            // Server issues a distinct descriptor for each transaction.
            if (l_Request == 5)
            {
                l_Transaction = l_Connection.BeginTransaction();
                l_Writer.EnvChange(8, TdsWriter.BVarByte(Descriptor), new byte[] { 0 });
            }
            else if (l_Request == 7 || l_Request == 8)
            {
                if (l_Request == 7)
                    l_Transaction.Commit();
                else
                    l_Transaction.Rollback();
                l_Transaction.Dispose();
                l_Transaction = null;
                l_Writer.EnvChange((byte)(l_Request == 7 ? 9 : 10), new byte[] { 0 }, TdsWriter.BVarByte(Descriptor));
            }
            l_Writer.DoneToken(TdsWriter.Done, 0, 0, 0);
        }

        /// <summary>
        /// Skips ALL_HEADERS, whose first DWORD is its total length.
        /// </summary>
        private static BinaryReader AfterHeaders(byte[] p_Message)
        {
            BinaryReader l_In = new BinaryReader(new MemoryStream(p_Message), Encoding.Unicode);
            l_In.BaseStream.Position = l_In.ReadUInt32();
            return l_In;
        }

        private void AnswerBatch(byte[] p_Message)
        {
            BinaryReader l_In = AfterHeaders(p_Message);
            string l_Sql = Encoding.Unicode.GetString(p_Message, (int)l_In.BaseStream.Position, p_Message.Length - (int)l_In.BaseStream.Position);
            if (!Execute(l_Sql, new Dictionary<string, object>(), TdsWriter.Done))
                l_Writer.DoneToken(TdsWriter.Done, 0x02, 0, 0);
        }

        /// <summary>
        /// sp_executesql: the statement, the declarations, then the named values.
        /// </summary>
        private void AnswerRpc(byte[] p_Message)
        {
            // The procedure the request names is not checked: every RPC is run as sp_executesql,
            // with the first parameter taken as the statement, the second (the declarations)
            // dropped and the rest bound by name. SQL Server runs the procedure the request names.
            BinaryReader l_In = AfterHeaders(p_Message);
            l_In.ReadUInt16();
            l_In.ReadUInt16();
            l_In.ReadUInt16();
            string l_Sql = null;
            Dictionary<string, object> l_Parameters = new Dictionary<string, object>();
            for (int i = 0; l_In.BaseStream.Position < p_Message.Length; i++)
            {
                string l_Name = new string(l_In.ReadChars(l_In.ReadByte()));
                l_In.ReadByte();
                object l_Value = ReadParameterValue(l_In);
                if (i == 0)
                    l_Sql = (string)l_Value;
                else if (i > 1)
                    l_Parameters[l_Name] = l_Value;
            }
            if (Execute(l_Sql, l_Parameters, TdsWriter.DoneInProc))
            {
                l_Writer.ReturnStatus();
                l_Writer.DoneToken(TdsWriter.DoneProc, 0x10, 0xE0, 0);
            }
            else
                l_Writer.DoneToken(TdsWriter.DoneProc, 0x02, 0, 0);
        }

        private static object ReadParameterValue(BinaryReader p_In)
        {
            byte l_Type = p_In.ReadByte();
            int l_Length;
            switch (l_Type)
            {
                case 0x26:
                case 0x68:
                case 0x6D:
                case 0x6F:
                    p_In.ReadByte();
                    l_Length = p_In.ReadByte();
                    if (l_Length == 0)
                        return DBNull.Value;
                    if (l_Type == 0x68)
                        return p_In.ReadByte() != 0;
                    if (l_Type == 0x6D)
                        return l_Length == 4 ? p_In.ReadSingle() : p_In.ReadDouble();
                    if (l_Type == 0x6F && l_Length == 4)
                        return new DateTime(1900, 1, 1).AddDays(p_In.ReadUInt16()).AddMinutes(p_In.ReadUInt16());
                    if (l_Type == 0x6F)
                        return new DateTime(1900, 1, 1).AddDays(p_In.ReadInt32()).AddTicks(p_In.ReadUInt32() * TimeSpan.TicksPerSecond / 300);
                    byte[] l_Int = p_In.ReadBytes(l_Length);
                    return l_Length == 1 ? l_Int[0] : l_Length == 2 ? BitConverter.ToInt16(l_Int, 0) : l_Length == 4 ? BitConverter.ToInt32(l_Int, 0) : BitConverter.ToInt64(l_Int, 0);
                case 0x6A:
                case 0x6C:
                    p_In.ReadByte();
                    p_In.ReadByte();
                    byte l_Scale = p_In.ReadByte();
                    l_Length = p_In.ReadByte();
                    if (l_Length == 0)
                        return DBNull.Value;
                    bool l_Positive = p_In.ReadByte() == 1;
                    // A decimal or numeric parameter is handed on as a double, so digits beyond
                    // double precision are lost, unlike SQL Server, which keeps the exact value.
                    decimal l_Number = (decimal)new BigInteger(p_In.ReadBytes(l_Length - 1), true, false);
                    for (int i = 0; i < l_Scale; i++)
                        l_Number /= 10;
                    return (double)(l_Positive ? l_Number : -l_Number);
                case 0xE7:
                case 0xA7:
                case 0xEF:
                case 0xAF:
                    ushort l_Max = p_In.ReadUInt16();
                    p_In.ReadBytes(5);
                    Encoding l_Encoding = l_Type == 0xE7 || l_Type == 0xEF ? Encoding.Unicode : Encoding.Latin1;
                    if (l_Max == 0xFFFF)
                        return ReadPlp(p_In, l_Encoding);
                    l_Length = p_In.ReadUInt16();
                    return l_Length == 0xFFFF ? DBNull.Value : l_Encoding.GetString(p_In.ReadBytes(l_Length));
                case 0x63:
                case 0x23:
                    p_In.ReadInt32();
                    p_In.ReadBytes(5);
                    l_Length = p_In.ReadInt32();
                    return l_Length < 0 ? DBNull.Value : (l_Type == 0x63 ? Encoding.Unicode : Encoding.Latin1).GetString(p_In.ReadBytes(l_Length));
                default:
                    throw new NotSupportedException("parameter type 0x" + l_Type.ToString("X2"));
            }
        }

        private static object ReadPlp(BinaryReader p_In, Encoding p_Encoding)
        {
            if (p_In.ReadUInt64() == ulong.MaxValue)
                return DBNull.Value;
            MemoryStream l_Data = new MemoryStream();
            for (uint l_Chunk = p_In.ReadUInt32(); l_Chunk > 0; l_Chunk = p_In.ReadUInt32())
                l_Data.Write(p_In.ReadBytes((int)l_Chunk), 0, (int)l_Chunk);
            return p_Encoding.GetString(l_Data.ToArray());
        }

        /// <summary>
        /// Runs each statement of the batch in turn and writes its answer; on the first error writes
        /// ERROR and answers false.
        /// </summary>
        private bool Execute(string p_Sql, Dictionary<string, object> p_Parameters, byte p_DoneToken)
        {
            List<string> l_Statements = SqlTranslator.Split(p_Sql);
            for (int s = 0; s < l_Statements.Count; s++)
            {
                bool l_Last = s == l_Statements.Count - 1 && p_DoneToken == TdsWriter.Done;
                try
                {
                    using (SqliteCommand l_Command = l_Connection.CreateCommand())
                    {
                        l_Command.CommandText = SqlTranslator.ToSqlite(l_Statements[s]);
                        l_Command.Transaction = l_Transaction;
                        foreach (KeyValuePair<string, object> l_Parameter in p_Parameters)
                            l_Command.Parameters.AddWithValue(l_Parameter.Key, l_Parameter.Value);
                        using (SqliteDataReader l_Reader = l_Command.ExecuteReader())
                            WriteResult(l_Reader, SqlTranslator.CommandCode(l_Statements[s]), p_DoneToken, (ushort)(l_Last ? 0x10 : 0x11));
                    }
                }
                catch (Exception ex)
                {
                    l_Writer.Error(ex.Message);
                    return false;
                }
            }
            return true;
        }

        private void WriteResult(SqliteDataReader p_Reader, ushort p_Command, byte p_DoneToken, ushort p_Status)
        {
            if (p_Reader.FieldCount == 0)
            {
                l_Writer.DoneToken(p_DoneToken, (ushort)(p_Command == 0 ? p_Status & ~0x10 : p_Status), p_Command, Math.Max(p_Reader.RecordsAffected, 0));
                return;
            }
            string[] l_Types = new string[p_Reader.FieldCount];
            for (int i = 0; i < l_Types.Length; i++)
                l_Types[i] = p_Reader.GetDataTypeName(i);
            List<object[]> l_Rows = new List<object[]>();
            while (p_Reader.Read())
            {
                object[] l_Row = new object[p_Reader.FieldCount];
                p_Reader.GetValues(l_Row);
                l_Rows.Add(l_Row);
            }
            List<TdsColumn> l_Columns = new List<TdsColumn>();
            for (int i = 0; i < p_Reader.FieldCount; i++)
                l_Columns.Add(SqlTranslator.Describe(p_Reader.GetName(i), l_Types[i], l_Rows, i));
            l_Writer.ColMetadata(l_Columns);
            foreach (object[] l_Row in l_Rows)
                l_Writer.Row(l_Columns, l_Row);
            l_Writer.DoneToken(p_DoneToken, p_Status, 0xC1, l_Rows.Count);
        }
    }
}
