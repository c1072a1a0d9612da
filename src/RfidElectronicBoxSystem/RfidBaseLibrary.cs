/*
 * Loads route, task and configuration data from SQL Server and App.config, and compares two lists
 * of boxes for a task. Line and Task run their parameterized queries through DbObject as soon as
 * they are constructed, and task numbers are keyed by a yyyyMMdd prefix. SystemConfiguration reads
 * every setting through AppConfig, first writing defaults when no config file exists, and stores
 * the password DES-encrypted twice. RfidInfo.DbGetBoxCompareInfo calls the stored procedure
 * sp_rfid_info in mode 0 and mode 1, merges the two box lists by node and article type, and sorts
 * them. BoxCompareInfo then lays the result out as a DataTable for display.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.IO.IsolatedStorage;
using System.IO;

using System.Management;
using System.Security.Cryptography;
using System.Drawing;

using LANDERA.DataBase;
using LANDERA.Config;

namespace RfidElectronicBoxSystem
{
    /// <summary>
    /// 封装处理线路信息
    /// </summary>
    public class Line
    {
        /// <summary>
        /// 线路物理编码
        /// </summary>
        private string syslineno;

        /// <summary>
        /// 业务号
        /// </summary>
        private string lineno;

        /// <summary>
        /// 名称
        /// </summary>
        private string linename;

        public string SysLineNo
        {
            get
            {
                return syslineno;
            }
        }
        public string LineNo
        {
            get
            {
                return lineno;
            }
        }
        public string LineName
        {
            get
            {
                return linename;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="syslineno">线路物理号</param>
        public Line(string syslineno)
        {
            // The code must be stored before DbGetLineInfo runs, because the query reads it from
            // this field.
            this.syslineno = syslineno;

            DbGetLineInfo();
        }


        /// <summary>
        /// 查询数据库，得到线路信息
        /// </summary>
        private void DbGetLineInfo()
        {
            string sql;
            DataWindow sdw;

            sql = "select c_lineno,c_linename,c_ofbranch,c_state from t_line where c_syslineno = @syslineno";
            // A null code is sent as an empty string. When t_line has no matching row, lineno and
            // linename stay null and only SysLineNo is set.
            sdw = DbObject.GetDataWindow(sql, new SqlParameter("@syslineno", syslineno ?? string.Empty));

            if (sdw.RowCount > 0)
            {
                lineno = sdw[0, "c_lineno"].ToString();
                linename = sdw[0, "c_linename"].ToString();
            }
        }
    }


    /// <summary>
    /// 封装处理任务信息
    /// </summary>
    public class Task
    {
        /// <summary>
        /// 任务号
        /// </summary>
        public string TaskNo;

        /// <summary>
        /// 线路信息
        /// </summary>
        public Line LineInfo;

        /// <summary>
        /// Default constructor
        /// </summary>
        public Task()
        {

        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="taskno">待构造的任务号</param>
        public Task(string taskno)
        {
            string sql;
            DataWindow sdw;

            // The c_lineno read from t_task is passed to Line, which matches it against
            // t_line.c_syslineno.
            sql = "select c_lineno from t_task where c_taskno = @taskno";
            sdw = DbObject.GetDataWindow(sql, new SqlParameter("@taskno", taskno ?? string.Empty));

            this.TaskNo = taskno;
            // If the task number has no row, TaskNo is still set but LineInfo stays null, and
            // callers that reach LineInfo.LineNo then fail.
            if (sdw.RowCount > 0)
            {
                LineInfo = new Line(sdw[0, "c_lineno"].ToString());
            }
        }

        /// <summary>
        /// 根据指定的日期产生一个新的任务号
        /// </summary>
        /// <param name="taskDate">指定的日期</param>
        /// <returns>任务号</returns>
        public static string NewTaskNo(DateTime taskDate)
        {
            string sql, curDayMaxTaskNo = "";
            string curDayNextTaskNo;

            // A task number is an 8-character date prefix followed by a 4-digit sequence. SQL
            // style 112 formats @taskDate as yyyymmdd so it can be compared with the first eight
            // characters, and MAX is taken over the last four.
            sql = "select max(right(c_taskno,4)) from t_task " +
                "where convert(char(8), @taskDate, 112)" + " = left(c_taskno,8)";
            // When no task exists for the date, MAX returns NULL. The resulting DBNull converts to
            // an empty string, so the sequence starts at "0001".
            curDayMaxTaskNo = DbObject.ExecScalar(sql, new SqlParameter("@taskDate", taskDate)).ToString();
            if (string.IsNullOrEmpty(curDayMaxTaskNo))
            {
                curDayNextTaskNo = "0001";
            }
            else
            {
                // Example: a stored maximum of "0041" parses to 41, and 42 formats as "0042". A
                // maximum of "9999" gives 10000, which "0000" does not shorten to four digits.
                curDayNextTaskNo = (Int32.Parse(curDayMaxTaskNo) + 1).ToString("0000");
            }

            return taskDate.ToString("yyyyMMdd") + curDayNextTaskNo;
        }

        /// <summary>
        /// 得到指定条件下的任务列表
        /// </summary>
        /// <param name="taskDate">任务日期</param>
        /// <param name="line">线路</param>
        /// <returns>任务列表</returns>
        public static List<Task> GetAvailableTask(DateTime taskDate, Line line)
        {
            List<Task> taskList = new List<Task>();
            string lineno;
            string sql;
            DataWindow sdw;

            // A null line becomes "%", which LIKE matches against every line. Otherwise SysLineNo
            // is used as a LIKE pattern against c_lineno.
            lineno = (line == null) ? "%" : line.SysLineNo;
            // Only tasks for the given date whose c_state is 1, 2, 3 or 4 are listed.
            sql = "select c_taskno,c_lineno from t_task " +
                "where convert(char(8), @taskDate, 112)" + " = left(c_taskno,8)" +
                " and c_lineno like @lineno" +
                " and c_state in (1,2,3,4)";
            sdw = DbObject.GetDataWindow(sql,
                new SqlParameter("@taskDate", taskDate),
                new SqlParameter("@lineno", lineno ?? string.Empty));
            for (int i = 0; i < sdw.RowCount; i++)
            {
                // Each row builds its Line with a query of its own, so N tasks cost N extra round
                // trips.
                Task t = new Task();
                t.TaskNo = sdw[i, "c_taskno"].ToString();
                t.LineInfo = new Line(sdw[i, "c_lineno"].ToString());
                taskList.Add(t);
            }
            return taskList;
        }
    }

    /// <summary>
    /// 跨页面界面传递值
    /// </summary>
    public static class datas
    {
        /// <summary>
        /// These static fields are shared by the whole process and carry values between screens.
        /// bankno starts as "%" so that a LIKE filter on it matches every node.
        /// </summary>
        public static string taskno1;
        public static string taskno2;
        /// <summary>
        /// 点多交接查询网点号
        /// </summary>
        public static string bankno="%";
    }
    /// <summary>
    /// 系统配置
    /// 请勿修改本类
    /// 此类定义了按照移库型电子标签系统对参数设置的要求
    /// </summary>
    public class SystemConfiguration
    {
        /// <summary>
        /// Encoding.ASCII turns each constant into the DES key or IV. DES takes only 8-byte keys
        /// and IVs, so both constants must stay eight ASCII characters.
        /// </summary>
        private const string KEY_64 = "CHANGEME";//注意了，是8个字符，00000000(64位)
        private const string IV_64 = "CHANGEME";

        /// <summary>
        /// 系统配置
        /// </summary>
        private StructConfigType configtype;

        /// <summary>
        /// Reads every setting from appSettings into configtype. If the executable has no .config
        /// file yet, the defaults are saved first so the read path is the same in both cases.
        /// </summary>
        public SystemConfiguration()
        {
            // SetConfig encrypts the default password on write, so the Decrypt call below reads it
            // back the same way as a user-saved value.
            if (!AppConfig.IsExistConfigurationFile())
            {
                StructConfigType s = new StructConfigType();

                //数据库配置
                s.Database.IP = "192.168.0.1";
                s.Database.Username = "sa";
                s.Database.password = "CHANGE_ME";
                s.Database.databasename = "db_rfid";

                //本地配置
                s.ColorAccord = Color.GreenYellow;
                s.ColorNotExchg = Color.Plum;
                s.ColorNotScan = Color.OrangeRed;
                s.PortDoor = "COM1";
                s.BoxNum = 20;
                s.ScanInterval = 500;
                s.RfidDevice = RfidDevice.MERCNRY;
                s.ReaderAddr = "192.168.0.1";
                s.ScreenAddr = "192.168.0.1";
                s.LeftRight = 1;

                //保存配置
                s.LicenseCode = "";
                // DefaultFolder is not assigned in s, so SetConfig writes whatever
                // StructConfigType holds for it by default.
                SetConfig(s);
            }

            this.configtype.Database.IP = AppConfig.GetAppConfig("HostIp");
            this.configtype.Database.Username = AppConfig.GetAppConfig("UserName");
            // PassWord holds the Base64 text produced by Encryption. A value that is not valid
            // Base64 gives a null password rather than an exception.
            this.configtype.Database.password = Decrypt(AppConfig.GetAppConfig("PassWord"));
            this.configtype.Database.databasename = AppConfig.GetAppConfig("DataBaseName");

            // A missing color key passes null to GetColorFromString, and Split on null throws. A
            // value without exactly three parts throws from GetColorFromString.
            this.configtype.ColorAccord = GetColorFromString(AppConfig.GetAppConfig("ColorAccord"));
            this.configtype.ColorNotExchg = GetColorFromString(AppConfig.GetAppConfig("ColorNotExchg"));
            this.configtype.ColorNotScan = GetColorFromString(AppConfig.GetAppConfig("ColorNotScan"));

            this.configtype.PortDoor = AppConfig.GetAppConfig("PortDoor");
            // Convert.ToInt32 returns 0 for a null string, so a missing BoxNum, ScanInterval or
            // LeftRight key reads as 0.
            this.configtype.BoxNum = Convert.ToInt32(AppConfig.GetAppConfig("BoxNum"));
            this.configtype.ScanInterval = Convert.ToInt32(AppConfig.GetAppConfig("ScanInterval"));

            // Enum.Parse throws when the key is missing or is not a member name. SetConfig writes
            // RfidDevice.ToString(), so saved values parse back.
            this.configtype.RfidDevice = (RfidDevice)Enum.Parse(typeof(RfidDevice), AppConfig.GetAppConfig("RfidDevice"));
            this.configtype.ReaderAddr = AppConfig.GetAppConfig("ReaderAddr");
            this.configtype.ScreenAddr = AppConfig.GetAppConfig("ScreenAddr");

            this.configtype.DefaultFolder = AppConfig.GetAppConfig("DefaultFolder");

            this.configtype.LicenseCode = AppConfig.GetAppConfig("LicenseCode");
            this.configtype.LeftRight = Convert.ToInt32(AppConfig.GetAppConfig("LeftRight"));
        }

        /// <summary>
        /// 清单及暗点比较一致情况下的颜色
        /// </summary>
        public Color ColorAccord
        {
            get
            {
                return configtype.ColorAccord;
            }
        }

        /// <summary>
        /// 清单存在，暗点无的情况
        /// </summary>
        public Color ColorNotScan
        {
            get
            {
                return configtype.ColorNotScan;
            }
        }

        /// <summary>
        /// 清单不存在，暗点存在情况
        /// </summary>
        public Color ColorNotExchg
        {
            get
            {
                return configtype.ColorNotExchg;
            }
        }

        /// <summary>
        /// 报警器连接的串口
        /// </summary>
        public string PortDoor
        {
            get
            {
                return configtype.PortDoor;
            }
        }

        /// <summary>
        /// 扫描间隔
        /// </summary>
        public int ScanInterval
        {
            get
            {
                return configtype.ScanInterval;
            }
        }

        /// <summary>
        /// 标签读写设备类型
        /// </summary>
        public RfidDevice RfidDevice
        {
            get
            {
                return configtype.RfidDevice;
            }
        }

        /// <summary>
        /// 标签读写器的ip地址或者串口
        /// </summary>
        public string ReaderAddr
        {
            get
            {
                return configtype.ReaderAddr;
            }
        }

        public string ScreenAddr
        {
            get
            {
                return configtype.ScreenAddr;
            }
        }

        public string DefaultFolder
        {
            get
            {
                return configtype.DefaultFolder;
            }
        }

        public string LicenseCode
        {
            get
            {
                return configtype.LicenseCode;
            }
        }

        public int LeftRight
        {
            get
            {
                return configtype.LeftRight;
            }
        }

        /// <summary>
        /// 获取连接数据库的
        /// </summary>
        public string DbConnectionString
        {
            get
            {
                // Example: IP h, database d, user u and password p give "Data Source=h;Initial
                // Catalog=d;Persist Security Info=true;User ID='u';Password='p'". The user and
                // password are wrapped in single quotes.
                return "Data Source=" + configtype.Database.IP +
                    ";Initial Catalog=" + configtype.Database.databasename +
                    ";Persist Security Info=true" +
                    ";User ID='" + configtype.Database.Username + "'" +
                    ";Password='" + configtype.Database.password + "'";
            }
        }

        /// <summary>
        /// 电子标签阅读器最大天线端口数量
        /// </summary>
        public int BoxNum
        {
            get
            {
                return configtype.BoxNum;
            }
        }

        public StructDatabase DataBase
        {
            get
            {
                return this.configtype.Database;
            }
        }

        /// <summary>
        /// 设置软件配置
        /// </summary>
        /// <param name="ConfigInfo">配置的类型</param>
        /// <returns>操作是否成功</returns>
        public bool SetConfig(StructConfigType ConfigInfo)
        {
            // Each UpdateAppConfig call opens, saves and refreshes the config file, so one
            // SetConfig makes 16 separate saves. It does not update this instance's configtype; a
            // new SystemConfiguration is needed to read the new values.
            AppConfig.UpdateAppConfig("HostIp", ConfigInfo.Database.IP);
            AppConfig.UpdateAppConfig("UserName", ConfigInfo.Database.Username);
            // The password is encrypted here so that the constructor's Decrypt reverses it.
            AppConfig.UpdateAppConfig("PassWord", Encryption(ConfigInfo.Database.password));
            AppConfig.UpdateAppConfig("DataBaseName", ConfigInfo.Database.databasename);

            AppConfig.UpdateAppConfig("ColorAccord", GetStringFromColor(ConfigInfo.ColorAccord));
            AppConfig.UpdateAppConfig("ColorNotExchg", GetStringFromColor(ConfigInfo.ColorNotExchg));
            AppConfig.UpdateAppConfig("ColorNotScan", GetStringFromColor(ConfigInfo.ColorNotScan));

            // PortDoor is stored in upper case, and a null PortDoor throws here before any later
            // key is written.
            AppConfig.UpdateAppConfig("PortDoor", ConfigInfo.PortDoor.ToUpper());
            AppConfig.UpdateAppConfig("BoxNum", ConfigInfo.BoxNum.ToString());
            AppConfig.UpdateAppConfig("ScanInterval", ConfigInfo.ScanInterval.ToString());
            AppConfig.UpdateAppConfig("RfidDevice", ConfigInfo.RfidDevice.ToString());
            AppConfig.UpdateAppConfig("ReaderAddr", ConfigInfo.ReaderAddr);
            AppConfig.UpdateAppConfig("ScreenAddr", ConfigInfo.ScreenAddr);

            AppConfig.UpdateAppConfig("DefaultFolder", ConfigInfo.DefaultFolder);

            AppConfig.UpdateAppConfig("LeftRight", ConfigInfo.LeftRight.ToString());
            AppConfig.UpdateAppConfig("LicenseCode", ConfigInfo.LicenseCode);

            // Always returns true; any failure surfaces as an exception from AppConfig instead.
            return true;
        }

        /// <summary>
        /// 从颜色转换为字符
        /// </summary>
        /// <param name="color">需要转换颜色</param>
        /// <returns>转换之后的颜色字符串</returns>
        private string GetStringFromColor(Color color)
        {
            // Alpha is dropped. Example: Color.GreenYellow is stored as "173,255,47".
            return color.R.ToString() + "," + color.G.ToString() + "," + color.B.ToString();
        }

        /// <summary>
        /// 从字符串转换为颜色
        /// </summary>
        /// <param name="sColor">颜色字符串</param>
        /// <returns>转换之后的颜色</returns>
        private Color GetColorFromString(string sColor)
        {
            // Example: "173,255,47" splits into three parts and gives an opaque color, since
            // FromArgb with three arguments sets alpha to 255. Non-numeric parts make int.Parse
            // throw, and values outside 0–255 make FromArgb throw ArgumentException.
            string[] temp;
            temp = sColor.Split(',');
            if (temp.Length != 3)
                throw new Exception("错误的颜色字符串！");
            else
                return Color.FromArgb(int.Parse(temp[0]), int.Parse(temp[1]), int.Parse(temp[2]));
        }

        /// <summary>
        /// 加密密码
        /// </summary>
        /// <param name="data">要加密的字符串</param>
        /// <returns>加密之后的字符串</returns>
        private string Encode(string data)
        {
            byte[] bKey = Encoding.ASCII.GetBytes(KEY_64);
            byte[] bIV = Encoding.ASCII.GetBytes(IV_64);
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream();
            // The text goes through StreamWriter into the DES encryptor, and the encryptor writes
            // ciphertext into ms.
            CryptoStream cst = new CryptoStream(ms, des.CreateEncryptor(bKey, bIV), CryptoStreamMode.Write);

            StreamWriter sw = new StreamWriter(cst);
            sw.Write(data);
            sw.Flush();
            // FlushFinalBlock writes the last padded block. Without it the ciphertext would be cut
            // short and Decode could not read it back.
            cst.FlushFinalBlock();
            sw.Flush();
            // GetBuffer can return an array longer than the data, so only the first ms.Length
            // bytes are Base64-encoded.
            return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);
        }

        /// <summary>
        /// 解密密码
        /// </summary>
        /// <param name="data">被加密的字符串</param>
        /// <returns>解密之后的字符串</returns>
        private string Decode(string data)
        {
            byte[] bKey = Encoding.ASCII.GetBytes(KEY_64);
            byte[] bIV = Encoding.ASCII.GetBytes(IV_64);
            byte[] byEnc;
            try
            {
                // Only the Base64 step is guarded, so null or non-Base64 input returns null.
                // Ciphertext made with other key bytes or corrupted makes ReadToEnd throw
                // CryptographicException to the caller.
                byEnc = System.Convert.FromBase64String(data);
            }
            catch
            {
                return null;
            }
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream(byEnc);
            CryptoStream cst = new CryptoStream(ms, des.CreateDecryptor(bKey, bIV), CryptoStreamMode.Read);
            StreamReader sr = new StreamReader(cst);
            return sr.ReadToEnd();
        }

        /// <summary>
        /// 加密密码
        /// </summary>
        /// <param name="data">要加密的字符串</param>
        /// <returns>返回被加密之后的密码</returns>
        public string Encryption(string data)
        {
            // The Base64 text from the first Encode becomes the plaintext of the second, so the
            // result is about twice the size of a single pass.
            return Encode(Encode(data));
        }

        /// <summary>
        /// 解密密码
        /// </summary>
        /// <param name="data">加密的字符串</param>
        /// <returns>返回被解密之后的密码</returns>
        public string Decrypt(string data)
        {
            // Decodes the outer layer, then the inner one. If the outer Decode returns null, the
            // inner call's FromBase64String(null) throws ArgumentNullException, which is caught,
            // so the result is null.
            return Decode(Decode(data));
        }

    }

    /// <summary>
    /// 加密解密密码的类
    /// </summary>
    public class Cryption
    {
        /// <summary>
        /// These constants and Encode/Decode match those in SystemConfiguration, so text from
        /// either class's Encryption is accepted by the other's Decrypt.
        /// </summary>
        private const string KEY_64 = "CHANGEME";//注意了，是8个字符，00000000(64位)
        private const string IV_64 = "CHANGEME";

        /// <summary>
        /// 加密数据
        /// </summary>
        /// <param name="data">待加密的数据</param>
        /// <returns>加密之后的数据</returns>
        private static string Encode(string data)
        {
            byte[] bKey = Encoding.ASCII.GetBytes(KEY_64);
            byte[] bIV = Encoding.ASCII.GetBytes(IV_64);
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream();
            CryptoStream cst = new CryptoStream(ms, des.CreateEncryptor(bKey, bIV), CryptoStreamMode.Write);

            StreamWriter sw = new StreamWriter(cst);
            sw.Write(data);
            sw.Flush();
            cst.FlushFinalBlock();
            sw.Flush();
            return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);
        }

        /// <summary>
        /// 解密数据
        /// </summary>
        /// <param name="data">待解密的数据</param>
        /// <returns>解密之后的数据</returns>
        private static string Decode(string data)
        {
            byte[] bKey = Encoding.ASCII.GetBytes(KEY_64);
            byte[] bIV = Encoding.ASCII.GetBytes(IV_64);
            // Unlike SystemConfiguration.Decode, the whole decryption sits inside the try, so
            // wrong key bytes or corrupted data also return null.
            try
            {
                byte[] byEnc = System.Convert.FromBase64String(data);
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                MemoryStream ms = new MemoryStream(byEnc);
                CryptoStream cst = new CryptoStream(ms, des.CreateDecryptor(bKey, bIV), CryptoStreamMode.Read);
                StreamReader sr = new StreamReader(cst);
                return sr.ReadToEnd();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 加密字符串
        /// </summary>
        /// <param name="data">要加密的字符串</param>
        /// <returns>加密之后的字符串</returns>
        public static string Encryption(string data)
        {
            return Encode(Encode(data));
        }

        /// <summary>
        /// 解密字符串
        /// </summary>
        /// <param name="data">要解密的字符串</param>
        /// <returns>解密之后的字符串</returns>
        public static string Decrypt(string data)
        {
            return Decode(Decode(data));
        }
    }

    /// <summary>
    /// 实现对电子标签系统信息访问
    /// </summary>
    public class RfidInfo
    {
        /// <summary>
        /// This cap limits both how many c_artnoN columns are read per row and how many box columns
        /// a compare table can have.
        /// </summary>
        public const int MAX_BOXNUM = 20;

        /// <summary>
        /// 根据Sql语句查询出包柜及相关信息
        /// </summary>
        /// <param name="sql">Sql语句</param>
        /// <param name="parameters">Sql语句的参数</param>
        /// <returns>返回和包柜相关的信息</returns>
        private static List<StructBoxInfo> DbGetBoxInfoList(string sql, params SqlParameter[] parameters)
        {
            List<StructBoxInfo> boxInfoList = new List<StructBoxInfo>();
            StructBoxInfo boxInfo = new StructBoxInfo();

            // ExecReader keeps this connection in DbObject's thread-static field. The finally
            // block closes the reader, which closes its connection under
            // CommandBehavior.CloseConnection, and then calls CloseConnection.
            SqlDataReader sdr = DbObject.ExecReader(sql, parameters);
            try
            {
                while (sdr.Read())
                {
                    boxInfo.LineInfo.LineNo = sdr["c_lineno"].ToString();
                    boxInfo.LineInfo.LineName = sdr["c_linename"].ToString();
                    boxInfo.NodeInfo.NodeNo = sdr["c_nodeno"].ToString();
                    boxInfo.NodeInfo.NodeName = sdr["c_nodename"].ToString();
                    boxInfo.ArtTypeNo = sdr["c_arttypeno"].ToString();

                    // c_number gives the box count. int.Parse throws if it is NULL or not numeric,
                    // and counts above 20 are cut to MAX_BOXNUM.
                    boxInfo.BoxNum = int.Parse(sdr["c_number"].ToString());
                    if (boxInfo.BoxNum > MAX_BOXNUM)
                        boxInfo.BoxNum = MAX_BOXNUM;

                    // Each row gets a new list, so boxes from one row are not added to the next
                    // row's entry.
                    boxInfo.BoxNoState = new List<StructBoxNoState>();
                    StructBoxNoState boxNoState = new StructBoxNoState();
                    for (int i = 1; i <= boxInfo.BoxNum; i++)
                    {
                        // Example: BoxNum 3 reads c_artno1, c_artno2 and c_artno3. Every box
                        // starts as ResultNotCompare until CompareBoxNoState assigns a real state.
                        boxNoState.BoxNo = sdr["c_artno" + i.ToString()].ToString();
                        boxNoState.State = BoxCompareResult.ResultNotCompare;
                        boxInfo.BoxNoState.Add(boxNoState);
                    }

                    boxInfoList.Add(boxInfo);
                }
            }
            finally
            {
                sdr.Close();
                DbObject.CloseConnection();
            }
            return boxInfoList;
        }

        /// <summary>
        /// 读取数据库得到指定任务线路网点清单和暗点的箱物品信息列表
        /// </summary>
        /// <param name="task">指定的任务</param>
        /// <param name="bankNo">网点号码</param>
        /// <param name="ShowAllNodeInfo">显示所有网点的清单明细(缺少清单的用空值填充)</param>
        /// <param name="display">返回的结果内容</param>
        /// <param name="sorter">箱物品状态排序方式</param>
        /// <returns>返回指定条件下的清单及暗点比对结果</returns>
        public static BoxCompareInfo DbGetBoxCompareInfo(Task task, string bankNo, bool ShowAllNodeInfo, BoxInfoDisplay display, BoxNoStateSort sorter)
        {
            string sqlCheckEntry, sqlCheckExchg;
            List<StructBoxInfo> checkEntryBoxInfoList, checkExchgBoxInfoList;

            // The mode 0 result is later passed to CompareBoxNoState as ScanList, and the mode 1
            // result as ExchgList.
            sqlCheckEntry = "exec sp_rfid_info @taskno,0,@bankno";
            checkEntryBoxInfoList = DbGetBoxInfoList(sqlCheckEntry,
                new SqlParameter("@taskno", task.TaskNo ?? string.Empty),
                new SqlParameter("@bankno", bankNo ?? string.Empty));
            sqlCheckExchg = "exec sp_rfid_info @taskno,1,@bankno";
            checkExchgBoxInfoList = DbGetBoxInfoList(sqlCheckExchg,
                new SqlParameter("@taskno", task.TaskNo ?? string.Empty),
                new SqlParameter("@bankno", bankNo ?? string.Empty));

            BoxCompareInfo info = new BoxCompareInfo();
            info.Info = new List<StructBoxInfo>();
            // DisplayExchg and DisplayScan return one list unmerged, with every box still
            // ResultNotCompare. Any other value falls through to the merge.
            switch (display)
            {
                case BoxInfoDisplay.DisplayExchg:
                    info.Info = checkExchgBoxInfoList;
                    break;
                case BoxInfoDisplay.DisplayScan:
                    info.Info = checkEntryBoxInfoList;
                    break;
                case BoxInfoDisplay.DisplayCompare:
                default:
                    //先将登记单上面的物品加入到结果info中
                    StructBoxInfo boxInfo;
                    // Every mode 0 entry is copied with its boxes marked ResultNotExchg, because
                    // CompareBoxNoState gets only a ScanList here.
                    foreach (StructBoxInfo boxinfo in checkEntryBoxInfoList)
                    {
                        boxInfo = new StructBoxInfo();
                        boxInfo.LineInfo = boxinfo.LineInfo;
                        boxInfo.NodeInfo = boxinfo.NodeInfo;
                        boxInfo.ArtTypeNo = boxinfo.ArtTypeNo;
                        boxInfo.BoxNoState = CompareBoxNoState(null, boxinfo.BoxNoState);
                        if (boxInfo.BoxNoState != null)
                            boxInfo.BoxNum = boxInfo.BoxNoState.Count;
                        info.Info.Add(boxInfo);
                    }

                    //将扫描结果和已经加入到结果info中的内容比较，并进行合并
                    int index;
                    foreach (StructBoxInfo ExchgBoxInfo in checkExchgBoxInfoList)
                    {
                        // Entries are matched on the trimmed node number plus the exact article
                        // type. FindIndex returns the first match only.
                        index = info.Info.FindIndex(c => c.NodeInfo.NodeNo.Trim() == ExchgBoxInfo.NodeInfo.NodeNo.Trim() &&
                             c.ArtTypeNo == ExchgBoxInfo.ArtTypeNo);
                        // A mode 1 entry with no mode 0 counterpart is added with all its boxes
                        // marked ResultNotScan.
                        if (index == -1)
                        {
                            boxInfo = new StructBoxInfo();
                            boxInfo.LineInfo = ExchgBoxInfo.LineInfo;
                            boxInfo.NodeInfo = ExchgBoxInfo.NodeInfo;
                            boxInfo.ArtTypeNo = ExchgBoxInfo.ArtTypeNo;
                            boxInfo.BoxNoState = CompareBoxNoState(ExchgBoxInfo.BoxNoState, null);
                            if (boxInfo.BoxNoState != null)
                                boxInfo.BoxNum = boxInfo.BoxNoState.Count;
                            info.Info.Add(boxInfo);
                        }
                        else
                        {
                            boxInfo = new StructBoxInfo();
                            boxInfo.LineInfo = info.Info[index].LineInfo;
                            boxInfo.NodeInfo = info.Info[index].NodeInfo;
                            boxInfo.ArtTypeNo = info.Info[index].ArtTypeNo;
                            // Mode 1 boxes start as ResultNotScan. Existing boxes with the same
                            // number become ResultAccord, and the rest stay ResultNotExchg.
                            // Example: mode 1 has [A,B] and the existing list has [B,C], giving A
                            // NotScan, B Accord, C NotExchg.
                            boxInfo.BoxNoState = CompareBoxNoState(ExchgBoxInfo.BoxNoState, info.Info[index].BoxNoState);
                            if (boxInfo.BoxNoState != null)
                                boxInfo.BoxNum = boxInfo.BoxNoState.Count;
                            // The merged entry replaces the old one at the same index, so a later
                            // mode 1 row for the same node and type merges into the combined list.
                            info.Info[index] = boxInfo;
                        }
                    }
                    break;
            }

            // Entries whose BoxNoState is null are skipped by SortBoxNoState.
            foreach (StructBoxInfo boxinfo in info.Info)
                SortBoxNoState(boxinfo.BoxNoState, sorter);

            // Needs task.LineInfo to be set. Nodes of the line that have no entry yet are appended
            // after sorting as empty entries, which carry only NodeInfo and so appear as name-only
            // rows in the table.
            if (ShowAllNodeInfo)
            {
                List<StructNodeInfo> nodes = DbGetNodes(task.LineInfo.LineNo, bankNo);
                foreach (StructNodeInfo node in nodes)
                {
                    if (!info.Info.Exists(c => c.NodeInfo.NodeNo.Trim() == node.NodeNo.Trim()))
                    {
                        StructBoxInfo boxInfo = new StructBoxInfo();
                        boxInfo.NodeInfo = node;
                        info.Info.Add(boxInfo);
                    }
                }
            }

            return info;
        }

        /// <summary>
        /// 在盒柜信息的集合中查找指定网点的信息
        /// </summary>
        /// <param name="node">网点信息</param>
        /// <param name="boxinfolist">盒柜信息集合</param>
        /// <returns>和指定网点编码相同的网点索引值,如果找不到，返回-1</returns>
        private static int FindNodeInBoxInfoList(StructNodeInfo node, List<StructBoxInfo> boxinfolist)
        {
            // Linear scan on trimmed node numbers that returns the first matching index, or -1
            // when none matches.
            for (int i = 0; i < boxinfolist.Count; i++)
            {
                if (boxinfolist[i].NodeInfo.NodeNo.Trim() == node.NodeNo.Trim())
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// 根据箱物品的标准状态和读到的状态进行比对
        /// </summary>
        /// <param name="ExchgList">暗点交接阅读到的箱物品状态</param>
        /// <param name="ScanList">清单提供的箱物品状态</param>
        /// <returns>综合进行比对后的箱物品状态</returns>
        private static List<StructBoxNoState> CompareBoxNoState(List<StructBoxNoState> ExchgList, List<StructBoxNoState> ScanList)
        {
            // Null is returned only when both lists are null, which is why callers check for null
            // before setting BoxNum.
            if (ExchgList == null && ScanList == null) return null;
            List<StructBoxNoState> resultList = new List<StructBoxNoState>();
            StructBoxNoState tempStructBoxNoState = new StructBoxNoState();

            if (ExchgList != null)
            {
                foreach (StructBoxNoState boxNoState in ExchgList)
                {
                    tempStructBoxNoState.BoxNo = boxNoState.BoxNo;
                    // Every mode 1 box starts as ResultNotScan, and the ScanList pass below may
                    // upgrade it.
                    tempStructBoxNoState.State = BoxCompareResult.ResultNotScan;
                    resultList.Add(tempStructBoxNoState);
                }
            }
            if (ScanList != null)
            {
                foreach (StructBoxNoState boxNoState in ScanList)
                {
                    int i = 0;
                    // This is a linear search by box number, so merging costs about (mode 1 boxes)
                    // × (scan boxes) comparisons.
                    for (; i < resultList.Count; i++)
                    {
                        if (resultList[i].BoxNo == boxNoState.BoxNo)
                        {
                            tempStructBoxNoState.BoxNo = boxNoState.BoxNo;
                            tempStructBoxNoState.State = BoxCompareResult.ResultAccord;
                            resultList[i] = tempStructBoxNoState;
                            break;
                        }
                    }
                    // The loop reaching the end without a break means no box with this number
                    // exists in resultList.
                    if (i == resultList.Count)
                    {
                        tempStructBoxNoState.BoxNo = boxNoState.BoxNo;
                        tempStructBoxNoState.State = BoxCompareResult.ResultNotExchg;
                        resultList.Add(tempStructBoxNoState);
                    }
                }
            }

            return resultList;
        }

        /// <summary>
        /// 箱物品状态列表排序
        /// </summary>
        /// <param name="boxnostate">箱物品状态列表</param>
        /// <param name="sorter">根据什么东西进行排序</param>
        private static void SortBoxNoState(List<StructBoxNoState> boxnostate, BoxNoStateSort sorter)
        {
            if (boxnostate == null) return;
            switch (sorter)
            {
                case BoxNoStateSort.SortBoxNo:
                    // string.CompareTo compares using the current culture, so the order of box
                    // numbers can depend on the system locale.
                    boxnostate.Sort((x, y) => x.BoxNo.CompareTo(y.BoxNo));
                    break;
                case BoxNoStateSort.SortBoxState:
                default:
                    // Boxes are grouped by the numeric order of BoxCompareResult, and box numbers
                    // break ties within a state.
                    boxnostate.Sort((x, y) =>
                    {
                        if (x.State == y.State)
                            return x.BoxNo.CompareTo(y.BoxNo);
                        else
                            return x.State.CompareTo(y.State);
                    });
                    break;
            }
        }

        /// <summary>
        /// 获取指定线路网点清单信息
        /// </summary>
        /// <param name="lineno">线路</param>
        /// <param name="bankno">网点</param>
        /// <returns>网点清单列表</returns>
        private static List<StructNodeInfo> DbGetNodes(string lineno, string bankno)
        {
            List<StructNodeInfo> nodes = new List<StructNodeInfo>();
            StructNodeInfo node = new StructNodeInfo();
            string sql;
            SqlDataReader sdr;

            sql = "select c_lineno,c_linename,c_nodeno,c_nodename " +
                "from v_nodeofline_info where c_lineno like @lineno and c_nodeno like @bankno" +
                " order by c_lineno,c_nodeno";
            // Both values are LIKE patterns, so a bankno of "%" lists every node on the line. Null
            // values become empty strings, which match only empty codes.
            sdr = DbObject.ExecReader(sql, new SqlParameter("@lineno", lineno ?? string.Empty),
                new SqlParameter("@bankno", bankno ?? string.Empty));
            while (sdr.Read())
            {
                // Only node number and name are copied; the line columns in the query are read but
                // not stored.
                node.NodeNo = sdr["c_nodeno"].ToString();
                node.NodeName = sdr["c_nodename"].ToString();
                nodes.Add(node);
            }
            sdr.Close();
            DbObject.CloseConnection();

            return nodes;
        }
    }

    /// <summary>
    /// 比对结果
    /// </summary>
    public class BoxCompareInfo
    {
        /// <summary>
        /// 比对结果列表
        /// </summary>
        private List<StructBoxInfo> info;

        /// <summary>
        /// 比对结果列表
        /// </summary>
        public List<StructBoxInfo> Info
        {
            get
            {
                return info;
            }
            set
            {
                info = value;
            }
        }

        /// <summary>
        /// 获取比对信息的表格形式
        /// </summary>
        /// <param name="MaxBoxNumPerRow">就是每行的箱物品数量</param>
        /// <returns>返回比对信息的表格版本</returns>
        public DataTable GetCompareInfoDataTable(int MaxBoxNumPerRow)
        {
            /*
             * 获取比对信息的表格形式
             * 由于表格形式比较复杂
             * 暂时规定为本表格固定最大几十几箱物品的形式
             * 如果包柜最大几十几箱物品超过了本表格限制
             * 只能忽略那些了
             */
            if (MaxBoxNumPerRow <= 0)
                throw new Exception("指定了错误的物品最大显示数量！");

            // Example: a request for 30 boxes per row is cut to MAX_BOXNUM, which is 20.
            if (MaxBoxNumPerRow > RfidInfo.MAX_BOXNUM)
                MaxBoxNumPerRow = RfidInfo.MAX_BOXNUM;

            DataTable dataTable = new DataTable("CompareInfoDataTable");
            dataTable.Columns.Add("网点号", typeof(string));
            dataTable.Columns.Add("网点名称", typeof(string));
            dataTable.Columns.Add("类型", typeof(string));
            // 箱数 is added without a type, so the DataColumn default type, string, applies.
            dataTable.Columns.Add("箱数");
            for (int i = 1; i <= MaxBoxNumPerRow; i++)
                dataTable.Columns.Add(new DataColumn("箱号" + i.ToString(), typeof(StructBoxNoState)));

            foreach (StructBoxInfo boxinfo in info)
            {
                int BoxNum = boxinfo.BoxNum;

                // Empty entries, such as the node placeholders added by ShowAllNodeInfo, produce
                // one row with only the node number and name.
                if (BoxNum == 0)
                {
                    DataRow dataRow = dataTable.NewRow();
                    dataRow["网点号"] = boxinfo.NodeInfo.NodeNo;
                    dataRow["网点名称"] = boxinfo.NodeInfo.NodeName;
                    dataTable.Rows.Add(dataRow);
                    continue;
                }
                // Boxes are split across rows. Example: 25 boxes at 10 per row give rows starting
                // at i = 0, 10 and 20; the third row stops at j = 6 because 20 + 6 > 25, so it
                // holds 5 boxes.
                for (int i = 0; i < BoxNum; i += MaxBoxNumPerRow)
                {
                    DataRow dataRow = dataTable.NewRow();
                    dataRow["网点号"] = boxinfo.NodeInfo.NodeNo;
                    dataRow["网点名称"] = boxinfo.NodeInfo.NodeName;
                    // The type name is looked up in the database once for every table row, not
                    // cached.
                    dataRow["类型"] = GetBoxTypeName(boxinfo.ArtTypeNo);
                    dataRow["箱数"] = BoxNum;
                    for (int j = 1; j <= MaxBoxNumPerRow; j++)
                    {
                        if (i + j > BoxNum)
                        {
                            break;
                        }
                        // Cell j of the row starting at i holds box i + j − 1. Example: i = 10, j
                        // = 1 gives the 11th box.
                        dataRow["箱号" + j.ToString()] = boxinfo.BoxNoState[i + j - 1];
                    }
                    dataTable.Rows.Add(dataRow);
                }
            }

            return dataTable;
        }

        /// <summary>
        /// 获取箱物品类型的名称
        /// </summary>
        /// <param name="boxType">箱物品类型编码</param>
        /// <returns>箱物品类型名称</returns>
        private static string GetBoxTypeName(string boxType)
        {
            string sql;
            object temp;

            sql = "select c_arttypename from t_arttype where c_arttypeno= @arttypeno";
            // ExecScalar returns null when t_arttype has no row, which gives an empty string. A
            // NULL type name arrives as DBNull, whose ToString is also empty.
            temp = DbObject.ExecScalar(sql, new SqlParameter("@arttypeno", boxType ?? string.Empty));
            if (temp == null)
                return string.Empty;
            return temp.ToString();
        }

    }
}
