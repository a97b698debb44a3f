/*
 * Holds per-run flow parameters: user-entered part, lot and serial identifiers, plus two parallel
 * port groups, each with scan, table, height and CCD-shift values. UtFlowControl only clamps the
 * PPC count and builds the FlowData instance whose shift arrays are sized by it.
 */
namespace ObvoRo.Others
{
    public class UtFlowControl
    {
        internal FlowData Data;
        private int PpcMaxNumber = 4;
        public UtFlowControl(int PpcMaxNumber=4)
        {            
            // A zero or negative count becomes 1, so both shift arrays always have at least one
            // element; the clamped parameter is then used for both the field and FlowData.
            if(PpcMaxNumber<=0){
                 PpcMaxNumber=1;
             }            
             this.PpcMaxNumber =PpcMaxNumber;
             Data=new FlowData( PpcMaxNumber);                   
        }
        #region FlowData
        internal class FlowData
        {
            #region Para For Coater
            public string User_Input_PartNumber { get; set; }
            public string User_Input_LotNumber { get; set; }
            public string User_Input_SerialNumber { get; set; }
            public int User_Input_FrontBack { get; set; }
            /// <summary>
            /// Set to the PPC count passed in, which also sizes both CCD shift arrays.
            /// </summary>
            public int PPC_Connect_Max { get; set; } //可接受到的封包
            #region Port 1
            public int Port1_ScanNumber { get; set; }
            public float Port1_Table_Start { get; set; }
            public float Port1_Table_End { get; set; }
            //2D cal CCD Shift
            public float[] Port1_CCD_Shift { get; set; }
            //Hight sencing value
            public float Port1_Z { get; set; }
            public int Port1_iPPC { get; set; }
            public int Port1_iStation { get; set; }
            #endregion Port 1
            #region Port 2
            public int Port2_ScanNumber { get; set; }
            public float Port2_Table_Start { get; set; }
            public float Port2_Table_End { get; set; }
            //2D cal CCD Shift
            public float[] Port2_CCD_Shift { get; set; }
            //Hight sencing value
            public float Port2_Z { get; set; }
            public int Port2_iPPC { get; set; }
            public int Port2_iStation { get; set; }
            #endregion Port 2
            #endregion Para For Coater
            /// <summary>
            /// Flow Data中可接受到的最大PPC數
            /// </summary>
            /// <param name="MaxNumber"></param>
            public FlowData(int MaxNumber)
            {
                // Both ports start with ScanNumber 2 and zeroed table, height and station values,
                // and differ only in iPPC: 0 for port 1 and 1 for port 2.
                PPC_Connect_Max = MaxNumber;
                #region Port 1
                Port1_ScanNumber = 2;
                Port1_Table_Start = 0;
                Port1_Table_End = 0;
                // One shift value per PPC, indexed 0 to MaxNumber - 1 and initially all zero.
                Port1_CCD_Shift = new float[MaxNumber];
                Port1_Z = 0;
                Port1_iPPC = 0;
                Port1_iStation = 0;
                #endregion
                #region Port 2
                Port2_ScanNumber = 2;
                Port2_Table_Start = 0;
                Port2_Table_End = 0;
                Port2_CCD_Shift =new float[MaxNumber];
                Port2_Z = 0;
                Port2_iPPC = 1;
                Port2_iStation = 0;
                #endregion Port 2

            }
        }
        #endregion
    }
}
