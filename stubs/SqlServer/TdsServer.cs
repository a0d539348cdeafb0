// Stand-in for SQL Server's network side: the part of the TDS protocol (public MS-TDS document) that
// System.Data.SqlClient needs: PRELOGIN without encryption, LOGIN7, SQL batches, sp_executesql RPC
// requests with nvarchar parameters, results and errors.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace SqlServerStandIn
{
    public class TdsServer
    {
        const byte PacketBatch = 0x01, PacketRpc = 0x03, PacketReply = 0x04, PacketAttention = 0x06, PacketLogin7 = 0x10, PacketPrelogin = 0x12;
        const int PacketSize = 4096;
        internal static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        readonly TcpListener m_Listener;
        readonly string m_User;
        readonly string m_Password;

        public TdsServer(int port, string user, string password)
        {
            m_Listener = new TcpListener(IPAddress.Loopback, port);
            m_User = user;
            m_Password = password;
        }

        public int Port
        {
            get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            m_Listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await m_Listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                string database = "master";
                try
                {
                    byte type, status;
                    byte[] message;
                    while (ReadMessage(stream, out type, out status, out message))
                    {
                        TokenWriter reply = new TokenWriter();
                        if (type == PacketPrelogin)
                        {
                            Send(stream, Prelogin());
                            continue;
                        }
                        if (type == PacketLogin7)
                        {
                            if (!Login(message, reply, ref database))
                            {
                                Send(stream, reply.ToArray());
                                return;
                            }
                        }
                        else if (type == PacketBatch || type == PacketRpc)
                        {
                            // Reset-connection bits (0x08, 0x10) only get the reset
                            // acknowledgement here. SQL Server restores the session to its login
                            // state, but this stub keeps the current database.
                            if ((status & 0x18) != 0)
                                reply.EnvChange(18, new byte[] { 0 }, new byte[] { 0 });
                            int headers = BitConverter.ToInt32(message, 0);
                            try
                            {
                                string sql = type == PacketRpc ? RpcBatch(message, headers) : Encoding.Unicode.GetString(message, headers, message.Length - headers);
                                ResultSet result = QueryEngine.Execute(database, sql);
                                if (result != null)
                                    reply.Result(result);
                                reply.Done(result == null ? (ushort)0 : (ushort)0x10, result == null ? 0 : result.Rows.Count);
                            }
                            catch (SqlError e)
                            {
                                reply.Error(e.Number, 16, e.Message);
                                reply.Done(0x02, 0);
                            }
                            catch (Exception e)
                            {
                                reply.Error(50000, 16, e.Message);
                                reply.Done(0x02, 0);
                            }
                        }
                        else if (type == PacketAttention)
                            reply.Done(0x20, 0);
                        else
                        {
                            reply.Error(4002, 16, "The incoming tabular data stream (TDS) protocol stream is incorrect.");
                            reply.Done(0x02, 0);
                        }
                        Send(stream, reply.ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Unlike SQL Server, the stub ignores what the client sent and always answers that
        /// encryption is not supported, so no TLS handshake follows.
        /// </summary>
        static byte[] Prelogin()
        {
            // options: VERSION, ENCRYPTION (not supported), INSTOPT, MARS; then their data
            byte[][] data = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[] { 0 } };
            byte[] ids = { 0x00, 0x01, 0x02, 0x04 };
            List<byte> bytes = new List<byte>();
            int offset = ids.Length * 5 + 1;
            for (int i = 0; i < ids.Length; i++)
            {
                bytes.AddRange(new byte[] { ids[i], (byte)(offset >> 8), (byte)offset, 0, (byte)data[i].Length });
                offset += data[i].Length;
            }
            bytes.Add(0xFF);
            foreach (byte[] option in data)
                bytes.AddRange(option);
            return bytes.ToArray();
        }

        // An sp_executesql request (procedure id 10) as the batch it runs: its statement with each
        // parameter replaced by the literal of its value
        static string RpcBatch(byte[] message, int offset)
        {
            // Unlike SQL Server, only sp_executesql is run, called by its procedure id and with
            // nvarchar parameters only. The values are pasted into the statement as N'...'
            // literals instead of being bound as typed parameters.
            if (BitConverter.ToUInt16(message, offset) != 0xFFFF || BitConverter.ToUInt16(message, offset + 2) != 10)
                throw new SqlError(2812, "Only sp_executesql is supported.");
            offset += 6;
            List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
            while (offset < message.Length)
            {
                string name = Encoding.Unicode.GetString(message, offset + 1, message[offset] * 2);
                offset += 1 + message[offset] * 2 + 1;
                if (message[offset] != 0xE7 || BitConverter.ToUInt16(message, offset + 1) == 0xFFFF)
                    throw new SqlError(8016, string.Format("Parameter [{0}] has a type other than nvarchar(n).", name));
                int length = BitConverter.ToUInt16(message, offset + 8);
                offset += 10;
                values.Add(new KeyValuePair<string, string>(name, length == 0xFFFF ? null : Encoding.Unicode.GetString(message, offset, length)));
                offset += length == 0xFFFF ? 0 : length;
            }
            Dictionary<string, string> literals = values.Skip(2).ToDictionary(v => v.Key, v => v.Value == null ? "NULL" : "N'" + v.Value.Replace("'", "''") + "'", StringComparer.OrdinalIgnoreCase);
            return Regex.Replace(values[0].Value, @"(?<![@\w])@\w+", m => literals.TryGetValue(m.Value, out string literal) ? literal : m.Value);
        }

        static string LoginString(byte[] login, int field, bool password = false)
        {
            int offset = BitConverter.ToUInt16(login, field);
            int length = BitConverter.ToUInt16(login, field + 2) * 2;
            byte[] bytes = new byte[length];
            Array.Copy(login, offset, bytes, 0, length);
            if (password)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    int b = bytes[i] ^ 0xA5;
                    bytes[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
                }
            }
            return Encoding.Unicode.GetString(bytes);
        }

        bool Login(byte[] login, TokenWriter reply, ref string database)
        {
            string user = LoginString(login, 40);
            string password = LoginString(login, 44, true);
            string wanted = LoginString(login, 68);
            if (user != m_User || password != m_Password)
            {
                reply.Error(18456, 14, string.Format("Login failed for user '{0}'.", user));
                reply.Done(0x02, 0);
                return false;
            }
            if (wanted.Length > 0)
            {
                if (!string.Equals(wanted, "master", StringComparison.OrdinalIgnoreCase) && Database.Load(wanted) == null)
                {
                    reply.Error(4060, 11, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", wanted));
                    reply.Done(0x02, 0);
                    return false;
                }
                database = wanted;
            }
            reply.EnvChange(1, TokenWriter.BVarChar(database), TokenWriter.BVarChar("master"));
            reply.EnvChange(7, TokenWriter.BVarByte(Collation), new byte[] { 0 });
            reply.EnvChange(4, TokenWriter.BVarChar(PacketSize.ToString()), TokenWriter.BVarChar(PacketSize.ToString()));
            reply.LoginAck();
            reply.Done(0, 0);
            return true;
        }

        static bool ReadMessage(Stream stream, out byte type, out byte status, out byte[] message)
        {
            MemoryStream payload = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            status = 0;
            message = null;
            bool first = true;
            while (true)
            {
                if (!ReadExactly(stream, header, 8))
                    return false;
                if (first)
                {
                    type = header[0];
                    status = header[1];
                    first = false;
                }
                int length = (header[2] << 8) | header[3];
                byte[] body = new byte[length - 8];
                if (!ReadExactly(stream, body, body.Length))
                    return false;
                payload.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                    break;
            }
            message = payload.ToArray();
            return true;
        }

        static bool ReadExactly(Stream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }

        static void Send(Stream stream, byte[] payload)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(PacketSize - 8, payload.Length - offset);
                bool last = offset + length >= payload.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = PacketReply;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Array.Copy(payload, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            } while (offset < payload.Length);
            stream.Flush();
        }
    }

    class TokenWriter
    {
        readonly MemoryStream m_Bytes = new MemoryStream();

        public byte[] ToArray()
        {
            return m_Bytes.ToArray();
        }

        void Byte(int value)
        {
            m_Bytes.WriteByte((byte)value);
        }

        void Bytes(byte[] value)
        {
            m_Bytes.Write(value, 0, value.Length);
        }

        void UShort(int value)
        {
            Bytes(BitConverter.GetBytes((ushort)value));
        }

        public static byte[] BVarChar(string value)
        {
            List<byte> bytes = new List<byte> { (byte)value.Length };
            bytes.AddRange(Encoding.Unicode.GetBytes(value));
            return bytes.ToArray();
        }

        public static byte[] BVarByte(byte[] value)
        {
            List<byte> bytes = new List<byte> { (byte)value.Length };
            bytes.AddRange(value);
            return bytes.ToArray();
        }

        public void EnvChange(int type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3);
            UShort(1 + newValue.Length + oldValue.Length);
            Byte(type);
            Bytes(newValue);
            Bytes(oldValue);
        }

        public void LoginAck()
        {
            byte[] name = BVarChar("Microsoft SQL Server");
            Byte(0xAD);
            UShort(1 + 4 + name.Length + 4);
            Byte(1);
            // The TDS version is fixed at 7.4 whatever the client asked for, whereas SQL Server
            // negotiates it from the LOGIN7 request.
            Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            Bytes(name);
            Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        }

        public void Error(int number, int severity, string message)
        {
            byte[] text = Encoding.Unicode.GetBytes(message);
            byte[] server = BVarChar("127.0.0.1");
            Byte(0xAA);
            UShort(4 + 1 + 1 + 2 + text.Length + server.Length + 1 + 4);
            Bytes(BitConverter.GetBytes(number));
            Byte(1);
            Byte(severity);
            UShort(message.Length);
            Bytes(text);
            Bytes(server);
            Byte(0);
            Bytes(BitConverter.GetBytes(1));
        }

        public void Done(ushort status, long rowCount)
        {
            Byte(0xFD);
            UShort(status);
            UShort(0xC1);
            Bytes(BitConverter.GetBytes(rowCount));
        }

        public void Result(ResultSet result)
        {
            Byte(0x81);
            UShort(result.Columns.Count);
            for (int c = 0; c < result.Columns.Count; c++)
            {
                Bytes(new byte[4]);
                UShort(0x0001);
                if (result.IsInt[c])
                {
                    Byte(0x26);
                    Byte(4);
                }
                else
                {
                    Byte(0xE7);
                    UShort(8000);
                    Bytes(TdsServer.Collation);
                }
                Bytes(BVarChar(result.Columns[c]));
            }
            foreach (object[] row in result.Rows)
            {
                Byte(0xD1);
                for (int c = 0; c < row.Length; c++)
                {
                    if (result.IsInt[c])
                    {
                        if (row[c] == null)
                            Byte(0);
                        else
                        {
                            Byte(4);
                            Bytes(BitConverter.GetBytes((int)row[c]));
                        }
                    }
                    else if (row[c] == null)
                        UShort(0xFFFF);
                    else
                    {
                        string text = (string)row[c];
                        // Text is cut to 4000 characters to fit the nvarchar(4000) column
                        // metadata; SQL Server sends longer values in full, as nvarchar(max).
                        byte[] bytes = Encoding.Unicode.GetBytes(text.Length > 4000 ? text.Substring(0, 4000) : text);
                        UShort(bytes.Length);
                        Bytes(bytes);
                    }
                }
            }
        }
    }
}
