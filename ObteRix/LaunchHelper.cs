/*
 * Two static helpers: one fills an existing object from JSON text, the other extracts a zip
 * archive into the application's startup folder.
 */
using System.Windows.Forms;
using Newtonsoft.Json;
using Ionic.Zip;

namespace ObteRix
{
    public static class LaunchHelper
    {
        /// <summary>
        /// 将Json读入obj(未出现的属性保留obj的值)
        /// </summary>
        public static object Json2Obj(string json, object obj)
        {
            // PopulateObject sets only the members present in the JSON and returns nothing, so the
            // same instance is handed back for chaining.
            JsonConvert.PopulateObject(json, obj);
            return obj;
        }

        /// <summary>
        /// 解压Zip文件到程序目录,覆盖已有文件
        /// </summary>
        public static bool Unzip(string filename)
        {
            try
            {
                using (ZipFile zip = ZipFile.Read(filename))
                {
                    // OverwriteSilently replaces existing files of the same name without
                    // prompting.
                    zip.ExtractAll(Application.StartupPath, ExtractExistingFileAction.OverwriteSilently);
                }
                return true;
            }
            catch
            {
                // Any failure, such as a missing or corrupt archive or a locked target file, is
                // reported only as false.
                return false;
            }
        }
    }
}
