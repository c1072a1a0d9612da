/*
 * Derives an eight-character machine code from the MAC address of the first IP-enabled network
 * adapter that WMI reports. GetUniqueCode removes the colons, reorders the hex digits twice with
 * AcrossReverse, takes eight of them and shifts each digit twice with Increase. GetCpuID reads the
 * processor ID from WMI instead.
 */
using System;
using System.Management;
using System.Text;

namespace UniqueCode
{
    /// <summary>
    /// 获取电脑唯一码
    /// 请勿修改本类
    /// 此类定义了按照移库型电子标签系统对唯一码的获取要求
    /// </summary>
    public class UniqueCode
    {
        #region CPU and Machine specific code

        /// <summary>  
        /// 字符串反转函数  
        /// </summary>  
        private static string AcrossReverse(string src)
        {
            StringBuilder sb = new StringBuilder(32);
            // Even indices are appended from the end first, then odd indices. Example: "ABCDEF"
            // gives E, C, A and then F, D, B, so "ECAFDB"; a second pass gives "DAEBFC".
            for (int i = src.Length - 2; i >= 0; i -= 2)
            {
                sb.Append(src[i]);
            }
            for (int i = src.Length - 1; i >= 0; i -= 2)
            {
                sb.Append(src[i]);
            }
            return sb.ToString();
        }

        /// <summary>  
        /// 对字母和数字的字符串进行加1操作  
        /// </summary>  
        private static string Increase(string src)
        {
            StringBuilder sb = new StringBuilder(32);
            char c, n;
            foreach (char c_loopVariable in src)
            {
                c = c_loopVariable;
                // Each character moves up by one, with '9' wrapping to '0' and 'Z' to 'A'. Applied
                // twice, '8' becomes '0' and hex 'F' becomes 'H'.
                n = (char)(c + 1);
                if (c == '9')
                    sb.Append('0');
                else if (c == 'Z')
                    sb.Append('A');
                else
                    sb.Append(n);
            }
            return sb.ToString();
        }

        /// <summary>  
        /// CPU编号  
        /// </summary>  
        private static string GetCpuID()
        {
            try
            {
                string cpuInfo = string.Empty;
                ManagementClass cimobject1 = new ManagementClass("Win32_Processor");
                ManagementObjectCollection moc1 = cimobject1.GetInstances();
                // Each processor overwrites cpuInfo, so on a machine with several processors the
                // last one's ID is returned.
                foreach (ManagementObject mo in moc1)
                    cpuInfo = mo.Properties["ProcessorId"].Value.ToString();
                moc1 = null;
                cimobject1 = null;
                return cpuInfo;
            }
            catch
            {
                return "unknow";
            }
        }

        /// <summary>  
        /// 根据网卡硬件地址获取唯一码  
        /// </summary>  
        /// <returns>返回由第一个可用网卡地址生成的唯一码</returns>
        public static string GetUniqueCode()
        {
            ManagementClass mc;
            ManagementObjectCollection moc;

            mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            moc = mc.GetInstances();

           

            string src, tmp;
            foreach (ManagementObject mo in moc)
            {
                // Only the first adapter with IPEnabled true is used; adapters checked before it
                // are disposed.
                if (Convert.ToBoolean(mo["IPEnabled"]) == true)
                {
                    tmp = mo["MacAddress"].ToString();
                    src = tmp.ToUpper().Replace(":", "");  //转化为大写并去掉:  
                    src = AcrossReverse(src);
                    src = AcrossReverse(src);
         
                    // The MAC string, 12 hex digits once the colons are removed, is long enough to
                    // take eight characters starting at index 2.
                    src = src.Substring(2, 8);
                    src = Increase(src);
                    src = Increase(src);
                    return src;
                }
                mo.Dispose();
            }
            throw new ApplicationException("无法检测到网络设备，请检查。");
        }
        #endregion
    }
}
