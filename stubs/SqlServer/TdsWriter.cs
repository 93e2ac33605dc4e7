// SQL Server stand-in: builds the tokens of a TDS answer and sends it as packets of type 0x04.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// One result column as it is described to the client: TDS type, length and decimal scale.
    /// </summary>
    internal class TdsColumn
    {
        public const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, DateTimN = 0x6F, DecimalN = 0x6A, NVarChar = 0xE7;

        public string Name;
        public byte Type;
        public byte Length;
        public byte Scale;
    }

    internal class TdsWriter
    {
        public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private const int PacketSize = 4096;
        private static readonly DateTime BaseDate = new DateTime(1900, 1, 1);

        private MemoryStream l_Buffer = new MemoryStream();
        private BinaryWriter l_Out;

        public TdsWriter()
        {
            l_Out = new BinaryWriter(l_Buffer);
        }

        public BinaryWriter Out
        {
            get { return l_Out; }
        }

        /// <summary>
        /// Sends what was written as one message, split into packets, and starts a new one.
        /// </summary>
        public void Send(Stream p_Stream)
        {
            byte[] l_Data = l_Buffer.ToArray();
            int l_Offset = 0;
            byte l_PacketId = 1;
            do
            {
                int l_Chunk = Math.Min(PacketSize - 8, l_Data.Length - l_Offset);
                bool l_Last = l_Offset + l_Chunk == l_Data.Length;
                int l_Length = l_Chunk + 8;
                // Header bytes five and six are always zero here, whereas SQL Server puts the
                // session's process id in them.
                byte[] l_Header = { 0x04, (byte)(l_Last ? 0x01 : 0x00), (byte)(l_Length >> 8), (byte)l_Length, 0, 0, l_PacketId++, 0 };
                p_Stream.Write(l_Header, 0, 8);
                p_Stream.Write(l_Data, l_Offset, l_Chunk);
                l_Offset += l_Chunk;
            } while (l_Offset < l_Data.Length);
            p_Stream.Flush();
            l_Buffer.SetLength(0);
        }

        public static byte[] BVarChar(string p_Text)
        {
            byte[] l_Text = Encoding.Unicode.GetBytes(p_Text);
            byte[] l_Result = new byte[l_Text.Length + 1];
            l_Result[0] = (byte)p_Text.Length;
            l_Text.CopyTo(l_Result, 1);
            return l_Result;
        }

        public static byte[] BVarByte(byte[] p_Bytes)
        {
            byte[] l_Result = new byte[p_Bytes.Length + 1];
            l_Result[0] = (byte)p_Bytes.Length;
            p_Bytes.CopyTo(l_Result, 1);
            return l_Result;
        }

        public void EnvChange(byte p_Type, byte[] p_NewValue, byte[] p_OldValue)
        {
            l_Out.Write((byte)0xE3);
            l_Out.Write((ushort)(1 + p_NewValue.Length + p_OldValue.Length));
            l_Out.Write(p_Type);
            l_Out.Write(p_NewValue);
            l_Out.Write(p_OldValue);
        }

        public void LoginAck()
        {
            byte[] l_Name = BVarChar("SQL Server stand-in");
            l_Out.Write((byte)0xAD);
            l_Out.Write((ushort)(1 + 4 + l_Name.Length + 4));
            l_Out.Write((byte)0x01);
            l_Out.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            l_Out.Write(l_Name);
            l_Out.Write(new byte[] { 16, 0, 0, 0 });
        }

        public void DoneToken(byte p_Token, ushort p_Status, ushort p_Command, long p_Count)
        {
            l_Out.Write(p_Token);
            l_Out.Write(p_Status);
            l_Out.Write(p_Command);
            l_Out.Write((ulong)p_Count);
        }

        public void ReturnStatus()
        {
            l_Out.Write((byte)0x79);
            // The status is always 0, unlike SQL Server, which returns the value the procedure
            // actually returned.
            l_Out.Write(0);
        }

        public void Error(string p_Message)
        {
            byte[] l_Message = Encoding.Unicode.GetBytes(p_Message);
            byte[] l_Server = BVarChar("stand-in");
            l_Out.Write((byte)0xAA);
            l_Out.Write((ushort)(4 + 1 + 1 + 2 + l_Message.Length + l_Server.Length + 1 + 4));
            l_Out.Write(50000);
            l_Out.Write((byte)1);
            l_Out.Write((byte)16);
            l_Out.Write((ushort)p_Message.Length);
            l_Out.Write(l_Message);
            l_Out.Write(l_Server);
            l_Out.Write((byte)0);
            l_Out.Write(1);
        }

        public void ColMetadata(List<TdsColumn> p_Columns)
        {
            l_Out.Write((byte)0x81);
            l_Out.Write((ushort)p_Columns.Count);
            foreach (TdsColumn l_Column in p_Columns)
            {
                l_Out.Write(0);
                l_Out.Write((ushort)0x0001);
                l_Out.Write(l_Column.Type);
                // Every string column is described with a maximum of 8000 bytes and the same
                // collation, and every decimal with precision 38, where SQL Server describes each
                // column as it was declared.
                if (l_Column.Type == TdsColumn.NVarChar)
                {
                    l_Out.Write((ushort)8000);
                    l_Out.Write(Collation);
                }
                else
                {
                    l_Out.Write(l_Column.Length);
                    if (l_Column.Type == TdsColumn.DecimalN)
                    {
                        l_Out.Write((byte)38);
                        l_Out.Write(l_Column.Scale);
                    }
                }
                l_Out.Write(BVarChar(l_Column.Name));
            }
        }

        public void Row(List<TdsColumn> p_Columns, object[] p_Values)
        {
            l_Out.Write((byte)0xD1);
            for (int i = 0; i < p_Columns.Count; i++)
                Value(p_Columns[i], p_Values[i]);
        }

        private void Value(TdsColumn p_Column, object p_Value)
        {
            if (p_Value == null || p_Value == DBNull.Value)
            {
                if (p_Column.Type == TdsColumn.NVarChar)
                    l_Out.Write((ushort)0xFFFF);
                else
                    l_Out.Write((byte)0);
                return;
            }
            switch (p_Column.Type)
            {
                case TdsColumn.IntN:
                    l_Out.Write(p_Column.Length);
                    l_Out.Write(BitConverter.GetBytes(Convert.ToInt64(p_Value)), 0, p_Column.Length);
                    break;
                case TdsColumn.BitN:
                    l_Out.Write((byte)1);
                    l_Out.Write((byte)(Convert.ToInt64(p_Value) != 0 ? 1 : 0));
                    break;
                case TdsColumn.FltN:
                    l_Out.Write((byte)8);
                    l_Out.Write(Convert.ToDouble(p_Value));
                    break;
                case TdsColumn.DateTimN:
                    DateTime l_Date = p_Value is DateTime ? (DateTime)p_Value : DateTime.Parse(p_Value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    l_Out.Write((byte)8);
                    l_Out.Write((l_Date.Date - BaseDate).Days);
                    l_Out.Write((uint)Math.Round(l_Date.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                    break;
                case TdsColumn.DecimalN:
                    decimal l_Number = Math.Round(Convert.ToDecimal(p_Value), p_Column.Scale);
                    decimal l_Scaled = Math.Abs(l_Number);
                    for (int i = 0; i < p_Column.Scale; i++)
                        l_Scaled *= 10;
                    int[] l_Bits = decimal.GetBits(decimal.Truncate(l_Scaled));
                    l_Out.Write((byte)17);
                    l_Out.Write((byte)(l_Number < 0 ? 0 : 1));
                    l_Out.Write(l_Bits[0]);
                    l_Out.Write(l_Bits[1]);
                    l_Out.Write(l_Bits[2]);
                    l_Out.Write(0);
                    break;
                default:
                    byte[] l_Text = Encoding.Unicode.GetBytes(Convert.ToString(p_Value, System.Globalization.CultureInfo.InvariantCulture));
                    l_Out.Write((ushort)l_Text.Length);
                    l_Out.Write(l_Text);
                    break;
            }
        }
    }
}
