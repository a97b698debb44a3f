/*
 * Runs a TCP server that accepts connections from a table of expected PPC addresses plus one
 * loopback client, and exchanges fixed-size framed packets with them. Connect starts the listener
 * and a polling thread that matches each incoming remote IP to a slot. It creates one
 * UtMessageReceiveAndSend per client, and each reads frames on its own thread. Received packets
 * and connect or disconnect notices all reach subscribers through SocketCallbackEvent, with
 * CallBackKind 0 for PPC slots and 1 for the local client. Closing a handler calls back into
 * UtMessageControl, which clears the slot and its connection flag.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Runtime.InteropServices;
using ObvoRo.CommonDefine;
namespace ObvoRo.MessageCenter
{         
    /// <summary>
    /// 通訊控制類，控制板子與PC連線與消息交換
    /// </summary>
    public class UtMessageControl
    {        
        #region Class Declare
        /// <summary>
        /// Accept loop started by Connect and ended in Dispose by clearing ConnectThreadContinuous
        /// and aborting it.
        /// </summary>
        private Thread ConnectThread = null;                                //用來監聽與連線Clinet的thread       
        /// <summary>
        /// One handler per PPC slot, indexed the same as PpcIp and PPC_Connecting; a null entry
        /// means the slot has no live client.
        /// </summary>
        private UtMessageReceiveAndSend[] ReceiveClass;         //線程Class        
        /// <summary>
        /// Handler for the single loopback client, which always reports itself with ID 10.
        /// </summary>
        private UtMessageReceiveAndSend LocalReceiveClass;         //本機線程Class
        private UtMessageReceiveAndSend ThreeDReceiveClass;         //量側機線程Class
        private TcpListener ServerSocket = null;                    //Server Socket
        #endregion
        #region Private Varibles
        private IPAddress IP;              //IP             
        private int Port;                                        //埠
        public int Socket_Connect_Max_Number { get; private set; }
        /// <summary>
        /// Expected remote IP per slot, filled with defaults in the constructor and replaceable
        /// through SetPpcIp; incoming connections are matched against it by exact string equality.
        /// </summary>
        private string[] PpcIp;
        private bool ConnectThreadContinuous = true;          //監聽與連線Clinet的thread是否繼續工作
        private string SocketControlName;
        #endregion
        #region Public Varibles
        public bool[] PPC_Connecting { get; private set; }      //用来紀錄PPC是否連線
        public bool Local_Connecting { get; private set; }      //用来紀錄Local是否連線       
        /// <summary>
        /// 設定PPC IP
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="Ip"></param>
        /// <returns></returns>
        public bool SetPpcIp(int ID,string Ip)
        {
            // Only the upper bound is checked here; a negative ID throws on the array write and
            // the catch turns that into false. The IP is stored only if IPAddress.TryParse accepts
            // it, and it is kept as the given text, which ContinueConnect compares with the remote
            // address string.
            if (ID >= Socket_Connect_Max_Number)
                return false;
            try
            {
                IPAddress IpAdr;
                if (IPAddress.TryParse(Ip, out IpAdr))
                {
                    PpcIp[ID] = Ip;
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }           
        }
        #endregion   
        #region Event
        /// <summary>
        /// Single notification path for received packets and connection changes: Index is the slot,
        /// or 10 for the local client, and CallBackKind is 0 for PPC slots and CallBackKindLocal
        /// for the loopback client.
        /// </summary>
        public delegate void SocketCallbackHandler(int Index, SocketPackageStru RMTInfo, int CallBackKind = 0);
        public event SocketCallbackHandler SocketCallbackEvent;
        #endregion 
        #region Public Declare
        /// <summary>
        /// True only while OnCloseConnect raises its disconnect notice, so a handler can read it
        /// during that call; the Local variant does the same for the loopback client.
        /// </summary>
        public bool SelfSendDisconnect=false;
        public bool SelfSendDisconnectLocal = false;
        #endregion
        #region private
        /// <summary>
        /// Slot i defaults to an address whose last octet is PpcIpStart + i, so with the default
        /// four slots those octets are 6 through 9.
        /// </summary>
        private int PpcIpStart = 6;
        private int CallBackKindLocal = 1;
        #endregion Private          
        /// <summary>
        /// 建構UtMessageControl
        /// </summary>
        /// <param name="SocketControlName"></param>
        /// <param name="MaxPpcNumber"></param>
        public UtMessageControl(string SocketControlName,int MaxPpcNumber = 4,int MaxSpecialPcNumber=1)
        {            
            // Sizes ReceiveClass, PPC_Connecting and PpcIp to MaxPpcNumber, so valid slot IDs run
            // from 0 to MaxPpcNumber - 1.
            this.SocketControlName = SocketControlName;           
            Socket_Connect_Max_Number = MaxPpcNumber;            
            ReceiveClass = new UtMessageReceiveAndSend[Socket_Connect_Max_Number];
            PPC_Connecting = new bool[Socket_Connect_Max_Number];
            PpcIp = new string[Socket_Connect_Max_Number];
            for (int i = 0; i < Socket_Connect_Max_Number; i++)
            {
                PpcIp[i] = "192.168.3." + (PpcIpStart + i).ToString();
            }
        }
        /// <summary>
        /// Stops the listener first so no new clients are accepted, then ends the accept thread,
        /// then closes each connected slot and the local client, sending each a disconnect packet.
        /// </summary>
        public void Dispose()
        {
            if (ServerSocket != null)
            {
                ServerSocket.Stop();
            }
            if (ConnectThread != null)
            {
                ConnectThreadContinuous = false;
                // Abort ends the loop without waiting out its one-second sleep; Join then waits
                // until the thread has actually exited.
                ConnectThread.Abort();
                ConnectThread.Join();   
            }
            for (int i = 0; i < Socket_Connect_Max_Number; i++)
            {
                if (PPC_Connecting[i])
                {
                    CloseConnect(i);
                }
            }
            CloseConnectLocal();
        }
        /// <summary>
        /// 建立連線，等待Client連線，並且轉換到另一個線程來監控特定端口的Client。
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <returns></returns> 
        public bool Connect(string ip, int port)
        {
            #region code
            // Parse throws on an invalid address and Start throws if the endpoint cannot be bound;
            // either is logged and reported as false. The accept thread is a background thread, so
            // it does not keep the process alive.
            try
            {
                IP = IPAddress.Parse(ip);
                Port = port;

                //開始監聽特定端口
                ServerSocket = new TcpListener(IP, Port);
                ServerSocket.Start();

                //監聽外來連線的線程
                ConnectThread = new Thread(ContinueConnect);
                ConnectThread.IsBackground = true;
                ConnectThread.Start();
                return true;                
            }
            catch (Exception ex)
            {
                Common.DebugMsg.Add(LogType.LogPPCSocket,"", "Connect ", "Connect Error:" + ex.Message);
                return false;
            }
            #endregion
        }

        /// <summary>
        /// 監聽並接受Client連線的線程方法
        /// </summary>
        private void ContinueConnect()
        {
            // Checks Pending before accepting, so AcceptTcpClient never blocks and the loop keeps
            // seeing changes to ConnectThreadContinuous.
            while (ConnectThreadContinuous)
            {
                try
                {
                    #region Receive
                    if (ServerSocket.Pending() == true)                           //如果有Client連線
                    {
                        TcpClient TmpClient = ServerSocket.AcceptTcpClient();
                        if (TmpClient.Connected == true)
                        {
                            string IpPort = TmpClient.Client.RemoteEndPoint.ToString();
                            // RemoteEndPoint text is address:port, and the part before the first
                            // colon is what gets matched.
                            string IP = IpPort.Split(':')[0];
                            Common.DebugMsg.Add(LogType.LogPPCSocket, "", "ContinueConnect", "Connect Success, Visitor IP:"+IP);
                            bool Matach = false;
                            #region Find Client
                            // The first slot whose configured IP equals the remote IP takes the
                            // client; a reconnect from the same address closes the previous
                            // handler, sending it a disconnect packet, before the new one replaces
                            // it.
                            for (int i = 0; i < Socket_Connect_Max_Number; i++)
                            {
                                if (IP == PpcIp[i])
                                {
                                    if (ReceiveClass[i] != null)
                                    {
                                        CloseConnect(i);//關閉原本的連線
                                    }
                                    ReceiveClass[i] = new UtMessageReceiveAndSend(i, TmpClient);//建立線程
                                    // These subscriptions route this client's packets to
                                    // OnReceiveData and its closure to OnCloseConnect, both with
                                    // slot i as the index.
                                    ReceiveClass[i].ReceiveCallbackEvent +=new UtMessageReceiveAndSend.ReceiveCallbackHandler(OnReceiveData);
                                    ReceiveClass[i].ClientCloseCallbackEvent +=new UtMessageReceiveAndSend.ClientCloseCallbackHandler(OnCloseConnect);
                                    PPC_Connecting[i] = true;                                   
                                    // Subscribers receive SOCKET_CONNECT as a packet whose only
                                    // set field is cType.
                                    SendMainFormPPCConnect(i, (byte)RemoteConstant.SOCKET_CONNECT);//連線
                                    Matach = true;
                                    break;
                                }
                            }
                            #endregion

                            #region Find Local
                            // Only a loopback client that matched no slot becomes the local
                            // client, and a newer one replaces the old one the same way slots do.
                            if (Matach == false && IP == "127.0.0.1")
                            {
                                if (LocalReceiveClass != null)
                                {
                                    CloseConnectLocal();//關閉原本的連線
                                }
                                LocalReceiveClass = new UtMessageReceiveAndSend(10, TmpClient);//建立線程
                                LocalReceiveClass.ReceiveCallbackEvent += new UtMessageReceiveAndSend.ReceiveCallbackHandler(OnReceiveDataLocal);
                                LocalReceiveClass.ClientCloseCallbackEvent += new UtMessageReceiveAndSend.ClientCloseCallbackHandler(OnCloseConnectLocal);
                                Local_Connecting = true;                               
                                SendMainFormPPCConnectLocal(10, (byte)RemoteConstant.SOCKET_CONNECT);//連線
                                Matach = true;
                            }
                            #endregion
                            // A client from any other address is logged and not stored in any
                            // slot.
                            if (Matach == false)
                            {
                                Common.DebugMsg.Add(LogType.LogPPCSocket, "", "ContinueConnect", "UnKnowed Visitor IP, Connect Cancel!");
                                continue;
                            }
                        }                        
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    Common.DebugMsg.Add(LogType.LogPPCSocket, "", "ContinueConnect", "Socket Connect Error When Building Connection. ERROR MESSAGE:" + ex.Message);
                }
                // The loop waits one second after every pass, whether or not it accepted anything,
                // so at most one connection is accepted per second.
                Thread.Sleep(1000);
            }
        }                
        private void OnReceiveData(int Index, SocketPackageStru RMTInfo)
        {
            // Every packet goes to subscribers before any action, so a SOCKET_DISCONNECT is
            // reported first; only then is the slot closed, and a disconnect packet is sent back
            // because the second argument is true.
            if (SocketCallbackEvent != null)
            {
                SocketCallbackEvent(Index,RMTInfo);
            }
            if (RMTInfo.cType == RemoteConstant.SOCKET_DISCONNECT)
            {
                CloseConnect(Index, true);
            }
        }
        private void OnReceiveDataLocal(int Index, SocketPackageStru RMTInfo)
        {
            // Same flow as OnReceiveData for the loopback client, with callbacks tagged
            // CallBackKindLocal.
            if (SocketCallbackEvent != null)
            {
                SocketCallbackEvent(Index, RMTInfo, CallBackKindLocal);
            }
            if (RMTInfo.cType == RemoteConstant.SOCKET_DISCONNECT)
            {
                CloseConnectLocal(Index, true);
            }
        }    
        /// <summary>
        /// 送出封包
        /// </summary>
        /// <param name="ID">PPC_ID</param>
        /// <param name="cType">Command</param>
        /// <param name="pData">Data</param>
        /// <param name="nSize">data 長度</param>
        public void SendData(int ID, char cType, byte[] pData, int nSize)
        {
            // A null slot or an out-of-range ID throws inside the try and is only logged, so the
            // caller gets no sign that nothing was sent.
            try
            {
                ReceiveClass[ID].SendData(cType, pData, nSize);
            }
            catch (Exception ex)
            {
                Common.DebugMsg.Add(LogType.LogPPCSocket, "", "SendData",ex.Message);                
            }
        }
        public void SendDataLocal(int ID,char cType, byte[] pData, int nSize)
        {
            try
            {
                // ID is not read; data always goes to the single local handler, and a missing
                // handler is only logged.
                LocalReceiveClass.SendData(cType, pData, nSize);
            }
            catch (Exception ex)
            {
                Common.DebugMsg.Add(LogType.LogPPCSocket, "", "SendData", ex.Message);
            }
        }
        
        /// <summary>
        /// 關閉對應的Client
        /// </summary>
        /// <param name="CloseID"></param>
        public void CloseConnect(int CloseID,bool SendDisconectToRemote=true)
        {
            // Does nothing when the slot is empty. Otherwise it optionally sends SOCKET_DISCONNECT
            // carrying one zero byte, then closes the handler, whose close callback runs
            // OnCloseConnect to clear this slot.
            if (ReceiveClass[CloseID] != null)
            {
                if (SendDisconectToRemote==true)
                {
                    SendData(CloseID, RemoteConstant.SOCKET_DISCONNECT, new byte[1], 1);//通知送出端斷線
                }                
                ReceiveClass[CloseID].CloseConnection();
            }            
        }
        public void CloseConnectLocal(int CloseID=0, bool SendDisconectToRemote = true)
        {
            // Local counterpart of CloseConnect; CloseID only reaches SendDataLocal, which does
            // not read it.
            if (LocalReceiveClass != null)
            {
                if (SendDisconectToRemote == true)
                {
                    SendDataLocal(CloseID, RemoteConstant.SOCKET_DISCONNECT, new byte[1], 1);//通知送出端斷線
                }
                LocalReceiveClass.CloseConnection();
            }
        }
        private void OnCloseConnect(int CloseID)
        {           
            // Runs from the handler's CloseConnection. The disconnect notice is raised while
            // SelfSendDisconnect is true, then the slot is marked disconnected and its handler
            // dropped, so the next connection from that IP starts with a new handler.
            SelfSendDisconnect = true;
            SendMainFormPPCConnect(CloseID, (byte)RemoteConstant.SOCKET_DISCONNECT);//斷線
            SelfSendDisconnect = false;
            PPC_Connecting[CloseID] = false;
            Common.DebugMsg.Add(LogType.LogPPCSocket, "", "OnCloseConnect","Detect ID: "+ CloseID.ToString() + " disconnect");
            ReceiveClass[CloseID]=null;
        }
        private void OnCloseConnectLocal(int CloseID)
        {
            SelfSendDisconnectLocal = true;
            SendMainFormPPCConnectLocal(CloseID, (byte)RemoteConstant.SOCKET_DISCONNECT);//斷線
            SelfSendDisconnectLocal = false;
            Local_Connecting = false;
            LocalReceiveClass = null;
        }
        private void SendMainFormPPCConnect(int ID, byte Cmd)
        {
            // Wraps a connection-state command in an otherwise default packet and raises it with
            // CallBackKind 0.
            SocketPackageStru CmdRMT = new SocketPackageStru();
            CmdRMT.cType = Cmd;
            if (SocketCallbackEvent != null)
            {
                SocketCallbackEvent(ID, CmdRMT);
            }
        }
        private void SendMainFormPPCConnectLocal(int ID, byte Cmd)
        {
            SocketPackageStru CmdRMT = new SocketPackageStru();
            CmdRMT.cType = Cmd;
            if (SocketCallbackEvent != null)
            {
                SocketCallbackEvent(ID, CmdRMT,CallBackKindLocal);
            }
        }
    }    
    /// <summary>
    /// Owns one accepted TcpClient: a background thread parses incoming frames, and SendData writes
    /// outgoing frames in the same layout.
    /// </summary>
    internal class UtMessageReceiveAndSend                                                  //處理連線完成之Socket
    {                
        #region Declare
        public TcpClient Client;
        private Thread ReceiveThread;
        private NetworkStream m_NetStream;
        public int ID { get; private set; }
        public string IP { get; private set; }
        #endregion
        #region Event
        /// <summary>
        /// These are plain delegate fields that UtMessageControl attaches with +=; CloseConnection
        /// invokes ClientCloseCallbackEvent directly, so it must be attached before the connection
        /// can close.
        /// </summary>
        public ReceiveCallbackHandler ReceiveCallbackEvent;
        public ClientCloseCallbackHandler ClientCloseCallbackEvent;
        #endregion
        #region Public Vraible
        /// <summary>
        /// Its length fixes the frame size: SendData always writes the whole buffer, and
        /// ReceiveData consumes one frame per m_bufSend.Length bytes.
        /// </summary>
        public byte[] m_bufSend=new byte[4103];
        /// <summary>
        /// Bytes of an incomplete frame stay at the start of this buffer between reads.
        /// </summary>
        public byte[] m_bufRcv=new byte[Constant.MAX_RECEIVEBUFFER];
        /// <summary>
        /// A single instance is filled for every parsed frame and passed to ReceiveCallbackEvent
        /// each time.
        /// </summary>
        public SocketPackageStru m_ReceiveCommand=new SocketPackageStru();
        #endregion
        
        public UtMessageReceiveAndSend(int ID, TcpClient Client)
        {
            this.ID = ID;
            this.Client = Client;
            // The remote address is taken from the address:port text before the receive thread
            // starts.
            string ClientIPAndPort = Client.Client.RemoteEndPoint.ToString();
            IP = ClientIPAndPort.Split(':')[0];
            ReceiveThread = new Thread(ReceiveData);
            ReceiveThread.IsBackground = true;
            ReceiveThread.Start();            
        }
        private void ReceiveData()
        {
            int iKeep = 0;                                                  //上次讀到但未成包的byte數
            try
            {
                while (true)
                {
                    if (Client.Connected)
                    {
                        #region Read
                        m_NetStream = Client.GetStream();                        
                        int iLeft = 0;
                        int iBufPos = 0;
                        if (m_NetStream.CanRead)
                        {
                         
                            // Only the area after the kept bytes is cleared and filled, so a
                            // partial frame from the previous read stays in front of the new data.
                            Array.Clear(m_bufRcv, iKeep, m_bufRcv.Length - iKeep);
                            try
                            {
                                iLeft = m_NetStream.Read(m_bufRcv, iKeep, m_bufRcv.Length - iKeep);
                            }
                            catch (Exception ex)
                            {
                                Common.DebugMsg.Add(LogType.LogPPCSocket, "", "ReceiveData", "Detect Connect Fail :" + ex.Message);                                
                                CloseConnection();
                            }
                            iBufPos = 0;
                            // A zero-byte read means the peer has closed the stream.
                            if (iLeft == 0)
                            {
                                Console.WriteLine("Loss Connect");
                                CloseConnection();
                            }
                            iLeft += iKeep;
                            // Parsing continues while at least one whole frame's worth of bytes
                            // remains.
                            while (iLeft >= m_bufSend.Length)
                            {
                                #region 計算取到第幾個包
                                // Keeps the parse position inside the receive buffer.
                                if (iBufPos >= m_bufRcv.Length - 1)
                                {
                                    break;
                                }
                                #endregion
                                #region 解析封包              
                                // A frame must begin with PACKAGE_StartByte; any other byte is
                                // skipped one at a time until a start byte is found, so the stream
                                // can realign after stray bytes.
                                if (m_bufRcv[iBufPos] == RemoteConstant.PACKAGE_StartByte)
                                {
                                    m_ReceiveCommand.cStartByte = m_bufRcv[iBufPos];
                                    iBufPos++;
                                    m_ReceiveCommand.cType = m_bufRcv[iBufPos];
                                    iBufPos++;
                                    // The length is read with BitConverter, as SendData wrote it,
                                    // and the data area is then copied in full whatever nLen says.
                                    m_ReceiveCommand.nLen = System.BitConverter.ToInt32(m_bufRcv, iBufPos);
                                    iBufPos += 4;
                                    Array.Copy(m_bufRcv, iBufPos, m_ReceiveCommand.pDataBuf, 0, m_ReceiveCommand.pDataBuf.Length);
                                    iBufPos += m_ReceiveCommand.pDataBuf.Length;
                                    m_ReceiveCommand.cEndByte = m_bufRcv[iBufPos];
                                    iBufPos++;

                                    if (m_ReceiveCommand.cStartByte == RemoteConstant.PACKAGE_StartByte)
                                    {
                                        // A parsed frame reduces iLeft by a full frame size, while
                                        // the skip branch reduces it by one byte.
                                        iLeft -= m_bufSend.Length;
                                        if (ReceiveCallbackEvent != null)
                                        {
                                            ReceiveCallbackEvent(ID, m_ReceiveCommand);
                                        }
                                    }
                                }
                                else
                                {
                                    iBufPos++; iLeft--;
                                }
                                #endregion
                            }
                            Array.Copy(m_bufRcv, iBufPos, m_bufRcv, 0, iLeft);  //未成包的byte留到下次讀取
                            iKeep = iLeft;
                        }
                        else
                        {
                            Common.DebugMsg.Add(LogType.LogPPCSocket, "", "ReceiveData", "m_NetStream.CanRead Fail");
                            CloseConnection();
                        }
                        #endregion
                        Thread.Sleep(10);
                        Console.WriteLine("ReceiveData Continue");
                    }
                }
            }
            catch (SocketException ex)
            {
                // A socket error ends the receive loop and closes the connection.
                Common.DebugMsg.Add(LogType.LogPPCSocket, "", "ReceiveData", ex.ErrorCode.ToString());                
                CloseConnection();
            }
        }
        #region Data Format转换
        [DllImport("msvcrt.dll")]
        private static extern IntPtr memcpy(IntPtr dest, IntPtr src, int count);

        [DllImport("msvcrt.dll")]
        private static extern IntPtr memset(IntPtr dest, int value, int count);
        /// <summary>
        /// 送出資料
        /// </summary>
        /// <param name="cType">Command</param>
        /// <param name="pData">Data</param>
        /// <param name="nSize">Data長度</param>
        public unsafe void SendData(char cType, byte[] pData, int nSize)
        {
            // Copies the first nSize bytes of pData into the packet's data buffer with memcpy,
            // then lays the packet out in m_bufSend in the order ReceiveData parses it. memcpy
            // does no bounds check, so nSize must not exceed pData's length or the data buffer's
            // length; nSize 0 skips the copy.
            SocketPackageStru m_TxData = new SocketPackageStru();
            m_TxData.cStartByte = (byte)RemoteConstant.PACKAGE_StartByte;
            m_TxData.cEndByte = (byte)RemoteConstant.PACKAGE_EndByte;
            m_TxData.nLen = nSize;
            m_TxData.cType = (byte)cType;
            if (nSize != 0)
            {
                fixed (byte* pSrc = pData)
                {
                    fixed (byte* pDest = &m_TxData.pDataBuf[0])
                    {
                        memcpy((IntPtr)pDest, (IntPtr)pSrc, nSize);
                    }
                }
            }
            // Clearing first leaves every byte not written below at zero, including the unused
            // tail of the data area.
            Array.Clear(m_bufSend, 0, m_bufSend.Length);
            int iAccStringLen = 0;
            #region structure資料format轉換成byte[]
            // Each one-byte field passes through an Int16 and only its first byte is copied, which
            // is the value's low byte on little-endian hosts.
            Array.Copy(BitConverter.GetBytes((Int16)(m_TxData.cStartByte)), 0, m_bufSend, iAccStringLen, 1);
            iAccStringLen++;
            Array.Copy(BitConverter.GetBytes((Int16)(m_TxData.cType)), 0, m_bufSend, iAccStringLen, 1);
            iAccStringLen++;
            // The length takes Marshal.SizeOf(int), 4 bytes, in BitConverter's byte order.
            Array.Copy(BitConverter.GetBytes(m_TxData.nLen), 0, m_bufSend, iAccStringLen, Marshal.SizeOf(m_TxData.nLen));
            iAccStringLen += Marshal.SizeOf(m_TxData.nLen);

            Array.Copy(m_TxData.pDataBuf, 0, m_bufSend, iAccStringLen, m_TxData.pDataBuf.Length);
            iAccStringLen += m_TxData.pDataBuf.Length;
            Array.Copy(BitConverter.GetBytes((Int16)(m_TxData.cEndByte)), 0, m_bufSend, iAccStringLen, 1);
            try
            {
                m_NetStream = Client.GetStream();
                if (m_NetStream.CanWrite)
                {
                    // The whole buffer is written, so every frame has the same size regardless of
                    // nSize.
                    m_NetStream.Write(m_bufSend, 0, m_bufSend.Length);
                    m_NetStream.Flush();
                }
            }
            catch (Exception ex)
            {                
                // Write failures are logged, and the caller is not told.
                Common.DebugMsg.Add(LogType.LogPPCSocket, "", "SendData","Delete Client" + ex.Message);
                return;
            }
            #endregion
        }
        #endregion
        public delegate void ReceiveCallbackHandler(int Index, SocketPackageStru RMTInfo);
        public delegate void ClientCloseCallbackHandler(int CloseID);
        public void CloseConnection()
        {
            // Closes the stream and client, then notifies the owner so it clears its slot, and
            // finally aborts the receive thread and drops both buffers.
            m_NetStream.Close();
            Client.Close();
            ClientCloseCallbackEvent(ID);
            if (ReceiveThread != null)
            {
                ReceiveThread.Abort();
                m_bufSend = null;
                m_bufRcv = null;
            }
        }
    }
}
