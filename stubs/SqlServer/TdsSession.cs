// Stand-in for SQL Server: one client connection spoken to in TDS 7.4 (see Program.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Reads the client's TDS messages and answers them: pre-login, login, SQL batches, RPC calls,
    /// transaction requests and attentions.
    /// </summary>
    public class TdsSession
    {
        const byte PacketSqlBatch = 0x01, PacketRpc = 0x03, PacketReply = 0x04, PacketAttention = 0x06,
            PacketTransaction = 0x0E, PacketLogin7 = 0x10, PacketPreLogin = 0x12;

        const ushort DoneMore = 0x0001, DoneError = 0x0002, DoneCount = 0x0010, DoneAttention = 0x0020;

        readonly TcpClient client;
        readonly NetworkStream stream;
        readonly int spid;
        int packetSize = 4096;
        Engine engine;

        public TdsSession(TcpClient client, int spid)
        {
            this.client = client;
            this.stream = client.GetStream();
            this.spid = spid;
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte type, status;
                    byte[] message = ReadMessage(out type, out status);
                    if (message == null)
                        break;
                    // A pooled connection taken again: its session starts afresh.
                    if ((status & 0x08) != 0 && engine != null)
                        engine.Reset();

                    switch (type)
                    {
                        case PacketPreLogin:
                            AnswerPreLogin();
                            break;
                        case PacketLogin7:
                            AnswerLogin(message);
                            break;
                        case PacketSqlBatch:
                            AnswerBatch(message);
                            break;
                        case PacketRpc:
                            AnswerRpc(message);
                            break;
                        case PacketTransaction:
                            AnswerTransaction(message);
                            break;
                        case PacketAttention:
                            TokenWriter w = new TokenWriter();
                            // Each request runs to its end before the next message is read, so an
                            // attention only gets its acknowledging DONE here; SQL Server stops
                            // the batch that is running.
                            w.Done(0xFD, DoneAttention, 0, 0);
                            Send(w);
                            break;
                        default:
                            // Any other packet type, bulk load among them, closes the connection
                            // without an answer; SQL Server handles bulk load.
                            Console.Error.WriteLine("spid {0}: packet type {1} not handled", spid, type);
                            return;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("spid {0}: {1}", spid, ex);
            }
            finally
            {
                if (engine != null)
                    engine.Dispose();
                client.Close();
            }
        }

        #region packets

        byte[] ReadMessage(out byte type, out byte status)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            status = 0;
            bool first = true;
            while (true)
            {
                if (!ReadExactly(header, 8))
                    return null;
                type = header[0];
                if (first)
                    status = header[1];
                first = false;
                int length = (header[2] << 8) | header[3];
                byte[] body = new byte[length - 8];
                if (!ReadExactly(body, body.Length))
                    return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                    return message.ToArray();
            }
        }

        bool ReadExactly(byte[] buffer, int count)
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

        void Send(TokenWriter w)
        {
            byte[] data = w.ToArray();
            int max = packetSize - 8;
            int offset = 0;
            byte packetId = 1;
            do
            {
                int chunk = Math.Min(max, data.Length - offset);
                bool last = offset + chunk >= data.Length;
                int length = chunk + 8;
                byte[] packet = new byte[length];
                packet[0] = PacketReply;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(length >> 8);
                packet[3] = (byte)length;
                packet[4] = (byte)(spid >> 8);
                packet[5] = (byte)spid;
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, chunk);
                stream.Write(packet, 0, length);
                offset += chunk;
            } while (offset < data.Length);
            stream.Flush();
        }

        #endregion

        #region pre-login and login

        void AnswerPreLogin()
        {
            // VERSION, ENCRYPTION (not supported, so the login and all after it go in plain),
            // INSTOPT, THREADID, MARS, terminator.
            byte[][] options =
            {
                new byte[] { 13, 0, 0x07, 0xD0, 0, 0 },
                new byte[] { 0x02 },
                new byte[] { 0x00 },
                new byte[] { 0, 0, 0, 0 },
                new byte[] { 0x00 },
            };
            TokenWriter w = new TokenWriter();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Byte((byte)i);
                w.Byte((byte)(offset >> 8));
                w.Byte((byte)offset);
                w.Byte(0);
                w.Byte((byte)options[i].Length);
                offset += options[i].Length;
            }
            w.Byte(0xFF);
            foreach (byte[] option in options)
                w.Bytes(option);
            Send(w);
        }

        void AnswerLogin(byte[] login)
        {
            int requestedSize = BitConverter.ToInt32(login, 8);
            if (requestedSize >= 512 && requestedSize <= 32767)
                packetSize = requestedSize;

            // The login name is read but neither it nor a password is checked, so every login is
            // accepted, unlike SQL Server.
            string user = LoginString(login, 40);
            string database = LoginString(login, 68);
            if (string.IsNullOrEmpty(database))
                database = "master";

            TokenWriter w = new TokenWriter();
            try
            {
                engine = new Engine(database, spid);
            }
            catch (Exception ex)
            {
                SqlError error = ex as SqlError ?? new SqlError(4060, "Cannot open database \"" + database + "\" requested by the login. " + ex.Message);
                w.Error(error.Number, error.Class, error.Message);
                w.Done(0xFD, DoneError, 0, 0);
                Send(w);
                return;
            }

            w.EnvChange(1, engine.Database, "master");
            w.EnvChangeCollation();
            w.EnvChange(2, "us_english", "");
            w.EnvChange(4, packetSize.ToString(), "4096");

            // LOGINACK: interface SQL, TDS 7.4, program name and version.
            TokenWriter ack = new TokenWriter();
            ack.Byte(1);
            ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            ack.BVarChar("Microsoft SQL Server");
            ack.Bytes(new byte[] { 13, 0, 0x07, 0xD0 });
            byte[] ackBody = ack.ToArray();
            w.Byte(0xAD);
            w.UInt16((ushort)ackBody.Length);
            w.Bytes(ackBody);

            w.Done(0xFD, 0, 0, 0);
            Send(w);
        }

        static string LoginString(byte[] login, int position)
        {
            int offset = BitConverter.ToUInt16(login, position);
            int length = BitConverter.ToUInt16(login, position + 2);
            return Encoding.Unicode.GetString(login, offset, length * 2);
        }

        #endregion

        #region requests

        static int SkipAllHeaders(byte[] message)
        {
            // TDS 7.2 and later start each request with ALL_HEADERS, whose first four bytes give
            // its whole length.
            int total = BitConverter.ToInt32(message, 0);
            return total >= 4 && total <= message.Length ? total : 0;
        }

        void AnswerBatch(byte[] message)
        {
            int start = SkipAllHeaders(message);
            string sql = Encoding.Unicode.GetString(message, start, message.Length - start);
            TokenWriter w = new TokenWriter();
            RunStatements(w, sql, new Dictionary<string, object>(), false);
            Send(w);
        }

        void AnswerRpc(byte[] message)
        {
            TdsReader r = new TdsReader(message, SkipAllHeaders(message));
            TokenWriter w = new TokenWriter();

            string procName;
            ushort nameLength = r.UInt16();
            if (nameLength == 0xFFFF)
            {
                ushort procId = r.UInt16();
                // Of the well-known procedure ids only sp_executesql is recognised; others such as
                // sp_prepexec become a name to EXEC, which SQL Server would run itself.
                procName = procId == 10 ? "sp_executesql" : "proc#" + procId;
            }
            else
            {
                procName = r.Unicode(nameLength);
            }
            r.UInt16(); // option flags

            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            while (!r.End && r.Peek() != 0x80 && r.Peek() != 0xFF)
            {
                string name = r.Unicode(r.Byte());
                // Status flags are ignored, so output parameters never come back as RETURNVALUE
                // tokens as they do from SQL Server.
                r.Byte(); // status flags
                object value = r.TypedValue();
                parameters.Add(new KeyValuePair<string, object>(name, value));
            }

            Dictionary<string, object> named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            string sql;
            if (procName.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                sql = parameters.Count > 0 ? parameters[0].Value as string : "";
                // The second parameter, the declaration list, is skipped, so values keep their
                // wire types instead of being converted to the declared types as SQL Server does.
                for (int i = 2; i < parameters.Count; i++)
                    named[parameters[i].Key] = parameters[i].Value;
            }
            else
            {
                // A stored procedure called by name: its parameters are passed on as they are.
                StringBuilder call = new StringBuilder("EXEC " + procName);
                for (int i = 0; i < parameters.Count; i++)
                {
                    string name = string.IsNullOrEmpty(parameters[i].Key) ? "@p" + i : parameters[i].Key;
                    named[name] = parameters[i].Value;
                    call.Append(i == 0 ? " " : ", ").Append(name).Append(" = ").Append(name);
                }
                sql = call.ToString();
            }

            bool ok = RunStatements(w, sql ?? "", named, true);
            w.Byte(0x79);
            w.Int32(ok ? 0 : -6);
            w.Done(0xFE, (ushort)(ok ? 0 : DoneError), 0, 0);
            Send(w);
        }

        /// <summary>
        /// Runs a batch and writes its results; in a procedure call the DONE tokens are
        /// DONEINPROC and the caller writes the closing DONEPROC. Returns false on error.
        /// </summary>
        bool RunStatements(TokenWriter w, string sql, Dictionary<string, object> parameters, bool inProc)
        {
            byte doneToken = (byte)(inProc ? 0xFF : 0xFD);
            string oldDatabase = engine.Database;
            SqlError error;
            List<StatementResult> results = engine.Execute(sql, parameters, out error);

            if (engine.Database != oldDatabase)
                w.EnvChange(1, engine.Database, oldDatabase);

            for (int i = 0; i < results.Count; i++)
            {
                StatementResult result = results[i];
                bool last = i == results.Count - 1 && error == null;
                ushort status = (ushort)((last && !inProc) ? 0 : DoneMore);
                if (result.Set != null)
                {
                    w.Result(result.Set);
                    w.Done(doneToken, (ushort)(status | DoneCount), 0xC1, result.Set.Rows.Count);
                }
                else if (result.HasCount)
                {
                    w.Done(doneToken, (ushort)(status | DoneCount), 0xC3, result.RowCount);
                }
                else
                {
                    w.Done(doneToken, status, 0, 0);
                }
            }

            if (error != null)
            {
                w.Error(error.Number, error.Class, error.Message);
                w.Done(doneToken, (ushort)(DoneError | (inProc ? DoneMore : 0)), 0, 0);
                return false;
            }
            if (results.Count == 0 && !inProc)
                w.Done(doneToken, 0, 0, 0);
            return true;
        }

        void AnswerTransaction(byte[] message)
        {
            int start = SkipAllHeaders(message);
            ushort request = BitConverter.ToUInt16(message, start);
            TokenWriter w = new TokenWriter();
            // The session id serves as the transaction descriptor, where SQL Server issues a new
            // descriptor for each transaction.
            byte[] descriptor = BitConverter.GetBytes((long)spid);
            try
            {
                switch (request)
                {
                    case 5: // begin
                        // The isolation level and name in the begin request are not read; SQL
                        // Server applies them.
                        engine.Begin();
                        w.EnvChangeBytes(8, descriptor, new byte[0]);
                        break;
                    case 7: // commit
                        engine.Commit();
                        w.EnvChangeBytes(9, new byte[0], descriptor);
                        break;
                    case 8: // rollback
                        engine.Rollback();
                        w.EnvChangeBytes(10, new byte[0], descriptor);
                        break;
                    default:
                        // Save points and promotion are not asked for by this suite.
                        break;
                }
                w.Done(0xFD, 0, 0, 0);
            }
            catch (SqlError error)
            {
                w.Error(error.Number, error.Class, error.Message);
                w.Done(0xFD, DoneError, 0, 0);
            }
            Send(w);
        }

        #endregion
    }
}
