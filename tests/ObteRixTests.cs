/*
 * Runs the built launcher under Mono in a fresh temporary folder against a local upgrade server
 * process, then checks what the server logged, which files were unpacked or swapped and which
 * programs were started with which arguments. Starts are read from the log written by the
 * recording copy of selviNor.exe. Two tests instead call the launcher's mail and cipher methods
 * directly through the extern alias. Tests run one at a time, because mails go to a shared file.
 */
extern alias obterix;
using System;
using System.IO;
using System.Linq;
using Xunit;
using Launcher = obterix::ObteRix.Program;

namespace Tests
{
    public class ObteRixTests
    {
        /// <summary>
        /// Sent mails are appended to this file, and tests wait on its contents.
        /// </summary>
        const string Mails = "/tmp/smtp.163.com.mails";

        static Folder Install()
        {
            // Each install copies these built files, plus every System.*.dll, into its own
            // temporary folder.
            return new Folder("ObteRix.exe", "selviNor.exe", "iResource.dll");
        }

        static long Size(string file) { return new FileInfo(file).Length; }

        [Fact]
        public void NewerPackageIsDownloadedUnpackedAndItsSetupStarted()
        {
            using (Folder app = Install())
            using (UpgradeServer server = new UpgradeServer(app.Zip("isetup.exe", "selviNor.exe", "new.txt", "new"), "2.0.0.0"))
            {
                File.WriteAllText(app.Path("appsc.dat"), "m1," + server.Url);
                app.Run("ObteRix.exe");
                Assert.Contains("merchant=m1&os=PC&product=PCClient&currentVersion=1.0.0.0&", server.Log);
                // The package's isetup.exe is a copy of the recording program, so one empty line
                // in isetup.log means setup ran once without arguments, while the main program
                // never ran.
                Assert.Equal(new[] { "" }, app.Starts("isetup.log"));
                Assert.Equal("new", File.ReadAllText(app.Path("new.txt")));
                Assert.False(File.Exists(app.Path("update.zip")));
                Assert.False(File.Exists(app.Path("selviNor.log")));
            }
        }

        [Fact]
        public void NoNewerPackageStartsTheMainProgramWithoutCheck()
        {
            using (Folder app = Install())
            using (UpgradeServer server = new UpgradeServer(app.Zip("new.txt", "new"), "1.0.0.0", 55555))
            {
                app.Run("ObteRix.exe");
                Assert.Contains("merchant=1001&", server.Log);
                // An equal version starts the main program once with -nocheck.
                Assert.Equal(new[] { "-nocheck" }, app.Starts());
            }
        }

        [Fact]
        public void BadAnswerIsTriedFourTimesThenMailedAndTheMainProgramStarted()
        {
            using (Folder app = Install())
            using (UpgradeServer server = new UpgradeServer(app.Zip("new.txt", "new"), "2.0.0.0"))
            {
                string merchant = Guid.NewGuid().ToString("N");
                // The "/none" path makes every version check fail; the random merchant marks this
                // run's mail in the shared file.
                File.WriteAllText(app.Path("appsc.dat"), merchant + "," + server.Url + "/none");
                app.Run("ObteRix.exe");
                // Four requests: the first try plus three retries.
                Assert.Equal(4, server.Count("GET /none/checkversion?merchant=" + merchant));
                Assert.Equal(new[] { "-nocheck" }, app.Starts());
                // The mail can arrive after the launcher has exited, so the test polls for it.
                Folder.Wait(() => File.Exists(Mails) && File.ReadAllText(Mails).Contains("【商户】:" + merchant));
                Assert.Contains("To: notify@support.example\nSubject: 检测升级失败\n", File.ReadAllText(Mails));
            }
        }

        [Fact]
        public void DownloadArgumentUpgradesFromTheGivenPackage()
        {
            using (Folder app = Install())
            using (UpgradeServer server = new UpgradeServer(app.Zip("new.txt", "new"), "2.0.0.0"))
            {
                // The -download arguments are the package URL, the local file to save it to and
                // its expected size in bytes.
                app.Run("ObteRix.exe", string.Format("-download {0}/pkg.zip {1} {2}", server.Url, app.Path("update.zip"), Size(app.Path("srv/pkg.zip"))));
                Assert.Equal("new", File.ReadAllText(app.Path("new.txt")));
                Assert.False(File.Exists(app.Path("update.zip")));
                Assert.Equal(new[] { "" }, app.Starts());
            }
        }

        [Fact]
        public void WrongSizedDownloadIsRetriedTwiceThenTheMainProgramStarted()
        {
            using (Folder app = Install())
            using (UpgradeServer server = new UpgradeServer(app.Zip("new.txt", "new"), "2.0.0.0"))
            {
                // An expected size of 1 never matches, giving three GETs: one try and two retries.
                // Nothing is unpacked, and the main program starts without arguments.
                app.Run("ObteRix.exe", string.Format("-download {0}/pkg.zip {1} 1", server.Url, app.Path("update.zip")));
                Assert.Equal(3, server.Count("GET /pkg.zip"));
                Assert.False(File.Exists(app.Path("new.txt")));
                Assert.Equal(new[] { "" }, app.Starts());
            }
        }

        [Fact]
        public void ToggleClosesTheMainProgramAndSwapsIBaseBySize()
        {
            using (Folder app = Install())
            {
                // Sizes tell the files apart: the first toggle must move the large iBase.dll to
                // iBase382.dll and make the 100-byte iBase152.dll the new iBase.dll.
                File.WriteAllBytes(app.Path("iBase.dll"), new byte[300001]);
                File.WriteAllBytes(app.Path("iBase152.dll"), new byte[100]);
                // The recording program is kept aside, because StartNativeMain overwrites
                // selviNor.exe.
                File.Copy(app.Path("selviNor.exe"), app.Path("stub.exe"));
                System.Diagnostics.Process native = app.StartNativeMain();
                app.Run("ObteRix.exe", "toggle");
                // Toggling must end the running main program.
                Assert.True(native.WaitForExit(5000));
                Assert.Equal(new long[] { 100, 300001 }, new[] { "iBase.dll", "iBase382.dll" }.Select(f => Size(app.Path(f))));
                File.Copy(app.Path("stub.exe"), app.Path("selviNor.exe"), true);
                app.Run("ObteRix.exe", "toggle");
                Assert.Equal(new long[] { 300001, 100 }, new[] { "iBase.dll", "iBase152.dll" }.Select(f => Size(app.Path(f))));
                // Only the second toggle's start is recorded, with the argument "toggle".
                Assert.Equal(new[] { "toggle" }, app.Starts());
                File.Delete(app.Path("iBase152.dll"));
                // With iBase152.dll gone, toggling leaves the large iBase.dll in place.
                app.Run("ObteRix.exe", "toggle");
                Assert.Equal(300001, Size(app.Path("iBase.dll")));
            }
        }

        [Fact]
        public void OtherArgumentStartsTheMainProgram()
        {
            using (Folder app = Install())
            {
                // An unknown argument starts the main program with no arguments.
                app.Run("ObteRix.exe", "other");
                Assert.Equal(new[] { "" }, app.Starts());
            }
        }

        [Fact]
        public void SameContentIsNotMailedTwiceInARow()
        {
            string once = Guid.NewGuid().ToString("N"), next = Guid.NewGuid().ToString("N");
            // Two identical reports in a row, then a different one; only one mail may hold the
            // repeated content.
            Launcher.ReportErrorByMail("意见反馈", once);
            Launcher.ReportErrorByMail("意见反馈", once);
            Launcher.ReportErrorByMail("检测升级失败", next);
            Folder.Wait(() => File.Exists(Mails) && File.ReadAllText(Mails).Contains(next) && File.ReadAllText(Mails).Contains(once));
            // Waits briefly so that a late duplicate mail would still be caught.
            System.Threading.Thread.Sleep(1000);
            string[] mails = File.ReadAllText(Mails).Split(new[] { "To: " }, StringSplitOptions.None);
            // Single throws if the content appears in two mails; the first line of that mail is
            // the feedback recipient.
            Assert.Equal("feedback@support.example", mails.Single(m => m.Contains(once)).Split('\n')[0]);
        }

        [Fact]
        public void EFAndDFRoundTrip()
        {
            // EF with a key must change the text, and DF with the same key must restore it.
            string secret = Launcher.EF("商户1001", "12345678");
            Assert.NotEqual("商户1001", secret);
            Assert.Equal("商户1001", Launcher.DF(secret, "12345678"));
        }
    }
}
