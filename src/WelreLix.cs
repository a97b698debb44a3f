/*
 * Coordinates one control station with several PPC inspection stations and a local in-material/3D
 * program over two socket channels held in static GlobalVar objects. Initial must run first: it
 * reads the ini settings, builds the message controls, product info, flow controller and per-PPC
 * flag arrays, then routes both channels into OnReceiveSocketCommand. Most command methods clear a
 * per-PPC flag array, pack a marshalled struct with ByteConvert and send it, and the callback sets
 * the matching flag when the OK packet arrives, so callers poll the Check...AllRespond methods.
 * Inspection results are paired per PPC row to count and classify finished pieces, and
 * SetStartLive spreads pieces over PPC pairs while sending queued 2D codes. MyString adds helpers
 * that measure strings in code page 950 bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Net;
using System.Text.RegularExpressions;
using System.IO;
using System.Threading;

using ObvoRo.MessageCenter;
using UTModule;
using ObvoRo.CommonDefine;
using ObvoRo.Others;




namespace ObvoRo
{
    /// <summary>
    /// Every array and GlobalVar object used by the public methods stays null until Initial runs,
    /// so calling a Set, Check or Read method before Initial throws NullReferenceException.
    /// </summary>
    public class WelreLix
    {
        #region Public Struct
        [Serializable]
        public struct SendString
        {
            /// <summary>
            /// ByValArray with SizeConst 40 fixes the marshalled field at 40 bytes, so senders
            /// always allocate exactly new byte[40] and copy text into it; text longer than 40
            /// ASCII bytes makes CopyTo throw.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
            public byte[] sData;
            /// <summary>
            /// Each sender fills this byte itself, usually with the same RemoteConstant code that
            /// is passed as the packet type.
            /// </summary>
            public byte cDoJob;
        };

        [Serializable]
        public struct Send2Int
        {
            public int nData1;
            public int nData2;
            public byte cDoJob;
        };

        [Serializable]
        public struct Send3Int
        {
            public int nData1;
            public int nData2;
            public int nData3;
            public byte cDoJob;
        };

        [Serializable]
        public struct SendData
        {
            /// <summary>
            /// The callback reads dData for SOCKET_3dDectorCheckStart, where only an exact 1.0 sets
            /// the 3D start/end flag, and compares cDoJob with SOCKET_AOI_GRAB_NEXT_ONE.
            /// </summary>
            public double dData;
            public byte cDoJob;
        };

        [Serializable]
        public struct ParamStru
        {
            public int nVView;
            public int nGroupNum;
            public int nHNum;
            public int nVNum;
            public float fUnitHPitch;
            public float fUnitVPitch;
            public float fGroupPitch;
            public float fCheckWidth;
            public float fPixelmm;
            public float fTableStartPoint;
            public float fCCDStartPoint;
            public float fTable2StartPoint;
            public float fCCD2StartPoint;
            public float fSubstrateHeight;
            public Int32 CCDActivePixel;
            public Int32 nOverPixels;
            public Int32 nSingleRun;
            public float fHorOverPixels;
            public bool bAreaScan;
        };

        [Serializable]
        private struct CheckVsDataStru
        {
            public int nTotalNum;
            public int nVsErrorNum;
        };

        [Serializable]
        public struct ParamStruVSMotion
        {
            public int nOption;
            public int nNum;
            public int nAxis;
            public float fDist;
            public int bAbs;
        };

        [Serializable]
        public struct InspLotData
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = UnmanagedType.Struct)]
            public char[] LotData;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = UnmanagedType.Struct)]
            public char[] SeqData;
        };

        [Serializable]
        public struct CheckDefectNumStru
        {
            public int defectcount;
        };

        [Serializable]
        public struct s3dCameraJumpPieceInspInfo
        {
            public bool IsJumpPiecesInsp;
            public int JumpPieces;
        };

        /// <summary>
        /// Never marshalled; its strings are joined into one text name in
        /// SetSend3dCameraMat_Bat_Serial.
        /// </summary>
        public struct s3dCameraMat_Bat_Serial
        {
            public string sMat;
            public string sBat;
            public string Serial;
            public string sOrderNo;
        };

        /// <summary>
        /// Decoded from SOCKET_3dDetectorInfo packets on the local channel and copied field by
        /// field into the 3D detector control by Set3DDetectCameraParameter.
        /// </summary>
        public struct sParam3DDectotInfo
        {
            public int DataView;
            public int ScanNumber;
            public int OverLapPixels;
            public int ViewPitch;
            public int ViewLength;
            public float CameraStartX;
            public float CameraStartY;
            public float CameraStartZ;
            public float CameraResolution;
        };

        [Serializable]
        public struct InMaterialDataSocket
        {
            public int InMaterialTroughNumber;
            public int InMaterialTroughSubNumber;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20, ArraySubType = UnmanagedType.Struct)]
            public bool[] MaterialTroughHave;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80, ArraySubType = UnmanagedType.Struct)]
            public bool[] MaterialTroughSubHave;
        };

        /// <summary>
        /// SetStartInMaterialCheck sends the member name as ASCII text, for example "TestAllHave",
        /// not its integer value.
        /// </summary>
        public enum InMaterialDataMode : int
        {
            None = 0,
            TestAllNone = 1,
            TestAllHave = 2,
            LowPosition = 3,
            UpPosition = 4,
        }

        /// <summary>
        /// One trough's result as rebuilt from InMaterialDataSocket by the SOCKET_StartInMaterialOK
        /// handler.
        /// </summary>
        public class InMaterialData
        {
            public bool HaveMaterial;
            public List<bool> SubRegionHaveMaterial = new List<bool>();
        }

        /// <summary>
        /// Both delegates are invoked from the socket callback with ID % 2, giving 0 for even PPC
        /// indices and 1 for odd ones; they must be assigned through OnRunOnce and
        /// On3dDetectorRunOnce before such a packet arrives, otherwise the call throws.
        /// </summary>
        public delegate void DelegateRunOnce(int Side);
        public delegate void Delegate3dDetectorRunOnce(int Side);
        #endregion

        #region 填充DLL输出值的变量
        /// <summary>
        /// Each flag array is sized PpcMaxNumber in Initial and indexed by PPC ID: the callback
        /// sets an entry to true when that PPC replies, and the matching Reset method clears all
        /// entries before a new request.
        /// </summary>
        private bool[] _PPCConnent = null;
        private bool[] _SendVSFileStatic = null;
        private bool[] _TwoDCodeNumFlag = null;
        private bool[] _CheckDFNFlag = null;
        private bool[] _AutoRunOKFlag = null;
        private bool[] _StartLiveOKFlag = null;
        private bool[] _LoadFileOKFlag = null;
        private bool[] _DeleteFileOKFlag = null;
        private bool[] _SaveFileOKFlag = null;
        private bool[] _SocketConnect = null;
        /// <summary>
        /// Per-PPC image count: SetStartLive adds to it after each full set of scans, and a
        /// SOCKET_AOI_GRAB_NEXT_ONE command from that PPC subtracts one.
        /// </summary>
        private int[] _iPPCImageBuffer = null;

        /// <summary>
        /// m_ErrorResult marks which result columns each PPC row has reported, m_ErrorPPCNum keeps
        /// the byte at offset 6 of each result packet, and m_ErrorNum holds the per-piece class;
        /// m_ErrorNum is all 0 after Initial and all -1 only after SetResetCount.
        /// </summary>
        private bool[,] m_ErrorResult = null;
        private byte[,] m_ErrorPPCNum = null;
        private int[] m_ErrorNum = null;
        /// <summary>
        /// Count of SOCKET_InspectResult packets received per row; the current value is the column
        /// the next result is written to.
        /// </summary>
        private int iPPC1Times = 0;
        private int iPPC2Times = 0;
        private int iPPC3Times = 0;
        private int iPPC4Times = 0;
        /// <summary>
        /// Counts columns in which both PPCs of a pair have reported; ReadIsAutoRunFinish compares
        /// it with the expected piece count.
        /// </summary>
        private int nTotalInspDone = 0;
        /// <summary>
        /// Last defect count per PPC; iSumDefectNum accumulates every count received and is only
        /// cleared by SetResetCount.
        /// </summary>
        private int[] PortDefectNum = null;
        private int iSumDefectNum = 0;
        /// <summary>
        /// Set when a SOCKET_RunOnce arrives and cleared by SetAutoRun; while it is true
        /// SetStartLive sends its command but skips the image buffer counting.
        /// </summary>
        private bool bNoCountBuffer = false;

        /// <summary>
        /// Fifteen shift values per side, filled from the two shift ini files in
        /// InitLoadSystemSettings and reloaded in SetParameter.
        /// </summary>
        private float[] TopCCDShift = null;
        private float[] BackCCDShift = null;

        private IniFile iniSystem = null;
        private IniFile iniTopCCDShift = null;
        private IniFile iniBackCCDShift = null;

        private DelegateRunOnce m_DelegateRunOnce;
        private Delegate3dDetectorRunOnce m_Delegate3dDetectorRunOnce;

        /// <summary>
        /// These start as a network prefix ending in a dot; InitLoadSystemSettings either replaces
        /// them from the ini or appends a computed last number.
        /// </summary>
        private string PROCESS_PC1 = "192.168.3.";
        private string PROCESS_PC2 = "192.168.3.";
        private string PROCESS_PC3 = "192.168.3.";
        private string PROCESS_PC4 = "192.168.3.";
        private string CONTROL_PC = "192.168.3.";
        /// <summary>
        /// The same port is used for the remote control channel and the local channel.
        /// </summary>
        private int CpcPort = 5000;
        private string CpcIp = "192.168.3.5";
        /// <summary>
        /// Read from the ini; when true Initial does not connect the local channel, although the
        /// handler is still subscribed to it.
        /// </summary>
        private bool DisableLocalMessage = false;

        //从制程端寻求所有AOI产品信息
        private static class GlobalVar
        {
            /// <summary>
            /// Static, so every WelreLix instance shares these objects and a second Initial call
            /// replaces them for all instances.
            /// </summary>
            public static volatile UtFlowControl FlowController = null;
            public static volatile UtProductInfo ProductInfo = null;
            public static volatile ZenvinorDetectorControl ThreeDDectorControl = null;
            /// <summary>
            /// Taken from CommonDefine.Common.DebugMsg once, when this static class is first used.
            /// </summary>
            public static UtLog DebugMsg = CommonDefine.Common.DebugMsg;
            public static UtMessageControl MessageControl = null;
            public static UtMessageControl LocalMessageControl = null;
        }

        /// <summary>
        /// Converts between structs and their marshalled byte form, which is what goes on the wire.
        /// </summary>
        private static class ByteConvert
        {
            /// 结构体转byte数组
            /// <param name="structObj">要转换的结构体</param>
            /// <returns>转换后的byte数组</returns>
            public static byte[] StructToBytes(object structObj)
            {
                // Marshal.SizeOf gives the unmanaged layout size, so ByValArray fields count their
                // full SizeConst bytes.
                int size = Marshal.SizeOf(structObj);
                IntPtr buffer = Marshal.AllocHGlobal(size);
                try
                {
                    Marshal.StructureToPtr(structObj, buffer, false);
                    byte[] bytes = new byte[size];
                    Marshal.Copy(buffer, bytes, 0, size);
                    return bytes;
                }
                finally
                {
                    // The finally block frees the unmanaged buffer even when StructureToPtr
                    // throws, for example on an embedded array of the wrong length.
                    Marshal.FreeHGlobal(buffer);
                }
            }

            /// byte数组转结构体
            /// <param name="bytes">byte数组</param>
            /// <param name="strcutType">结构体类型</param>
            /// <returns>转换后的结构体</returns>
            public static object BytesToStruct(byte[] bytes, Type strcutType)
            {
                // Exactly size bytes are copied from the start of the array, so extra trailing
                // bytes are ignored and a shorter array makes Marshal.Copy throw.
                int size = Marshal.SizeOf(strcutType);
                IntPtr buffer = Marshal.AllocHGlobal(size);
                try
                {
                    Marshal.Copy(bytes, 0, buffer, size);
                    return Marshal.PtrToStructure(buffer, strcutType);
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }

        public class MyString
        {
            /// <summary>
            /// A null input throws inside Trim, the empty catch swallows it, and the method returns
            /// an empty string.
            /// </summary>
            public static string Trim(string bufstr)
            {
                string result = "";
                try
                {
                    result = bufstr.Trim();
                }
                catch
                {
                }
                return result;
            }

            /// <summary>
            /// Counts bytes in code page 950, so a double-byte character counts as 2 and positions
            /// used by the other helpers are byte positions.
            /// </summary>
            public static int Length(string bufstr)
            {
                byte[] bytes = Encoding.GetEncoding(950).GetBytes(bufstr);
                return bytes.Length;
            }

            /// <summary>
            /// Positions are 1-based byte positions: a start below 1 is raised to 1, a start past
            /// the end returns an empty string, and a length running past the end is clipped. For
            /// "ABCDE" with stridx 2 and len 10, count becomes 5 - 2 + 1 = 4 and the result is
            /// "BCDE".
            /// </summary>
            public static string SubString(string bufstr, int stridx, int len)
            {
                byte[] bytes = Encoding.GetEncoding(950).GetBytes(bufstr);
                int count = len;
                int start = stridx;
                if (start < 1)
                    start = 1;

                string result = "";
                if (start > Length(bufstr))
                    return result;

                if (start + len - 1 > Length(bufstr))
                    count = Length(bufstr) - start + 1;

                result = Encoding.GetEncoding(950).GetString(bytes, start - 1, count);
                return result;
            }

            public static string Left(string bufstr, int len)
            {
                return SubString(bufstr, 1, len);
            }

            /// <summary>
            /// A string shorter than len is returned whole; for "ABCDE" with len 2 it takes
            /// SubString from byte 4 for 2 bytes, giving "DE".
            /// </summary>
            public static string Right(string bufstr, int len)
            {
                if (Length(bufstr) < len)
                    return bufstr;
                return SubString(bufstr, Length(bufstr) - len + 1, len);
            }

            /// <summary>
            /// Drops the first len bytes: "ABCDE" with len 2 gives "CDE"; a string shorter than len
            /// gives an empty string.
            /// </summary>
            public static string CutLeft(string bufstr, int len)
            {
                string result = "";
                if (Length(bufstr) < len)
                    return result;
                return SubString(bufstr, len + 1, Length(bufstr) - len);
            }

            /// <summary>
            /// Drops the last len bytes: "ABCDE" with len 2 gives "ABC"; a string shorter than len
            /// gives an empty string.
            /// </summary>
            public static string CutRight(string bufstr, int len)
            {
                string result = "";
                if (Length(bufstr) < len)
                    return result;
                return SubString(bufstr, 1, Length(bufstr) - len);
            }

            public static string UpperCase(string bufstr)
            {
                return bufstr.ToUpper();
            }

            public static string LowerCase(string bufstr)
            {
                return bufstr.ToLower();
            }

            /// <summary>
            /// With more than two segments and bSegAll false only two results exist: idx 1 gives
            /// everything before the last separator and any other idx up to the count gives the
            /// last segment. For "a.b.c" and '.', idx 1 builds "a." then "a.b", and idx 2 or 3
            /// gives "c". Otherwise it returns segment idx - 1, so an idx of 0 or less throws.
            /// </summary>
            public static string StrSeg(string bufstr, char bufkey, int idx, bool bSegAll = false)
            {
                string result = "";
                if (idx > StrSegCount(bufstr, bufkey))
                    return "";

                string[] parts;
                if (StrSegCount(bufstr, bufkey) > 2 && !bSegAll)
                {
                    parts = bufstr.Split(new char[] { bufkey });
                    if (idx == 1)
                    {
                        for (int i = 0; i < parts.Length - 1; i++)
                        {
                            // The separator is appended after every part except the last one kept,
                            // so the joined text never ends with the separator.
                            if (i >= parts.Length - 2)
                                result += parts[i];
                            else
                                result = result + parts[i] + bufkey;
                        }
                    }
                    else
                    {
                        result = parts[parts.Length - 1];
                    }
                }
                else
                {
                    parts = bufstr.Split(new char[] { bufkey });
                    result = parts[idx - 1];
                }
                return result;
            }

            /// <summary>
            /// String.Split always returns at least one part, so an empty string or one without the
            /// separator counts as 1.
            /// </summary>
            public static int StrSegCount(string bufstr, char bufkey)
            {
                string[] parts = bufstr.Split(new char[] { bufkey });
                return parts.Length;
            }

            /// <summary>
            /// A num of 0 or less leaves the loop unrun and returns an empty string.
            /// </summary>
            public static string RepeatStr(string bufstr, int num)
            {
                string result = "";
                for (int i = 1; i <= num; i++)
                {
                    result += bufstr;
                }
                return result;
            }

            public static string FromDefultCodeByteArray(byte[] _bytes)
            {
                return Encoding.Default.GetString(_bytes);
            }

            /// <summary>
            /// ASCIIEncoding turns any byte above 127 into '?'.
            /// </summary>
            public static string FromASCIIByteArray(byte[] _bytes)
            {
                ASCIIEncoding encoding = new ASCIIEncoding();
                return encoding.GetString(_bytes);
            }

            public static string FromUnicodeByteArray(byte[] _bytes)
            {
                UnicodeEncoding encoding = new UnicodeEncoding();
                return encoding.GetString(_bytes);
            }

            /// <summary>
            /// Characters outside ASCII are encoded as '?', so each character of a command text
            /// takes exactly one byte in the 40-byte field.
            /// </summary>
            public static byte[] ToASCIIByteArray(string str)
            {
                ASCIIEncoding encoding = new ASCIIEncoding();
                return encoding.GetBytes(str);
            }

            public static byte[] ToUnicodedByteArray(string str)
            {
                UnicodeEncoding encoding = new UnicodeEncoding();
                return encoding.GetBytes(str);
            }

            /// <summary>
            /// The first argument is the regular expression and the second the text, the reverse of
            /// Regex.IsMatch's order.
            /// </summary>
            public static bool IsLike(string _ptn, string _match)
            {
                return Regex.IsMatch(_match, _ptn);
            }
        }
        #endregion
        #region 2D码暂存
        /// <summary>
        /// Column capacity of the result tables; a row that receives more results than this before
        /// SetResetCount indexes past the arrays.
        /// </summary>
        private int MaxStripNum = 2000000;
        //等待2DCodeSend时间
        private int Wait2DCodeSend = 20;
        /// <summary>
        /// Initial reallocates both 2D code queues with this length and fills them with empty
        /// strings.
        /// </summary>
        private int TwoDCodeTempArrayLength = 10;
        String LogPath = @"D:\AOI\Communication\";
        Boolean EnableLog = true;
        /// <summary>
        /// True once an in-material result is ready, or at once when the local channel is not
        /// connected so pollers do not wait.
        /// </summary>
        Boolean _StartInMaterialCheckFlag = false;


        /// <summary>
        /// Replaced from the ini in InitLoadSystemSettings; PPC indices are grouped into pairs
        /// where even indices serve the front side and odd ones the back side.
        /// </summary>
        private int PpcMaxNumber = 4;
        /// <summary>
        /// Front-side state: the highest piece number started, how many extra start-live calls that
        /// piece has had, how many pieces one multi-scan covers, and the next write slot in the
        /// front 2D code queue.
        /// </summary>
        int FrontLastStartLivePiece = 0;
        int FrontLastStartLivePieceCount = 0;
        int FrontMulteNumber = 1;
        int FrontInTwoDCodeIndex = 0;
        string[] ForntTwoDCodeTemp = new string[10];

        /// <summary>
        /// Back-side counterparts of the front fields, driven by odd side values.
        /// </summary>
        int BackLastStartLivePiece = 0;
        int BackLastStartLivePieceCount = 0;
        int BackMulteNumber = 1;
        int BackInTwoDCodeIndex = 0;
        string[] BackTwoDCodeTemp = new string[10];
        /// <summary>
        /// Null until a SOCKET_StartInMaterialOK reports at least one trough.
        /// </summary>
        List<InMaterialData> _InMaterialDataResult = null;

        #endregion

        #region 测试log用暂存值
        string PieceSequenceSavePath = @"D:\VSdata\";
        /// <summary>
        /// Material, batch and order number together form the "Mat&amp;Bat-NNN" name used for VS
        /// names and for the piece sequence file.
        /// </summary>
        string SendMatNo = "";
        string SendBatNo = "";
        /// <summary>
        /// Count start-live calls per parity of PPC index until a full set of scans is reached;
        /// SetResetCount clears them.
        /// </summary>
        int iTopStarLiveTimes = 0;
        int iBackStarLiveTimes = 0;
        int SendOrderNo = 0;
        #endregion
        /// <summary>
        /// The log file name is built from the current date, such as 20240131.txt under the ini
        /// path; it is fixed when Initial runs and this class does not recompute it later.
        /// </summary>
        private void SetLogFileAuto()
        {
            IniOper ioCom = new IniOper(CommunicationIniFile);
            LogPath = ioCom.ReadValue("Log", "Logpath", @"D:\AOI\Communication\");
            // A trailing backslash is added so the date file name can be appended directly.
            if (LogPath.Length > 0)
                if (LogPath[LogPath.Length - 1] != '\\')
                    LogPath = LogPath + @"\";
            EnableLog = ioCom.ReadValue("Log", "EnableLog", true);

            if (EnableLog)
            {
                if (!Directory.Exists(LogPath))
                    Directory.CreateDirectory(LogPath);

                String FileName = DateTime.Now.ToString("yyyyMMdd") + ".txt";
                FileName = LogPath + FileName;
                SetLogFileName(FileName);
            }
        }

        public void SetLogFileName(string FileName)
        {
            GlobalVar.DebugMsg.SetLogFileName(FileName);
        }

        public string GetLogFileName()
        {
            return GlobalVar.DebugMsg.GetLogFileName();
        }

        public void Test1()
        {
            CommonDefine.Common.DebugMsg.Add(LogType.LogDebug, this.ToString(), "Test1", "Test Log1");
            Thread.Sleep(10);
        }

        /// <summary>
        /// All setup happens in Initial, not in the constructor.
        /// </summary>
        public WelreLix()
        {

        }

        /// <summary>
        /// Disposes both shared message controls when they exist; the GlobalVar fields keep their
        /// references afterwards.
        /// </summary>
        public void Dispose()
        {
            if (GlobalVar.MessageControl != null)
                GlobalVar.MessageControl.Dispose();
            if (GlobalVar.LocalMessageControl != null)
                GlobalVar.LocalMessageControl.Dispose();
        }

        /// <summary>
        /// The order of steps matters: the shift arrays must exist before InitLoadSystemSettings
        /// fills them, PpcMaxNumber must be read before the message controls and flag arrays are
        /// sized, and the handlers are attached before connecting. Connection failures are only
        /// logged, and the method always returns true.
        /// </summary>
        public bool Initial()
        {
            GlobalVar.DebugMsg.Add("Main", this.ToString(), "Initial", "Start Initial");
            TopCCDShift = new float[15];
            BackCCDShift = new float[15];

            InitLoadSystemSettings();
            SetLogFileAuto();

            // Guards against a zero or negative ini value, which would otherwise create empty flag
            // arrays and zero-sized channels.
            if (PpcMaxNumber <= 0)
                PpcMaxNumber = 1;

            // One channel talks to the PPCs and the other to the local program; both are sized by
            // the PPC count.
            GlobalVar.MessageControl = new UtMessageControl("PPC Message", PpcMaxNumber, 1);
            GlobalVar.LocalMessageControl = new UtMessageControl("Local Message",PpcMaxNumber, 1);

            GlobalVar.ProductInfo = new UtProductInfo(PpcMaxNumber);
            GlobalVar.FlowController = new UtFlowControl(PpcMaxNumber);
            GlobalVar.ThreeDDectorControl = new ZenvinorDetectorControl();
            GlobalVar.ThreeDDectorControl.InitialThreeDDectorControl();
            
            _SendVSFileStatic = new bool[PpcMaxNumber];
            _LoadFileOKFlag = new bool[PpcMaxNumber];
            _SaveFileOKFlag = new bool[PpcMaxNumber];
            _DeleteFileOKFlag = new bool[PpcMaxNumber];
            _TwoDCodeNumFlag = new bool[PpcMaxNumber];
            _CheckDFNFlag = new bool[PpcMaxNumber];
            _AutoRunOKFlag = new bool[PpcMaxNumber];
            _StartLiveOKFlag = new bool[PpcMaxNumber];
            _SocketConnect = new bool[PpcMaxNumber];
            _iPPCImageBuffer = new int[PpcMaxNumber];


            // With 4 PPCs the two tables hold 8,000,000 entries each and m_ErrorNum another
            // 2,000,000 ints, so this allocation is large and happens on every Initial call.
            this.m_ErrorResult = new bool[PpcMaxNumber, this.MaxStripNum];
            this.m_ErrorPPCNum = new byte[PpcMaxNumber, this.MaxStripNum];
            this.m_ErrorNum = new int[this.MaxStripNum];
            this.PortDefectNum = new int[PpcMaxNumber];
            this.nTotalInspDone = 0;


            // Both channels feed the same handler, which branches on CallBackKind; the in-material
            // and 3D replies are handled under kind 1.
            GlobalVar.LocalMessageControl.SocketCallbackEvent += new UtMessageControl.SocketCallbackHandler(OnReceiveSocketCommand);
            if(!this.DisableLocalMessage)
                if (!GlobalVar.LocalMessageControl.Connect("127.0.0.1", CpcPort))
                {
                    GlobalVar.DebugMsg.Add(LogType.LogDebug, this.ToString(), "Initial", "Start Connect Fail");
                }
            GlobalVar.MessageControl.SocketCallbackEvent += new UtMessageControl.SocketCallbackHandler(OnReceiveSocketCommand);
            if (!GlobalVar.MessageControl.Connect(CONTROL_PC, CpcPort))
            {
                GlobalVar.DebugMsg.Add(LogType.LogDebug, this.ToString(), "Initial", "Start Connect Fail");
            }
            // Only the first four PPC slots get an address, and only when there are at most four
            // PPCs.
            if (PpcMaxNumber <= 4)
            {
                GlobalVar.MessageControl.SetPpcIp(0, PROCESS_PC1);
                GlobalVar.MessageControl.SetPpcIp(1, PROCESS_PC2);
                GlobalVar.MessageControl.SetPpcIp(2, PROCESS_PC3);
                GlobalVar.MessageControl.SetPpcIp(3, PROCESS_PC4);
            }
            // Replaces the 10-element field initializers with TwoDCodeTempArrayLength slots set to
            // empty strings, which SetStartLive treats as nothing queued.
            this.ForntTwoDCodeTemp = new string[this.TwoDCodeTempArrayLength];
            this.BackTwoDCodeTemp = new string[this.TwoDCodeTempArrayLength];
            for (int a = 0; a < TwoDCodeTempArrayLength; a++)
            {
                this.ForntTwoDCodeTemp[a] = "";
                this.BackTwoDCodeTemp[a] = "";
            }
            return true;
        }

        private readonly string CommunicationDll_FILE_PATH = @"D:\AOI\";
        private readonly string CommunicationIniFile = @"D:\\AOI\\Communication.ini";
        private readonly string TopCCDShiftCorrection = @"D:\\AOI\\TopCCDShiftCorrection.ini";
        private readonly string BackCCDShiftCorrection = @"D:\\AOI\\BackCCDShiftCorrection.ini";
        /// <summary>
        /// Each setting is read and immediately written back, so missing keys are created in the
        /// ini with their defaults. Without user-defined addresses the last number of each PPC
        /// address is MachineNum * 5 + 1..4 and the control PC gets MachineNum * 5; MachineNum 2
        /// gives 11, 12, 13, 14 and 10.
        /// </summary>
        private void InitLoadSystemSettings()
        {
            int irun;
            bool brun;
            if (!Directory.Exists(CommunicationDll_FILE_PATH))
                Directory.CreateDirectory(CommunicationDll_FILE_PATH);
            iniSystem = new IniFile(CommunicationIniFile);
            iniTopCCDShift = new IniFile(TopCCDShiftCorrection);
            iniBackCCDShift = new IniFile(BackCCDShiftCorrection);

            PpcMaxNumber = iniSystem.ReadInt("Setting", "PpcMaxNumber", 4);
            iniSystem.WriteValue("Setting", "PpcMaxNumber", PpcMaxNumber);

            irun = iniSystem.ReadInt("Setting", "MachineNum", 1);
            iniSystem.WriteValue("Setting", "MachineNum", irun);

            brun = iniSystem.ReadBool("Setting", "bUserDefIP", false);
            iniSystem.WriteValue("Setting", "bUserDefIP", brun);

            if (brun)
            {
                PROCESS_PC1 = iniSystem.ReadString("Setting", "PROCESS_PC1", "192.168.3.6");
                PROCESS_PC2 = iniSystem.ReadString("Setting", "PROCESS_PC2", "192.168.3.7");
                PROCESS_PC3 = iniSystem.ReadString("Setting", "PROCESS_PC3", "192.168.3.8");
                PROCESS_PC4 = iniSystem.ReadString("Setting", "PROCESS_PC4", "192.168.3.9");
                CONTROL_PC = iniSystem.ReadString("Setting", "CONTROL_PC", "192.168.3.5");
                CpcPort = iniSystem.ReadInt("Setting", "CpcPort", 5000);
            }
            else
            {
                PROCESS_PC1 += (irun * 5 + 1).ToString();
                PROCESS_PC2 += (irun * 5 + 2).ToString();
                PROCESS_PC3 += (irun * 5 + 3).ToString();
                PROCESS_PC4 += (irun * 5 + 4).ToString();
                CONTROL_PC += (irun * 5).ToString();
                CpcPort = iniSystem.ReadInt("Setting", "CpcPort", 5000);
            }
            iniSystem.WriteValue("Setting", "PROCESS_PC1", PROCESS_PC1);
            iniSystem.WriteValue("Setting", "PROCESS_PC2", PROCESS_PC2);
            iniSystem.WriteValue("Setting", "PROCESS_PC3", PROCESS_PC3);
            iniSystem.WriteValue("Setting", "PROCESS_PC4", PROCESS_PC4);
            iniSystem.WriteValue("Setting", "CONTROL_PC", CONTROL_PC);
            iniSystem.WriteValue("Setting", "CpcPort", CpcPort);

            // Read without writing back, so this key only appears in the ini if someone adds it.
            this.DisableLocalMessage = iniSystem.ReadBool("Setting", "DisableLocalMessage", false);

            PieceSequenceSavePath = iniSystem.ReadString("Setting", "PieceSequenceSavePath", @"D:\VSDATA\");
            // A trailing backslash is added so SetPieceSequence can append the file name directly.
            if (PieceSequenceSavePath.Length > 0)
                if (PieceSequenceSavePath[PieceSequenceSavePath.Length - 1] != '\\')
                    PieceSequenceSavePath = PieceSequenceSavePath + '\\';

            // Keys "0" to "14" under the Top and Back sections; the arrays must already be
            // allocated, which Initial does before calling this.
            for (int i = 0; i < 15; i++)
            {
                TopCCDShift[i] = iniTopCCDShift.ReadFloat("Top", i.ToString(), 0);
                iniTopCCDShift.WriteValue("Top", i.ToString(), TopCCDShift[i]);

                BackCCDShift[i] = iniBackCCDShift.ReadFloat("Back", i.ToString(), 0);
                iniBackCCDShift.WriteValue("Back", i.ToString(), BackCCDShift[i]);
            }

        }

        /// <summary>
        /// Write-only; the stored delegate is called when a PPC sends SOCKET_RunOnce.
        /// </summary>
        public virtual DelegateRunOnce OnRunOnce
        {
            set
            {
                this.m_DelegateRunOnce = value;
            }
        }

        /// <summary>
        /// Write-only; the stored delegate is called when the local program sends
        /// SOCKET_3dDectorRunOnce.
        /// </summary>
        public virtual Delegate3dDetectorRunOnce On3dDetectorRunOnce
        {
            set
            {
                this.m_Delegate3dDetectorRunOnce = value;
            }
        }
        
        /// <summary>
        /// Clears any previous result first, then sends the mode name over the local channel. When
        /// the local channel is not connected it marks the check as finished with a null result, so
        /// a caller polling ReadStartInMaterialCheckFlag stops waiting and GetInMaterialDataResult
        /// returns null.
        /// </summary>
        public void SetStartInMaterialCheck(InMaterialDataMode mode)
        {
            ResetStartInMaterialCheckFlag();

            SendString Sendbuf;
            Sendbuf = new SendString();
            Sendbuf.sData = new byte[40];

            byte[] temSend = MyString.ToASCIIByteArray(mode.ToString());
            temSend.CopyTo(Sendbuf.sData, 0);
            Sendbuf.cDoJob = (byte)RemoteConstant.SOCKET_StartInMaterial;
            byte[] SendData = ByteConvert.StructToBytes(Sendbuf);
            if (GlobalVar.LocalMessageControl.Local_Connecting == true)
            {
                GlobalVar.LocalMessageControl.SendDataLocal(0, RemoteConstant.SOCKET_StartInMaterial, SendData, SendData.Length);
            }
            else
            {
                _InMaterialDataResult = null;
                _StartInMaterialCheckFlag = true;
            }
        }        
        
        /// <summary>
        /// Returns the live list; ResetStartInMaterialCheckFlag clears it in place, so a caller
        /// holding it sees it empty afterwards.
        /// </summary>
        public List<InMaterialData> GetInMaterialDataResult()
        {
            return this._InMaterialDataResult;
        }

        public bool ReadStartInMaterialCheckFlag()
        {
            return _StartInMaterialCheckFlag;
        }
        /// <summary>
        /// Clearing the list before dropping the reference empties it for anyone still holding it,
        /// and the flag goes back to not ready.
        /// </summary>
        public void ResetStartInMaterialCheckFlag()
        {
            if (_InMaterialDataResult != null)
                _InMaterialDataResult.Clear();

            _InMaterialDataResult = null;
            _StartInMaterialCheckFlag = false;
        }
        /// <summary>
        /// Prefixes '&amp;' and broadcasts to every PPC at once. A one-argument call binds here
        /// rather than to the overload with a defaulted side, because C# prefers the candidate with
        /// no omitted optional parameters; the code may be at most 39 ASCII characters after the
        /// prefix.
        /// </summary>
        public void SetTwoDCodeNum(string Code)
        {
            Code = "&" + Code;
            ResetTwoDCodeNumFlag();
            SendString Sendbuf;
            Sendbuf = new SendString();
            Sendbuf.sData = new byte[40];

            byte[] temSend = MyString.ToASCIIByteArray(Code);
            temSend.CopyTo(Sendbuf.sData, 0);
            Sendbuf.cDoJob = (byte)RemoteConstant.SOCKET_2DCodeNum;
            byte[] SendData = ByteConvert.StructToBytes(Sendbuf);
            for (int i = 0; i < PpcMaxNumber; i++)
            {
                GlobalVar.MessageControl.SendData(i, RemoteConstant.SOCKET_2DCodeNum, SendData, SendData.Length);
            }
        }

        public void ResetTwoDCodeNumFlag()
        {
            for (int i = 0; i < PpcMaxNumber; i++)
            {
                _TwoDCodeNumFlag[i] = false;
            }
        }

        /// <summary>
        /// True only when every PPC from 0 to PpcMaxNumber - 1 has answered with SOCKET_2DCodeNumOK
        /// since the last reset.
        /// </summary>
        public bool CheckTwoDCodeNumFlagAllRespond()
        {
            Boolean bResult = true;

            for (int i = 0; i < PpcMaxNumber; i++)
            {
                if (_TwoDCodeNumFlag[i] == false)
                    bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Queues the code instead of sending it: even sides go to the front queue and odd sides to
        /// the back queue. Codes beyond the queue length are silently dropped, and the write index
        /// returns to 0 when SetStartLive sees a new piece number.
        /// </summary>
        public void SetTwoDCodeNum(String Code, int _Side = 0)
        {
            Code = "&" + Code;

            if (_Side % 2 == 0)
            {
                if (FrontInTwoDCodeIndex < ForntTwoDCodeTemp.Length)
                {
                    ForntTwoDCodeTemp[FrontInTwoDCodeIndex] = Code;
                    FrontInTwoDCodeIndex++;
                }

            }
            else
            {
                if (BackInTwoDCodeIndex < BackTwoDCodeTemp.Length)
                {
                    BackTwoDCodeTemp[BackInTwoDCodeIndex] = Code;
                    BackInTwoDCodeIndex++;
                }
            }
        }

        /// <summary>
        /// Writes one integer per line to "&lt;Mat&gt;&amp;&lt;Bat&gt;-&lt;NNN&gt;_sequence.txt"
        /// built from the current VS name state, such as "M1&amp;B2-007_sequence.txt", overwriting
        /// any existing file. Exceptions while writing are swallowed, so a failed write leaves no
        /// trace.
        /// </summary>
        public void SetPieceSequence(List<int> data)
        {
            if (!Directory.Exists(PieceSequenceSavePath))
            {
                Directory.CreateDirectory(PieceSequenceSavePath);
            }
            string pcbid = SendMatNo + "&" + SendBatNo + "-" + SendOrderNo.ToString("D3");
            string PieceSequenceFileFullPath = PieceSequenceSavePath + pcbid + "_sequence.txt";

            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(PieceSequenceFileFullPath, false, System.Text.Encoding.Default);
                for (int i = 0; i < data.Count; i++)
                {
                    sw.WriteLine(data[i].ToString());
                }
                sw.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                if (sw != null)
                {
                    sw.Dispose();
                }
            }

        }

        /// <summary>
        /// No reply flag is reset or checked for this command; the total piece count goes to every
        /// PPC.
        /// </summary>
        public void SetCheckVs(int totalPiece)
        {
            CheckVsDataStru Sendbuf;
            Sendbuf = new CheckVsDataStru();
            Sendbuf.nTotalNum = totalPiece;
            byte[] SendData = ByteConvert.StructToBytes(Sendbuf);
            for (int i = 0; i < PpcMaxNumber; i++)
            {
                GlobalVar.MessageControl.SendData(i, RemoteConstant.SOCKET_CheckVs, SendData, SendData.Length);
                GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Send SOCKET_CheckVs To PPC:" + (i + 1).ToString() + " totalPiece:" + totalPiece.ToString());
            }
        }
        /// <summary>
        /// Exact equality, so a count that has already passed Piece also returns false.
        /// </summary>
        public bool ReadIsAutoRunFinish(int Piece)
        {
            if (nTotalInspDone == Piece)
                return true;
            else
                return false;
        }

        public int ReadTotalInspDonePiece()
        {
            return nTotalInspDone;
        }

        /// <summary>
        /// Clears all reply flags before broadcasting, so CheckSendVSFileAllRespond only counts
        /// SOCKET_SendVSFileOK replies to this request.
        /// </summary>
        public void SetSendVSFile()
        {
            ResetSendVSFileStatic();
            for (int i = 0; i < PpcMaxNumber; i++)
            {
                GlobalVar.MessageControl.SendData(i, RemoteConstant.SOCKET_SendVSFile, new byte[1], 1);
                GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Send SOCKET_SendVSFile To PPC:" + (i + 1).ToString());
            }
        }

        private bool ReadSendVSFileStatic(int ID)
        {
            return _SendVSFileStatic[ID];
        }

        private void ResetSendVSFileStatic()
        {
            for (int i = 0; i < PpcMaxNumber; i++)
            {
                _SendVSFileStatic[i] = false;
            }
        }

        public bool CheckSendVSFileAllRespond()
        {
            Boolean bResult = true;

            for (int i = 0; i < PpcMaxNumber; i++)
            {
                if (_SendVSFileStatic[i] == false)
                    bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Clearing bNoCountBuffer makes SetStartLive count image buffers again after a run-once
        /// cycle.
        /// </summary>
        public void SetAutoRun()
        {
            ResetAutoRunOKFlag();
            bNoCountBuffer = false;
            for (int i = 0; i < PpcMaxNumber; i++)
            {
                GlobalVar.MessageControl.SendData(i, RemoteConstant.SOCKET_AutoRun, new byte[1], 1);
                GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Send SOCKET_AutoRun To PPC:" + (i + 1).ToString());
            }
        }

        private void ResetAutoRunOKFlag()
        {
            for (int i = 0; i < PpcMaxNumber; i++)
            {
                _AutoRunOKFlag[i] = false;
            }
        }

        public bool CheckAutoRunOKFlagAllRespond()
        {
            Boolean bResult = true;

            for (int i = 0; i < PpcMaxNumber; i++)
            {
                if (_AutoRunOKFlag[i] == false)
                    bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Pieces rotate over PPC pairs and the side selects the PPC within a pair: with 4 PPCs,
        /// piece 1 side 0 goes to index 0, piece 2 side 0 to index 2, piece 3 side 0 back to index
        /// 0, and piece 2 side 1 to index 3. Calls with the same or a lower piece number count as
        /// further scans of the current piece, and the queued 2D codes are sent at multi-scan
        /// boundaries.
        /// </summary>
        public void SetStartLive(int _Piece = 1, int _Side = 0)
        {
            // Piece numbers below 1 are treated as piece 1, so the index formula never sees a
            // negative remainder from the piece.
            if (_Piece <= 1)
                _Piece = 1;


            int index = ((_Piece - 1) % (PpcMaxNumber / 2)) * 2 + _Side;

            if (_Side % 2 == 0)
            {
                // A higher piece number starts a new piece: the scan count and the queue write
                // index return to 0, so codes queued from now on belong to the next piece.
                if (_Piece > FrontLastStartLivePiece)
                {
                    FrontLastStartLivePiece = _Piece;
                    FrontLastStartLivePieceCount = 0;
                    FrontInTwoDCodeIndex = 0;
                }
                else
                {
                    FrontLastStartLivePieceCount++;
                }

                // value is the scans per multi-scan piece; the scan number must be at least
                // FrontMulteNumber, otherwise value is 0 and the modulo throws. With
                // Port1_ScanNumber 6 and FrontMulteNumber 2, value is 3, so counts 0 and 3 send
                // queue slots 0 and 1, and count 6 gives slot 2, which is not below 2, so nothing
                // is sent.
                int value = ((int)(this.GetMotionScanNumber(index))) / FrontMulteNumber;
                if (FrontLastStartLivePieceCount % value == 0)
                {
                    int arrayIndx = FrontLastStartLivePieceCount / value;

                    if (arrayIndx < FrontMulteNumber)
                    {
                        string _2DCode_String = ForntTwoDCodeTemp[arrayIndx];
                        // The slot is emptied before sending, so each queued code goes out at most
                        // once.
                        ForntTwoDCodeTemp[arrayIndx] = "";
                        if (!String.IsNullOrEmpty(_2DCode_String))
                        {
                            SendString Sendbuf2;
                            Sendbuf2 = new SendString();
                            Sendbuf2.sData = new byte[40];

                            byte[] temSend = MyString.ToASCIIByteArray(_2DCode_String);
                            temSend.CopyTo(Sendbuf2.sData, 0);
                            Sendbuf2.cDoJob = (byte)RemoteConstant.SOCKET_2DCodeNum;

                            byte[] SendData2 = ByteConvert.StructToBytes(Sendbuf2);
                            GlobalVar.MessageControl.SendData(index, RemoteConstant.SOCKET_2DCodeNum, SendData2, SendData2.Length);

                            Thread.Sleep(Wait2DCodeSend);
                        }
                    }
                }
            }
            else
            {
                if (_Piece > BackLastStartLivePiece)
                {
                    BackLastStartLivePiece = _Piece;
                    BackLastStartLivePieceCount = 0;
                    BackInTwoDCodeIndex = 0;
                }
                else
                {
                    BackLastStartLivePieceCount++;
                }

                // Same rule as the front side, using Port2_ScanNumber and BackMulteNumber.
                int value = ((int)(this.GetMotionScanNumber(index))) / BackMulteNumber;
                if (BackLastStartLivePieceCount % value == 0)
                {
                    int arrayIndx = BackLastStartLivePieceCount / value;

                    if (arrayIndx < BackMulteNumber)
                    {
                        string _2DCode_String = BackTwoDCodeTemp[arrayIndx];
                        BackTwoDCodeTemp[arrayIndx] = "";
                        if (!String.IsNullOrEmpty(_2DCode_String))
                        {
                            SendString Sendbuf2;
                            Sendbuf2 = new SendString();
                            Sendbuf2.sData = new byte[40];
                            byte[] temSend = MyString.ToASCIIByteArray(_2DCode_String);
                            temSend.CopyTo(Sendbuf2.sData, 0);
                            Sendbuf2.cDoJob = (byte)RemoteConstant.SOCKET_2DCodeNum;
                            byte[] SendData2 = ByteConvert.StructToBytes(Sendbuf2);
                            GlobalVar.MessageControl.SendData(index, RemoteConstant.SOCKET_2DCodeNum, SendData2, SendData2.Length);
                            Thread.Sleep(Wait2DCodeSend);
                        }
                    }
                }
            }

            // The reply flag for this PPC is cleared before sending, so
            // CheckStartLiveOKFlagAllRespond only reports the SOCKET_StartLiveOK that answers this
            // command.
            _StartLiveOKFlag[index] = false;
            GlobalVar.MessageControl.SendData(index, RemoteConstant.SOCKET_StartLive, new byte[1], 1);
            GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Send SOCKET_StartLive To PPC:" + (index + 1).ToString());


            if (bNoCountBuffer == true)
                return;



            // Even indices count against Port1_ScanNumber and odd ones against Port2_ScanNumber.
            // The counter is shared by all PPCs of that parity, and the buffer of the PPC whose
            // call completes the set grows by the multi-scan piece count or by 1; for example with
            // 6 scans and multi-scan on at 2 pieces, every sixth call adds 2.
            if (index % 2 == 0)
            {

                iTopStarLiveTimes++;
                if (iTopStarLiveTimes >= GlobalVar.FlowController.Data.Port1_ScanNumber)
                {
                    if (GlobalVar.ProductInfo.PPCData.bMSScanCEnable == true)
                        _iPPCImageBuffer[index] = _iPPCImageBuffer[index] + GlobalVar.ProductInfo.PPCData.nMSScanCPcsNumber;
                    else
                        _iPPCImageBuffer[index] = _iPPCImageBuffer[index] + 1;
                    iTopStarLiveTimes = 0;
                }
            }
            else
            {
                iBackStarLiveTimes++;
                if (iBackStarLiveTimes >= GlobalVar.FlowController.Data.Port2_ScanNumber)
                {
                    if (GlobalVar.ProductInfo.PPCData.bMSScanSEnable == true)
                        _iPPCImageBuffer[index] = _iPPCImageBuffer[index] + GlobalVar.ProductInfo.PPCData.nMSScanSPcsNumber;
                    else
                        _iPPCImageBuffer[index] = _iPPCImageBuffer[index] + 1;
                    iBackStarLiveTimes = 0;
                }
            }


        }

        private void ResetStartLiveOKFlag()
        {
            for (int i = 0; i < PpcMaxNumber; i++)
            {
                _StartLiveOKFlag[i] = false;
            }
        }

        /// <summary>
        /// Checks only the one PPC chosen by the same index formula as SetStartLive, not all PPCs.
        /// </summary>
        public bool CheckStartLiveOKFlagAllRespond(int _Piece = 1, int _Side = 0)
        {
            if (_Piece <= 1)
                _Piece = 1;


            int index = ((_Piece - 1) % (PpcMaxNumber / 2)) * 2 + _Side;

            return _StartLiveOKFlag[index];
        }

        /// <summary>
        /// Sends the text "0" as the start command and clears bThreeD_StartEnd first, so
        /// Check3dDectorStartEnd returns true only after a SOCKET_3dDectorCheckStart with dData
        /// exactly 1. Without a local connection it sets the in-material ready flag with a null
        /// result instead.
        /// </summary>
        public void Set3DScanStart()
        {
            int num = 0;
            SendString Sendbuf;
            Sendbuf = new SendString();
            Sendbuf.sData = new byte[40];

            byte[] temSend = MyString.ToASCIIByteArray(num.ToString());
            temSend.CopyTo(Sendbuf.sData, 0);
            Sendbuf.cDoJob = 51;
            byte[] SendData = ByteConvert.StructToBytes(Sendbuf);
            if (GlobalVar.LocalMessageControl.Local_Connecting == true)
            {
                GlobalVar.ThreeDDectorControl.bThreeD_StartEnd = false;
                GlobalVar.LocalMessageControl.SendDataLocal(0, RemoteConstant.SOCKET_3dDectorScanStart, SendData, SendData.Length);
            }
            else
            {
                _InMaterialDataResult = null;
                _StartInMaterialCheckFlag = true;
            }
        }
        /// <summary>
        /// Sends no payload; without a local connection it sets the in-material ready flag with a
        /// null result, like the start command.
        /// </summary>
        public void Set3DScanFinish()
        {
            if (GlobalVar.LocalMessageControl.Local_Connecting == true)
            {
                GlobalVar.LocalMessageControl.SendDataLocal(0, RemoteConstant.SOCKET_3dDectorScanFinish, null, 0);
            }
            else
            {
                _InMaterialDataResult = null;
                _StartInMaterialCheckFlag = true;
            }
        }

        /// <summary>
        /// Builds "Mat&amp;Bat-Serial_Order" from the 3D detector control and copies its ASCII
        /// bytes into a zero-padded 100-byte buffer; a name longer than 100 bytes makes CopyTo
        /// throw. Nothing is sent when the local channel is not connected.
        /// </summary>
        public void SetSend3dCameraMat_Bat_Serial()
        {
            s3dCameraMat_Bat_Serial Info = new s3dCameraMat_Bat_Serial();
            Info.sMat = GlobalVar.ThreeDDectorControl.GetThreeD_MaterialNo();
            Info.sBat = GlobalVar.ThreeDDectorControl.GetThreeD_BatNo();
            Info.Serial = GlobalVar.ThreeDDectorControl.GetThreeD_serialNo();
            Info.sOrderNo = GlobalVar.ThreeDDectorControl.GetThreeD_OrderNo();

            byte[] SendData = new byte[100];
            String Name = Info.sMat + "&" + Info.sBat + "-" + Info.Serial + "_" + Info.sOrderNo;
            byte[] temSend = MyString.ToASCIIByteArray(Name);
            temSend.CopyTo(SendData, 0);
            if (GlobalVar.LocalMessageControl.Local_Connecting == true)
            {
                GlobalVar.LocalMessageControl.SendDataLocal(0, RemoteConstant.SOCKET_3dCameraMat_Bat_Serial, SendData, SendData.Length);
            }
        }

        /// <summary>
        /// 此函数将会请求运算跳转包片暂存
        /// </summary>
        /// <param name="_IsJumpPiecesInsp">运算是否使用跳片机制</param>
        /// <param name="_JumpPieces">此参数为式样跳片参数或者Lot Buff大小参数</param>
        public void SetSend3dJumpPiecesInspInfo(bool _IsJumpPiecesInsp, int _JumpPieces)
        {
            s3dCameraJumpPieceInspInfo Sendbuf = new s3dCameraJumpPieceInspInfo();
            Sendbuf.IsJumpPiecesInsp = _IsJumpPiecesInsp;
            Sendbuf.JumpPieces = _JumpPieces;

            byte[] SendData = ByteConvert.StructToBytes(Sendbuf);
            if (GlobalVar.LocalMessageControl.Local_Connecting == true)
            {
                GlobalVar.LocalMessageControl.SendDataLocal(0, RemoteConstant.SOCKET_3dCameraJumpPieceInspInfo, SendData, SendData.Length);
            }
        }

        /// <summary>
        /// Same packet as Set3DScanStart but sent as SOCKET_3dCameraAutoRun and without clearing
        /// bThreeD_StartEnd.
        /// </summary>
        public void SetSend3dCameraAutoRun()
        {
            int num = 0;
            SendString Sendbuf;
            Sendbuf = new SendString();
            Sendbuf.sData = new byte[40];

            byte[] temSend = MyString.ToASCIIByteArray(num.ToString());
            temSend.CopyTo(Sendbuf.sData, 0);
            Sendbuf.cDoJob = 51;
            byte[] SendData = ByteConvert.StructToBytes(Sendbuf);


            if (GlobalVar.LocalMessageControl.Local_Connecting == true)
            {
                GlobalVar.LocalMessageControl.SendDataLocal(0, RemoteConstant.SOCKET_3dCameraAutoRun, SendData, SendData.Length);
            }
            else
            {
                _InMaterialDataResult = null;
                _StartInMaterialCheckFlag = true;
            }
        }

        public bool Check3dDectorStartEnd()
        {
            if (GlobalVar.ThreeDDectorControl.bThreeD_StartEnd == true)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Clears the auto-run flag as soon as the finish command is sent, without waiting for a
        /// reply; only SOCKET_3dCameraAutoRunOK sets it true again.
        /// </summary>
        public void SetSend3dCameraAutoRunFinish()
        {
            if (GlobalVar.LocalMessageControl.Local_Connecting == true)
            {
                GlobalVar.LocalMessageControl.SendDataLocal(0, RemoteConstant.SOCKET_3dCameraAutoRunFinish, null, 0);
                GlobalVar.ThreeDDectorControl.AutoRunFlag = false;
                GlobalVar.ThreeDDectorControl.SetAutoRunFlag(false);
            }
        }

        /// <summary>
        /// The recipe name must fit in 40 ASCII bytes; each PPC's SOCKET_LoadFileOK sets its own
        /// flag, which CheckLoadFileOKFlagAllRespond combines.
        /// </summary>
        public void SetLoadFile(String RecipeName)
        {
            ResetLoadFileOKFlag();
            SendString Sendbuf;
            Sendbuf = new SendString();
            Sendbuf.sData = new byte[40];

            byte[] temSend = MyString.ToASCIIByteArray(RecipeName);
            temSend.CopyTo(Sendbuf.sData, 0);
            Sendbuf.cDoJob = (byte)RemoteConstant.SOCKET_LoadFile;
            byte[] SendData = ByteConvert.StructToBytes(Sendbuf);
            for (int i = 0; i < PpcMaxNumber; i++)
            {
                GlobalVar.MessageControl.SendData(i, RemoteConstant.SOCKET_LoadFile, SendData, SendData.Length);
                GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Send SOCKET_LoadFile To PPC:" + (i + 1).ToString() + " RecipeName:" + RecipeName);
            }
        }

        public bool ReadLoadFileOKFlag(int ID)
        {
            return _LoadFileOKFlag[ID];
        }

        private void ResetLoadFileOKFlag()
        {
            for (int i = 0; i < PpcMaxNumber; i++)
            {
                _LoadFileOKFlag[i] = false;
            }
        }

        public bool CheckLoadFileOKFlagAllRespond()
        {
            Boolean bResult = true;

            for (int i = 0; i < PpcMaxNumber; i++)
            {
                if (_LoadFileOKFlag[i] == false)
                    bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Sent only to PPC indices 0 and 1, and CheckSaveFileOKFlagAllRespond checks only those
        /// two, while the reset clears every PPC's flag.
        /// </summary>
        public void SetSaveFile(String RecipeName)
        {
            ResetSaveFileOKFlag();
            SendString Sendbuf;
            Sendbuf = new SendString();
            Sendbuf.sData = new byte[40];

            byte[] temSend = MyString.ToASCIIByteArray(RecipeName);
            temSend.CopyTo(Sendbuf.sData, 0);
            Sendbuf.cDoJob = (byte)RemoteConstant.SOCKET_SaveFile;
            byte[] SendData = ByteConvert.StructToBytes(Sendbuf);
            for (int i = 0; i < 2; i++)
            {
                GlobalVar.MessageControl.SendData(i, RemoteConstant.SOCKET_SaveFile, SendData, SendData.Length);
                GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Send SOCKET_SaveFile To PPC:" + (i + 1).ToString() + " RecipeName:" + RecipeName);
            }
        }

        public bool ReadSaveFileOKFlag(int ID)
        {
            return _SaveFileOKFlag[ID];
        }

        private void ResetSaveFileOKFlag()
        {
            for (int i = 0; i < PpcMaxNumber; i++)
            {
                _SaveFileOKFlag[i] = false;
            }
        }

        public bool CheckSaveFileOKFlagAllRespond()
        {
            Boolean bResult = true;

            for (int i = 0; i < 2; i++)
            {
                if (_SaveFileOKFlag[i] == false)
                    bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Sent only to PPC indices 0 and 1, and CheckDeleteFileOKFlagAllRespond checks only those
        /// two.
        /// </summary>
        public void SetDeleteFile(String RecipeName)
        {
            ResetDeleteFileOKFlag();
            SendString Sendbuf;
            Sendbuf = new SendString();
            Sendbuf.sData = new byte[40];

            byte[] temSend = MyString.ToASCIIByteArray(RecipeName);
            temSend.CopyTo(Sendbuf.sData, 0);
            Sendbuf.cDoJob = (byte)RemoteConstant.SOCKET_DeleteFile;
            byte[] SendData = ByteConvert.StructToBytes(Sendbuf);
            for (int i = 0; i < 2; i++)
            {
                GlobalVar.MessageControl.SendData(i, RemoteConstant.SOCKET_DeleteFile, SendData, SendData.Length);
                GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Send SOCKET_DeleteFile To PPC:" + (i + 1).ToString() + " RecipeName:" + RecipeName);
            }
        }

        private bool ReadDeleteFileOKFlag(int ID)
        {
            return _DeleteFileOKFlag[ID];
        }

        private void ResetDeleteFileOKFlag()
        {
            for (int i = 0; i < PpcMaxNumber; i++)
            {
                _DeleteFileOKFlag[i] = false;
            }
        }

        public bool CheckDeleteFileOKFlagAllRespond()
        {
            Boolean bResult = true;

            for (int i = 0; i < 2; i++)
            {
                if (_DeleteFileOKFlag[i] == false)
                    bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Sends the given name unchanged and does not touch the material, batch or order counters.
        /// </summary>
        public void SetSendVSNameFile(String VSName)
        {
            SendString Sendbuf;
            Sendbuf = new SendString();
            Sendbuf.sData = new byte[40];

            byte[] temSend = MyString.ToASCIIByteArray(VSName);
            temSend.CopyTo(Sendbuf.sData, 0);
            Sendbuf.cDoJob = (byte)RemoteConstant.SOCKET_SendVSName;
            byte[] SendData = ByteConvert.StructToBytes(Sendbuf);

            for (int i = 0; i < PpcMaxNumber; i++)
            {
                GlobalVar.MessageControl.SendData(i, RemoteConstant.SOCKET_SendVSName, SendData, SendData.Length);
                GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Send SOCKET_SendVSName To PPC:" + (i + 1).ToString() + "VSName: " + VSName);
            }
        }

        /// <summary>
        /// The order number restarts when the material or batch changes and wraps after 999, so it
        /// always runs 1 to 999. The first call for a new batch sends "Mat&amp;Bat-001", and after
        /// "-999" the next call sends "-001" again.
        /// </summary>
        public void SetSendVSNameFile(String MatNo, String BatNo)
        {
            if (MatNo != SendMatNo)
            {
                SendMatNo = MatNo;
                SendOrderNo = 0;
            }
            if (BatNo != SendBatNo)
            {
                SendBatNo = BatNo;
                SendOrderNo = 0;
            }
            if (SendOrderNo >= 999)
            {
                SendOrderNo = 0;
            }
            SendOrderNo++;

            String VSName = SendMatNo + "&" + SendBatNo + "-" + SendOrderNo.ToString("D3");
            SendString Sendbuf;
            Sendbuf = new SendString();
            Sendbuf.sData = new byte[40];

            byte[] temSend = MyString.ToASCIIByteArray(VSName);
            temSend.CopyTo(Sendbuf.sData, 0);
            Sendbuf.cDoJob = (byte)RemoteConstant.SOCKET_SendVSName;
            byte[] SendData = ByteConvert.StructToBytes(Sendbuf);

            for (int i = 0; i < PpcMaxNumber; i++)
            {
                GlobalVar.MessageControl.SendData(i, RemoteConstant.SOCKET_SendVSName, SendData, SendData.Length);
                GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Send SOCKET_SendVSName To PPC:" + (i + 1).ToString() + "VSName: " + VSName);
            }
        }

        /// <summary>
        /// Formats the current order number with three digits, so 7 becomes "007".
        /// </summary>
        public String ReadOrderNo()
        {
            return SendOrderNo.ToString("D3");
        }
        public void SetEncoder(String sValue)
        {
        }

        public void SetTemperature(String sValue)
        {
        }

        /// <summary>
        /// Sends SOCKET_ResetCount to every PPC and clears all local counting state: result tables,
        /// piece classes set to -1 meaning no result yet, row counters, defect totals, buffers and
        /// both 2D code queues. The table loops run PpcMaxNumber × 2,000,000 times. Reply flags and
        /// bNoCountBuffer are left as they are.
        /// </summary>
        public void SetResetCount()
        {
            for (int i = 0; i < PpcMaxNumber; i++)
            {
                iTopStarLiveTimes = 0;
                iBackStarLiveTimes = 0;
                _iPPCImageBuffer[i] = 0;
                GlobalVar.MessageControl.SendData(i, RemoteConstant.SOCKET_ResetCount, new byte[1], 1);
                GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Send SOCKET_ResetCount To PPC:");

                for (int j = 0; j < MaxStripNum; j++)
                {
                    m_ErrorResult[i, j] = false;
                    m_ErrorPPCNum[i, j] = 0;
                }
            }


            for (int j = 0; j < MaxStripNum; j++)
            {
                m_ErrorNum[j] = -1;
            }

            iPPC1Times = 0;
            iPPC2Times = 0;
            iPPC3Times = 0;
            iPPC4Times = 0;
            nTotalInspDone = 0;
            for (int i = 0; i < PpcMaxNumber; i++)
            {
                PortDefectNum[i] = 0;
            }
            iSumDefectNum = 0;



            FrontLastStartLivePiece = 0;
            FrontLastStartLivePieceCount = 0;
            FrontInTwoDCodeIndex = 0;
            for (int k = 0; k < ForntTwoDCodeTemp.Length; k++)
            {
                ForntTwoDCodeTemp[k] = "";
            }
            BackLastStartLivePiece = 0;
            BackLastStartLivePieceCount = 0;
            BackInTwoDCodeIndex = 0;
            for (int k = 0; k < BackTwoDCodeTemp.Length; k++)
            {
                BackTwoDCodeTemp[k] = "";
            }
        }

        /// <summary>
        /// Uses the same piece-and-side index formula as SetStartLive to read one PPC's image
        /// count.
        /// </summary>
        public int CheckImageBufferNum(int _Piece = 1, int _Side = 0)
        {
            if (_Piece <= 1)
                _Piece = 1;

            int index = ((_Piece - 1) % (PpcMaxNumber / 2)) * 2 + _Side;
            return _iPPCImageBuffer[index];
        }

        /// <summary>
        /// pieceId is the 1-based index produced by CalculateTotalPieceIndex; the result is -1
        /// before any result, 2 when either PPC of the pair sent 128, 1 when either sent 32,
        /// otherwise 0.
        /// </summary>
        public int GetInspectResult(int pieceId)
        {
            return m_ErrorNum[pieceId];
        }

        public void ResetDefectNumberFlag()
        {
            for (int i = 0; i < PpcMaxNumber; i++)
            {
                _CheckDFNFlag[i] = false;
            }
        }

        /// <summary>
        /// Checks a single PPC's SOCKET_CheckDFN reply, not all of them.
        /// </summary>
        public Boolean CheckDefectNumberFlagAll(int ID)
        {
            return _CheckDFNFlag[ID];
        }

        public int GetPpcDefectNum(int ID)
        {
            return PortDefectNum[ID];
        }

        public Boolean CheckDefectNumberFlagAllRespond()
        {
            Boolean bResult = true;

            for (int i = 0; i < PpcMaxNumber; i++)
            {
                if (_CheckDFNFlag[i] == false)
                    bResult = false;
            }
            return bResult;
        }

        public int GetSumDefectNum()
        {
            return iSumDefectNum;
        }

        /// <summary>
        /// Even IDs read the Port1 values and odd IDs the Port2 values, which SetParameter fills
        /// when each side's parameters arrive; the accessors below follow the same rule.
        /// </summary>
        public float GetMotionScanNumber(int ID)
        {
            if (ID % 2 == 0)
                return GlobalVar.FlowController.Data.Port1_ScanNumber;
            else
                return GlobalVar.FlowController.Data.Port2_ScanNumber;
        }

        public float GetMotionTable_Start(int ID)
        {

            if (ID % 2 == 0)
                return GlobalVar.FlowController.Data.Port1_Table_Start;
            else
                return GlobalVar.FlowController.Data.Port2_Table_Start;

        }

        public float GetMotionTable_End(int ID)
        {

            if (ID % 2 == 0)
                return GlobalVar.FlowController.Data.Port1_Table_End;
            else
                return GlobalVar.FlowController.Data.Port2_Table_End;
        }

        public float[] GetMotionCCD_Shift(int ID)
        {
            if (ID % 2 == 0)
                return GlobalVar.FlowController.Data.Port1_CCD_Shift;
            else
                return GlobalVar.FlowController.Data.Port2_CCD_Shift;
        }

        public float GetMontionZHeight(int ID)
        {
            if (ID % 2 == 0)
                return GlobalVar.FlowController.Data.Port1_Z;
            else
                return GlobalVar.FlowController.Data.Port2_Z;
        }

        public int GetMotionPPCNum(int ID)
        {

            if (ID % 2 == 0)
                return GlobalVar.FlowController.Data.Port1_iPPC;
            else
                return GlobalVar.FlowController.Data.Port2_iPPC;
        }

        public int GetMotionPPCStation(int ID)
        {

            if (ID % 2 == 0)
                return GlobalVar.FlowController.Data.Port1_iStation;
            else
                return GlobalVar.FlowController.Data.Port2_iStation;
        }

        public int GetMaxPpcNumber()
        {
            return PpcMaxNumber;
        }

        /// <summary>
        /// IPAddress.TryParse does not throw, so the catch only covers unexpected failures; a valid
        /// address is stored and true returned.
        /// </summary>
        public Boolean SetCpcIp(String Ip)
        {
            try
            {
                IPAddress _CheckIp;
                if (IPAddress.TryParse(Ip, out _CheckIp))
                {
                    CpcIp = Ip;
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// IDs at or above PpcMaxNumber return false; a negative ID still reaches the array and
        /// throws.
        /// </summary>
        public bool GetPpcIsConnect(int ID)
        {
            if (ID < PpcMaxNumber)
            {
                return GlobalVar.MessageControl.PPC_Connecting[ID];
            }
            return false;
        }

        public bool GetInMaterialIsConnect()
        {
            return GlobalVar.LocalMessageControl.Local_Connecting;
        }

        #region DLL Function

        /// <summary>
        /// Dispatches by the packet type character. Kind 0 carries PPC replies indexed by ID into
        /// the per-PPC arrays, so an ID at or above PpcMaxNumber throws; kind 1 carries in-material
        /// and 3D detector replies.
        /// </summary>
        private void OnReceiveSocketCommand(int ID, SocketPackageStru RMTInfo, int CallBackKind = 0)
        {
            char cType = Convert.ToChar(RMTInfo.cType);

            if (CallBackKind == 0)
            {
                switch (cType)
                {
                    case RemoteConstant.SOCKET_CONNECT:
                        GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_CONNECT From PPC:" + (ID + 1).ToString());
                        _SocketConnect[ID] = true;
                        break;

                    case RemoteConstant.SOCKET_DISCONNECT:
                        GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_DISCONNECT From PPC:" + (ID + 1).ToString());
                        _SocketConnect[ID] = false;
                        // The connection is closed from this side only when the disconnect was not
                        // started by this side.
                        if (!GlobalVar.MessageControl.SelfSendDisconnect)
                            GlobalVar.MessageControl.CloseConnect(ID, false);
                        break;

                    case RemoteConstant.SOCKET_SendParam:
                        {
                            GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_SendParam From PPC:" + (ID + 1).ToString());
                            // The parameter block is decoded and applied at once, updating the
                            // product and motion data for that PPC's side.
                            ParamStru Param = (ParamStru)ByteConvert.BytesToStruct(RMTInfo.pDataBuf, typeof(ParamStru));
                            SetParameter(ID, Param);
                        }
                        break;

                    case RemoteConstant.SOCKET_SendVSFileOK:
                        GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_SendVSFileOK From PPC:" + (ID + 1).ToString());
                        _SendVSFileStatic[ID] = true;
                        break;

                    case RemoteConstant.SOCKET_SendSmallImageUnsuccessfully:
                        GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_SendSmallImageUnsuccessfully From PPC:" + (ID + 1).ToString());
                        break;

                    case RemoteConstant.SOCKET_RunOnce:
                        GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_RunOnce From PPC:" + (ID + 1).ToString());
                        // Switches off buffer counting before calling the run-once delegate with
                        // the side ID % 2.
                        bNoCountBuffer = true;
                        m_DelegateRunOnce(ID % 2);
                        break;

                    case RemoteConstant.SOCKET_AutoRunOK:
                        _AutoRunOKFlag[ID] = true;
                        GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_AutoRunOK From PPC:" + (ID + 1).ToString());
                        break;

                    case RemoteConstant.SOCKET_LoadFileOK:
                        _LoadFileOKFlag[ID] = true;
                        GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_LoadFileOK From PPC:" + (ID + 1).ToString());
                        break;

                    case RemoteConstant.SOCKET_SaveFileOK:
                        _SaveFileOKFlag[ID] = true;
                        GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_SaveFileOK From PPC:" + (ID + 1).ToString());
                        break;

                    case RemoteConstant.SOCKET_DeleteFileOK:
                        _DeleteFileOKFlag[ID] = true;
                        GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_DeleteFileOK From PPC:" + (ID + 1).ToString());
                        break;

                    case RemoteConstant.SOCKET_AOI_COMMAND:
                        {
                            GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_AOI_COMMAND From PPC:" + (ID + 1).ToString());
                            SendData Data = (SendData)ByteConvert.BytesToStruct(RMTInfo.pDataBuf, typeof(SendData));
                            // Each grab-next command frees one counted image for that PPC.
                            if (Data.cDoJob == RemoteConstant.SOCKET_AOI_GRAB_NEXT_ONE)
                                _iPPCImageBuffer[ID]--;
                        }
                        break;

                    case RemoteConstant.SOCKET_InspectResult:
                        {
                            // PPC IDs above 3 share row 3, and each row's own counter selects the
                            // column that receives this result.
                            int row = (ID < 3) ? ID : 3;
                            int times;
                            if (row == 0)
                                times = iPPC1Times;
                            else if (row == 1)
                                times = iPPC2Times;
                            else if (row == 2)
                                times = iPPC3Times;
                            else
                                times = iPPC4Times;

                            m_ErrorResult[row, times] = true;
                            // The class code is read from byte 6 of the raw packet rather than
                            // from a decoded struct.
                            m_ErrorPPCNum[row, times] = RMTInfo.pDataBuf[6];

                            // Rows 0 and 1 form one pair and rows 2 and 3 the other; a column is
                            // complete when both rows of the pair have reported. The second report
                            // of the pair completes it, for example when PPC 1 sends its third
                            // result after PPC 0 already sent its third.
                            int pairRow = (row < 2) ? 0 : 2;
                            bool bDone = false;
                            if (m_ErrorResult[pairRow, times] && m_ErrorResult[pairRow + 1, times])
                            {
                                nTotalInspDone++;
                                bDone = true;
                            }

                            // Classification uses the pair's two bytes: 128 from either gives 2,
                            // otherwise 32 from either gives 1, otherwise 0.
                            if (bDone && ID <= 3)
                            {
                                int pieceIndex = CalculateTotalPieceIndex(ID, times);
                                if (m_ErrorPPCNum[pairRow, times] == 128 || m_ErrorPPCNum[pairRow + 1, times] == 128)
                                    m_ErrorNum[pieceIndex] = 2;
                                else if (m_ErrorPPCNum[pairRow, times] == 32 || m_ErrorPPCNum[pairRow + 1, times] == 32)
                                    m_ErrorNum[pieceIndex] = 1;
                                else
                                    m_ErrorNum[pieceIndex] = 0;
                            }

                            // The row counter advances only after the result is stored, so the
                            // next result from this row goes into the next column.
                            if (row == 0)
                                iPPC1Times++;
                            else if (row == 1)
                                iPPC2Times++;
                            else if (row == 2)
                                iPPC3Times++;
                            else
                                iPPC4Times++;
                        }
                        break;

                    case RemoteConstant.SOCKET_CheckDFN:
                        {
                            // IDs 0 to 3 store their count and add it to the sum; each reply adds
                            // again, so a second reply from the same PPC is counted twice until
                            // SetResetCount.
                            CheckDefectNumStru DefectData = (CheckDefectNumStru)ByteConvert.BytesToStruct(RMTInfo.pDataBuf, typeof(CheckDefectNumStru));
                            if (ID == 0 || ID == 1 || ID == 2 || ID == 3)
                            {
                                PortDefectNum[ID] = DefectData.defectcount;
                                iSumDefectNum += PortDefectNum[ID];
                            }
                            _CheckDFNFlag[ID] = true;
                        }
                        break;

                    case RemoteConstant.SOCKET_StartLiveOK:
                        _StartLiveOKFlag[ID] = true;
                        GlobalVar.DebugMsg.Add(LogType.LogPPCSocket, "", "", "Receive SOCKET_StartLiveOK From PPC:" + (ID + 1).ToString());
                        break;

                    case RemoteConstant.SOCKET_2DCodeNumOK:
                        _TwoDCodeNumFlag[ID] = true;
                        break;
                }
            }
            else if (CallBackKind == 1)
            {
                switch (cType)
                {
                    case RemoteConstant.SOCKET_StartInMaterialOK:
                        {
                            // Rebuilds one InMaterialData per trough with its sub-region flags
                            // taken from the row-major array. A trough count of 0 or less leaves a
                            // null result, and the ready flag is set in both cases so pollers stop
                            // waiting.
                            InMaterialDataSocket MaterialData = (InMaterialDataSocket)ByteConvert.BytesToStruct(RMTInfo.pDataBuf, typeof(InMaterialDataSocket));
                            if (MaterialData.InMaterialTroughNumber > 0)
                            {
                                _InMaterialDataResult = new List<InMaterialData>();
                                for (int i = 0; i < MaterialData.InMaterialTroughNumber; i++)
                                {
                                    _InMaterialDataResult.Add(new InMaterialData());
                                    _InMaterialDataResult[i].HaveMaterial = MaterialData.MaterialTroughHave[i];
                                    _InMaterialDataResult[i].SubRegionHaveMaterial = new List<bool>();
                                    for (int j = 0; j < MaterialData.InMaterialTroughSubNumber; j++)
                                    {
                                        int subIndex = i * MaterialData.InMaterialTroughSubNumber + j;
                                        _InMaterialDataResult[i].SubRegionHaveMaterial.Add(MaterialData.MaterialTroughSubHave[subIndex]);
                                    }
                                }
                            }
                            else
                            {
                                _InMaterialDataResult = null;
                            }
                            _StartInMaterialCheckFlag = true;
                        }
                        break;

                    case RemoteConstant.SOCKET_3dDetectorInfo:
                        {
                            sParam3DDectotInfo Info = (sParam3DDectotInfo)ByteConvert.BytesToStruct(RMTInfo.pDataBuf, typeof(sParam3DDectotInfo));
                            Set3DDetectCameraParameter(ID, Info);
                        }
                        break;

                    case RemoteConstant.SOCKET_3dDectorCheckStart:
                        {
                            SendData Data = (SendData)ByteConvert.BytesToStruct(RMTInfo.pDataBuf, typeof(SendData));
                            // Only an exact 1.0 counts as started; any other value clears the
                            // flag.
                            if (Data.dData == 1d)
                                GlobalVar.ThreeDDectorControl.bThreeD_StartEnd = true;
                            else
                                GlobalVar.ThreeDDectorControl.bThreeD_StartEnd = false;
                        }
                        break;

                    case RemoteConstant.SOCKET_3dDectorRunOnce:
                        GlobalVar.DebugMsg.Add(LogType.Log3DCamera, "", "", "Receive SOCKET_RunOnce From 3dProgram:" + (ID + 1).ToString());
                        m_Delegate3dDetectorRunOnce(ID % 2);
                        break;

                    case RemoteConstant.SOCKET_3dCameraAutoRunOK:
                        // Both the property and the setter method are updated so the detector
                        // control sees auto-run as active.
                        GlobalVar.ThreeDDectorControl.AutoRunFlag = true;
                        GlobalVar.ThreeDDectorControl.SetAutoRunFlag(true);
                        break;
                }
            }
        }

        /// <summary>
        /// Copies each received value into the 3D detector control, pushes it through that
        /// control's setters, then builds one table shift per scan. Shift i is (startX + (3200 - 2
        /// × overlap) × i) × resolution; with startX 100, overlap 100 and resolution 0.01, scan 0
        /// gives 1.0 and scan 1 gives 31.0.
        /// </summary>
        private void Set3DDetectCameraParameter(int ID, sParam3DDectotInfo Data)
        {
            GlobalVar.ThreeDDectorControl.ThreeD_DataView = Data.DataView;
            GlobalVar.ThreeDDectorControl.ThreeD_ScanNumber = Data.ScanNumber;
            GlobalVar.ThreeDDectorControl.ThreeD_OverLapPixels = Data.OverLapPixels;
            GlobalVar.ThreeDDectorControl.ThreeD_ViewPitch = Data.ViewPitch;
            GlobalVar.ThreeDDectorControl.ThreeD_ViewLength = Data.ViewLength;
            GlobalVar.ThreeDDectorControl.ThreeD_CameraStartX = Data.CameraStartX;
            GlobalVar.ThreeDDectorControl.ThreeD_CameraStartY = Data.CameraStartY;
            GlobalVar.ThreeDDectorControl.ThreeD_CameraZPos = Data.CameraStartZ;
            GlobalVar.ThreeDDectorControl.ThreeD_CameraResolution = Data.CameraResolution;

            GlobalVar.ThreeDDectorControl.SetCameraStartX(GlobalVar.ThreeDDectorControl.ThreeD_CameraStartX);
            GlobalVar.ThreeDDectorControl.SetCameraStartY(GlobalVar.ThreeDDectorControl.ThreeD_CameraStartY);
            GlobalVar.ThreeDDectorControl.SetOverLapPixels(GlobalVar.ThreeDDectorControl.ThreeD_OverLapPixels);
            GlobalVar.ThreeDDectorControl.SetScanNumber(GlobalVar.ThreeDDectorControl.ThreeD_ScanNumber);
            GlobalVar.ThreeDDectorControl.SetView(GlobalVar.ThreeDDectorControl.ThreeD_DataView);
            GlobalVar.ThreeDDectorControl.SetViewPitch(GlobalVar.ThreeDDectorControl.ThreeD_ViewPitch);
            GlobalVar.ThreeDDectorControl.SetViewLength(GlobalVar.ThreeDDectorControl.ThreeD_ViewLength);
            GlobalVar.ThreeDDectorControl.SetCameraStartZ(GlobalVar.ThreeDDectorControl.ThreeD_CameraZPos);
            GlobalVar.ThreeDDectorControl.SetThreeD_Resolution(GlobalVar.ThreeDDectorControl.ThreeD_CameraResolution);

            // The array is sized after SetScanNumber, so it has one entry per scan just received.
            float[] TableShift = new float[GlobalVar.ThreeDDectorControl.GetThreeDScanNumber()];
            for (int i = 0; i < GlobalVar.ThreeDDectorControl.GetThreeDScanNumber(); i++)
            {
                TableShift[i] = (GlobalVar.ThreeDDectorControl.GetThreeDCameraStartX() + (3200 - GlobalVar.ThreeDDectorControl.ThreeD_OverLapPixels * 2) * i) * GlobalVar.ThreeDDectorControl.GetThreeD_Resolution();
            }
            GlobalVar.ThreeDDectorControl.InitialTableShift();
            GlobalVar.ThreeDDectorControl.SetTableShift(TableShift);
        }

        /// <summary>
        /// ID % 2 selects the side slot 0 or 1 in ProductInfo and Port1 or Port2 in the flow
        /// controller. The multi-scan ini and CCD shifts are loaded and assigned to ProductInfo
        /// before the Get_AutoRun_ values are read from it.
        /// </summary>
        private void SetParameter(int ID, ParamStru Data)
        {
            GlobalVar.ProductInfo.PPCData.m_State_Height[ID % 2] = Data.fUnitHPitch;
            GlobalVar.ProductInfo.PPCData.m_State_ViewCount[ID % 2] = Data.nVView;
            GlobalVar.ProductInfo.PPCData.m_State_ViewLneNum[ID % 2] = Data.nHNum;
            GlobalVar.ProductInfo.PPCData.m_State_ViewWidth[ID % 2] = Data.CCDActivePixel;
            GlobalVar.ProductInfo.PPCData.m_State_OverPixel[ID % 2] = Data.nOverPixels;
            GlobalVar.ProductInfo.PPCData.m_State_CheckWidth[ID % 2] = Data.fCheckWidth;

            GlobalVar.ProductInfo.PPCData.m_State_ZHeight[ID % 2] = Data.fSubstrateHeight;
            // Even IDs take the second table and CCD start points, and odd IDs take the first
            // ones.
            if (ID % 2 == 0)
            {
                GlobalVar.ProductInfo.PPCData.m_State_XStartPoint[ID % 2] = Data.fTable2StartPoint;
                GlobalVar.ProductInfo.PPCData.m_State_YStartPoint[ID % 2] = Data.fCCD2StartPoint;
            }
            else
            {
                GlobalVar.ProductInfo.PPCData.m_State_XStartPoint[ID % 2] = Data.fTableStartPoint;
                GlobalVar.ProductInfo.PPCData.m_State_YStartPoint[ID % 2] = Data.fCCDStartPoint;
            }


            GlobalVar.ProductInfo.PPCData.m_Pixelmm[ID % 2] = Data.fPixelmm;
            GlobalVar.ProductInfo.PPCData.m_fHorOverPixels[ID % 2] = Data.fHorOverPixels;
            SetMutliscanTable(ID);

            // The shift files are reread on every parameter packet, so edits to them take effect
            // the next time a PPC sends parameters.
            for (int i = 0; i < 15; i++)
            {
                TopCCDShift[i] = iniTopCCDShift.ReadFloat("Top", i.ToString(), 0);
                iniTopCCDShift.WriteValue("Top", i.ToString(), TopCCDShift[i]);

                BackCCDShift[i] = iniBackCCDShift.ReadFloat("Back", i.ToString(), 0);
                iniBackCCDShift.WriteValue("Back", i.ToString(), BackCCDShift[i]);
            }
            SetCCDTopAndBackShift(TopCCDShift, BackCCDShift);



            if (ID % 2 == 0)
            {
                GlobalVar.FlowController.Data.Port1_Table_Start = GlobalVar.ProductInfo.PPCData.Get_AutoRun_Table_Start(ID % 2);
                GlobalVar.FlowController.Data.Port1_Table_End = GlobalVar.ProductInfo.PPCData.Get_AutoRun_Table_End(ID % 2);
                GlobalVar.FlowController.Data.Port1_ScanNumber = GlobalVar.ProductInfo.PPCData.Get_AutoRun_ScanNumber(ID % 2);
                GlobalVar.FlowController.Data.Port1_CCD_Shift = GlobalVar.ProductInfo.PPCData.Get_AutoRun_CCD_Shift(ID % 2);
                GlobalVar.FlowController.Data.Port1_Z = GlobalVar.ProductInfo.PPCData.Get_AutoRun_Z_Height(ID % 2);
                // Records which PPC last sent parameters for this side; the station number is
                // always 0.
                GlobalVar.FlowController.Data.Port1_iPPC = ID;
                GlobalVar.FlowController.Data.Port1_iStation = 0;
            }
            else
            {
                GlobalVar.FlowController.Data.Port2_Table_Start = GlobalVar.ProductInfo.PPCData.Get_AutoRun_Table_Start(ID % 2);
                GlobalVar.FlowController.Data.Port2_Table_End = GlobalVar.ProductInfo.PPCData.Get_AutoRun_Table_End(ID % 2);
                GlobalVar.FlowController.Data.Port2_ScanNumber = GlobalVar.ProductInfo.PPCData.Get_AutoRun_ScanNumber(ID % 2);
                GlobalVar.FlowController.Data.Port2_CCD_Shift = GlobalVar.ProductInfo.PPCData.Get_AutoRun_CCD_Shift(ID % 2);
                GlobalVar.FlowController.Data.Port2_Z = GlobalVar.ProductInfo.PPCData.Get_AutoRun_Z_Height(ID % 2);
                GlobalVar.FlowController.Data.Port2_iPPC = ID;
                GlobalVar.FlowController.Data.Port2_iStation = 0;
            }
        }

        private void SetCCDTopAndBackShift(float[] _TopShift, float[] _BackShift)
        {
            // The arrays are assigned by reference, so SetParameter's in-place reloads of
            // TopCCDShift and BackCCDShift also update what ProductInfo holds.
            GlobalVar.ProductInfo.PPCData.TopCCDShift = _TopShift;
            GlobalVar.ProductInfo.PPCData.BackCCDShift = _BackShift;
        }

        /// <summary>
        /// Even IDs read CMultiScan.ini and odd IDs SMultiScan.ini. The piece count defaults to 2
        /// but becomes 1 when multi-scan is disabled, and that side's MulteNumber follows it, which
        /// sets how many 2D codes SetStartLive sends per piece.
        /// </summary>
        private void SetMutliscanTable(int nID)
        {
            if (nID % 2 == 0)
            {
                String fileFullName = @"D:\AOI\CMultiScan.ini";
                IniFile ini = new IniFile(fileFullName);
                GlobalVar.ProductInfo.PPCData.bMSScanCEnable = ini.ReadBool("ScanInfo", "Enable", false);
                GlobalVar.ProductInfo.PPCData.fMSScanCHeight = ini.ReadFloat("ScanInfo", "ScanHeight", 100.00f);
                GlobalVar.ProductInfo.PPCData.nMSScanCTripRegions = ini.ReadInt("ScanInfo", "scanTripRegions", 1);
                GlobalVar.ProductInfo.PPCData.fMSScanCTripGap = ini.ReadFloat("ScanInfo", "scanTripGap", 0.0f);
                GlobalVar.ProductInfo.PPCData.nMSScanCPcsNumber = ini.ReadInt("ScanInfo", "PcsNumber", 2);
                if (GlobalVar.ProductInfo.PPCData.bMSScanCEnable == false)
                    GlobalVar.ProductInfo.PPCData.nMSScanCPcsNumber = 1;

                if (GlobalVar.ProductInfo.PPCData.bMSScanCEnable == true)
                    FrontMulteNumber = GlobalVar.ProductInfo.PPCData.nMSScanCPcsNumber;
                else
                    FrontMulteNumber = 1;
            }
            else
            {
                String fileFullName = @"D:\AOI\SMultiScan.ini";
                IniFile ini = new IniFile(fileFullName);
                GlobalVar.ProductInfo.PPCData.bMSScanSEnable = ini.ReadBool("ScanInfo", "Enable", false);
                GlobalVar.ProductInfo.PPCData.fMSScanSHeight = ini.ReadFloat("ScanInfo", "ScanHeight", 100.00f);
                GlobalVar.ProductInfo.PPCData.nMSScanSTripRegions = ini.ReadInt("ScanInfo", "scanTripRegions", 1);
                GlobalVar.ProductInfo.PPCData.fMSScanSTripGap = ini.ReadFloat("ScanInfo", "scanTripGap", 0.0f);
                GlobalVar.ProductInfo.PPCData.nMSScanSPcsNumber = ini.ReadInt("ScanInfo", "PcsNumber", 2);

                if (GlobalVar.ProductInfo.PPCData.bMSScanSEnable == false)
                    GlobalVar.ProductInfo.PPCData.nMSScanSPcsNumber = 1;

                if (GlobalVar.ProductInfo.PPCData.bMSScanSEnable == true)
                    BackMulteNumber = GlobalVar.ProductInfo.PPCData.nMSScanSPcsNumber;
                else
                    BackMulteNumber = 1;
            }
        }

        /// <summary>
        /// Turns a PPC ID and its result column into a 1-based piece index using the C-side piece
        /// count for both sides; a piece count of 0 would divide by zero. Pair partners share (ID +
        /// 2) / 2, 1 for IDs 0 and 1 and 2 for IDs 2 and 3. With 4 PPCs and 2 pieces per scan, ID 0
        /// columns 0 and 1 give 1 and 2, ID 2 columns 0 and 1 give 3 and 4, and ID 0 column 2 gives
        /// 5.
        /// </summary>
        private int CalculateTotalPieceIndex(int ID, int PPCtimes)
        {
            int MSScanPcsNumber = GlobalVar.ProductInfo.PPCData.nMSScanCPcsNumber;
            return (((PPCtimes / MSScanPcsNumber) * ((PpcMaxNumber / 2)) + (ID + 2) / 2) * MSScanPcsNumber) - MSScanPcsNumber + 1 + (PPCtimes % MSScanPcsNumber);
        }


        #endregion
    }
}
