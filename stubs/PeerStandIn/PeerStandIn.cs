// Stands in for the other machines that WelreLix talks to: the process PCs (PPCs) and the local unit
// (in-material check, 3D detector program). It is not their program: it opens one TCP connection per own
// address to the control PC, prints each package it receives, answers the requests that RemoteConstant
// pairs with a fixed OK, and sends what its standard input (or a test) gives it, one package a line.
// Packages have the layout of UtMessageReceiveAndSend: '*', type, Int32 length, 4096 data bytes, '\r'.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIns
{
    public class PeerStandIn : IDisposable
    {
        public class Package
        {
            public byte Type;
            public int Length;
            public byte[] Data;
            public string Text;
        }

        private const int PackageSize = 4103;
        private const int DataSize = 4096;

        private static readonly Dictionary<byte, byte> Answers = new Dictionary<byte, byte>
        {
            { (byte)'I', (byte)'i' },   // SOCKET_LoadFile -> SOCKET_LoadFileOK
            { (byte)'H', (byte)'h' },   // SOCKET_SaveFile -> SOCKET_SaveFileOK
            { (byte)'J', (byte)'j' },   // SOCKET_DeleteFile -> SOCKET_DeleteFileOK
            { (byte)'L', (byte)'l' },   // SOCKET_SendVSFile -> SOCKET_SendVSFileOK
            { (byte)'D', (byte)'d' },   // SOCKET_AutoRun -> SOCKET_AutoRunOK
            { 0x82, 0x83 },             // SOCKET_StartLive -> SOCKET_StartLiveOK
            { 0x96, 0x97 },             // SOCKET_2DCodeNum -> SOCKET_2DCodeNumOK
            { 0xA5, 0xA6 },             // SOCKET_3dCameraAutoRun -> SOCKET_3dCameraAutoRunOK
        };

        private readonly string ServerIp;
        private readonly int Port;
        private readonly string[] OwnIps;
        private readonly TcpClient[] Clients;
        private readonly Thread[] Threads;
        private readonly List<Package>[] Received;
        private volatile bool Disposed = false;

        public PeerStandIn(string ServerIp, int Port, params string[] OwnIps)
        {
            this.ServerIp = ServerIp;
            this.Port = Port;
            this.OwnIps = OwnIps;
            Clients = new TcpClient[OwnIps.Length];
            Threads = new Thread[OwnIps.Length];
            Received = new List<Package>[OwnIps.Length];
            for (int i = 0; i < OwnIps.Length; i++)
            {
                Received[i] = new List<Package>();
            }
        }

        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: PeerStandIn <server ip> <port> <own ip> [<own ip> ...]");
                Console.WriteLine("input, one package a line: <connection number> <type> [value ...]");
                Console.WriteLine("  type: a character or 0xNN; value: 12 (Int32), 1.5 (Single), d1.5 (Double), b7 (byte)");
                return 1;
            }
            string[] OwnIps = new string[args.Length - 2];
            Array.Copy(args, 2, OwnIps, 0, OwnIps.Length);
            PeerStandIn Peers = new PeerStandIn(args[0], int.Parse(args[1]), OwnIps);
            Peers.Start();
            Thread Input = new Thread(() =>
            {
                string Line;
                while ((Line = Console.ReadLine()) != null)
                {
                    if (Line.Trim().Length == 0)
                        continue;
                    try
                    {
                        Peers.SendLine(Line);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("not sent: " + ex.Message);
                    }
                }
            });
            Input.IsBackground = true;
            Input.Start();
            Peers.Wait();
            return 0;
        }

        public void Start()
        {
            for (int i = 0; i < OwnIps.Length; i++)
            {
                Threads[i] = new Thread(Run);
                Threads[i].IsBackground = true;
                Threads[i].Start(i + 1);
            }
        }

        /// <summary>
        /// Waits until every connection has ended.
        /// </summary>
        private void Wait()
        {
            foreach (Thread Connection in Threads)
            {
                Connection.Join();
            }
        }

        private bool IsConnected(int Connection)
        {
            TcpClient Client = Clients[Connection - 1];
            return Client != null && Client.Connected;
        }

        public List<Package> GetReceived(int Connection)
        {
            lock (Received[Connection - 1])
            {
                return new List<Package>(Received[Connection - 1]);
            }
        }

        /// <summary>
        /// Sends one package: "&lt;connection number&gt; &lt;type&gt; [value ...]".
        /// </summary>
        public void SendLine(string Line)
        {
            string[] Parts = Line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (Parts.Length < 2)
                throw new FormatException("expected <connection number> <type> [value ...]");
            int Connection = int.Parse(Parts[0], CultureInfo.InvariantCulture);
            byte Type;
            if (Parts[1].Length == 4 && Parts[1].StartsWith("0x"))
                Type = byte.Parse(Parts[1].Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            else if (Parts[1].Length == 1)
                Type = (byte)Parts[1][0];
            else
                throw new FormatException("type '" + Parts[1] + "' is neither a character nor 0xNN");
            List<byte> Data = new List<byte>();
            for (int i = 2; i < Parts.Length; i++)
            {
                Data.AddRange(PackValue(Parts[i]));
            }
            Send(Connection, Type, Data.ToArray());
        }

        public void Dispose()
        {
            Disposed = true;
            foreach (TcpClient Client in Clients)
            {
                if (Client != null)
                    Client.Close();
            }
            foreach (Thread Connection in Threads)
            {
                if (Connection != null)
                    Connection.Join(5000);
            }
        }

        private static byte[] PackValue(string Value)
        {
            if (Value.StartsWith("d"))
                return BitConverter.GetBytes(double.Parse(Value.Substring(1), CultureInfo.InvariantCulture));
            if (Value.StartsWith("b"))
                return new byte[] { byte.Parse(Value.Substring(1), CultureInfo.InvariantCulture) };
            if (Value.Contains("."))
                return BitConverter.GetBytes(float.Parse(Value, CultureInfo.InvariantCulture));
            return BitConverter.GetBytes(int.Parse(Value, CultureInfo.InvariantCulture));
        }

        private static string TypeName(byte Type)
        {
            if (Type > 0x20 && Type < 0x7F)
                return ((char)Type).ToString();
            return "0x" + Type.ToString("X2");
        }

        private void Send(int Connection, byte Type, byte[] Data)
        {
            if (Connection < 1 || Connection > Clients.Length || !IsConnected(Connection))
                throw new InvalidOperationException("connection " + Connection + " is not connected");
            byte[] Buffer = new byte[PackageSize];
            Buffer[0] = (byte)'*';
            Buffer[1] = Type;
            BitConverter.GetBytes(Data.Length).CopyTo(Buffer, 2);
            Array.Copy(Data, 0, Buffer, 6, Math.Min(Data.Length, DataSize));
            Buffer[PackageSize - 1] = (byte)'\r';
            TcpClient Client = Clients[Connection - 1];
            lock (Client)
            {
                Client.GetStream().Write(Buffer, 0, Buffer.Length);
            }
        }

        private TcpClient Connect(int Connection)
        {
            while (!Disposed)
            {
                TcpClient Client = new TcpClient(new IPEndPoint(IPAddress.Parse(OwnIps[Connection - 1]), 0));
                try
                {
                    Client.Connect(ServerIp, Port);
                    Clients[Connection - 1] = Client;
                    Console.WriteLine(Connection + " connected from " + OwnIps[Connection - 1] + " to " + ServerIp + ":" + Port);
                    return Client;
                }
                catch (SocketException)
                {
                    Client.Close();
                    Thread.Sleep(1000);
                }
            }
            return null;
        }

        private static bool ReadPackage(NetworkStream Stream, byte[] Buffer)
        {
            int Count = 0;
            while (Count < Buffer.Length)
            {
                int Read = Stream.Read(Buffer, Count, Buffer.Length - Count);
                if (Read == 0)
                    return false;
                Count += Read;
            }
            return true;
        }

        private void Run(object State)
        {
            int Connection = (int)State;
            TcpClient Client = Connect(Connection);
            if (Client == null)
                return;
            byte[] Buffer = new byte[PackageSize];
            bool ServerDisconnected = false;
            try
            {
                NetworkStream Stream = Client.GetStream();
                // After SOCKET_DISCONNECT ('0') the server closes the connection: read on until it has.
                while (ReadPackage(Stream, Buffer))
                {
                    Package Received = new Package();
                    Received.Type = Buffer[1];
                    Received.Length = BitConverter.ToInt32(Buffer, 2);
                    Received.Data = new byte[DataSize];
                    Array.Copy(Buffer, 6, Received.Data, 0, DataSize);
                    int End = Array.IndexOf(Received.Data, (byte)0);
                    Received.Text = Encoding.ASCII.GetString(Received.Data, 0, End < 0 ? DataSize : End);
                    lock (this.Received[Connection - 1])
                    {
                        this.Received[Connection - 1].Add(Received);
                    }
                    Console.WriteLine(Connection + " " + TypeName(Received.Type) + " " + Received.Length + " " + Received.Text);
                    if (Received.Type == (byte)'0')
                        ServerDisconnected = true;
                    byte Answer;
                    if (!ServerDisconnected && Answers.TryGetValue(Received.Type, out Answer))
                        Send(Connection, Answer, new byte[0]);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            Client.Close();
            Console.WriteLine(Connection + " ended");
        }
    }
}
