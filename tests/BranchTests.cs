using ObvoRo;
using ObvoRo.MessageCenter;
using StandIns;
using Xunit;
using static WelreLixTests.WelreLixFixture;

namespace WelreLixTests
{
    /// <summary>
    /// The branches and error paths that the jobs rest on.
    /// </summary>
    [Collection("WelreLix")]
    public class BranchTests
    {
        private readonly WelreLixFixture Fx;
        private readonly WelreLix Wx;

        public BranchTests(WelreLixFixture Fx)
        {
            this.Fx = Fx;
            this.Wx = Fx.Wx;
        }

        [Fact]
        public void UnknownVisitorAndBadAddressesAreRefused()
        {
            using (PeerStandIn Visitor = Fx.Connect(ControlPc, "127.0.0.10"))
            {
                Assert.True(Until(() =>
                {
                    string Log = ReadShared(Wx.GetLogFileName());
                    int Visit = Log.IndexOf("Visitor IP:127.0.0.10");
                    return Visit >= 0 && Log.IndexOf("UnKnowed Visitor IP, Connect Cancel!", Visit) > 0;
                }));
            }
            // An octet of 256 is expected to be refused; setting ControlPc afterwards leaves the
            // shared WelreLix on the address the other tests use.
            Assert.False(Wx.SetCpcIp("127.0.0.256"));
            Assert.True(Wx.SetCpcIp(ControlPc));

            // With 2 given to the constructor, index 2 is expected to be refused like text that is
            // no address, while index 1 is taken.
            UtMessageControl Control = new UtMessageControl("Test", 2);
            Assert.False(Control.SetPpcIp(0, "not an address"));
            Assert.False(Control.SetPpcIp(2, "127.0.0.8"));
            Assert.True(Control.SetPpcIp(1, "127.0.0.7"));
        }

        [Fact]
        public void MultiScanForEvenAndOddPpc()
        {
            Fx.SetScanParameters(true);
            // even PPC, CMultiScan.ini: ScanHeight 80, 6 trip regions 30 apart, more scans than the 15 shifts;
            // each trip region takes the shift of its view (Top 1 is 0.5)
            Assert.Equal(5f + 80f, Wx.GetMotionTable_End(0));
            float[] Shift = Wx.GetMotionCCD_Shift(0);
            Assert.Equal(18, Shift.Length);
            Assert.Equal(83.3333 + 0.5, Shift[1], 3);
            // Worked for index 4 of PPC 0: 100 - 80 + 13.3333 - 30 + 0.5 = 3.8333.
            Assert.Equal(100 - 80 + 13.3333 - 30 + 0.5, Shift[4], 3);
            // odd PPC, SMultiScan.ini: fTableStartPoint and fCCDStartPoint, ScanHeight 60, the trip gap added
            Assert.Equal(18f, Wx.GetMotionScanNumber(1));
            Assert.Equal(7f, Wx.GetMotionTable_Start(1));
            Assert.Equal(7f + 60f, Wx.GetMotionTable_End(1));
            // For index 4 of the odd PPC: 200 - 80 + 13.3333 + 30 = 163.3333, so the trip gap is
            // added where the even PPC subtracts it.
            Assert.Equal(200 - 80 + 13.3333 + 30, Wx.GetMotionCCD_Shift(1)[4], 3);
            Assert.Equal(1, Wx.GetMotionPPCNum(1));
            Fx.SetScanParameters(false);
        }

        [Fact]
        public void PackageObjectMarshalsToBytes()
        {
            SocketPackageStru Package = new SocketPackageStru();
            Package.nLen = 5;
            Package.pDataBuf[0] = 7;
            byte[] Bytes = Constant.StructToBytes(Package);
            Assert.Equal(5, System.BitConverter.ToInt32(Bytes, 4));
            Assert.Equal(7, Bytes[9]);
        }

        [Fact]
        public void InMaterialCheckWithoutTroughsOrLocalUnit()
        {
            Wx.SetStartInMaterialCheck(WelreLix.InMaterialDataMode.LowPosition);
            // Packs two Int32 zeros, so the package names no troughs and no sub-regions; the flag
            // is still expected to rise, with no result list.
            Fx.Local.SendLine("1 4 0 0");
            Assert.True(Until(() => Wx.ReadStartInMaterialCheckFlag()));
            Assert.Null(Wx.GetInMaterialDataResult());

            // Sends '0' (SOCKET_DISCONNECT) from the local unit, so WelreLix treats it as gone.
            // With no local unit, the start call is expected to set the flag at once and still
            // give no result.
            Fx.Local.SendLine("1 0");
            Assert.True(Until(() => !Wx.GetInMaterialIsConnect()));
            try
            {
                Wx.SetStartInMaterialCheck(WelreLix.InMaterialDataMode.UpPosition);
                Assert.True(Wx.ReadStartInMaterialCheckFlag());
                Assert.Null(Wx.GetInMaterialDataResult());
            }
            finally
            {
                Fx.Local.Dispose();
                Fx.Local = Fx.Connect("127.0.0.1", "127.0.0.1");
                Assert.True(Until(() => Wx.GetInMaterialIsConnect()));
            }
        }

        [Fact]
        public void MyStringOnShorterText()
        {
            // Counts past the end of a short text: Right gives the whole text and the Cut forms
            // give empty. SubString counts from a 1-based start, so start 2 gives "b" and start 5
            // gives empty.
            Assert.Equal("ab", WelreLix.MyString.Right("ab", 5));
            Assert.Equal("", WelreLix.MyString.CutLeft("ab", 5));
            Assert.Equal("", WelreLix.MyString.CutRight("ab", 5));
            Assert.Equal("b", WelreLix.MyString.SubString("ab", 2, 10));
            Assert.Equal("", WelreLix.MyString.SubString("ab", 5, 1));
        }
    }
}
