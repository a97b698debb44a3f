/*
 * Decodes zero-terminated ASCII byte buffers into strings and holds the shared UtLog instance that
 * the other classes write debug messages to.
 */
using System.Text;

namespace ObvoRo.CommonDefine
{
    public class Common
    {
        public static string GetStringFormByteArray(byte[] Datas)
        {
            int DataArrayMaxLength = 0;
            // Stops at the first zero byte, or at the array end if there is none;
            // {0x41,0x42,0x00,0x43} yields "AB".
            for (DataArrayMaxLength = 0; DataArrayMaxLength < Datas.Length; DataArrayMaxLength++)
            {
                if (Datas[DataArrayMaxLength] == 0x00)
                {
                    break;
                }
            }
            return System.Text.Encoding.ASCII.GetString(Datas, 0, DataArrayMaxLength);
        }

        #region Debug Parameter
        public static UtLog DebugMsg = new UtLog();        
        #endregion
    }
}
