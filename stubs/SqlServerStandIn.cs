/*
 * Stand-in for Microsoft SQL Server, which cannot run here and which no package serves: a small
 * TDS listener on 127.0.0.1 at the port its user picks. It accepts a client's login without
 * checking it, answers every SQL batch and procedure call as done (no rows), and keeps what it was
 * sent: the batch text, or the procedure name with its parameter names and values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class SqlServerRequest
    {
        public string BatchText { get; set; }
        public string ProcedureName { get; set; }
        public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();
    }

    public class SqlServerStandIn : IDisposable
    {
        private const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Login7 = 0x10, PreLogin = 0x12;
        private readonly TcpListener _listener;
        private readonly List<SqlServerRequest> _received = new List<SqlServerRequest>();

        public SqlServerStandIn(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(AcceptClients) { IsBackground = true }.Start();
        }

        /// <summary>
        /// What clients sent, in order.
        /// </summary>
        public List<SqlServerRequest> Received
        {
            get { lock (_received) return _received.ToList(); }
        }

        public void Dispose() => _listener.Stop();

        private void AcceptClients()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    while (ReadMessage(stream, out var type, out var payload))
                    {
                        switch (type)
                        {
                            case PreLogin:
                                // Version 0.0.0.0, no encryption.
                                Send(stream, new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 0, 0, 0, 0, 0, 0, 0x02 });
                                break;
                            case Login7:
                                // The default collation (Latin1_General_CI_AS), then the login acknowledgement.
                                Send(stream, Concat(new byte[] { 0xE3, 8, 0, 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 }, LoginAck(), Done(0xFD)));
                                break;
                            case SqlBatch:
                                int headersLength = BitConverter.ToInt32(payload, 0);
                                Record(new SqlServerRequest { BatchText = Encoding.Unicode.GetString(payload, headersLength, payload.Length - headersLength) });
                                Send(stream, Done(0xFD));
                                break;
                            case Rpc:
                                Record(ReadProcedureCall(payload));
                                Send(stream, Concat(new byte[] { 0x79, 0, 0, 0, 0 }, Done(0xFE)));
                                break;
                            default:
                                Send(stream, Done(0xFD));
                                break;
                        }
                    }
                }
                catch (IOException)
                {
                    // The client went away.
                }
            }
        }

        private void Record(SqlServerRequest request)
        {
            lock (_received) _received.Add(request);
        }

        /// <summary>
        /// Reads the packets of one message (batches and procedure calls start with a block of
        /// headers, its length first): 8-byte headers (type, status with bit 0 marking the
        /// last packet, big-endian length including the header), then data.
        /// </summary>
        private static bool ReadMessage(Stream stream, out byte type, out byte[] payload)
        {
            var message = new MemoryStream();
            type = 0;
            payload = null;
            while (true)
            {
                var header = ReadExactly(stream, 8);
                if (header == null)
                {
                    return false;
                }
                type = header[0];
                int length = (header[2] << 8) | header[3];
                var data = ReadExactly(stream, length - 8);
                if (data == null)
                {
                    return false;
                }
                message.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0)
                {
                    payload = message.ToArray();
                    return true;
                }
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }

        private static void Send(Stream stream, byte[] data)
        {
            var header = new byte[] { Reply, 0x01, (byte)((data.Length + 8) >> 8), (byte)(data.Length + 8), 0, 0, 1, 0 };
            stream.Write(Concat(header, data), 0, data.Length + 8);
            stream.Flush();
        }

        private static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();

        private static byte[] LoginAck()
        {
            var name = Encoding.Unicode.GetBytes("SQL Server stand-in");
            // Interface 1 (SQL), TDS 7.4, program name, program version.
            var body = Concat(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04, (byte)(name.Length / 2) }, name, new byte[] { 8, 0, 0, 0 });
            return Concat(new byte[] { 0xAD, (byte)body.Length, (byte)(body.Length >> 8) }, body);
        }

        /// <summary>
        /// DONE (0xFD) or DONEPROC (0xFE): final, no count, an 8-byte row count of 0.
        /// </summary>
        private static byte[] Done(byte token) => new byte[] { token, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 };

        /// <summary>
        /// The procedure name, then each parameter: name, status, type info and value.
        /// </summary>
        private static SqlServerRequest ReadProcedureCall(byte[] payload)
        {
            var reader = new BinaryReader(new MemoryStream(payload), Encoding.Unicode);
            reader.ReadBytes(reader.ReadInt32() - 4);
            var request = new SqlServerRequest();
            int nameLength = reader.ReadUInt16();
            request.ProcedureName = nameLength == 0xFFFF ? "#" + reader.ReadUInt16() : ReadUnicode(reader, nameLength);
            reader.ReadUInt16();
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                var name = ReadUnicode(reader, reader.ReadByte());
                reader.ReadByte();
                request.Parameters[name] = ReadValue(reader);
            }
            return request;
        }

        private static string ReadUnicode(BinaryReader reader, int characters) => Encoding.Unicode.GetString(reader.ReadBytes(characters * 2));

        private static object ReadValue(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            switch (type)
            {
                case 0x30: return reader.ReadByte();
                case 0x34: return reader.ReadInt16();
                case 0x38: return reader.ReadInt32();
                case 0x7F: return reader.ReadInt64();
                case 0x26:
                {
                    reader.ReadByte();
                    int length = reader.ReadByte();
                    switch (length)
                    {
                        case 0: return null;
                        case 1: return reader.ReadByte();
                        case 2: return reader.ReadInt16();
                        case 4: return reader.ReadInt32();
                        default: return reader.ReadInt64();
                    }
                }
                case 0xE7:
                case 0xEF:
                case 0xA7:
                case 0xAF:
                {
                    bool partLengthPrefixed = reader.ReadUInt16() == 0xFFFF;
                    reader.ReadBytes(5);
                    byte[] bytes;
                    if (partLengthPrefixed)
                    {
                        // (MAX) values: a total length, then chunks until a zero-length one.
                        if (reader.ReadUInt64() == ulong.MaxValue)
                        {
                            return null;
                        }
                        var chunks = new MemoryStream();
                        for (int chunk = reader.ReadInt32(); chunk > 0; chunk = reader.ReadInt32())
                        {
                            chunks.Write(reader.ReadBytes(chunk), 0, chunk);
                        }
                        bytes = chunks.ToArray();
                    }
                    else
                    {
                        int length = reader.ReadUInt16();
                        if (length == 0xFFFF)
                        {
                            return null;
                        }
                        bytes = reader.ReadBytes(length);
                    }
                    return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(bytes) : Encoding.Default.GetString(bytes);
                }
                case 0x63:
                case 0x23:
                {
                    reader.ReadInt32();
                    reader.ReadBytes(5);
                    int length = reader.ReadInt32();
                    if (length < 0)
                    {
                        return null;
                    }
                    var bytes = reader.ReadBytes(length);
                    return type == 0x63 ? Encoding.Unicode.GetString(bytes) : Encoding.Default.GetString(bytes);
                }
                default:
                    throw new NotSupportedException($"Parameter type 0x{type:X2} is not read by this stand-in.");
            }
        }
    }
}
