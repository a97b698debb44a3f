/*
 * Per-station scan parameters are held in parallel arrays indexed by a station ID, and motion
 * targets for an automatic run are derived from them: table start and end X, the number of camera
 * shots, and the Y position of every shot including a per-shot camera offset. When either
 * multi-strip flag is set, even IDs use the C strip settings and the top camera shift table, and
 * odd IDs use the S settings and the back shift table. UtProductInfo clamps the station count to
 * at least one and builds one UtProductData of that size. A small part-identity holder and a
 * rolling text buffer for inspection results sit alongside.
 */
using System;
using System.Linq;

namespace ObvoRo.Others
{
    public class UtProductInfo
    {
        /// <summary>
        /// Every array inside is sized by the clamped station count given to the constructor.
        /// </summary>
        public UtProductInfo.UtProductData PPCData;

        private int PpcMaxNumber = 4;
        public UtProductInfo(int PpcMaxNumber = 4)
        {
            // A zero or negative count becomes 1, so every array has at least one slot.
            if (PpcMaxNumber <= 0)
            {
                PpcMaxNumber = 1;
            }
            this.PpcMaxNumber = PpcMaxNumber;
            PPCData = new UtProductData(PpcMaxNumber);
        }

        public class UtVSData
        {
            /// <summary>
            /// 產品型號
            /// </summary>
            public string PartNumber { get; set; }
            /// <summary>
            /// LOT NUMBER
            /// </summary>
            public string LotNumber { get; set; }
            /// <summary>
            /// 產品序號
            /// </summary>
            public string SerialNumber { get; set; }
            /// <summary>
            /// 正反面
            /// </summary>
            public int FrontBack { get; set; }
            /// <summary>
            /// 產品序號組合
            /// </summary>
            public int SerialNumberCount { get; set; }
            
            public UtVSData()
            {
                PartNumber = "";
                LotNumber = "";
                SerialNumber = "";
                SerialNumberCount = 0;
                // FrontBack starts at 1 rather than 0, while every other field starts empty or
                // zero.
                FrontBack = 1;
            }
        }
        /// <summary>
        /// Every array is indexed by station ID from 0 to PpcMaxNum - 1, and an ID outside that
        /// range throws IndexOutOfRangeException. The multi-strip fields at the end default to
        /// false and 0 until set.
        /// </summary>
        public class UtProductData
        {
            private int PpcMaxNum;

            /// <summary>
            /// 帶掃描出來的高度
            /// </summary>
            public float[] m_State_Height { get; set; }
            
            /// <summary>
            /// 要拍針數
            /// </summary>
            public int[] m_State_ViewCount { get; set; }
            
            /// <summary>
            /// 要拍幾張圖
            /// </summary>
            public int[] m_State_ViewLneNum { get; set; }
            
            /// <summary>
            /// 拍攝寬度
            /// </summary>
            public int[] m_State_ViewWidth { get; set; }
            
            /// <summary>
            /// 重疊值
            /// </summary>
            public int[] m_State_OverPixel { get; set; }
            
            /// <summary>
            /// 需檢測寬度
            /// </summary>
            public float[] m_State_CheckWidth { get; set; }

            /// <summary>
            /// 檢測高度
            /// </summary>
            public float[] m_State_ZHeight { get; set; }
            
            /// <summary>
            /// DDA
            /// </summary>
            public float[] m_State_XStartPoint { get; set; }
            
            /// <summary>
            /// DDA
            /// </summary>
            public float[] m_State_YStartPoint { get; set; }
            
            /// <summary>
            /// DDA
            /// </summary>
            public float[] m_Pixelmm { get; set; }
            
            /// <summary>
            /// 水平重疊的圖數
            /// </summary>
            public float[] m_fHorOverPixels { get; set; }
            
            /// <summary>
            /// 上鏡頭CCD偏移量
            /// </summary>
            public float[] TopCCDShift;
            /// <summary>
            /// 下鏡頭CCD偏移量
            /// </summary>
            public float[] BackCCDShift;

            /// <summary>
            /// This holds the overlap from the latest Get_AutoRun_CCD_Shift call and is reset at
            /// the start of each call.
            /// </summary>
            private float fOver;

            public UtProductData(int PpcMaxNumber = 4)
            {
                PpcMaxNum = PpcMaxNumber;

                m_State_Height = new float[PpcMaxNumber];
                m_State_ViewCount = new int[PpcMaxNumber];
                m_State_ViewLneNum = new int[PpcMaxNumber];
                m_State_ViewWidth = new int[PpcMaxNumber];
                m_State_OverPixel = new int[PpcMaxNumber];
                m_State_CheckWidth = new float[PpcMaxNumber];
                m_State_ZHeight = new float[PpcMaxNumber];
                m_State_XStartPoint = new float[PpcMaxNumber];
                m_State_YStartPoint = new float[PpcMaxNumber];
                m_Pixelmm = new float[PpcMaxNumber];
                m_fHorOverPixels = new float[PpcMaxNumber];

                // The shift tables have a fixed 15 entries, so the shot index used to read them
                // must stay below 15, which means m_State_ViewCount must not exceed 15.
                TopCCDShift = new float[15];
                BackCCDShift = new float[15];

                fOver = 0;
            }
            /// <summary>
            /// 獲取結束X坐標
            /// </summary>
            public float Get_AutoRun_Table_End(int ID)
            {
                float fEnd = 0;

                // In strip mode the end X is the start plus a fixed scan length. Otherwise it is
                // start + Height × ViewLneNum + 2 × OverPixel × Pixelmm, e.g. 10 + 5 × 3 + 2 × 20
                // × 0.01 = 25.4.
                if(bMSScanCEnable || bMSScanSEnable)
                {
                    if(ID%2 == 0)
                    {
                        fEnd = m_State_XStartPoint[ID] + fMSScanCHeight;
                    }
                    else
                    {
                        fEnd = m_State_XStartPoint[ID] + fMSScanSHeight;
                    }
                }
                else
                {
                    fEnd = m_State_XStartPoint[ID] + m_State_Height[ID] * m_State_ViewLneNum[ID] + m_State_OverPixel[ID] * 2 * m_Pixelmm[ID];
                }

                return fEnd;
            }

            /// <summary>
            /// 獲取掃描次數
            /// </summary>
            public int Get_AutoRun_ScanNumber(int ID)
            {
                // The shot count is ViewCount × TripRegions, e.g. 4 + (3 - 1) × 4 = 12. With one
                // region it is ViewCount, and with zero regions it is 0.
                if (bMSScanCEnable || bMSScanSEnable)
                {
                    if (ID % 2 == 0)
                    {
                        return m_State_ViewCount[ID] + (nMSScanCTripRegions - 1) * m_State_ViewCount[ID];
                    }
                    else
                    {
                        return m_State_ViewCount[ID] + (nMSScanSTripRegions - 1) * m_State_ViewCount[ID];
                    }
                }
                else
                {
                    return m_State_ViewCount[ID];
                }
            }

            public float[] Get_AutoRun_CCD_Shift(int ID)
            {
                fOver = 0;
                float[] fPos;
                float fShift = 0;

                if (bMSScanCEnable || bMSScanSEnable)
                {
                    if(ID % 2 == 0)
                    {
                        // The array length matches Get_AutoRun_ScanNumber for the same ID, so both
                        // give the same shot count.
                        fPos = new float[m_State_ViewCount[ID] + (nMSScanCTripRegions - 1) * m_State_ViewCount[ID]];

                        // A value above 100 is taken as an overlap in pixels and converted to mm.
                        // Otherwise the overlap is chosen so that ViewCount shots of ViewWidth
                        // pixels span exactly CheckWidth, e.g. width 1000, 0.01 mm/pixel, 4 shots
                        // and 36 mm give (40 - 36) / 4 = 1 mm.
                        if (m_fHorOverPixels[ID] > 100)
                        {
                            fOver = m_fHorOverPixels[ID] * m_Pixelmm[ID];
                        }
                        else
                        {
                            // A nonzero total implies a nonzero ViewCount, so the division below
                            // cannot divide by zero. When the check fails, fOver stays 0.
                            if (m_State_ViewCount[ID] + (nMSScanCTripRegions - 1) * m_State_ViewCount[ID]!= 0)
                            {
                                fOver = (((float)m_State_ViewWidth[ID] * m_Pixelmm[ID] * (float)m_State_ViewCount[ID]) - m_State_CheckWidth[ID]) / (float)m_State_ViewCount[ID];
                            }
                        }

                        int iMutil = 0;
                        // Here i runs across all strips, and i % ViewCount restarts the
                        // shift-table index at each strip, so every strip reuses the same first
                        // ViewCount offsets.
                        for (int i = 0; i < m_State_ViewCount[ID] + (nMSScanCTripRegions - 1) * m_State_ViewCount[ID]; i++)
                        {
                            float fSet;
                            if (ID % 2 == 0)
                            {
                                fSet = TopCCDShift[i % m_State_ViewCount[ID]];
                            }
                            else
                            {
                                fSet = BackCCDShift[i % m_State_ViewCount[ID]];
                            }

                            // At each strip boundary the accumulated gap grows by one more
                            // fMSScanCTripGap.
                            if(i > 0 && i%m_State_ViewCount[ID] == 0)
                            {
                                iMutil++;
                                fShift = fMSScanCTripGap * iMutil;
                            }

                            // Each shot steps by ViewWidth × Pixelmm - fOver, less the strip gaps,
                            // plus its offset. With start 100, a step of 9, ViewCount 2 and a gap
                            // of 5, the positions are 100, 91, 77 and 68 before offsets.
                            fPos[i] = m_State_YStartPoint[ID] - (m_State_ViewWidth[ID] * m_Pixelmm[ID] * (float)i) + (fOver * (float)i) - fShift + fSet;
                        }
                    }
                    else
                    {
                        fPos = new float[m_State_ViewCount[ID] + (nMSScanSTripRegions - 1) * m_State_ViewCount[ID]];

                        if (m_fHorOverPixels[ID] > 100)
                        {
                            fOver = m_fHorOverPixels[ID] * m_Pixelmm[ID];
                        }
                        else
                        {
                            if (m_State_ViewCount[ID] + (nMSScanSTripRegions - 1) * m_State_ViewCount[ID] != 0)
                            {
                                fOver = (((float)m_State_ViewWidth[ID] * m_Pixelmm[ID] * (float)m_State_ViewCount[ID]) - m_State_CheckWidth[ID]) / (float)m_State_ViewCount[ID];
                            }
                        }

                        int iMutil = 0;
                        for (int i = 0; i < m_State_ViewCount[ID] + (nMSScanSTripRegions - 1) * m_State_ViewCount[ID]; i++)
                        {
                            float fSet;
                            if (ID % 2 == 0)
                            {
                                fSet = TopCCDShift[i % m_State_ViewCount[ID]];
                            }
                            else
                            {
                                fSet = BackCCDShift[i % m_State_ViewCount[ID]];
                            }

                            if (i > 0 && i % m_State_ViewCount[ID] == 0)
                            {
                                iMutil++;
                                fShift = fMSScanSTripGap * iMutil;
                            }
                            // On this side the strip gap is added rather than subtracted, so later
                            // strips shift the other way from the C side.
                            fPos[i] = m_State_YStartPoint[ID] - (m_State_ViewWidth[ID] * m_Pixelmm[ID] * (float)i) + (fOver * (float)i) + fShift + fSet;
                        }
                    }
                }
                else
                {
                    // Single-strip mode has exactly ViewCount shots, with no strip gap, and the
                    // shot index reads the shift table directly.
                    fPos = new float[m_State_ViewCount[ID]];

                    if (m_fHorOverPixels[ID] > 100)
                    {
                        fOver = m_fHorOverPixels[ID] * m_Pixelmm[ID];
                    }
                    else
                    {
                        if (m_State_ViewCount[ID] != 0)
                        {
                            fOver = (((float)m_State_ViewWidth[ID] * m_Pixelmm[ID] * (float)m_State_ViewCount[ID]) - m_State_CheckWidth[ID]) / (float)m_State_ViewCount[ID];
                        } 
                    }
                    
                    for (int i = 0; i < m_State_ViewCount[ID]; i++)
                    {
                        float fSet = 0;
                        if (ID % 2 == 0)
                        {
                            fSet = TopCCDShift[i];
                        }
                        else
                        {
                            fSet = BackCCDShift[i];
                        }
                        fPos[i] = m_State_YStartPoint[ID] - (m_State_ViewWidth[ID] * m_Pixelmm[ID] * (float)i) + (fOver * (float)i) + fSet;
                    }
                }

                return fPos;
            }

            /// <summary>
            /// 獲取開始X坐標
            /// </summary>
            public float Get_AutoRun_Table_Start(int ID)
            {
                // The start X is the configured value with no strip adjustment, unlike the end X.
                return m_State_XStartPoint[ID];
            }

            /// <summary>
            /// 獲取Z軸的高
            /// </summary>
            public float Get_AutoRun_Z_Height(int ID)
            {
                return m_State_ZHeight[ID];
            }

            /// <summary>
            /// If either enable flag is set, all three strip-aware methods switch into strip mode
            /// for every ID, using C values for even IDs and S values for odd IDs.
            /// </summary>
            public bool bMSScanCEnable;
            public float fMSScanCHeight;
            public int nMSScanCTripRegions;
            public float fMSScanCTripGap;
            public int nMSScanCPcsNumber;

            public bool bMSScanSEnable;
            public float fMSScanSHeight;
            public int nMSScanSTripRegions;
            public float fMSScanSTripGap;
            public int nMSScanSPcsNumber;
        }
        /// <summary>
        /// The buffer collects result lines and empties itself before it would exceed ten lines.
        /// </summary>
        public class InspResultTexts
        {
            private string datas;
            public string Datas
            {
                set
                {
                    datas = value;
                }
                get
                {
                    return datas;
                }
            }

            public InspResultTexts()
            {
                datas = "";
            }
            public void Add(string txt)
            {
                // After ten single-line adds the text holds ten '\n' characters and splits into 11
                // pieces, so the 11th add clears it first and leaves one line. Text that itself
                // contains newlines counts toward the limit.
                if (Datas.Split('\n').Count() > 10)
                {
                    Datas = "";
                }
                Datas = Datas + txt + System.Environment.NewLine;
            }
        }
    }
}
