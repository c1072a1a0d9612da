using System.Collections.Generic;
using System.Drawing;

namespace RfidElectronicBoxSystem
{
    /// <summary>
    /// 出入库方式
    ///  枚举值
    /// </summary>
    public enum ExchgMode
    {
        /// <summary>
        /// 未领取
        /// </summary>
        UnFetch = 1,
        /// <summary>
        /// 已领取
        /// </summary>
        Fetched = 2,
        /// <summary>
        /// 入库
        /// </summary>
        Enter = 3,
        /// <summary>
        /// 投送
        /// </summary>
        Deliver = 4,
        /// <summary>
        /// 发料
        /// </summary>
        Dispatch = 5,
        /// <summary>
        /// 现金已领取
        /// </summary>
        CashFetched = 160
    }
    /// <summary>
    /// 箱显示信息
    ///  枚举值
    /// </summary>
    public enum BoxInfoDisplay
    {
        /// <summary>
        /// 需带出
        /// </summary>
        DisplayExchg = 1,
        /// <summary>
        /// 已扫描
        /// </summary>
        DisplayScan = 2,
       /// <summary>
        /// 结果对比
       /// </summary>
        DisplayCompare = 3
    }
    /// <summary>
    /// 比较结果
    ///  枚举值
    /// </summary>
    public enum BoxCompareResult
    {
        /// <summary>
        /// 未比较
        /// </summary>
        ResultNotCompare = -1,
        /// <summary>
        /// 符
        /// </summary>
        ResultAccord = 0,
        /// <summary>
        /// 多
        /// </summary>
        ResultNotExchg = 1,
        /// <summary>
        /// 漏
        /// </summary>
        ResultNotScan = 2,
    }
    /// <summary>
    /// RFID标签读取设备
    ///  枚举值
    /// </summary>
    public enum RfidDevice
    {
        MERCNRY = 1

    }
    /// <summary>
    /// 任务状态
    ///  枚举值
    /// </summary>
    public enum TaskState
    {
        StateFloat = 0,
        StateGenerate,
        StateDispatch,
        StateProgress,
        StateComplete,
        StateCancel = 9
    }
    /// <summary>
    /// 按标签号、状态排序
    /// </summary>
    public enum BoxNoStateSort
    {
        /// <summary>
        /// 按标签号排序
        /// </summary>
        SortBoxNo = 1,
        /// <summary>
        /// 按状态排序，状态相同再按标签号
        /// </summary>
        SortBoxState
    }
    #region  结构体定义
    /// <summary>
    /// 基础设置结构体
    /// </summary>
    public struct StructConfigType
    {
        /// <summary>
        /// 定义已扫描标签号颜色
        /// </summary>
        public System.Drawing.Color ColorAccord;
        /// <summary>
        /// 未扫描标签号颜色
        /// </summary>
        public System.Drawing.Color ColorNotScan;
        /// <summary>
        /// 未领取标签号颜色
        /// </summary>
        public System.Drawing.Color ColorNotExchg;
        /// <summary>
        /// 数据库结构
        /// </summary>
        public StructDatabase Database;
        /// <summary>
        /// RFID读写器端口号
        /// </summary>
        public string PortDoor;
        /// <summary>
        /// 柜子个数
        /// </summary>
        public int BoxNum;
        /// <summary>
        /// 扫描标签的时间间隔
        /// </summary>
        public int ScanInterval;
        /// <summary>
        /// 标签读取设备
        /// </summary>
        public RfidDevice RfidDevice;
        /// <summary>
        /// 读写器IP地址
        /// </summary>
        public string ReaderAddr;
        /// <summary>
        /// 投影机IP地址
        /// </summary>
        public string ScreenAddr;
        /// <summary>
        /// 大、小箱摆放方式
        /// </summary>
        public int LeftRight;
        /// <summary>
        /// 文件导出时的默认文件夹
        /// </summary>
        public string DefaultFolder;
        /// <summary>
        /// 软件加密码
        /// </summary>
        public string LicenseCode;
    }
    /// <summary>
    /// 箱子信息结构
    /// </summary>
    public struct StructBoxInfo
    {
        /// <summary>
        /// 产线信息
        /// </summary>
        public StructLineInfo LineInfo;
        /// <summary>
        /// 工位信息
        /// </summary>
        public StructNodeInfo NodeInfo;
        /// <summary>
        /// 箱子类型号
        /// </summary>
        public string ArtTypeNo;
        /// <summary>
        /// 箱子中器件数量
        /// </summary>
        public int BoxNum;
        /// <summary>
        /// 箱子中器件的状态
        /// </summary>
        public List<StructBoxNoState> BoxNoState;
    }
    /// <summary>
    /// 数据库结构
    /// </summary>
    public struct StructDatabase
    {
        /// <summary>
        /// 数据库IP地址
        /// </summary>
        public string IP;
        /// <summary>
        /// 用户名
        /// </summary>
        public string Username;
        /// <summary>
        /// 密码
        /// </summary>
        public string password;
        /// <summary>
        /// 数据库名
        /// </summary>
        public string databasename;
    }
    /// <summary>
    /// 产线信息
    /// </summary>
    public struct StructLineInfo
    {
        /// <summary>
        /// 产线号
        /// </summary>
        public string LineNo;
        /// <summary>
        /// 产线名称
        /// </summary>
        public string LineName;
    }
    /// <summary>
    /// 工位信息
    /// </summary>
    public struct StructNodeInfo
    {
        /// <summary>
        /// 工位号
        /// </summary>
        public string NodeNo;
        /// <summary>
        /// 工位名称
        /// </summary>
        public string NodeName;
    }
    /// <summary>
    /// 主机参数配置
    /// </summary>
    public struct MachineParamSet
    {
        /// <summary>
        /// 终端号
        /// </summary>
        public string TermNo;
        /// <summary>
        /// 数据库连接字符
        /// </summary>
        public string ConnectionString;
        /// <summary>
        /// 投影机IP地址
        /// </summary>
        public string ProjectionHostAddress;
    }
    /// <summary>
    /// 箱子标签对比结构
    /// </summary>
    public struct StructBoxNoState
    {
        /// <summary>
        /// 箱子标签号
        /// </summary>
        public string BoxNo;
        /// <summary>
        /// 箱子状态
        /// </summary>
        public BoxCompareResult State;
    }
    #endregion
}
