using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ObvoRo;
using ObvoRo.CommonDefine;
using ObvoRo.Others;
using StandIns;
using Xunit;
using static WelreLixTests.WelreLixFixture;

namespace WelreLixTests
{
    /// <summary>
    /// One test a job of shared/JOBS.md, through the fixture's initialised WelreLix and its peers.
    /// </summary>
    [Collection("WelreLix")]
    public class JobTests
    {
        private readonly WelreLixFixture Fx;
        private readonly WelreLix Wx;

        public JobTests(WelreLixFixture Fx)
        {
            this.Fx = Fx;
            this.Wx = Fx.Wx;
        }

        [Fact]
        public void SettingsAndStart()
        {
            // Expects the settings the other tests rely on: four PPCs, machine 1 and the fixture's
            // port in Communication.ini, and a Top entry in the CCD shift file whose shifts appear
            // in the scan-parameter values.
            string Ini = File.ReadAllText(CommunicationIni);
            Assert.Contains("PpcMaxNumber=4", Ini);
            Assert.Contains("MachineNum=1", Ini);
            Assert.Contains("CpcPort=" + Fx.Port, Ini);
            Assert.Contains("Top", File.ReadAllText(@"D:\\AOI\\TopCCDShiftCorrection.ini"));
            Assert.Equal(4, Wx.GetMaxPpcNumber());
            Assert.True(Wx.GetPpcIsConnect(0) && Wx.GetPpcIsConnect(3) && Wx.GetInMaterialIsConnect());

            // Four PPCs send 'E' and the local unit sends 0xA4, and the test expects Held to reach
            // 5, one for each of the five senders, while HoldRunOnce is on.
            Fx.Held = 0;
            Fx.HoldRunOnce = true;
            foreach (PeerStandIn Peer in Fx.Ppc)
            {
                Peer.SendLine("1 E");
            }
            Fx.Local.SendLine("1 0xA4");
            Assert.True(Until(() => Fx.Held == 5));
            Fx.HoldRunOnce = false;
            // Dispose is expected to send exactly one '0' package to every peer. The peers are
            // disposed, and Fx.Start brings the fixture back up for the tests that follow.
            Wx.Dispose();
            foreach (PeerStandIn Peer in new List<PeerStandIn>(Fx.Ppc) { Fx.Local })
            {
                Assert.True(Until(() => Packages(Peer, '0').Count == 1));
                Peer.Dispose();
            }
            Fx.Start();
        }

        [Fact]
        public void LogFile()
        {
            // The default name is Log\yyyyMMdd.txt under the test folder, with today's date. The
            // separator is joined in as a backslash, so the comparison assumes Windows paths.
            Assert.Equal(Path.Combine(Folder, "Log") + @"\" + DateTime.Now.ToString("yyyyMMdd") + ".txt", Fx.InitialLogFileName);
            string Before = Wx.GetLogFileName();
            string Name = Path.Combine(Folder, "LogFileTest.txt");
            Wx.SetLogFileName(Name);
            try
            {
                Assert.Equal(Name, Wx.GetLogFileName());
                // The checks wait with Until because the lines are not expected in the file as
                // soon as the calls return.
                Wx.Test1();
                Common.DebugMsg.Add(LogType.LogEvent, "JobTests", "LogFile", "second line");
                Assert.True(Until(() => ReadShared(Name).Contains("Test1  Test Log1")
                    && ReadShared(Name).Contains("Event   JobTests   LogFile  second line")));

                // A log file that can't be written loses its line, and logging goes on.
                Wx.SetLogFileName(Path.Combine(Folder, "NoFolder", "Log.txt"));
                Wx.Test1();
                // The pause lets the Test1 line be handled while the name still points into a
                // folder that does not exist. Then the good name is set back, and a new line must
                // still arrive.
                Thread.Sleep(200);
                Wx.SetLogFileName(Name);
                Common.DebugMsg.Add(LogType.LogEvent, "JobTests", "LogFile", "after the bad name");
                Assert.True(Until(() => ReadShared(Name).Contains("LogFile  after the bad name")));
            }
            finally
            {
                // Restores the name read before the test, so later tests log where they did
                // before.
                Wx.SetLogFileName(Before);
            }
        }

        [Fact]
        public void ConnectionState()
        {
            Assert.True(Wx.GetPpcIsConnect(3));
            Fx.Ppc[3].SendLine("1 0");
            Assert.True(Until(() => !Wx.GetPpcIsConnect(3)));
            Fx.Ppc[3].Dispose();

            // A package that arrives in two reads is put together; a PPC that closes shows disconnected.
            using (TcpClient Raw = new TcpClient(new IPEndPoint(IPAddress.Parse(PpcIps[3]), 0)))
            {
                Raw.Connect(ControlPc, Fx.Port);
                Assert.True(Until(() => Wx.GetPpcIsConnect(3)));
                // Builds one 4103-byte package by hand: '*', type 'X', Int32 length 4 at offset 2,
                // Int32 7 at offset 6 and '\r' last. Only 3 bytes go first and the rest after the
                // pause, so a defect count of 7 shows that the two reads were joined.
                byte[] Package = new byte[4103];
                Package[0] = (byte)'*';
                Package[1] = (byte)'X';
                BitConverter.GetBytes(4).CopyTo(Package, 2);
                BitConverter.GetBytes(7).CopyTo(Package, 6);
                Package[4102] = (byte)'\r';
                Raw.GetStream().Write(Package, 0, 3);
                Thread.Sleep(200);
                Raw.GetStream().Write(Package, 3, Package.Length - 3);
                Assert.True(Until(() => Wx.GetPpcDefectNum(3) == 7));
            }
            Assert.True(Until(() => !Wx.GetPpcIsConnect(3)));
            Fx.Ppc[3] = Fx.Connect(ControlPc, PpcIps[3]);
            Assert.True(Until(() => Wx.GetPpcIsConnect(3)));
        }

        [Fact]
        public void RecipeLoadSaveDelete()
        {
            Wx.SetLoadFile("RecipeLoad");
            Assert.True(Until(() => Wx.CheckLoadFileOKFlagAllRespond()));
            foreach (PeerStandIn Peer in Fx.Ppc)
            {
                Assert.True(Got(Peer, 'I', "RecipeLoad"));
            }
            Assert.True(Wx.ReadLoadFileOKFlag(3));

            Wx.SetSaveFile("RecipeSave");
            Assert.True(Until(() => Wx.CheckSaveFileOKFlagAllRespond()));
            Assert.True(Wx.ReadSaveFileOKFlag(1));
            Wx.SetDeleteFile("RecipeDelete");
            Assert.True(Until(() => Wx.CheckDeleteFileOKFlagAllRespond()));
            // Save and delete are expected to reach only PPCs 1 and 2 (indexes 0 and 1), while the
            // load went to all four.
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(i < 2, Packages(Fx.Ppc[i], 'H').Exists(Received => Received.Text == "RecipeSave"));
                Assert.Equal(i < 2, Packages(Fx.Ppc[i], 'J').Exists(Received => Received.Text == "RecipeDelete"));
            }
        }

        [Fact]
        public void VsNameAndVsFile()
        {
            // The one-argument form sends the name unchanged, checked at PPC 4.
            Wx.SetSendVSNameFile("PlainVsName");
            Assert.True(Got(Fx.Ppc[3], 'K', "PlainVsName"));

            // The two-argument form builds Material&Batch-NNN. Repeating the same pair counts the
            // order number up (001, then 002), and a new batch starts again at 001.
            Wx.SetSendVSNameFile("MatVs", "Bat1");
            Assert.Equal("001", Wx.ReadOrderNo());
            Wx.SetSendVSNameFile("MatVs", "Bat1");
            Assert.Equal("002", Wx.ReadOrderNo());
            foreach (PeerStandIn Peer in Fx.Ppc)
            {
                Assert.True(Got(Peer, 'K', "MatVs&Bat1-001") && Got(Peer, 'K', "MatVs&Bat1-002"));
            }
            Wx.SetSendVSNameFile("MatVs", "Bat2");
            Assert.True(Got(Fx.Ppc[0], 'K', "MatVs&Bat2-001"));

            Wx.SetSendVSFile();
            Assert.True(Until(() => Wx.CheckSendVSFileAllRespond()));
        }

        [Fact]
        public void AutoRun()
        {
            int[] Before = Array.ConvertAll(Fx.Ppc, Peer => Packages(Peer, 'D').Count);
            Wx.SetAutoRun();
            Assert.True(Until(() => Wx.CheckAutoRunOKFlagAllRespond()));
            for (int i = 0; i < 4; i++)
            {
                Assert.True(Packages(Fx.Ppc[i], 'D').Count > Before[i]);
            }
        }

        [Fact]
        public void ScanParameters()
        {
            Fx.SetScanParameters(false);
            Assert.Equal(3f, Wx.GetMotionScanNumber(0));
            Assert.Equal(5f, Wx.GetMotionTable_Start(0));
            // fTable2StartPoint + fUnitHPitch * nHNum + nOverPixels * 2 * fPixelmm
            Assert.Equal(47.0, Wx.GetMotionTable_End(0), 3);
            // fCCD2StartPoint - CCDActivePixel * fPixelmm * i + fOver * i + Top shift, fOver = (2000 * 0.01 * 3 - 50) / 3
            float[] Shift = Wx.GetMotionCCD_Shift(0);
            // fOver = (2000 * 0.01 * 3 - 50) / 3 = 3.3333, so Shift[1] = 100 - 20 + 3.3333 + 0.5 =
            // 83.8333 and Shift[2] = 100 - 40 + 6.6667 = 66.6667. Only view 1 takes a Top shift
            // (0.5).
            Assert.Equal(3, Shift.Length);
            Assert.Equal(100.0, Shift[0], 3);
            Assert.Equal(83.8333, Shift[1], 3);
            Assert.Equal(66.6667, Shift[2], 3);
            Assert.Equal(0, Wx.GetMotionPPCNum(0));
            Assert.Equal(0, Wx.GetMotionPPCStation(0));
        }

        [Fact]
        public void StartLiveWithQueuedTwoDCodeAndImageBuffer()
        {
            Fx.SetScanParameters(false);
            // Resets the counts and sets auto run before the start-live calls, in the order the
            // Host example uses.
            Wx.SetResetCount();
            Wx.SetAutoRun();
            Wx.SetTwoDCodeNum("CodeLive", 1);
            for (int i = 0; i < 3; i++)
            {
                Wx.SetStartLive(2, 1);
            }
            List<PeerStandIn.Package> Received = null;
            // Each call reads a copy of PPC 4's received list; three or more 0x82 packages show
            // that all three calls got out.
            Assert.True(Until(() => (Received = Fx.Ppc[3].GetReceived(1)).FindAll(Package => Package.Type == 0x82).Count >= 3));
            // The 2D code set before the start-live calls must come first: the check finds the
            // 0x96 package with "&CodeLive", then a 0x82 package after it.
            int Code = Received.FindIndex(Package => Package.Type == 0x96 && Package.Text == "&CodeLive");
            Assert.True(Code >= 0 && Received.FindIndex(Code, Package => Package.Type == 0x82) > Code);
            Assert.True(Until(() => Wx.CheckStartLiveOKFlagAllRespond(2, 1)));
            Assert.Equal(1, Wx.CheckImageBufferNum(2, 1));
            // After all PPCs answered, one image buffer is expected for piece 2, side 1. This
            // package, packed as Double 0 and then byte 6, is expected to bring the count to 0.
            Fx.Ppc[3].SendLine("1 9 d0 b6");
            Assert.True(Until(() => Wx.CheckImageBufferNum(2, 1) == 0));
        }

        [Fact]
        public void TwoDCodeToAllPpcs()
        {
            Wx.ResetTwoDCodeNumFlag();
            Assert.False(Wx.CheckTwoDCodeNumFlagAllRespond());
            Wx.SetTwoDCodeNum("CodeAll");
            foreach (PeerStandIn Peer in Fx.Ppc)
            {
                Assert.True(Got(Peer, 0x96, "&CodeAll"));
            }
            Assert.True(Until(() => Wx.CheckTwoDCodeNumFlagAllRespond()));

            // The next code, with PPC 4 gone: its answer to the last one doesn't count.
            Fx.Ppc[3].SendLine("1 0");
            Assert.True(Until(() => !Wx.GetPpcIsConnect(3)));
            Fx.Ppc[3].Dispose();
            Wx.SetTwoDCodeNum("CodeNext");
            Assert.True(Got(Fx.Ppc[2], 0x96, "&CodeNext"));
            Assert.False(Wx.CheckTwoDCodeNumFlagAllRespond());
            Fx.Ppc[3] = Fx.Connect(ControlPc, PpcIps[3]);
            Assert.True(Until(() => Wx.GetPpcIsConnect(3)));
        }

        [Fact]
        public void InspectionResults()
        {
            Fx.SetScanParameters(false);
            // With the counts reset, piece 1 has no result yet, given as -1.
            Wx.SetResetCount();
            Assert.Equal(-1, Wx.GetInspectResult(1));
            // data[6] of each 'F': piece 1 from PPC 1 and 2, piece 2 from PPC 3 and 4, piece 3 from PPC 1 and 2 again
            string[] Results = { "128", "0", "0", "32", "5", "0" };
            int[] From = { 0, 1, 2, 3, 0, 1 };
            for (int i = 0; i < Results.Length; i++)
            {
                // Each line packs Int32 0 (bytes 0-3), then bytes 0, 0 and the result, so the
                // result lands at data[6]. The pairs 128 and 0, 0 and 32, and 5 and 0 are expected
                // to give 2, 1 and 0; piece 4, which no PPC reported, stays -1.
                Fx.Ppc[From[i]].SendLine("1 F 0 b0 b0 b" + Results[i]);
            }
            Assert.True(Until(() => Wx.ReadIsAutoRunFinish(3)));
            Assert.Equal(2, Wx.GetInspectResult(1));
            Assert.Equal(1, Wx.GetInspectResult(2));
            Assert.Equal(0, Wx.GetInspectResult(3));
            Assert.Equal(-1, Wx.GetInspectResult(4));

            // Resetting the counts is expected to clear the done count and the results and to send
            // an 'N' package to PPC 3 (index 2). The count taken before allows for 'N' packages
            // from earlier tests.
            int Before = Packages(Fx.Ppc[2], 'N').Count;
            Wx.SetResetCount();
            Assert.Equal(0, Wx.ReadTotalInspDonePiece());
            Assert.Equal(-1, Wx.GetInspectResult(1));
            Assert.True(Until(() => Packages(Fx.Ppc[2], 'N').Count > Before));
        }

        [Fact]
        public void DefectCounts()
        {
            Wx.SetResetCount();
            Wx.ResetDefectNumberFlag();
            // For each PPC in turn, the all-respond check must be false before its 'X' report
            // (Int32 ID + 3), and its own flag must rise after. ID copies i so that each lambda
            // sees the value of its own pass.
            for (int i = 0; i < 4; i++)
            {
                int ID = i;
                Assert.False(Wx.CheckDefectNumberFlagAllRespond());
                Fx.Ppc[ID].SendLine("1 X " + (ID + 3));
                Assert.True(Until(() => Wx.CheckDefectNumberFlagAll(ID)));
            }
            Assert.True(Wx.CheckDefectNumberFlagAllRespond());
            Assert.Equal(5, Wx.GetPpcDefectNum(2));
            // The reports were 3, 4, 5 and 6, so index 2 holds 5 and the sum is 18.
            Assert.Equal(3 + 4 + 5 + 6, Wx.GetSumDefectNum());
        }

        [Fact]
        public void CheckVs()
        {
            Wx.SetCheckVs(7);
            foreach (PeerStandIn Peer in Fx.Ppc)
            {
                // Each PPC must get a 'Y' package whose first four data bytes read as Int32 7.
                Assert.True(Until(() => Packages(Peer, 'Y').Exists(Received => BitConverter.ToInt32(Received.Data, 0) == 7)));
            }
        }

        [Fact]
        public void PieceSequenceFile()
        {
            Wx.SetSendVSNameFile("MatSeq", "BatSeq");
            Wx.SetPieceSequence(new List<int> { 3, 1, 2 });
            // The file is named from the last material, batch and order number, relative to the
            // working folder, and holds one number per line in the given order.
            Assert.Equal(new string[] { "3", "1", "2" }, File.ReadAllLines(@"Seq\MatSeq&BatSeq-" + Wx.ReadOrderNo() + "_sequence.txt"));
        }

        [Fact]
        public void RunOnceFromPpc()
        {
            // -1 marks that no call has come yet; an 'E' from PPC 2 (index 1) is expected to
            // report side 1.
            Fx.RunOnceSide = -1;
            Fx.Ppc[1].SendLine("1 E");
            Assert.True(Until(() => Fx.RunOnceSide == 1));
        }

        [Fact]
        public void InMaterialCheck()
        {
            // Right after the start the flag is false, and the local unit gets a '3' package with
            // the mode name as text.
            Wx.SetStartInMaterialCheck(WelreLix.InMaterialDataMode.TestAllHave);
            Assert.False(Wx.ReadStartInMaterialCheckFlag());
            Assert.True(Got(Fx.Local, '3', "TestAllHave"));
            // 2 troughs of 2 sub-regions; each bool of InMaterialDataSocket is marshalled as an Int32
            string[] Have = new string[20];
            for (int i = 0; i < Have.Length; i++)
            {
                Have[i] = i == 0 ? "1" : "0";
            }
            // Values: 2 troughs, 2 sub-regions, then 20 Int32 flags with only the first set, then
            // the sub-region flags 1 0 0 1. These are expected to read as trough 0 having material
            // with {true, false} and trough 1 having none with {false, true}.
            Fx.Local.SendLine("1 4 2 2 " + string.Join(" ", Have) + " 1 0 0 1");
            Assert.True(Until(() => Wx.ReadStartInMaterialCheckFlag()));
            List<WelreLix.InMaterialData> Result = Wx.GetInMaterialDataResult();
            Assert.Equal(2, Result.Count);
            Assert.True(Result[0].HaveMaterial);
            Assert.False(Result[1].HaveMaterial);
            Assert.Equal(new List<bool> { true, false }, Result[0].SubRegionHaveMaterial);
            Assert.Equal(new List<bool> { false, true }, Result[1].SubRegionHaveMaterial);

            // Resetting clears the flag and the stored result.
            Wx.ResetStartInMaterialCheckFlag();
            Assert.False(Wx.ReadStartInMaterialCheckFlag());
            Assert.Null(Wx.GetInMaterialDataResult());
        }

        [Fact]
        public void ThreeDDetector()
        {
            // DataView 2, ScanNumber 3, OverLapPixels 100, ViewPitch 0, ViewLength 1000, CameraStartX 1.5, Y 2.5, Z 3.5, Resolution 10
            Fx.Local.SendLine("1 0xA0 2 3 100 0 1000 1.5 2.5 3.5 10.0");
            Assert.True(Until(() => ZenvinorDetectorControl.ThreeDDectorControl.GetThreeDTableShift() != null && ZenvinorDetectorControl.ThreeDDectorControl.GetThreeDTableShift().Length == 3));
            float[] TableShift = ZenvinorDetectorControl.ThreeDDectorControl.GetThreeDTableShift();
            // (CameraStartX + (3200 - OverLapPixels * 2) * i) * Resolution / 1000
            Assert.Equal(0.015, TableShift[0], 4);
            Assert.Equal(60.015, TableShift[2], 3);
            // CameraStartY + ViewLength * DataView * Resolution / 1000
            Assert.Equal(22.5, ZenvinorDetectorControl.ThreeDDectorControl.GetThreeDCameraEndPos(), 3);

            Wx.Set3DScanStart();
            // The flag stays false until the local unit answers with 0xA3, packed as Double 1 and
            // byte 0.
            Assert.False(Wx.Check3dDectorStartEnd());
            Fx.Local.SendLine("1 0xA3 d1 b0");
            Assert.True(Until(() => Wx.Check3dDectorStartEnd()));
            Wx.Set3DScanFinish();
            // Finishing is expected to send both 0xA2 and 0xA1 to the local unit.
            Assert.True(Until(() => Packages(Fx.Local, 0xA2).Count > 0 && Packages(Fx.Local, 0xA1).Count > 0));

            ZenvinorDetectorControl.ThreeDDectorControl.SetThreeD_MaterialNo("Mat3d");
            ZenvinorDetectorControl.ThreeDDectorControl.SetThreeD_BatNo("Bat3d");
            ZenvinorDetectorControl.ThreeDDectorControl.SetThreeD_serialNo("7");
            ZenvinorDetectorControl.ThreeDDectorControl.SetThreeD_OrderNo("004");
            Wx.SetSend3dCameraMat_Bat_Serial();
            // The text is expected as Material&Batch-Serial_Order.
            Assert.True(Got(Fx.Local, 0xA8, "Mat3d&Bat3d-7_004"));
            Wx.SetSend3dJumpPiecesInspInfo(true, 5);
            // The data reads as Int32 1 for true, then the piece count 5.
            Assert.True(Until(() => Packages(Fx.Local, 0xA9).Exists(Received =>
                BitConverter.ToInt32(Received.Data, 0) == 1 && BitConverter.ToInt32(Received.Data, 4) == 5)));

            // 0xA4 from the local unit is expected to call the 3D run-once handler with side 0.
            Fx.RunOnce3dSide = -1;
            Fx.Local.SendLine("1 0xA4");
            Assert.True(Until(() => Fx.RunOnce3dSide == 0));
        }

        [Fact]
        public void ThreeDAutoRunFlagClearedByFinish()
        {
            Wx.SetSend3dCameraAutoRun();
            Assert.True(Until(() => ZenvinorDetectorControl.ThreeDDectorControl.CheckAutoRunFlagRespond()));
            Wx.SetSend3dCameraAutoRunFinish();
            Assert.False(ZenvinorDetectorControl.ThreeDDectorControl.CheckAutoRunFlagRespond());
            Assert.True(Until(() => Packages(Fx.Local, 0xA7).Count > 0));
        }

        [Fact]
        public void TextHelpers()
        {
            string Text = "中文ab";
            // Length counts each of the two Chinese characters as two and each letter as one, 6 in
            // all. Positions are 1-based in that count, so SubString from 3 for 3 takes 文 (3-4)
            // and a (5).
            Assert.Equal(6, WelreLix.MyString.Length(Text));
            Assert.Equal("文a", WelreLix.MyString.SubString(Text, 3, 3));
            Assert.Equal("中", WelreLix.MyString.Left(Text, 2));
            Assert.Equal("文ab", WelreLix.MyString.Right(Text, 4));
            Assert.Equal("文ab", WelreLix.MyString.CutLeft(Text, 2));
            Assert.Equal("中文", WelreLix.MyString.CutRight(Text, 2));
            Assert.Equal("a,b", WelreLix.MyString.StrSeg("a,b,c", ',', 1));
            Assert.Equal("b", WelreLix.MyString.StrSeg("a,b,c", ',', 2, true));
            // The conversion stops at the first zero byte, so the 67 after it is dropped.
            Assert.Equal("AB", Common.GetStringFormByteArray(new byte[] { 65, 66, 0, 67 }));

            UtProductInfo.InspResultTexts Texts = new UtProductInfo.InspResultTexts();
            for (int i = 1; i <= 10; i++)
            {
                Texts.Add("line" + i);
            }
            // Ten lines are kept in order; the eleventh Add starts over and leaves only line11.
            Assert.StartsWith("line1" + Environment.NewLine, Texts.Datas);
            Texts.Add("line11");
            Assert.Equal("line11" + Environment.NewLine, Texts.Datas);
        }
    }
}
