using System;
using System.Runtime.InteropServices;

namespace ObvoRo.MessageCenter
{
    /// <summary>
    /// Protocol constants for the remote link. Command codes are single chars, sent as one byte in
    /// cType.
    /// </summary>
    public class RemoteConstant
    {
        /// <summary>
        /// The packet body actually uses Constant.MAX_BUFFERSIZE, not this value.
        /// </summary>
        public const int MAX_RECEIVEBUFFER = 1024;
        public const int MAX_BUFFERSIZE = 256;
        public const int MAX_NANESIZE = 50;
        public const int RMT_STRUCT_SIZE = 72;     
        public const int MAX_RMT_NUM = 2;         
        public const int SERVERID = 99;          
        public const int SOCKET_RMT_NOTIFY_CLIENTIP = 0;
        public const int SOCKET_RMT_NOTIFY_DISCONNECT = 10; // when disconnect rmt call this ...
        public const int SOCKET_RMT_NOTIFY_INSPECT_START = 20;
        public const int SOCKET_RMT_NOTIFY_INSPECT_STOP = 30;
        public const int SOCKET_RMT_NOTIFY_LINESCAN_INSPECT_START = 40;
        public const int SOCKET_RMT_NOTIFY_LINESCAN_INSPECT_STOP = 50;
        public const int SOCKET_RMT_NOTIFY_INSPECT_RESULT = 60;
        public const int SOCKET_RMT_NOTIFY_AUTORUN_START = 70;
        public const int SOCKET_RMT_NOTIFY_RESEND_INSPECT_RESULT = 80;
        public const int SOCKET_RMT_NOTIFY_INSPECT_RESET = 900;

        /// <summary>
        /// Values for the RMT SndMode field.
        /// </summary>
        public const int SOCKET_RMT_REQUEST = 0;        // RMT SndMode
        public const int SOCKET_RMT_REPLY = 1;          //   RMT SndMode
        public const int SOCKET_RMT_NOTIFY = 2;         //   RMT SndMode

        /// <summary>
        /// Values for the RMT RmtDataAck field.
        /// </summary>
        public const int SOCKET_RMT_ACK = 1;            //     RMT RmtDataAck
        public const int SOCKET_RMT_NAK = 0;            //     RMT RmtDataAck
        public const int SOCKET_RMT_ERROR = 999;        //  RMT didn't see CCD,so new RMT and return error CCD
        public const int SOCKET_RMT_NOUSE = -1;
        
        /// <summary>
        /// UtMessageControl uses these two codes as cType. It reports connection changes to its
        /// callback with them, sends SOCKET_DISCONNECT when closing a link, and closes a link when
        /// it receives it.
        /// </summary>
        public const char SOCKET_DISCONNECT = '0';
        public const char SOCKET_CONNECT = '1';               //         RMT MESSAGE

        // General Flow
        public const char SOCKET_GrabPure = '3';              //   Grab pure image
        public const char SOCKET_DoGrabPure = '4';            //   Handler Feedback
        /// <summary>
        /// These share '3' and '4' with SOCKET_GrabPure and SOCKET_DoGrabPure, so cType alone
        /// cannot tell them apart. Both cannot be case labels in one switch.
        /// </summary>
        public const char SOCKET_StartInMaterial = '3';      //   GitInterLock? In Material Start ok
        public const char SOCKET_StartInMaterialOK = '4';    //   GitInterLock? In Material Start ok
        public const char SOCKET_GrabLearn = '5';             //   Request to learn Golden unit
        public const char SOCKET_DoGrabLearn = '6';           //   Learn OK Feedback
        public const char SOCKET_GrabInspect = '7';           //   Request to inspect
        public const char SOCKET_DoGrabInspect = '8';         //   Inspecting in AOI
        public const char SOCKET_AOI_COMMAND = '9';		       //	Send Command to AOI
        public const char SOCKET_LearnRotate = 'A';           //   Learn with rotation golden unit 
        public const char SOCKET_DoLearnRotate = 'B';         //   Learn Rotate OK Feedback
        public const char SOCKET_SendParam = 'C';             //   Set System Parameter
        public const char SOCKET_AutoRun = 'D';               //   Start to auto run
        public const char SOCKET_RunOnce = 'E';               //   Inspect one unit
        public const char SOCKET_InspectResult = 'F';         //   Feedback inspect result
        public const char SOCKET_SaveFile = 'H';              //   Save check data
        public const char SOCKET_LoadFile = 'I';              //   Load check data
        public const char SOCKET_DeleteFile = 'J';            //   Delete check data
        public const char SOCKET_SendVSName = 'K';            //   Send VS name
        public const char SOCKET_SendVSFile = 'L';            //   Send VS file
        public const char SOCKET_InspectRotateDone = 'G';     //   Inspect with rotate done feedback
        public const char SOCKET_DoInspectRotate = 'M';       //   Inspect with rotate feedback   
        public const char SOCKET_InputSubstrate = 'O';        //   Input substrate
        public const char SOCKET_OutputSubstrate = 'P';       //   Output substrate
        public const char SOCKET_AutoRunStop = 'Q';           //   Stop to auto run

        /// <summary>
        /// These codes lie between U+00A0 and U+00FF. SendData casts cType to byte, which keeps
        /// only the low eight bits, so a code must stay below U+0100 to arrive intact.
        /// </summary>
        public const char SOCKET_3dDetectorInfo = '\u00A0';   //   sent substrate and batch info to 3dDector 
        public const char SOCKET_3dDectorScanFinish = '¡';    //   ProductLineAOI scan finish signal to 3dDector
        public const char SOCKET_3dDectorScanStart = '¢';     //   ProductLineAOI scan start signal to 3dDector
        public const char SOCKET_3dDectorCheckStart = '£';    //   ProductLineAOI Inspect start signal to 3dDector
        public const char SOCKET_3dDectorRunOnce = '¤';       //   ProductLineAOI transfer data to 3dDector
        public const char SOCKET_3dCameraAutoRun = '¥';       //   3dDector AutoRun Start   （3d返回signal给endcheck灯检机）
        public const char SOCKET_3dCameraAutoRunOK = '¦';     //   3dDector AutoRunOK 
        public const char SOCKET_3dCameraAutoRunFinish = '§'; //   3dDector inspect data transfer finish
        public const char SOCKET_3dCameraMat_Bat_Serial = '¨';//   camera modify materialNo batNo sent to ProductLineAOI
        public const char SOCKET_3dCameraJumpPieceInspInfo = '©';//  3d DJ 不检时发送信息给灯检机 

        /// <summary>
        /// Same value as SOCKET_DoInspectRotate; cType alone cannot tell the two apart.
        /// </summary>
        public const char SOCKET_StopInspect = 'M';		//	Stop Inspect From MainForm
        public const char SOCKET_ResetCount = 'N';		//	Reset the Counter From MainForm
        public const char SOCKET_SendStringMessage = 'R';//	测试用
        public const char SOCKET_CheckAreaScanDFN = 'S'; //区域扫描发送DFN
        public const char SOCKET_DoNotFinishAreaInspection = 'T'; // 区域扫描成功后，CCX_CAM机台拒绝检测
        public const char SOCKET_LoginMess = 'V'; // 登录/退出 信息
        public const char SOCKET_CheckDFN = 'X'; //区域扫描发送DFN
        public const char SOCKET_CheckVs = 'Y'; //区域扫描发送VS程序
        public const char SOCKET_AreaScanShiftAlignment = 'Z';
        /// <summary>
        /// Above 0x7F but below U+0100, so each one still fits in the single cType byte.
        /// </summary>
        public const char SOCKET_ReverseSubstrate = '\u0089'; //反片检测
        public const char SOCKET_StartLive = '\u0082'; //开始Live
        public const char SOCKET_StartLiveOK = '\u0083'; //开始Live成功
        public const char SOCKET_StartLiveNG = '\u0084'; // 开始Live失败
        public const char SOCKET_NextScan = '\u0088'; //下一枚检测
        public const char SOCKET_AutoRunCheckVS = '('; //确认VS
        public const char SOCKET_SendCheckVSOK = '~'; //确认VSOK
        public const char SOCKET_SendCheckVSNG = '|'; //确认VSNG
        public const char SOCKET_AutoRunCheckVSOK = ')'; //确认VS成功
        public const char SOCKET_LearnImageOK = 'a';      //   Learn OK Feedback
        public const char SOCKET_LoadParamOK = 'b';       //   Load OK Feedback
        public const char SOCKET_SendParamOK = 'c';       //   Send Param ok Feedback
        public const char SOCKET_AutoRunOK = 'd';         //   Auto Run OK and return
        public const char SOCKET_RunOnceOK = 'e';         //   Run Once OK and return
        public const char SOCKET_InspectResultOK = 'f';   //   Send Inspect Result OK Feedback
        public const char SOCKET_ViewUnitOK = 'g';        //   Send Unit Result OK Feedback
        public const char SOCKET_SaveFileOK = 'h';        //   Save File Result OK Feedback
        /// <summary>
        /// Same value as SOCKET_SaveFileOK, and the Load and Delete pairs below share values the
        /// same way. The OK and NG constants of a pair cannot both be case labels in one switch.
        /// </summary>
        public const char SOCKET_SaveFileNG = 'h';        //   Save File Result NG Feedback
        public const char SOCKET_LoadFileOK = 'i';        //   Load File Result OK Feedback
        public const char SOCKET_LoadFileNG = 'i';        //   Load File Result NG Feedback
        public const char SOCKET_DeleteFileOK = 'j';      //   Delete File Result OK Feedback
        public const char SOCKET_DeleteFileNG = 'j';      //   Delete File Result NG Feedback
        public const char SOCKET_SendVSNameOK = 'k';      //   Send VSName Result OK Feedback
        public const char SOCKET_SendVSFileOK = 'l';      //   Send VS File Result OK Feedback
        /// <summary>
        /// Same value as SOCKET_LearnImageOK.
        /// </summary>
        public const char SOCKET_SendSmallImageUnsuccessfully  = 'a';      //send small image error
        public const char SOCKET_StopInspectOK = 'm';
        public const char SOCKET_ResetCountOK = 'n';
        public const char SOCKET_InputSubstrateOK = 'o';
        public const char SOCKET_OutputSubstrateOK = 'p';
        public const char SOCKET_AutoRunStopOK = 'q';           //   Stop to auto run
        public const char SOCKET_CheckVsError = 's';
        public const char SOCKET_RunStatusOK = 'u'; //   请求运行状态成功
        public const char SOCKET_RunStatusNG = 't'; //   请求运行状态失败
        public const char SOCKET_SmallPara = 'v';        //   Small parameter
        public const char SOCKET_AOI_FEEDBACK = 'x';
        /// <summary>
        /// Same value as SOCKET_AreaScanShiftAlignment.
        /// </summary>
        public const char SOCKET_DoHolder = 'Z';
        public const char SOCKET_UseOcr = '_';
        public const char SOCKET_PreScan = '#';
        public const char SOCKET_ViewPreScan = '^';
        public const char SOCKET_CodePara = '=';
        public const char SOCKET_CodeViewDone = '-';
        /// <summary>
        /// Every frame starts with '*' and ends with a carriage return. ReceiveData finds frame
        /// boundaries by scanning for '*'.
        /// </summary>
        public const char PACKAGE_EndByte = '\r';                 //   package End byte
        public const char PACKAGE_StartByte = '*';               //   package Start byte
        /// <summary>
        /// In C#, \x takes one to four hex digits, so these are U+0006 and U+0008.
        /// </summary>
        public const char SOCKET_AOI_GRAB_NEXT_ONE = '\x6';
        public const char SOCKET_AOI_INSPECT_DONE = '\x8';

        /// <summary>
        /// U+0096 to U+009F, each sent as one byte.
        /// </summary>
        public const char SOCKET_2DCodeNum = '\x96';
        public const char SOCKET_2DCodeNumOK = '\x97';
        public const char SOCKET_VSTranslateDone = '\x98';
        public const char SOCKET_VSTranslateDoneOK = '\x99';
        public const char SOCKET_VSDATA = '\x9A';
        public const char SOCKET_VSDATA_OK = '\x9B';

        public const char SOCKET_AOI_SendTwoD = '\x9C';//send the result of 2d code value
        public const char SOCKET_AOI_AskTwoD = '\x9D';//ask Control the result of 2d code !!
        public const char SOCKET_Control_AnsTwoD = '\x9E';//Control answer the result of 2d code !!
        public const char SOCKET_AOI_PieceGauge = '\x9F';//send the Piece info to Control 
    }


    /// <summary>
    /// Constants for the web link, and the buffer sizes the socket frame uses.
    /// </summary>
    public class Constant
    {
        /// <summary>
        /// Holds at most 9 whole 4103-byte frames (40960 / 4103 ≈ 9.98).
        /// </summary>
        public const int MAX_RECEIVEBUFFER = 40960;
        /// <summary>
        /// Size of the data area of every frame. A frame is 1 + 1 + 4 + 4096 + 1 = 4103 bytes, the
        /// length of m_bufSend.
        /// </summary>
        public const int MAX_BUFFERSIZE = 4096;
        public const char SOCKET_WEB_DISCONNECT = '0';
        public const char SOCKET_WEB_CONNECT = '1';               //         RMT MESSAGE
        public const char SOCKET_WEB_PRODUCTNAME = '2';
        public const char SOCKET_WEB_STATUS = '3';// Gitinerlok info   box full,no order and sent six info(like switch on、off)
        public const char SOCKET_WEB_INSPECT_START = 'A';
        public const char SOCKET_WEB_INSPECT_STOP = 'B';
        public const char SOCKET_WEB_INSPECT_CHANGEROLL = 'C';

        public const char SOCKET_WEB_INSPECTINFO = 'D';//detect info
        public const char SOCKET_WEB_RANGEINFO = 'E';//range info
        public const char SOCKET_WEB_PERIODINFO = 'F';//period info
        public const char SOCKET_WEB_CLASSIFIERINFO = 'G';//classifier info
        public const char SOCKET_WEB_MACHINEINFO = 'H';//machine info
        public const char SOCKET_WEB_CCD = 'I';//camera color gain 10 paramater
        public const char SOCKET_WEB_DEFECT_DATA_SEND = 'J';//sent defect count的信息给 Web
        public const char SOCKET_WEB_SYSTEM = 'K'; //exposure Counter   pace of stage   pulse Dvide   page Timer pulse Timer  IOCardName
        public const char SOCKET_WEB_LIGHT = 'L';//light brigtness
        public const char SOCKET_WEB_IO_CHANGEROLL = 'M';//工单结束后输出IO 改动
        public const char SOCKET_WEB_ROTATE_POLARIZER = 'R';//工单结束后输出IO R区分 后Left Right
        public const char SOCKET_WEB_AUTO_POLARIZER = 'S';//工单结束后输出IO S区分 后Left Right

        // Error Comm
        public const char SOCKET_WEB_ERROR = 'Z';              //   Returned error
        public const char PACKAGE_EndByte = '\r';                 //   package End byte
        public const char PACKAGE_StartByte = '*';
        /// <summary>
        /// The array length is Marshal.SizeOf, which includes any padding the layout adds. The
        /// result need not match the frame SendData builds field by field.
        /// </summary>
        public static byte[] StructToBytes(Object structObj)
        {
            //得到结构体的大小
            int size = Marshal.SizeOf(structObj);
            //创建byte数组
            byte[] bytes = new byte[size];
            //分配结构体大小的内存空间
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            //将结构体拷到分配好的内存空间
            Marshal.StructureToPtr(structObj, structPtr, false);
            //从内存空间拷到byte数组
            Marshal.Copy(structPtr, bytes, 0, size);
            //释放内存空间
            Marshal.FreeHGlobal(structPtr);
            //返回byte数组
            return bytes;
        }

    }

    /// <summary>
    /// Here the end byte is declared before the data, while the wire frame puts it after the 4096
    /// data bytes. SendData and ReceiveData build and parse frames field by field, not from this
    /// layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class SocketPackageStru
    {
        public SocketPackageStru()
        {
            // ReceiveData copies exactly Constant.MAX_BUFFERSIZE bytes in, and SizeConst expects
            // the same length, so this array must keep that size.
            pDataBuf = new byte[Constant.MAX_BUFFERSIZE];
        }

        public byte cStartByte;          //   package Start byte    

        /// <summary>
        /// SendData and ReceiveData carry the command char, one of the SOCKET_ codes, in this byte.
        /// </summary>
        public byte cType;                //0: rmt->aoi, 1:aoi-> rmt; 2: rmt notify aoi;
        /// <summary>
        /// Sent as 4 bytes in machine byte order through BitConverter. ReceiveData reads it but
        /// still copies the whole data area.
        /// </summary>
        public int nLen;		         // The Length of the message body 

        public byte cEndByte;            //   package End byte

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Constant.MAX_BUFFERSIZE)]
        public byte[] pDataBuf;
    }

}
