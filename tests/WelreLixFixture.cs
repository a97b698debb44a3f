using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ObvoRo;
using StandIns;
using UTModule;
using Xunit;

namespace WelreLixTests
{
    /// <summary>
    /// One initialised WelreLix for all tests (it keeps its state in statics), with PeerStandIn peers:
    /// PPC 1..4 from 127.0.0.6..9 to CONTROL_PC 127.0.0.5, and the local unit from 127.0.0.1.
    /// Files are read and written under their literal names in a working folder of its own.
    /// </summary>
    public class WelreLixFixture
    {
        public const string ControlPc = "127.0.0.5";
        public const string CommunicationIni = @"D:\\AOI\\Communication.ini";
        public static readonly string[] PpcIps = { "127.0.0.6", "127.0.0.7", "127.0.0.8", "127.0.0.9" };

        public readonly WelreLix Wx = new WelreLix();
        public readonly PeerStandIn[] Ppc = new PeerStandIn[4];
        public PeerStandIn Local;
        public int Port;
        public string InitialLogFileName;
        /// <summary>
        /// -1 means no run-once request has arrived yet.
        /// </summary>
        public volatile int RunOnceSide = -1;
        public volatile int RunOnce3dSide = -1;
        public volatile bool HoldRunOnce = false;
        public int Held = 0;
        private int ParamCount = 0;

        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "WelreLixTests");

        public WelreLixFixture()
        {
            // Files left by an earlier run are removed so that they cannot affect this run.
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
            Directory.CreateDirectory(Folder);
            // The D:\AOI paths are relative names here, so they and every other relative name land
            // in Folder.
            Environment.CurrentDirectory = Folder;
            Wx.OnRunOnce = Side =>
            {
                RunOnceSide = Side;
                HoldUntilAborted();
            };
            Wx.On3dDetectorRunOnce = Side =>
            {
                RunOnce3dSide = Side;
                HoldUntilAborted();
            };
            Start();
        }

        /// <summary>
        /// Writes Communication.ini with a free port, calls Initial() and connects the peers.
        /// </summary>
        public void Start()
        {
            // Binding port 0 makes the system choose a free port. The probe is stopped so that
            // WelreLix can bind that port itself.
            TcpListener Probe = new TcpListener(IPAddress.Parse(ControlPc), 0);
            Probe.Start();
            Port = ((IPEndPoint)Probe.LocalEndpoint).Port;
            Probe.Stop();
            File.WriteAllLines(CommunicationIni, new string[]
            {
                "[Setting]", "bUserDefIP=True", "CONTROL_PC=" + ControlPc,
                "PROCESS_PC1=" + PpcIps[0], "PROCESS_PC2=" + PpcIps[1], "PROCESS_PC3=" + PpcIps[2], "PROCESS_PC4=" + PpcIps[3],
                "CpcPort=" + Port, "PieceSequenceSavePath=Seq", "[Log]", "Logpath=" + Path.Combine(Folder, "Log"),
            });
            Assert.True(Wx.Initial());
            InitialLogFileName = Wx.GetLogFileName();
            for (int i = 0; i < 4; i++)
            {
                Ppc[i] = Connect(ControlPc, PpcIps[i]);
            }
            Local = Connect("127.0.0.1", "127.0.0.1");
            for (int i = 0; i < 4; i++)
            {
                // The lambda reads its own copy of this iteration's index, not the shared loop
                // variable.
                int ID = i;
                Assert.True(Until(() => Wx.GetPpcIsConnect(ID)), "PPC " + (ID + 1) + " not connected");
            }
            Assert.True(Until(() => Wx.GetInMaterialIsConnect()), "local unit not connected");
        }

        /// <summary>
        /// Dispose() aborts each receive thread from CloseConnection, and the thread, woken from its read by
        /// the close, aborts itself there too; Mono crashes later, when it finalizes a thread aborted twice at
        /// once. A receive thread held here, in the host's run-once handler, is aborted once.
        /// </summary>
        private void HoldUntilAborted()
        {
            if (HoldRunOnce)
            {
                // Tests can poll Held to know that a handler thread is parked.
                Interlocked.Increment(ref Held);
                // The handler thread stays here until it is aborted, so it is aborted only once.
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public PeerStandIn Connect(string ServerIp, string OwnIp)
        {
            PeerStandIn Peer = new PeerStandIn(ServerIp, Port, OwnIp);
            Peer.Start();
            return Peer;
        }

        public static bool Until(Func<bool> Condition)
        {
            // Every condition gets 15 seconds and is polled every 20 ms.
            DateTime End = DateTime.Now.AddSeconds(15);
            while (!Condition())
            {
                if (DateTime.Now > End)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// The packages of one type that a single-connection peer has received.
        /// </summary>
        public static List<PeerStandIn.Package> Packages(PeerStandIn Peer, int Type)
        {
            return Peer.GetReceived(1).FindAll(Received => Received.Type == Type);
        }

        public static bool Got(PeerStandIn Peer, int Type, string Text)
        {
            return Until(() => Packages(Peer, Type).Exists(Received => Received.Text == Text));
        }

        public static string ReadShared(string FileName)
        {
            // A file that has not been written yet reads as empty, not as an error.
            if (!File.Exists(FileName))
                return "";
            // FileShare.ReadWrite lets this read a file that WelreLix still holds open for
            // writing.
            using (FileStream Stream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader Reader = new StreamReader(Stream))
            {
                return Reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Sends scan parameters (ParamStru) from PPC 1 and PPC 2, with multi-scan on or off in
        /// CMultiScan.ini and SMultiScan.ini, and waits until both ports have them.
        /// </summary>
        public void SetScanParameters(bool MultiScan)
        {
            foreach (string Name in new string[] { @"D:\AOI\CMultiScan.ini", @"D:\AOI\SMultiScan.ini" })
            {
                // Deleting the file leaves it absent when multi-scan is off. File.Delete does not
                // throw when the file is missing.
                File.Delete(Name);
                if (MultiScan)
                {
                    IniFile Ini = new IniFile(Name);
                    Ini.WriteValue("ScanInfo", "Enable", true);
                    Ini.WriteValue("ScanInfo", "ScanHeight", Name.Contains("CMulti") ? 80f : 60f);
                    Ini.WriteValue("ScanInfo", "scanTripRegions", 6);
                    Ini.WriteValue("ScanInfo", "scanTripGap", 30f);
                    Ini.WriteValue("ScanInfo", "PcsNumber", 2);
                }
            }
            new IniFile(@"D:\\AOI\\TopCCDShiftCorrection.ini").WriteValue("Top", "1", 0.5f);
            // A port reads the other's multi-scan switch: PPC 1 again once both have theirs.
            foreach (int ID in new int[] { 0, 1, 0 })
            {
                // nVView 3, nHNum 4, fUnitHPitch 10, fCheckWidth 50, fPixelmm 0.01, fTableStartPoint 7, fCCDStartPoint 200,
                // fTable2StartPoint 5, fCCD2StartPoint 100, fSubstrateHeight (a new one each time), CCDActivePixel 2000, nOverPixels 100
                float Z = ++ParamCount;
                Ppc[ID].SendLine("1 C 3 1 4 1 10.0 1.0 1.0 50.0 0.01 7.0 200.0 5.0 100.0 " + Z.ToString("0.0", CultureInfo.InvariantCulture) + " 2000 100 0 0.0 0");
                Assert.True(Until(() => Wx.GetMontionZHeight(ID) == Z));
            }
        }
    }

    /// <summary>
    /// Test classes in this collection share one fixture, and xUnit runs them one after another.
    /// </summary>
    [CollectionDefinition("WelreLix")]
    public class WelreLixCollection : ICollectionFixture<WelreLixFixture>
    {
    }
}
