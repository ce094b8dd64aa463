// Stand-in for SQL Server, which can't be had here: speaks enough TDS 7.4 for SqlClient's stored-procedure
// calls and hands each on to MariaDB, where the project's schema and procedures live.
// Arguments: the port on 127.0.0.1 (1433 if none) and the MariaDB connection string.
// No TLS, no SQL batches, no output-parameter values, no password check.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
string mariaDb = new MySqlConnectionStringBuilder(args.Length > 1 ? args[1] : "") { AllowUserVariables = true }.ConnectionString;
byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
while (true)
{
    var client = listener.AcceptTcpClient();
    _ = Task.Run(() => Serve(client));
}

void Serve(TcpClient client)
{
    using var _ = client;
    var stream = client.GetStream();
    try
    {
        while (true)
        {
            var (type, message) = Receive(stream);
            Send(stream, type switch
            {
                0x12 => PreLogin(),
                0x10 => Login(),
                0x03 => Rpc(message),
                _ => throw new InvalidDataException("TDS message type " + type + " is not served"),
            });
        }
    }
    catch (EndOfStreamException) { }
    catch (Exception e) { Console.Error.WriteLine(e.Message); }
}

// A message: packets of an 8-byte header (type, status 0x01 = last, big-endian length with the header, ...) and data.
(byte, byte[]) Receive(Stream stream)
{
    var message = new MemoryStream();
    var header = new byte[8];
    do
    {
        stream.ReadExactly(header);
        var data = new byte[(header[2] << 8 | header[3]) - 8];
        stream.ReadExactly(data);
        message.Write(data);
    } while ((header[1] & 0x01) == 0);
    return (header[0], message.ToArray());
}

void Send(Stream stream, byte[] reply)
{
    byte packetId = 1;
    int at = 0;
    do
    {
        int length = Math.Min(4088, reply.Length - at);
        byte status = (byte)(at + length == reply.Length ? 0x01 : 0x00);
        stream.Write([0x04, status, (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0]);
        stream.Write(reply, at, length);
        at += length;
    } while (at < reply.Length);
}

// VERSION, ENCRYPTION (0x02: not supported), INSTOPT, THREADID (empty), MARS, terminator; then their data.
byte[] PreLogin() =>
    [0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF, 15, 0, 7, 0xD0, 0, 0, 2, 0, 0];

byte[] Login()
{
    var reply = new MemoryStream();
    var w = new BinaryWriter(reply);
    Token(w, 0xE3, t => { t.Write((byte)7); t.Write((byte)5); t.Write(collation); t.Write((byte)0); });
    Token(w, 0xAD, t => { t.Write((byte)1); t.Write(new byte[] { 0x74, 0, 0, 4 }); BVarChar(t, "SqlServer stand-in"); t.Write(new byte[] { 15, 0, 7, 0xD0 }); });
    Done(w, 0xFD, 0x0000, 0x0000, 0);
    return reply.ToArray();
}

byte[] Rpc(byte[] message)
{
    var r = new BinaryReader(new MemoryStream(message));
    r.ReadBytes(r.ReadInt32() - 4);
    string procedure = Encoding.Unicode.GetString(r.ReadBytes(r.ReadUInt16() * 2));
    r.ReadUInt16();
    var command = new MySqlCommand();
    var sql = new StringBuilder();
    while (r.BaseStream.Position < message.Length)
    {
        string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
        r.ReadByte();
        byte type = r.ReadByte();
        r.ReadBytes(2 + 5);
        int length = r.ReadUInt16();
        byte[] value = length == 0xFFFF ? null : r.ReadBytes(length);
        string parameter = "@value" + command.Parameters.Count;
        // Every parameter reaches MariaDB as a string or as null, whatever type the client
        // declared, whereas SQL Server binds each parameter with its declared type.
        command.Parameters.AddWithValue(parameter, value == null ? DBNull.Value
            : (type == 0xE7 ? Encoding.Unicode : Encoding.Latin1).GetString(value));
        sql.Append("SET @`" + name.TrimStart('@').Replace("`", "``") + "` = " + parameter + ";\n");
    }
    command.CommandText = sql + "CALL `" + procedure.Replace("`", "``") + "`();";

    var reply = new MemoryStream();
    var w = new BinaryWriter(reply);
    try
    {
        using var connection = new MySqlConnection(mariaDb);
        connection.Open();
        command.Connection = connection;
        using var reader = command.ExecuteReader();
        do
        {
            // A result with no columns sends nothing at all here.
            if (reader.FieldCount == 0) continue;
            w.Write((byte)0x81);
            w.Write((ushort)reader.FieldCount);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                // Every column gets the same type, length and collation, and each value is sent as
                // its invariant-culture text, so clients read every column as a string, whereas
                // SQL Server describes each column with its own type.
                w.Write(0);
                w.Write((ushort)0x0001);
                w.Write((byte)0xE7);
                w.Write((ushort)8000);
                w.Write(collation);
                BVarChar(w, reader.GetName(i));
            }
            long rows = 0;
            for (; reader.Read(); rows++)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    if (reader.IsDBNull(i))
                    {
                        w.Write((ushort)0xFFFF);
                        continue;
                    }
                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture));
                    w.Write((ushort)text.Length);
                    w.Write(text);
                }
            }
            Done(w, 0xFF, 0x0010, 0x00E0, rows);
        } while (reader.NextResult());
        w.Write((byte)0x79);
        w.Write(0);
        Done(w, 0xFE, 0x0000, 0x0000, 0);
    }
    catch (MySqlException e)
    {
        reply.SetLength(0);
        Token(w, 0xAA, t =>
        {
            t.Write(e.Number);
            t.Write((byte)1);
            t.Write((byte)16);
            t.Write((ushort)e.Message.Length);
            t.Write(Encoding.Unicode.GetBytes(e.Message));
            BVarChar(t, "MariaDB");
            BVarChar(t, procedure);
            t.Write(0);
        });
        Done(w, 0xFE, 0x0002, 0x0000, 0);
    }
    return reply.ToArray();
}

// A token with a USHORT length before its data.
void Token(BinaryWriter w, byte token, Action<BinaryWriter> write)
{
    var data = new MemoryStream();
    write(new BinaryWriter(data));
    w.Write(token);
    w.Write((ushort)data.Length);
    w.Write(data.ToArray());
}

void Done(BinaryWriter w, byte token, ushort status, ushort command, long rows)
{
    w.Write(token);
    w.Write(status);
    w.Write(command);
    w.Write(rows);
}

void BVarChar(BinaryWriter w, string text)
{
    w.Write((byte)text.Length);
    w.Write(Encoding.Unicode.GetBytes(text));
}
