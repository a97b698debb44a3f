using ObvoRo.CommonDefine;

namespace ObvoRo.Others
{
    /// <summary>
    /// Every instance method reads and writes the static ThreeDDectorControl, never this, so all
    /// instances share one set of values and InitialThreeDDectorControl must run before any setter
    /// or getter, or they throw NullReferenceException.
    /// </summary>
    public class ZenvinorDetectorControl
    {
        /// <summary>
        /// InitialThreeDDectorControl replaces this instance and drops every value set before;
        /// ThreeD_TableShift is static and survives it.
        /// </summary>
        public static ZenvinorDetectorControl ThreeDDectorControl;

        public int ThreeD_DataView;//当前的view
        /// <summary>
        /// InitialTableShift sizes ThreeD_TableShift from this value, so set it first; changing it
        /// later does not resize the array.
        /// </summary>
        public int ThreeD_ScanNumber;//扫描次数
        public int ThreeD_OverLapPixels;//重叠的像素-负数
        public int ThreeD_ViewPitch;
        public int ThreeD_ViewLength;//view长度  固件因素，想变更相机长度，连专业厂家都不行

        public float ThreeD_CameraStartX;//相机定位起始点-x
        public float ThreeD_CameraStartY;//相机定位起始点-y
        /// <summary>
        /// SetTableShift stores the caller's array and GetThreeDTableShift returns that same array,
        /// so a change through one reference shows in the other.
        /// </summary>
        public static float[] ThreeD_TableShift;

        public bool bThreeD_StartEnd;
        public float ThreeD_CameraZPos;
        /// <summary>
        /// Kept as given; GetThreeD_Resolution divides it by 1000 and the scan length uses that
        /// scaled value.
        /// </summary>
        public float ThreeD_CameraResolution;
        public string sMaterialNo;//料号
        public string sBatNo;//批号
        public string serialNo;//序号
        public string sOrderNo;

        public bool AutoRunFlag;//自动模式判决
        public int InspCurPieceOrNot;//当前的片是否不检的判断信息（0：不检，1：检测）

        /// <summary>
        /// 设置3d相机Resolution
        /// </summary>
        /// <param name="_Resolution"></param>
        public void SetThreeD_Resolution(float _Resolution) { ThreeDDectorControl.ThreeD_CameraResolution = _Resolution; }

        /// <summary>
        /// 设置3d相机sMaterialNo
        /// </summary>
        /// <param name="_MaterialNo"></param>
        public void SetThreeD_MaterialNo(string _MaterialNo) { ThreeDDectorControl.sMaterialNo = _MaterialNo; }

        /// <summary>
        /// 设置3d相机sBatNo
        /// </summary>
        /// <param name="_BatNo"></param>
        public void SetThreeD_BatNo(string _BatNo) { ThreeDDectorControl.sBatNo = _BatNo; }

        /// <summary>
        /// 设置3d相机serialNo
        /// </summary>
        /// <param name="_serialNo"></param>
        public void SetThreeD_serialNo(string _serialNo) { ThreeDDectorControl.serialNo = _serialNo; }

        /// <summary>
        /// 设置3d相机sOrderNo
        /// </summary>
        /// <param name="_sOrderNo"></param>
        public void SetThreeD_OrderNo(string _sOrderNo) { ThreeDDectorControl.sOrderNo = _sOrderNo; }

        /// <summary>
        /// 设置3d相机开启关闭信息
        /// </summary>
        /// <param name="_bStartEnd"></param>
        public void SetThreeD_StartEnd(bool _bStartEnd) { ThreeDDectorControl.bThreeD_StartEnd = _bStartEnd; }

        /// <summary>
        /// 设置扫描View
        /// </summary>
        /// <param name="_ViewNum"></param>
        public void SetView(int _ViewNum) { ThreeDDectorControl.ThreeD_DataView = _ViewNum; }

         /// <summary>
         /// 设置扫描次数
         /// </summary>
         /// <param name="_ScanNumber"></param>
        public void SetScanNumber(int _ScanNumber) { ThreeDDectorControl.ThreeD_ScanNumber = _ScanNumber; }

         /// <summary>
         /// 设置重叠的像素数量
         /// </summary>
         /// <param name="_OverLapPixels"></param>
        public void SetOverLapPixels(int _OverLapPixels) { ThreeDDectorControl.ThreeD_OverLapPixels = _OverLapPixels; }


         /// <summary>
         /// 设置垂直两次Scan的点的距离
         /// </summary>
         /// <param name="_ViewPitch"></param>
         public void SetViewPitch(int _ViewPitch) { ThreeDDectorControl.ThreeD_ViewPitch = _ViewPitch; }

        /// <summary>
        /// 设置当次Vew的长度
        /// </summary>
        /// <param name="_ViewLength"></param>
        public void SetViewLength(int _ViewLength) { ThreeDDectorControl.ThreeD_ViewLength = _ViewLength; }

        /// <summary>
        /// 设置相机起始点X轴
        /// </summary>
        /// <param name="_CameraStartX"></param>
        public void SetCameraStartX(float _CameraStartX) { ThreeDDectorControl.ThreeD_CameraStartX = _CameraStartX; }

        /// <summary>
        /// 设置相机起始点Y轴
        /// </summary>
        /// <param name="_CameraStartY"></param>
        public void SetCameraStartY(float _CameraStartY) { ThreeDDectorControl.ThreeD_CameraStartY = _CameraStartY; }

        /// <summary>
        /// 设置相机起始点Z轴
        /// </summary>
        /// <param name="_CameraStartZ"></param>
        public void SetCameraStartZ(float _CameraStartZ) { ThreeDDectorControl.ThreeD_CameraZPos = _CameraStartZ; }

        /// <summary>
        /// 设置ThreeD_TableShift
        /// </summary>
        /// <param name="_TableShift"></param>
        public void SetTableShift(float[] _TableShift) { ThreeD_TableShift = _TableShift; }

        /// <summary>
        /// 设置自动模式的Flag
        /// </summary>
        /// <param name="_AutoRunFlag"></param>
        public void SetAutoRunFlag(bool _AutoRunFlag) { ThreeDDectorControl.AutoRunFlag = _AutoRunFlag; }

        /// <summary>
        /// 设置当前检测片是否需要检测的Flag
        /// </summary>
        /// <param name="_InspCurPieceOrNot"></param>
        public void SetInspCurPieceOrNot(int _InspCurPieceOrNot) { ThreeDDectorControl.InspCurPieceOrNot = _InspCurPieceOrNot; }

        /// <summary>
        /// 3d相机 ViewNum
        /// </summary>
        /// <returns></returns>
        public int GetThreeDViewNum() { return ThreeDDectorControl.ThreeD_DataView; }

        /// <summary>
        /// 3d相机 ScanNumber
        /// </summary>
        /// <returns></returns>
        public int GetThreeDScanNumber() { return ThreeDDectorControl.ThreeD_ScanNumber; }

        /// <summary>
        /// 3d相机 OverLapPixels
        /// </summary>
        /// <returns></returns>
        public int GetThreeDOverLapPixels() { return ThreeDDectorControl.ThreeD_OverLapPixels; }

        /// <summary>
        ///3d相机 ViewPitch
        /// </summary>
        /// <returns></returns>
        public int GetThreeDViewPitch() { return ThreeDDectorControl.ThreeD_ViewPitch; }

        /// <summary>
        /// 3d相机 ViewLength
        /// </summary>
        /// <returns></returns>
        public int GetThreeDViewLength() { return ThreeDDectorControl.ThreeD_ViewLength; }

        /// <summary>
        /// 3d相机CameraStartX位置
        /// </summary>
        /// <returns></returns>
        public float GetThreeDCameraStartX() { return ThreeDDectorControl.ThreeD_CameraStartX; }

        /// <summary>
        /// 3d相机CameraStartY位置
        /// </summary>
        /// <returns></returns>
        public float GetThreeDCameraStartY() { return ThreeDDectorControl.ThreeD_CameraStartY; }

        /// <summary>
        /// 3d相机TableShift位置
        /// </summary>
        /// <returns></returns>
        public float[] GetThreeDTableShift() { return ThreeD_TableShift; }

        /// <summary>
        /// 3d相机总的扫描范围
        /// </summary>
        /// <returns></returns>
        public float Get3DDectorScanLength()
        {
            // An end Y, not a length: start plus ViewLength times the view count at the scaled
            // resolution. Start 50, length 2000, 3 views, resolution 10 gives 50 + 2000 * 3 * 0.01
            // = 110. The float cast makes the product float, so it cannot overflow int.
            // GetThreeDCameraEndPos returns this value.
            float _fLength = ThreeDDectorControl.ThreeD_CameraStartY +
                             ThreeDDectorControl.ThreeD_ViewLength * (float)ThreeDDectorControl.ThreeD_DataView * GetThreeD_Resolution();
            return _fLength;
        }

        /// <summary>
        /// 3d相机相机Y轴初始坐标
        /// </summary>
        /// <returns></returns>
        public float GetThreeDCameraStartPos() { return ThreeDDectorControl.ThreeD_CameraStartY; }

        /// <summary>
        /// 3d相机结束坐标
        /// </summary>
        /// <returns></returns>
        public float GetThreeDCameraEndPos() { return ThreeDDectorControl.Get3DDectorScanLength(); }

        /// <summary>
        /// 3d相机Z轴坐标
        /// </summary>
        /// <returns></returns>
        public float GetThreeDCameraZPos() { return ThreeDDectorControl.ThreeD_CameraZPos; }

        /// <summary>
        /// 3d相机构造函数
        /// </summary>
        public void InitialThreeDDectorControl() { ThreeDDectorControl = new ZenvinorDetectorControl(); }

        /// <summary>
        /// 初始化ThreeD_TableShift
        /// </summary>
        public void InitialTableShift() { ThreeD_TableShift = new float[ThreeDDectorControl.ThreeD_ScanNumber]; }

        /// <summary>
        /// 3d相机当前分辨率
        /// </summary>
        /// <returns></returns>
        public float GetThreeD_Resolution() { return ThreeDDectorControl.ThreeD_CameraResolution / 1000; }

        /// <summary>
        /// Check自动模式Flag
        /// </summary>
        /// <returns></returns>
        public bool CheckAutoRunFlagRespond() { return ThreeDDectorControl.AutoRunFlag; }

        /// <summary>
        /// Check当前检测片是否需要检测
        /// </summary>
        /// <returns></returns>
        public int CheckThreeD_InspCurPieceOrNot() { return ThreeDDectorControl.InspCurPieceOrNot; }

       /// <summary>
       /// Check料号
       /// </summary>
       /// <returns></returns>
        public string GetThreeD_MaterialNo() { return ThreeDDectorControl.sMaterialNo; }

        /// <summary>
        /// Check批号 
        /// </summary>
        /// <returns></returns>
        public string GetThreeD_BatNo() { return ThreeDDectorControl.sBatNo; }

        /// <summary>
        /// Check序号
        /// </summary>
        /// <returns></returns>
        public string GetThreeD_serialNo() { return ThreeDDectorControl.serialNo; }

        /// <summary>
        /// Check订单号
        /// </summary>
        /// <returns></returns>
        public string GetThreeD_OrderNo() { return ThreeDDectorControl.sOrderNo; }
    }
}
