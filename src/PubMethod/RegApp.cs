/*
 * Derives a numeric machine code from the first processor's ProcessorId and the C: volume serial
 * number, and checks a registration code against it. The public getMachineId writes that code to
 * an ini file; CheckRegister recomputes it, requires the given id to match, then compares the
 * given code with the one getRegCode derives from the id. Helpers hash the hardware values with
 * get_md5 and fold the result into a short string of digits.
 */
using System;
using System.Text;
using System.Management;
using System.Security.Cryptography;
using System.IO;

namespace PubMethod
{
    public class RegApp
    {
        /// <summary>
        /// One divisor per digit that get_cpu_code builds; the nine entries match that loop's nine
        /// passes.
        /// </summary>
        private static readonly int[] encode = new int[] { 8, 7, 8, 6, 5, 7, 9, 9, 8 };

        /// <summary>
        /// 得到机器代码
        /// </summary>
        /// <param name="iniPath"></param>
        public static void getMachineId(string iniPath)
        {
            // The ini file's folder is created first so the write has somewhere to go.
            string filepath = Path.GetDirectoryName(iniPath);
            if (!Directory.Exists(filepath))
            {
                Directory.CreateDirectory(filepath);
            }
            string machineid = getMachineId();
            iniHelp.Write(iniPath, "machineid", "machineid", machineid, "");
        }

        /// <summary>
        /// 验证注册码
        /// </summary>
        /// <param name="machineid"></param>
        /// <param name="regcode"></param>
        /// <returns>1、注册成功;0、注册失败</returns>
        public static int CheckRegister(string machineId, string regcode)
        {
            // A code passes only if the id is non-empty, equals this machine's freshly computed
            // id, and the code equals getRegCode(id); any other case returns 0.
            if (!string.IsNullOrEmpty(machineId) && !string.IsNullOrEmpty(regcode))
            {
                if (machineId == getMachineId())
                {
                    if (regcode == getRegCode(machineId))
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 得到机器代码
        /// </summary>
        /// <returns></returns>
        private static string getMachineId()
        {
            try
            {
                string strID = string.Empty;

                string strCpuCode = get_cpu_code().ToString();
                // get_cpu_code returns 0 when the processor can't be read, so "0" selects the
                // fixed fallback id.
                if (string.IsNullOrEmpty(strCpuCode) || strCpuCode == "0")
                {
                    strID = "887316298";
                }
                else
                {
                    string strSetupDiskCode = get_SetupDisk_code("C:");

                    strID = get_md5(string.Format("{0}{1}{2}", "19760627", strCpuCode, strSetupDiskCode), 32, true);

                    //取末尾8位，解决偶尔机器码与原来不一致
                    strID = strID.Substring(strID.Length - 8, 8);

                    // Base-16 parsing reads the 8 hex digits as a 32-bit two's-complement value,
                    // so the text may be negative. For example, "-2147483648" has 11 characters
                    // and the next step keeps its last 10 digits, dropping the sign. A short value
                    // such as "-12345" takes the other branch, and Math.Abs turns it into "12345".
                    strID = Convert.ToInt32(strID.Substring(strID.Length - 8, 8), 16).ToString();
                    if (strID.Length > 10)
                    {
                        strID = strID.Substring(strID.Length - 10, 10);
                    }
                    else
                    {
                        strID = Math.Abs(Convert.ToInt32(strID)).ToString();
                    }
                }
                // Any id shorter than two characters is replaced by the fixed fallback.
                if (strID.Length < 2)
                {
                    strID = "887316298";
                }
                return strID;
            }
            catch (Exception)
            {
                // Any failure here, including a throw from get_SetupDisk_code, yields an empty id,
                // which CheckRegister always rejects.
                return "";
            }
        }

        /// <summary>
        /// 得到注册码
        /// </summary>
        /// <param name="machineid"></param>
        /// <returns></returns>
        private static string getRegCode(string machineid)
        {
            if (machineid == string.Empty || machineid.Length < 1)
            {
                return string.Empty;
            }
            //计算出12位的注册码
            long l_reg = Convert.ToInt64(machineid);
            string s_reg = "";
            // The value is doubled 100 times, and whenever it reaches 13 digits it is cut back to
            // its leading 12. For example, 987654312096 doubles to 1975308624192, which becomes
            // 197530862419. The value therefore stays at most 12 digits, and the result depends
            // only on the id.
            for (int i = 0; i < 100; i++)
            {
                l_reg = l_reg * 2;
                s_reg = l_reg.ToString();
                if (s_reg.Length > 12)
                {
                    l_reg = Convert.ToInt64(s_reg.Substring(0, 12));
                }
                else
                {
                    l_reg = Convert.ToInt64(s_reg);
                }
            }
            return l_reg.ToString();
        }

        private static int get_cpu_code()
        {
            string cpuid = "";
            string strmd5 = "";
            string str8 = "";
            string cpu = "";
            int lpos;
            int cpu_code;
            ManagementClass cimobject;
            ManagementObjectCollection moc;
            try
            {
                cimobject = new ManagementClass("Win32_Processor");
                moc = cimobject.GetInstances();
                // The loop keeps the first non-empty ProcessorId and stops at the next processor.
                foreach (ManagementObject mo in moc)
                {
                    if (0 < cpuid.Length)
                    {
                        break;
                    }
                    cpuid = mo.Properties["ProcessorId"].Value.ToString();
                }
            }
            catch (Exception)
            {
                return 0;
            }
            if (cpuid == string.Empty)
            {
                return 0;
            }
            // ProcessorId strings of 16 or 32 characters are rewritten as dash-separated groups of
            // 8 before hashing, with 16-character ids padded with zero groups. Ids of any other
            // length are hashed unchanged.
            if (cpuid.Length == 16)
            {
                cpuid = string.Format("{0}-{1}-00000000-00000000", cpuid.Substring(0, 8), cpuid.Substring(8, 8));
            }
            else
            {
                if (cpuid.Length == 32)
                {
                    cpuid = string.Format("{0}-{1}-{2}-{3}", cpuid.Substring(0, 8), cpuid.Substring(8, 8),
                                          cpuid.Substring(16, 8), cpuid.Substring(24, 8));
                }
            }
            strmd5 = get_md5(cpuid, 32, true);
            cpu = "";
            // i runs 1, 4, …, 25 (nine passes) and reads hash characters 3, 6, …, 27. Each
            // character's ASCII code is taken modulo encode[0..8], and a remainder of 0 becomes 8.
            // For example, '9' (57) % 8 gives digit 1, while '8' (56) % 8 gives 0 and is stored as
            // 8. Each digit is 1–8, so the nine-digit result always fits an int.
            for (int i = 1; i <= 9 * 3; i += 3)
            {
                str8 = strmd5.Substring(i + 2, 1);
                lpos = Encoding.ASCII.GetBytes(str8)[0] % encode[(i + 2) / 3 - 1];
                if (lpos == 0) { lpos = 8; }
                cpu += lpos;
            }
            return int.Parse(cpu);
        }
        /// <summary>
        /// 返回MD5是否需要小写
        /// </summary>
        /// <param name="str"></param>
        /// <param name="bit"></param>
        /// <param name="lower_case"></param>
        /// <returns></returns>
        private static string get_md5(string str, int bit = 32, bool lower_case = true)
        {
            MD5CryptoServiceProvider md5CryptoService = new MD5CryptoServiceProvider();
            byte[] pp = md5CryptoService.ComputeHash(Encoding.ASCII.GetBytes(str));
            string str_md5_out = "";
            for (int i = 0; i < pp.Length; i++)
            {
                // With bit 32 each byte is zero-padded to two hex digits, giving 32 characters;
                // any other bit value leaves bytes below 0x10 as a single digit.
                if (32 == bit)
                    str_md5_out = str_md5_out + Convert.ToString(pp[i], 16).PadLeft(2, '0');
                else
                    str_md5_out = str_md5_out + Convert.ToString(pp[i], 16);
            }
            if (!lower_case)
            {
                return str_md5_out.ToUpper();
            }
            else
            {
                return str_md5_out;
            }
        }

        /// <summary>
        /// 返回磁盘的唯一标识码
        /// </summary>
        /// <param name="logicalDisk"></param>
        /// <returns></returns>
        private static string get_SetupDisk_code(string logicalDisk)
        {
            string str_serial = string.Empty;
            try
            {
                ManagementClass mc2 = new ManagementClass("Win32_LogicalDisk");
                ManagementObjectCollection moc2 = mc2.GetInstances();
                int i = 0;
                foreach (ManagementObject mo in moc2)
                {
                    // The caption match ignores case, and if several disks match, the last one's
                    // serial is used.
                    if (((string)mo["Caption"]).ToUpper() == logicalDisk.ToUpper())
                    {
                        str_serial = ((string)mo["VolumeSerialNumber"]);
                    }
                    i++;
                }
            }
            catch (Exception)
            {
                str_serial = "12D85F3";
            }
            // The hex volume serial becomes its decimal text. The parse sits outside the try, so
            // an unmatched disk (empty serial) makes it throw to the caller.
            int x4 = Convert.ToInt32(str_serial, 16);
            str_serial = x4.ToString();
            return str_serial;
        }
    }
}
