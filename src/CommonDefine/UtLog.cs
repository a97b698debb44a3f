/*
 * Lines are timestamped by the Add overloads, queued under a lock, and appended one at a time to a
 * text file by a background thread that polls every 10 ms. Nothing is written until SetLogFileName
 * supplies a non-empty path, and lines keep queueing until then. Each line opens the file in
 * append mode, writes, and closes it again, and a line whose write throws is dropped. The class
 * also declares user32 interop for finding a window by class and title and sending it a
 * WM_COPYDATA message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace ObvoRo.CommonDefine
{
    public class UtLog
    {
        /// <summary>
        /// This is the Win32 message id for WM_COPYDATA, the message that carries a COPYDATASTRUCT
        /// from one window to another.
        /// </summary>
        private const UInt32 WM_COPYDATA = 0x004A;

        /// <summary>
        /// 用來傳資料至UT LogMachine的結構
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public int cbData;   //要傳的資料長度
            public IntPtr dwData;//要傳的資料
            /// <summary>
            /// The attribute marshals lpData as a pointer to a null-terminated ANSI string when the
            /// struct is passed by ref to SendMessage.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;//要發送的字串
        }
        /// <summary>
        /// 找到UT LogMachine介面的HANDLE
        /// </summary>
        /// <param name="parentHandle"></param>
        /// <param name="childAfter"></param>
        /// <param name="className">LogMachineForm</param>
        /// <param name="windowTitle">Log機台</param>
        /// <returns></returns>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, string windowTitle);
        /// <summary>
        /// 發送訊息至UT LogMachine
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="Msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        /// <summary>
        /// This lock guards m_Queue, which caller threads fill through SendLog and the writer
        /// thread drains in Execute.
        /// </summary>
        private object LogLock = new object();

        //Log發送線程
        private System.Threading.Thread LogSender;
        //UT LogMachine HANDLE
        private IntPtr LogHandle;
        //緩存區
        private Queue<string> m_Queue;
        //LOG檔檔名
        private string LogFileName = "";

        /// <summary>
        /// LOG檔檔名
        /// </summary>
        /// <param name="FileName"></param>
        public void SetLogFileName(string FileName)
        {
            // The writer thread reads this field on every pass, so setting an empty string pauses
            // writing while queued lines keep accumulating.
            this.LogFileName = FileName;
        }

        public string GetLogFileName()
        {
            return this.LogFileName;
        }

        public UtLog()
        {

            this.LogHandle = new IntPtr(0);
            m_Queue = new Queue<string>();
            // The writer loop starts as soon as the object is built, and it never ends on its own.
            LogSender = new System.Threading.Thread(this.Execute);
            // A background thread does not keep the process alive, so lines still queued when the
            // process exits are never written.
            LogSender.IsBackground = true;
            LogSender.Start();//線程持續執行中,只要緩存區有Log訊息就會持續發送
        }

        public void FindProgram()
        {
        }

        //LOG項舉例
        //日期時間(毫秒) 級別(Fatal/Error/Information)  類別(EventLog)    class(Main)   函數(CreateEvent)    訊息(訊息)
        //2017/06/19 18:47:16:2151   Event     TutorialLog     Main    CreateEvent     WatcherStart Event
        //2017/06/19 18:47:16:2151   Event     TutorialLog     Main    CreateEvent     JWatcher.Preset        
        /// <summary>
        /// CCD LOG
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="ClassName"></param>
        /// <param name="MethodName"></param>
        /// <param name="Message"></param>
        public void Add(LogType Type, string ClassName, string MethodName, string Message)
        {
            // Any LogType value not matched below keeps this label.
            string strType = "UnDefine";
            switch (Type)
            {
                case LogType.LogEvent:      strType = "Event";      break;
                case LogType.LogAlarm:      strType = "Alarm";      break;
                case LogType.LogDebug:      strType = "Debug";      break;
                case LogType.LogFlow:       strType = "Flow";       break;
                case LogType.LogSocket:     strType = "Socket";     break;
                case LogType.LogPPCSocket:  strType = "PPCSocket";  break;
                case LogType.LogJudge:      strType = "Judge";      break;
                case LogType.LogException:  strType = "Exception";  break;
                case LogType.LogTime:       strType = "Time";       break;
                case LogType.LogButton:     strType = "Button";     break;
                case LogType.Log3DCamera:   strType = "3DCamera";   break;
            }
            // The timestamp has four fractional-second digits followed by three spaces, and the
            // fields are joined by three spaces with two before the message, e.g. "2017/06/19
            // 18:47:16:2151   Event   Main   CreateEvent  WatcherStart Event".
            SendLog(System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss:ffff   ") + strType + "   " + ClassName + "   " + MethodName + "  " + Message);
        }
        /// <summary>
        /// MAIN LOG
        /// </summary>
        /// <param name="MainType"></param>
        /// <param name="ClassName"></param>
        /// <param name="MethodName"></param>
        /// <param name="Message"></param>
        public void Add(string MainType, string ClassName, string MethodName, string Message)
        {
            // MainType is written verbatim in place of the mapped LogType label.
            SendLog(System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss:ffff   ") +  MainType + "   " + ClassName + "   " + MethodName + "  " + Message);
        }

        /// <summary>
        /// 類似電文封包，每個Log Data就是一個字串
        /// 送Log放進緩存區
        /// </summary>
        /// <param name="Logs"></param>
        private void SendLog(string Logs)
        {
            lock (LogLock)
            {
                // The queue has no size limit, so it grows for as long as no file name is set.
                m_Queue.Enqueue(Logs);
            }
        }
        /// <summary>
        /// 線程持續執行中
        /// </summary>
        private void Execute()
        {
            while (true)
            {
                if (string.IsNullOrEmpty(LogFileName) == false)
                {
                    // All pending lines are drained before the next 10 ms sleep.
                    while (m_Queue.Count > 0)
                    {
                        string Buffer;
                        lock (LogLock)
                        {
                            // The lock is held through the file write as well, so Add callers
                            // block while a line is being written to disk.
                            Buffer = m_Queue.Dequeue();
                            try
                            {
                                // With append set to true the file is created if missing and
                                // extended otherwise, so reopening it for every line keeps earlier
                                // lines.
                                using (StreamWriter LogTXT = new StreamWriter(LogFileName, true, Encoding.Default))
                                {
                                    LogTXT.WriteLine(Buffer);
                                    LogTXT.Close();
                                }
                            }
                            catch (Exception)
                            {
                                //寫不進LOG檔時丟掉這一筆，線程繼續執行
                            }
                        }
                    }
                }
                // This sleep is what keeps an idle loop from spinning a CPU core.
                Thread.Sleep(10);
            }
        }

    }
}
