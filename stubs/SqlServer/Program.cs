// Stand-in for SQL Server, which can't be had here: a TDS listener on 127.0.0.1 (port 1433 unless given) for the
// setup's installer. It answers SqlClient's pre-login (no encryption) and login, then runs each SQL batch it is sent
// on PostgreSQL with the login's user and password, the login's database master standing for postgres. A batch is
// answered with the rows-affected done token, or with an error token carrying PostgreSQL's message, which makes
// SqlClient throw SqlException. Only what SqlConnection.Open and SqlCommand.ExecuteNonQuery need.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Npgsql;

namespace SqlServer
{
    class Program
    {
        const byte BATCH = 0x01, RESULT = 0x04, ATTENTION = 0x06, LOGIN = 0x10, PRELOGIN = 0x12;

        static void Main(string[] Args)
        {
            TcpListener Listener = new TcpListener(IPAddress.Loopback, Args.Length > 0 ? int.Parse(Args[0]) : 1433);
            Listener.Start();
            Console.WriteLine("SQL Server stand-in on " + Listener.LocalEndpoint);
            while (true)
            {
                TcpClient Client = Listener.AcceptTcpClient();
                new Thread(() => Serve(Client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient Client)
        {
            NpgsqlConnection Connection = null;
            bool Wide = true;
            using (Client)
            using (NetworkStream Stream = Client.GetStream())
            {
                try
                {
                    byte Type;
                    for (byte[] Message; (Message = Read(Stream, out Type)) != null;)
                    {
                        switch (Type)
                        {
                            case PRELOGIN:
                                // VERSION, ENCRYPTION = not supported, INSTOPT, THREADID, MARS = off.
                                Send(Stream, new byte[] { 0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF,
                                    15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00 });
                                break;
                            case LOGIN:
                                Wide = BitConverter.ToUInt32(Message, 4) >= 0x72000000;
                                Connection = Login(Stream, Message);
                                if (Connection == null) return;
                                break;
                            case BATCH:
                                int Skip = Wide ? BitConverter.ToInt32(Message, 0) : 0;
                                Run(Stream, Connection, Encoding.Unicode.GetString(Message, Skip, Message.Length - Skip), Wide);
                                break;
                            case ATTENTION:
                                Send(Stream, Done(0x20, 0, Wide));
                                break;
                        }
                    }
                }
                catch (IOException)
                {
                }
                finally
                {
                    if (Connection != null) Connection.Dispose();
                }
            }
        }

        /// <summary>A whole message, gathered from its packets; null when the client has gone.</summary>
        static byte[] Read(Stream Stream, out byte Type)
        {
            MemoryStream Message = new MemoryStream();
            byte[] Header = new byte[8];
            Type = 0;
            do
            {
                if (!Fill(Stream, Header)) return null;
                Type = Header[0];
                byte[] Body = new byte[(Header[2] << 8 | Header[3]) - 8];
                if (!Fill(Stream, Body)) return null;
                Message.Write(Body, 0, Body.Length);
            }
            while ((Header[1] & 0x01) == 0);
            return Message.ToArray();
        }

        static bool Fill(Stream Stream, byte[] Buffer)
        {
            for (int Done = 0, Count; Done < Buffer.Length; Done += Count)
            {
                if ((Count = Stream.Read(Buffer, Done, Buffer.Length - Done)) <= 0) return false;
            }
            return true;
        }

        /// <summary>Sends Data as a tabular result, in packets of at most 4096 bytes.</summary>
        static void Send(Stream Stream, byte[] Data)
        {
            byte Id = 1;
            for (int Offset = 0; Offset < Data.Length || Offset == 0; Offset += 4088)
            {
                int Length = Math.Min(4088, Data.Length - Offset);
                byte[] Packet = new byte[Length + 8];
                Packet[0] = RESULT;
                Packet[1] = (byte)(Offset + Length >= Data.Length ? 0x01 : 0x00);
                Packet[2] = (byte)((Length + 8) >> 8);
                Packet[3] = (byte)(Length + 8);
                Packet[6] = Id++;
                Array.Copy(Data, Offset, Packet, 8, Length);
                Stream.Write(Packet, 0, Packet.Length);
                if (Data.Length == 0) break;
            }
        }

        /// <summary>The LOGIN7 record's text field whose offset and length (in characters) stand at Index.</summary>
        static string Field(byte[] Login, int Index)
        {
            return Encoding.Unicode.GetString(Login, BitConverter.ToUInt16(Login, Index), BitConverter.ToUInt16(Login, Index + 2) * 2);
        }

        /// <summary>Opens the login's database on PostgreSQL and acknowledges the login; on failure sends the error and gives null.</summary>
        static NpgsqlConnection Login(Stream Stream, byte[] Message)
        {
            // The protocol's password obfuscation: each byte XORed with 0xA5 after its nibbles were swapped.
            byte[] Password = new byte[BitConverter.ToUInt16(Message, 46) * 2];
            for (int i = 0; i < Password.Length; i++)
            {
                int Value = Message[BitConverter.ToUInt16(Message, 44) + i] ^ 0xA5;
                Password[i] = (byte)((Value & 0x0F) << 4 | Value >> 4);
            }
            string Database = Field(Message, 68);
            NpgsqlConnectionStringBuilder Builder = new NpgsqlConnectionStringBuilder
            {
                Host = "127.0.0.1",
                Username = Field(Message, 40),
                Password = Encoding.Unicode.GetString(Password),
                Database = Database == "" || Database.Equals("master", StringComparison.OrdinalIgnoreCase) ? "postgres" : Database,
                Pooling = false
            };
            NpgsqlConnection Connection = new NpgsqlConnection(Builder.ConnectionString);
            try
            {
                Connection.Open();
            }
            catch (Exception Failure)
            {
                Connection.Dispose();
                List<byte> Failed = Error(18456, Failure.Message);
                Failed.AddRange(Done(0x02, 0, true));
                Send(Stream, Failed.ToArray());
                return null;
            }
            List<byte> Ack = new List<byte> { 0xAD };
            byte[] Name = Encoding.Unicode.GetBytes("SQL Server stand-in");
            List<byte> Body = new List<byte> { 0x01 };
            Body.AddRange(new byte[] { Message[7], Message[6], Message[5], Message[4] });
            Body.Add((byte)(Name.Length / 2));
            Body.AddRange(Name);
            Body.AddRange(new byte[] { 15, 0, 0x07, 0xD0 });
            Ack.AddRange(BitConverter.GetBytes((ushort)Body.Count));
            Ack.AddRange(Body);
            Ack.AddRange(Done(0x00, 0, true));
            Send(Stream, Ack.ToArray());
            return Connection;
        }

        /// <summary>Runs the batch and answers with its rows affected, or with PostgreSQL's error.</summary>
        static void Run(Stream Stream, NpgsqlConnection Connection, string Sql, bool Wide)
        {
            List<byte> Answer;
            try
            {
                using (NpgsqlCommand Command = new NpgsqlCommand(Sql, Connection))
                {
                    int Rows = Command.ExecuteNonQuery();
                    Answer = new List<byte>(Done((ushort)(Rows >= 0 ? 0x10 : 0x00), Math.Max(Rows, 0), Wide));
                }
            }
            catch (Exception Failure) when (Failure is NpgsqlException || Failure is InvalidOperationException)
            {
                Answer = Error(50000, Failure.Message);
                Answer.AddRange(Done(0x02, 0, Wide));
            }
            Send(Stream, Answer.ToArray());
        }

        /// <summary>An ERROR token of severity 16.</summary>
        static List<byte> Error(int Number, string Text)
        {
            List<byte> Body = new List<byte>();
            Body.AddRange(BitConverter.GetBytes(Number));
            Body.Add(1);
            Body.Add(16);
            Body.AddRange(BitConverter.GetBytes((ushort)Text.Length));
            Body.AddRange(Encoding.Unicode.GetBytes(Text));
            Body.Add(0);
            Body.Add(0);
            Body.AddRange(BitConverter.GetBytes(1));
            List<byte> Token = new List<byte> { 0xAA };
            Token.AddRange(BitConverter.GetBytes((ushort)Body.Count));
            Token.AddRange(Body);
            return Token;
        }

        /// <summary>A DONE token with the status and row count given.</summary>
        static byte[] Done(ushort Status, long Rows, bool Wide)
        {
            List<byte> Token = new List<byte> { 0xFD };
            Token.AddRange(BitConverter.GetBytes(Status));
            Token.AddRange(new byte[] { 0, 0 });
            Token.AddRange(Wide ? BitConverter.GetBytes(Rows) : BitConverter.GetBytes((int)Rows));
            return Token.ToArray();
        }
    }
}
