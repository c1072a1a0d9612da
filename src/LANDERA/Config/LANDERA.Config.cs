using System.Collections.Generic;
using System.IO;
using System.Configuration;
using System.Reflection;

namespace LANDERA.Config
{
    /// <summary>
    /// 应用程序配置管理实现类。
    /// 
    /// 从App.config文件中读取和修改配置。
    /// </summary>
    public static class AppConfig
    {
        /// <summary>
        /// 测试应用程序配置文件是否存在
        /// 
        /// 输入：无
        /// 输出：bool型 存在返回真，不存在返回假
        /// </summary>
        public static bool IsExistConfigurationFile()
        {
            // The file checked is the entry executable's path plus ".config", the same file
            // OpenExeConfiguration writes in UpdateAppConfig.
            Assembly exeAssembly = Assembly.GetEntryAssembly();
            string path = exeAssembly.Location + ".config";
            return File.Exists(path);
        }

        /// <summary>
        /// 获取应用程序配置
        /// 
        /// 输入：strKey 配置项名称
        /// 输出：配置项的值，不存在返回null
        /// </summary>
        public static string GetAppConfig(string strKey)
        {
            // The loop compares keys with ==, so the lookup is case-sensitive even though
            // AppSettings itself ignores case; a key differing only in case returns null.
            foreach (string key in ConfigurationManager.AppSettings)
            {
                if (key == strKey)
                {
                    return ConfigurationManager.AppSettings[strKey];
                }
            }
            return null;
        }

        /// <summary>
        /// 更新应用程序配置（无配置项则新建）
        /// 
        /// 输入：key, value
        /// 输出：无
        /// </summary>
        public static void UpdateAppConfig(string newKey, string newValue)
        {
            // Set only on an exact, case-sensitive key match, the same rule GetAppConfig uses.
            bool isModified = false;

            foreach (string key in ConfigurationManager.AppSettings)
            {
                if (key == newKey)
                {
                    isModified = true;
                }
            }

            // Open App.Config of executable
            System.Configuration.Configuration config =
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            // You need to remove the old settings object before you can replace it
            if (isModified)
            {
                config.AppSettings.Settings.Remove(newKey);
            }
            // Add an Application Setting.
            config.AppSettings.Settings.Add(newKey, newValue);
            
            // Save the changes in App.config file.
            config.Save(ConfigurationSaveMode.Modified);

            // Force a reload of a changed section.
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
