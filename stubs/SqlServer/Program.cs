// A stand-in for SQL Server, for this project's tests and example only (SQL Server can't be had here).
// It speaks just enough of the TDS 7.4 wire protocol for System.Data.SqlClient: pre-login, login, and
// stored-procedure calls with NVARCHAR and DATETIMN parameters. The database named at login selects the
// PostgreSQL database of that name in lower case; a call Proc(@A, @B) runs
// SELECT * FROM proc(a => $1, b => $2) there and sends the rows back; a PostgreSQL error comes back as
// a SQL error. Any login is accepted.
//   dotnet run --project stubs/SqlServer [PORT] [NPGSQL CONNECTION STRING]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Npgsql;

int intPort = args.Length > 0 ? int.Parse(args[0]) : 14330;
String strPostgres = args.Length > 1 ? args[1] : "Host=/var/run/postgresql;Username=root";
var listener = new TcpListener(IPAddress.Loopback, intPort);
listener.Start();
Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + intPort);
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Session.Serve(client, strPostgres));
}

static class Session
{
    // SQL_Latin1_General_CP1_CI_AS, sent at login and with every NVARCHAR column.
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public static void Serve(TcpClient client, String strPostgres)
    {
        NpgsqlConnection pg = null;
        try
        {
            using (client)
            {
                var stream = client.GetStream();
                while (true)
                {
                    byte[] msg = Read(stream, out byte type);
                    var reply = new BinaryWriter(new MemoryStream());
                    try
                    {
                        if (type == 0x12) // PRELOGIN: encryption not supported
                            reply.Write(new byte[] { 0x01, 0x00, 0x06, 0x00, 0x01, 0xFF, 0x02 });
                        else if (type == 0x10) // LOGIN7
                        {
                            String strDb = Encoding.Unicode.GetString(msg, BitConverter.ToUInt16(msg, 68), BitConverter.ToUInt16(msg, 70) * 2);
                            pg = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(strPostgres) { Database = strDb.ToLowerInvariant() }.ConnectionString);
                            pg.Open();
                            reply.Write((byte)0xE3); reply.Write((ushort)8); reply.Write((byte)7); // ENVCHANGE collation
                            reply.Write((byte)5); reply.Write(Collation); reply.Write((byte)0);
                            String strName = "SQL Server stand-in";
                            reply.Write((byte)0xAD); reply.Write((ushort)(10 + strName.Length * 2)); // LOGINACK
                            reply.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
                            BVarchar(reply, strName);
                            reply.Write(new byte[] { 16, 0, 0, 0 });
                            Done(reply, 0xFD, 0, 0);
                        }
                        else if (type == 0x03)
                            Rpc(msg, pg, reply);
                        else
                            Done(reply, 0xFD, 0, 0);
                    }
                    catch (Exception ex) when (ex is NpgsqlException || ex is NotSupportedException)
                    {
                        reply = new BinaryWriter(new MemoryStream());
                        String strMsg = ex.Message;
                        reply.Write((byte)0xAA); reply.Write((ushort)(14 + strMsg.Length * 2)); // ERROR
                        reply.Write(50000); reply.Write((byte)1); reply.Write((byte)16);
                        reply.Write((ushort)strMsg.Length); reply.Write(Encoding.Unicode.GetBytes(strMsg));
                        reply.Write((byte)0); reply.Write((byte)0); reply.Write(0);
                        Done(reply, (byte)(type == 0x03 ? 0xFE : 0xFD), 2, 0);
                    }
                    Send(stream, ((MemoryStream)reply.BaseStream).ToArray());
                }
            }
        }
        catch (EndOfStreamException) { }
        catch (Exception ex) { Console.Error.WriteLine(ex); }
        finally { pg?.Dispose(); }
    }

    // One RPC request: ALL_HEADERS, the procedure's name, option flags, then the parameters.
    static void Rpc(byte[] msg, NpgsqlConnection pg, BinaryWriter reply)
    {
        int pos = BitConverter.ToInt32(msg, 0);
        int n = BitConverter.ToUInt16(msg, pos);
        String strProc = Encoding.Unicode.GetString(msg, pos + 2, n * 2);
        pos += 4 + n * 2;
        var cmd = new NpgsqlCommand { Connection = pg };
        var lstArgs = new List<String>();
        while (pos < msg.Length)
        {
            n = msg[pos];
            String strParam = Encoding.Unicode.GetString(msg, pos + 1, n * 2).TrimStart('@');
            pos += 2 + n * 2;
            byte type = msg[pos];
            object value = DBNull.Value;
            if (type == 0xE7) // NVARCHAR: max length, collation, length, UTF-16 text
            {
                n = BitConverter.ToUInt16(msg, pos + 8);
                pos += 10;
                if (n != 0xFFFF) { value = Encoding.Unicode.GetString(msg, pos, n); pos += n; }
            }
            else if (type == 0x6F) // DATETIMN: days since 1900, then 1/300 s
            {
                n = msg[pos + 2];
                if (n == 8) value = new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(msg, pos + 3)).AddTicks(BitConverter.ToUInt32(msg, pos + 7) * 100000L / 3);
                pos += 3 + n;
            }
            else
                throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported by the stand-in");
            lstArgs.Add(Quote(strParam) + " => $" + (lstArgs.Count + 1));
            cmd.Parameters.Add(new NpgsqlParameter { Value = value });
        }
        cmd.CommandText = "SELECT * FROM " + Quote(strProc) + "(" + String.Join(", ", lstArgs) + ")";

        using (cmd)
        using (var dr = cmd.ExecuteReader())
        {
            var lstRows = new List<object[]>();
            while (dr.Read())
            {
                var row = new object[dr.FieldCount];
                dr.GetValues(row);
                lstRows.Add(row);
            }
            // COLMETADATA: each column nullable, typed from PostgreSQL's; other types go as text.
            var types = new Type[dr.FieldCount];
            var scales = new byte[dr.FieldCount];
            reply.Write((byte)0x81); reply.Write((ushort)dr.FieldCount);
            for (int i = 0; i < dr.FieldCount; i++)
            {
                types[i] = dr.GetFieldType(i);
                reply.Write(0); reply.Write((ushort)1);
                if (types[i] == typeof(int)) reply.Write(new byte[] { 0x26, 4 });
                else if (types[i] == typeof(DateTime)) reply.Write(new byte[] { 0x6F, 8 });
                else if (types[i] == typeof(decimal))
                {
                    // One scale for the column: the largest that its values have.
                    scales[i] = lstRows.Select(r => r[i] is decimal d ? (byte)(decimal.GetBits(d)[3] >> 16) : (byte)0).DefaultIfEmpty().Max();
                    reply.Write(new byte[] { 0x6A, 17, 38, scales[i] });
                }
                else { reply.Write((byte)0xE7); reply.Write((ushort)8000); reply.Write(Collation); }
                BVarchar(reply, dr.GetName(i));
            }
            foreach (var row in lstRows)
            {
                reply.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    object v = row[i];
                    if (v is DBNull) { if (types[i] == typeof(int) || types[i] == typeof(DateTime) || types[i] == typeof(decimal)) reply.Write((byte)0); else reply.Write((ushort)0xFFFF); }
                    else if (v is int intV) { reply.Write((byte)4); reply.Write(intV); }
                    else if (v is DateTime dt) { reply.Write((byte)8); reply.Write((dt.Date - new DateTime(1900, 1, 1)).Days); reply.Write((uint)(dt.TimeOfDay.Ticks * 3 / 100000)); }
                    else if (v is decimal dec)
                    {
                        int[] bits = decimal.GetBits(decimal.Truncate(Math.Abs(dec) * (decimal)Math.Pow(10, scales[i])));
                        reply.Write((byte)17); reply.Write((byte)(dec < 0 ? 0 : 1));
                        reply.Write(bits[0]); reply.Write(bits[1]); reply.Write(bits[2]); reply.Write(0);
                    }
                    else
                    {
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                        reply.Write((ushort)text.Length); reply.Write(text);
                    }
                }
            }
            Done(reply, 0xFE, 0x10, lstRows.Count);
        }
    }

    static String Quote(String strName)
    {
        return "\"" + strName.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
    }

    static void BVarchar(BinaryWriter w, String s)
    {
        w.Write((byte)s.Length);
        w.Write(Encoding.Unicode.GetBytes(s));
    }

    // DONE (0xFD) or DONEPROC (0xFE): status, current command, row count.
    static void Done(BinaryWriter w, byte token, ushort status, long count)
    {
        w.Write(token); w.Write(status); w.Write((ushort)0); w.Write(count);
    }

    // A message from the client: packets up to the one whose status has the end-of-message bit.
    static byte[] Read(Stream s, out byte type)
    {
        var msg = new MemoryStream();
        var header = new byte[8];
        do
        {
            s.ReadExactly(header);
            type = header[0];
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            s.ReadExactly(body);
            msg.Write(body);
        } while ((header[1] & 1) == 0);
        return msg.ToArray();
    }

    // A reply (type 4) in packets of at most 4096 bytes, the last one marked end of message.
    static void Send(Stream s, byte[] data)
    {
        int pos = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(4088, data.Length - pos);
            s.Write(new byte[] { 0x04, (byte)(pos + n == data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 });
            s.Write(data, pos, n);
            pos += n;
        } while (pos < data.Length);
    }
}
