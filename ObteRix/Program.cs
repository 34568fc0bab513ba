/*
 * Launches and updates selviNor.exe, which sits in the same folder. Main sets up exception
 * handlers that mail error reports and loads the embedded libraries. GetAppInfo then fills
 * Version, Merchant and UpgradeUri, which CheckUpgrade and the mail body read later, so it must
 * run before them. The first argument picks the action. With none, CheckUpgrade asks the server
 * and then downloads or starts the main program. With "-download", the download form runs and
 * GoUpgrade kills the running copies, unpacks the zip and starts isetup.exe or the main program.
 * With "toggle", the two iBase.dll variants are swapped. Any other argument just starts
 * selviNor.exe.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Security.Cryptography;
using System.Management;
using Newtonsoft.Json;
using Ionic.Zip;
using System.Threading;
using Upgrader;

namespace ObteRix
{
    static class Program
    {
        /// <summary>
        /// These three values are the defaults used when GetAppInfo fails; its catch block writes
        /// the same three values back.
        /// </summary>
        public static string Version = "99.99.99.99";
        /// <summary>
        /// Merchant is sent as the "merchant" query parameter, and ReportErrorByMail puts it in
        /// both the user and the merchant fields of the mail body.
        /// </summary>
        public static string Merchant = "404";
        /// <summary>
        /// GetAppInfo builds its replacement the same way, as a base address plus
        /// ":55555/checkversion" or "/checkversion".
        /// </summary>
        public static string UpgradeUri = "http://upgrade.launcher.example:55555/checkversion";
        /// <summary>
        /// Counts failed CheckUpgrade attempts. It is 0 on the first call and each failure below 3
        /// raises it and calls again, so there are up to four attempts in total before giving up
        /// and resetting it to 0.
        /// </summary>
        private static volatile int _checkTimes = 0;
        #region UI主函数
        [STAThread]
        static void Main(string[] Args)
        {
            //1.UI线程抛出的异常捕获 AND 非UI线程抛出的异常捕获
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            // In CatchException mode, exceptions on the UI thread reach
            // Application_ThreadException instead of the default error dialog. This must be set
            // before any form is created.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            // Receives exceptions from other threads. These are reported by mail but still end the
            // process.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            //2.加载第三方组件.dll
            EmbeddedAssembly.Load("ObteRix.Resource.Ionic.Zip.dll", "Ionic.Zip.dll");
            // The resolve handler is attached after both Load calls and before GetAppInfo or any
            // branch below runs, so lookups for these two libraries that occur later go through
            // EmbeddedAssembly.Get.
            EmbeddedAssembly.Load("ObteRix.Resource.Newtonsoft.Json.dll", "Newtonsoft.Json.dll");
            AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, ResolveEventArgs args)
            {
                return EmbeddedAssembly.Get(args.Name);
            };
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            //3.获取版本信息
            GetAppInfo();

            //4.清除升级生成文件
            try
            {
                // GoUpgrade may run isetup.exe from an upgrade package. Deleting it at each later
                // launch clears it once it has run, and any error, such as the file still being
                // locked, is ignored.
                File.Delete(Path.Combine(Application.StartupPath, "isetup.exe"));
            }
            catch { }

            //5.执行相应操作
            if (Args.Length == 0)
            {
                // CheckUpgrade starts either the download or the main program itself, so Main only
                // returns here.
                CheckUpgrade();
                return;
            }
            // The comparison ignores case. This mode reads Args[1] as the URL, Args[2] as the zip
            // path and Args[3] as the expected size in bytes.
            if (string.Compare(Args[0], "-download", true) == 0)
            {
                StartDownLoad(Args[1], Args[2], Convert.ToInt32(Args[3]));
                return;
            }
            // The running copies are killed first so the iBase.dll being renamed is not locked,
            // and the main program is restarted with "toggle" afterwards.
            if (string.Compare(Args[0], "toggle", true) == 0)
            {
                //关闭主程序
                CloseApps();
                //切换环境
                FileInfo finfo = new FileInfo(Application.StartupPath + "\\iBase.dll");
                // A file over 300000 bytes is parked as iBase382.dll and otherwise as
                // iBase152.dll. The other stored variant then becomes iBase.dll.
                if (finfo.Length > 300000)
                {
                    //换
                    File.Delete(Application.StartupPath + "\\iBase382.dll");
                    // If no stored 152 copy exists, the file just parked is moved back, so
                    // iBase.dll is present again after either branch.
                    File.Move(Application.StartupPath + "\\iBase.dll", Application.StartupPath + "\\iBase382.dll");
                    File.Delete(Application.StartupPath + "\\iBase.dll");
                    if (File.Exists(Application.StartupPath + "\\iBase152.dll"))
                    {
                        File.Move(Application.StartupPath + "\\iBase152.dll", Application.StartupPath + "\\iBase.dll");
                    }
                    else
                    {
                        // Falls back to the file that was just renamed, which leaves the
                        // environment unchanged.
                        File.Move(Application.StartupPath + "\\iBase382.dll", Application.StartupPath + "\\iBase.dll");
                    }
                }
                else
                {
                    //换
                    File.Delete(Application.StartupPath + "\\iBase152.dll");
                    // Mirror of the branch above, with the roles of the 152 and 382 names swapped.
                    File.Move(Application.StartupPath + "\\iBase.dll", Application.StartupPath + "\\iBase152.dll");
                    File.Delete(Application.StartupPath + "\\iBase.dll");
                    if (File.Exists(Application.StartupPath + "\\iBase382.dll"))
                    {
                        File.Move(Application.StartupPath + "\\iBase382.dll", Application.StartupPath + "\\iBase.dll");
                    }
                    else
                    {
                        File.Move(Application.StartupPath + "\\iBase152.dll", Application.StartupPath + "\\iBase.dll");
                    }
                }
                //启动主程序
                StartMainExe("toggle");
                return;
            }
            // Any other first argument starts the main program without passing anything on.
            StartMainExe();
        }
        /// <summary>
        /// 获取应用程序相关信息
        /// </summary>
        private static void GetAppInfo()
        {
            try
            {
                // GetVersionInfo throws when either file is missing. The catch below then restores
                // all defaults and mails a report.
                FileVersionInfo appVersion = FileVersionInfo.GetVersionInfo(Path.Combine(Application.StartupPath, "selviNor.exe"));
                FileVersionInfo resourceVersion = FileVersionInfo.GetVersionInfo(Path.Combine(Application.StartupPath, "iResource.dll"));
                if (appVersion == null) throw new Exception("未能获取主程序信息");
                if (resourceVersion == null) throw new Exception("未能获取资源文件信息");

                // Version comes from the main exe's file version and Merchant from the product
                // name of iResource.dll.
                Version = appVersion.FileVersion;
                Merchant = resourceVersion.ProductName;
                // If the Comments field of iResource.dll contains "http", it becomes the server
                // base. For example, a Comments value of B gives "B:55555/checkversion". For one
                // fixed address tested next, the port is left out and the result is
                // "B/checkversion".
                if (!string.IsNullOrEmpty(resourceVersion.Comments) && resourceVersion.Comments.IndexOf("http") != -1)
                {
                    UpgradeUri = string.Format("{0}:{1}/{2}", resourceVersion.Comments, 55555, "checkversion");
                    if (resourceVersion.Comments.IndexOf("10.8.8.99") != -1)
                        UpgradeUri = string.Format("{0}/{1}", resourceVersion.Comments, "checkversion");
                }

                //----------------支持第三方劫持商户----------------
                if (File.Exists(Path.Combine(Application.StartupPath, "appsc.dat")))
                {
                    // FileShare.ReadWrite lets the file be read while another process has it open
                    // for writing. Its content must split into exactly two parts at commas,
                    // merchant and base address, or it is ignored.
                    using (FileStream fs = new FileStream(Path.Combine(Application.StartupPath, "appsc.dat"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (System.IO.StreamReader streamReader = new System.IO.StreamReader(fs))
                        {
                            string str = streamReader.ReadToEnd();
                            string[] strArray = str.Split(',');
                            if (strArray.Length == 2)
                            {
                                Merchant = strArray[0];
                                // For example, "M,U" where U contains "upgrade" in any case gives
                                // UpgradeUri "U:55555/checkversion". Any other U gives
                                // "U/checkversion". Merchant becomes M in both cases.
                                if (strArray[1].IndexOf("upgrade", StringComparison.CurrentCultureIgnoreCase) != -1)
                                {
                                    UpgradeUri = string.Format("{0}:55555/{1}", strArray[1], "checkversion");
                                }
                                else
                                {
                                    UpgradeUri = string.Format("{0}/{1}", strArray[1], "checkversion");
                                }
                            }
                            streamReader.Close();
                        }
                        fs.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // All three values are reset together, so a failure partway through, such as an
                // unreadable appsc.dat after Version was already set, does not leave a mix of old
                // and new values.
                Merchant = "404"; Version = "99.99.99.99"; UpgradeUri = "http://upgrade.launcher.example:55555/checkversion";
                string strMsg = Program.GetExceptionMsg(ex, "未能正确获取商户和版本信息");
                Program.ReportErrorByMail("获取商户信息失败", strMsg);
            }
        }
        /// <summary>
        /// 升级
        /// </summary>
        /// <param name="filename">Zip全路径文件名</param>
        /// <param name="filesize">Zip文件的大小,验证是否完整</param>
        public static void GoUpgrade(string filename, long filesize)
        {
            // With no package to install, the main program is simply started.
            if (!File.Exists(filename))
            {
                StartMainExe();
                return;
            }

            FileInfo fi = new FileInfo(filename);
            // Only an exact length match counts as a complete download. A shorter or longer file
            // skips the upgrade and starts the main program unchanged.
            if (fi.Length == filesize)//可以升级
            {
                if (IsMainRunning())//有正在运行的程序
                {

                    // CloseApps returns false only when selviNor processes exist and none could be
                    // killed. Cancel returns without starting anything, while Retry falls through
                    // to a single recheck below.
                    if (!CloseApps())//无法关闭运行完的正在运行或其它有关的程序
                    {
                        DialogResult dr = MessageBox.Show("请先关闭正在运行的程序,然后点击\"重试\"继续升级", "无法关闭程序", MessageBoxButtons.RetryCancel, MessageBoxIcon.Asterisk);
                        if (dr != DialogResult.Retry)
                        {
                            return;
                        }
                    }
                }
                // Process.Kill does not wait for the process to exit, so a copy just killed can
                // still be found here. In that case, the else branch starts the main program
                // without unpacking.
                if (!IsMainRunning())//没有关联的正在运行的程序了
                {
                    // The zip is deleted here only after a successful unpack. StartMainExe also
                    // removes update.zip on its own.
                    bool unzipSucceeded = LaunchHelper.Unzip(filename);//解压Zip文件并尝试删除,并不影响升级功能,不用考虑删除是否成功
                    try
                    {
                        if (unzipSucceeded) File.Delete(filename);
                    }
                    catch { }
                    // An isetup.exe from the package is started instead of the main program, and
                    // Main deletes it at the next launch.
                    if (File.Exists(Path.Combine(Application.StartupPath, "isetup.exe")))//如果升级包有iSetup，则需要启动
                    {
                        Process.Start(Path.Combine(Application.StartupPath, "isetup.exe"));
                    }
                    else
                    {
                        StartMainExe();
                    }
                }
                else
                {
                    StartMainExe();
                }
                return;
            }
            StartMainExe();
        }

        /// <summary>
        /// Returns the full exe path of a process, or "" when it cannot be found. MainModule can
        /// throw, for example when access is denied, and the WMI query over all processes then
        /// matches on process id. An empty result never equals the expected path, so callers treat
        /// that process as not theirs.
        /// </summary>
        private static string ProcessExecutablePath(Process process)
        {
            try
            {
                return process.MainModule.FileName;
            }
            catch
            {
                string query = "SELECT ExecutablePath, ProcessID FROM Win32_Process";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
                foreach (ManagementObject item in searcher.Get())
                {
                    object id = item["ProcessID"];
                    object path = item["ExecutablePath"];

                    if (path != null)
                    {
                        if (id.ToString() == process.Id.ToString())
                        {
                            return path.ToString();
                        }
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// 正在运行的主程序
        /// </summary>
        /// <returns></returns>
        static bool IsMainRunning()
        {
            try
            {
                int num = 0;
                // Only processes named selviNor whose exe path matches this folder's selviNor.exe,
                // ignoring case, are counted, so copies installed elsewhere do not block the
                // upgrade. Any error is treated as nothing running.
                Process[] processes = Process.GetProcessesByName("selviNor");
                if (processes.Length == 0) return false;
                foreach (System.Diagnostics.Process item in processes)
                {
                    try
                    {
                        if (string.Compare(ProcessExecutablePath(item), Path.Combine(Application.StartupPath, "selviNor.exe"), true) == 0)
                        {
                            num++;
                        }
                    }
                    catch { }
                }
                return (num > 0);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 关闭运行中的主程序
        /// </summary>
        public static bool CloseApps()
        {
            // Returns true when no selviNor process exists or when at least one kill succeeded.
            // Processes from other folders are left alone unless the path lookup throws, in which
            // case the kill is attempted anyway.
            bool closed = false;
            Process[] processes = Process.GetProcessesByName("selviNor");
            if (processes.Length == 0) return true;
            foreach (Process item in processes)
            {
                try
                {
                    if (string.Compare(ProcessExecutablePath(item), Path.Combine(Application.StartupPath, "selviNor.exe"), true) == 0)
                    {
                        item.Kill();
                        closed = true;
                    }
                }
                catch (Exception)
                {
                    try
                    {
                        item.Kill();
                        closed = true;
                    }
                    catch { }
                }
            }
            return closed;
        }
        #endregion

        #region 辅助方法
        /// <summary>
        /// 下载文件
        /// </summary>
        static void StartDownLoad(string url, string filename, long fileSize)
        {
            // ShowDialog blocks until the form closes, whether the download succeeded, failed or
            // ran out of retries. GoUpgrade then checks the file's existence and length itself.
            using (frmDownLoad f = new frmDownLoad(url, filename, fileSize))
            {
                f.StartPosition = FormStartPosition.CenterScreen;
                f.ShowDialog();
            }
            GoUpgrade(filename, fileSize);
        }
        /// <summary>
        /// 判断是否需要升级
        /// </summary>
        static void CheckUpgrade()
        {
            try
            {
                // Builds a query of merchant, os, product, currentVersion and random, each
                // followed by "&". The token is the MD5 of that text plus "salt=" and a fixed
                // salt, written as 32 uppercase hex digits because BitConverter's dashes are
                // removed.
                MD5 md5 = new MD5CryptoServiceProvider();
                Dictionary<string, object> paramsDic = new Dictionary<string, object>();
                Random r = new Random();
                paramsDic.Add("merchant", Merchant);
                paramsDic.Add("os", "PC");
                paramsDic.Add("product", "PCClient");
                paramsDic.Add("currentVersion", Version);
                // The random value changes the query, and therefore the token, on every call.
                paramsDic.Add("random", r.Next(int.MaxValue));
                StringBuilder sb = new StringBuilder();
                foreach (var item in paramsDic)
                {
                    sb.Append(item.Key + "=" + item.Value + "&");
                }
                // The token is added after the loop has finished, so it is not part of the text it
                // hashes.
                paramsDic.Add("token", BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString() + "salt=" + "SALT_PLACEHOLDER"))).Replace("-", string.Empty));
                sb.Append("token=" + paramsDic["token"]);
                HttpWebResponse resp = HttpUtility.CreateGetHttpResponse(UpgradeUri + "?" + sb.ToString(), 3000, null, null);
                string responseStr = string.Empty;
                using (StreamReader reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                {
                    responseStr = reader.ReadToEnd();
                    reader.Close();
                }
                // An empty reply is turned into an exception so that it goes through the same
                // retry path as a network failure.
                if (string.IsNullOrEmpty(responseStr)) throw new Exception("升级服务器返回的responseStr为null");
                RHttpResponse response = new RHttpResponse() { Code = -1 };
                response = (RHttpResponse)LaunchHelper.Json2Obj(responseStr, response);
                if (response == null) throw new Exception("升级服务器返回的Response为null");
                // Only Code 0 starts a download, of DownloadUrl to update.zip, with Size as the
                // expected length. Any other code starts the main program with "-nocheck".
                if (response.Code == 0)
                {
                    StartDownLoad(response.DownloadUrl, Path.Combine(Application.StartupPath, "update.zip"), response.Size);
                    return;
                }
                StartMainExe("-nocheck");
            }
            catch (Exception ex)
            {
                // Retries by calling itself. With _checkTimes at 0, 1, 2 and 3, this gives four
                // attempts.
                if (_checkTimes < 3)
                {
                    _checkTimes++;
                    CheckUpgrade();
                    return;
                }
                else
                {
                    _checkTimes = 0;
                    // After the last failure, the main program is still started before the report
                    // is mailed, so the report never delays the launch.
                    StartMainExe("-nocheck");
                    string strMsg = Program.GetExceptionMsg(ex, "检测升级失败");
                    Program.ReportErrorByMail("检测升级失败", strMsg);
                }
            }
        }
        /// <summary>
        /// 启动主程序
        /// </summary>
        private static void StartMainExe(string arguments = null)
        {
            // Each launch first removes a leftover update.zip from the startup folder, which also
            // cleans up after an unpack that failed.
            try
            {
                File.Delete(Path.Combine(Application.StartupPath, "update.zip"));
            }
            catch { }
            Process proc = new Process();
            proc.StartInfo.FileName = Path.Combine(Application.StartupPath, "selviNor.exe");
            // When arguments is null, the main program is started with no command line arguments.
            if (arguments != null) proc.StartInfo.Arguments = arguments;
            proc.Start();
        }
        #endregion

        #region 错误日志
        /// <summary>
        /// 非UI线程抛出的异常捕获
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // When ExceptionObject is not an Exception, the cast yields null and GetExceptionMsg
            // writes only the unhandled-exception line.
            string strMsg = Program.GetExceptionMsg(e.ExceptionObject as Exception, "");
            //加入线程队列发送邮件(不需要批准判重)
            Program.ReportErrorByMail("非UI线程异常", strMsg);
        }
        /// <summary>
        /// UI线程抛出的异常捕获
        /// </summary>
        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            string strMsg = Program.GetExceptionMsg(e.Exception, "");
            //加入线程队列发送邮件(不需要批准判重)
            Program.ReportErrorByMail("UI线程异常", strMsg);
        }
        #endregion

        #region 错误信息处理
        /// <summary>
        /// 处理捕获异常对象，返回组织好的错误信息
        /// </summary>
        /// <param name="ex">捕获的异常对象</param>
        /// <param name="backStr">用户提示</param>
        /// <returns></returns>
        public static string GetExceptionMsg(Exception ex, string backStr)
        {
            // Builds a framed text block. With an exception, it has the type name, the message
            // followed by a space and backStr, and the stack trace. For example, message "x" with
            // backStr "下载失败" gives "x 下载失败". Without an exception, it has backStr alone.
            StringBuilder strMsg = new StringBuilder();
            strMsg.AppendLine("****************************异常文本****************************");

            if (ex != null)
            {
                strMsg.AppendLine("【异常类型】：" + ex.GetType().Name);
                if (backStr != null)
                    strMsg.AppendLine("【异常信息】：" + ex.Message + " " + backStr);
                else
                    strMsg.AppendLine("【异常信息】：" + ex.Message);
                strMsg.AppendLine("【堆栈调用】：" + ex.StackTrace);
            }
            else
            {
                strMsg.AppendLine("【未处理异常】：" + backStr);
            }

            strMsg.AppendLine("***************************************************************");
            return strMsg.ToString();
        }
        #endregion

        #region 辅助方法
        /// <summary>
        /// One sender account. A Port of 0 or less keeps SmtpClient's default port.
        /// </summary>
        class Mail
        {
            public string Address { get; set; }
            public string Password { get; set; }
            public string Host { get; set; }
            public int Port { get; set; }
        }

        /// <summary>
        /// _sendingMails counts mail threads in flight and new reports are dropped while it exceeds
        /// 4. It is raised inside each new thread, so it only counts threads that have already
        /// started.
        /// </summary>
        private static volatile int _sendingMails = 0;
        /// <summary>
        /// Holds the content of the last report so that an identical consecutive report is skipped.
        /// It is cleared when sending fails, so the same content can be sent again later.
        /// </summary>
        private static volatile string _lastContent = string.Empty;
        /// <summary>
        /// 发送HTML格式邮件
        /// </summary>
        public static void ReportErrorByMail(string subject, string content, string senderName = "selviNorClient")
        {
            if (_lastContent == content || _sendingMails > 4) return;
            _lastContent = content;
            // Each report is sent on its own thread, and the caller returns at once without
            // waiting for the result.
            new Thread((op) =>
            {
                Interlocked.Increment(ref _sendingMails);
                try
                {
                    List<Mail> MailList = new List<Mail>();
                    MailList.Add(new Mail { Address = "alerts@mail.example", Password = "PASSWORD_PLACEHOLDER", Host = "smtp.163.com", Port = -1 });
                    MailList.Add(new Mail { Address = "alerts1@mail.example", Password = "PASSWORD_PLACEHOLDER", Host = "smtp.163.com", Port = -1 });
                    MailList.Add(new Mail { Address = "alerts2@mail.example", Password = "PASSWORD_PLACEHOLDER", Host = "smtp.163.com", Port = -1 });
                    MailList.Add(new Mail { Address = "alerts3@mail.example", Password = "PASSWORD_PLACEHOLDER", Host = "smtp.163.com", Port = -1 });
                    MailList.Add(new Mail { Address = "alerts4@mail.example", Password = "PASSWORD_PLACEHOLDER", Host = "smtp.163.com", Port = -1 });
                    MailList.Add(new Mail { Address = "alerts5@mail.example", Password = "PASSWORD_PLACEHOLDER", Host = "smtp.163.com", Port = -1 });
                    MailList.Add(new Mail { Address = "alerts7@mail.example", Password = "PASSWORD_PLACEHOLDER", Host = "smtp.163.com", Port = -1 });
                    MailList.Add(new Mail { Address = "alerts8@mail.example", Password = "PASSWORD_PLACEHOLDER", Host = "smtp.163.com", Port = -1 });
                    MailList.Add(new Mail { Address = "alerts9@mail.example", Password = "PASSWORD_PLACEHOLDER", Host = "smtp.163.com", Port = -1 });
                    MailList.Add(new Mail { Address = "alerts10@mail.example", Password = "PASSWORD_PLACEHOLDER", Host = "smtp.163.com", Port = -1 });

                    var tmpRandom = new Random();
                    int mailCount = MailList.Count;
                    int mailIndex = 0;
                    // Tries at most as many times as there are accounts. Each try uses a random
                    // remaining account and the loop stops at the first successful send.
                    for (int k = 0; k < mailCount; ++k)
                    {
                        try
                        {
                            mailIndex = tmpRandom.Next(0, MailList.Count);
                            mailIndex = mailIndex < 0 ? 0 : mailIndex;
                            var myMail = new MailMessage();// 创建邮件对象
                            var mySmtp = new SmtpClient(MailList[mailIndex].Host);// 创建SMTP对象
                            mySmtp.Timeout = 15000;
                            mySmtp.UseDefaultCredentials = false;
                            // The user and merchant fields both show Merchant, and the run-time
                            // and server fields hold fixed text.
                            myMail.Body = string.Format("【时间】:{0}\r\n 【运行时长】:{1}\r\n【用户】:{2}\r\n 【商户】:{3}\r\n 【主程序版本】:{4}\r\n 【系统版本】:{5}\r\n 【服务器】:{6}\r\n 【信息】: \r\n{7}",
                                DateTime.Now, "刚启动", Merchant, Merchant, Version, Environment.OSVersion.VersionString, "未知", content);
                            myMail.From = new MailAddress(MailList[mailIndex].Address, "启动程序", Encoding.UTF8);
                            myMail.SubjectEncoding = Encoding.UTF8; myMail.BodyEncoding = Encoding.UTF8;
                            // Only the subject "意见反馈" goes to the feedback recipient. Every other
                            // subject goes to the notification recipient.
                            if (subject == "意见反馈")
                            {
                                myMail.To.Add("feedback@support.example");
                            }
                            else
                            {
                                myMail.To.Add("notify@support.example");
                            }
                            myMail.Subject = subject; //邮件标题
                            if (MailList[mailIndex].Port > 0)
                            {
                                mySmtp.Port = MailList[mailIndex].Port;
                            }
                            // SSL is enabled for every account, and Port is set only when an
                            // account gives one.
                            mySmtp.EnableSsl = true; //SMTP 25 465  default SMTPclient.Port=25
                            mySmtp.Credentials = new System.Net.NetworkCredential(MailList[mailIndex].Address, MailList[mailIndex].Password);      // 发件人的邮箱地址和密码
                            using (myMail) using (mySmtp) mySmtp.Send(myMail);
                            break;
                        }
                        catch (Exception)
                        {
                            // A failed account is removed so it is not picked again. When none
                            // remain, the content is cleared so the same report can be retried
                            // later.
                            MailList.RemoveAt(mailIndex);
                            if (MailList.Count < 1)
                            {
                                _lastContent = string.Empty; break;
                            }
                            continue;
                        }
                    }
                }
                catch
                {
                    _lastContent = string.Empty;
                }
                Interlocked.Decrement(ref _sendingMails);
            }).Start();
        }

        /// <summary>
        /// DES加密 sKey[8字节]
        /// </summary>
        public static string EF(string pToEncrypt, string sKey = "CHANGEME")
        {
            // Applies DES five times, with each round's Base64 text as the next round's input. For
            // example, 3 input bytes grow to 12, 24, 44, 64 and finally 96 characters. The key
            // must be exactly 8 ASCII characters or setting it throws.
            string result = pToEncrypt;
            result = Encrypt(result, sKey);
            result = Encrypt(result, sKey);
            result = Encrypt(result, sKey);
            result = Encrypt(result, sKey);
            result = Encrypt(result, sKey);
            return result;
        }

        /// <summary>
        /// DES解密 sKey[8字节]
        /// </summary>
        /// <param name="pToDecrypt"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public static string DF(string pToDecrypt, string sKey = "CHANGEME")
        {
            // Undoes EF only when given the same key and the same five rounds. Text that is not
            // valid Base64 throws FormatException.
            string result = pToDecrypt;
            result = Decrypt(result, sKey);
            result = Decrypt(result, sKey);
            result = Decrypt(result, sKey);
            result = Decrypt(result, sKey);
            result = Decrypt(result, sKey);
            return result;
        }

        private static string Encrypt(string pToEncrypt, string sKey)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(pToEncrypt);
                // The key bytes are also used as the IV, so the same text and key always give the
                // same output.
                des.Key = System.Text.Encoding.ASCII.GetBytes(sKey);
                des.IV = System.Text.Encoding.ASCII.GetBytes(sKey);
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(inputByteArray, 0, inputByteArray.Length);
                    // Writes the padding block, which makes the ciphertext length a multiple of 8
                    // even for empty input.
                    cs.FlushFinalBlock();
                    cs.Close();
                }
                string str = Convert.ToBase64String(ms.ToArray());
                ms.Close();
                return str;
            }
        }

        private static string Decrypt(string pToDecrypt, string sKey)
        {
            byte[] inputByteArray = Convert.FromBase64String(pToDecrypt);
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                des.Key = System.Text.Encoding.ASCII.GetBytes(sKey);
                des.IV = System.Text.Encoding.ASCII.GetBytes(sKey);
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(inputByteArray, 0, inputByteArray.Length);
                    cs.FlushFinalBlock();
                    cs.Close();
                }
                // The bytes are decoded as UTF-8, matching the encoding used by Encrypt.
                string str = System.Text.Encoding.UTF8.GetString(ms.ToArray());
                ms.Close();
                return str;
            }
        }
        #endregion
    }
}
