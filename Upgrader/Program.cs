/*
 * Entry point of the updater. It first registers the embedded zip library, then expects exactly
 * four arguments. It ends every running process named after the fourth argument's file name and
 * opens the upgrade form with all four. If ending a process throws, a prompt asks the user to
 * close the main program and continues only on Yes. Any other argument count shows a
 * startup-failure alert.
 */
namespace Upgrader
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Windows.Forms;

    internal static class Program
    {
        [STAThread]
        private static void Main(string[] Args)
        {
            // This runs before the resolve handler is attached and before any form that needs the
            // library is constructed.
            EmbeddedAssembly.Load("Upgrader.Libs.Ionic.Zip.dll", "Ionic.Zip.dll");
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) => EmbeddedAssembly.Get(args.Name);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if ((Args != null) && (Args.Length == 4))
            {
                bool killFailed = false;
                try
                {
                    // The process name has no folder or extension: "C:\app\Main.exe" becomes
                    // "Main".
                    Process[] processesByName = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Args[3]));
                    foreach (Process process in processesByName)
                    {
                        process.Kill();
                    }
                }
                catch (Exception)
                {
                    // Any exception, even after some processes were ended, sends the user to the
                    // prompt instead of the upgrade.
                    killFailed = true;
                }
                if (!killFailed)
                {
                    Application.Run(new frmUpgrade(Args[0], Args[1], Args[2], Args[3]));
                }
                else
                {
                    using (frmAlert alert = new frmAlert("提示", "请先关闭主程序后,点击\"确定\"继续升级,点击\"取消\"或关闭将退出升级"))
                    {
                        alert.ShowButtons = true;
                        alert.StartPosition = FormStartPosition.CenterScreen;
                        // Any result other than Yes ends Main without upgrading.
                        if (alert.ShowDialog() == DialogResult.Yes)
                        {
                            Application.Run(new frmUpgrade(Args[0], Args[1], Args[2], Args[3]));
                        }
                    }
                }
            }
            else
            {
                Application.Run(new frmAlert("", "启动更新程序失败") { StartPosition = FormStartPosition.CenterScreen });
            }
        }
    }
}
