using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A temporary folder holding built files; disposing it ends what was started from it.</summary>
    sealed class Folder : IDisposable
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public readonly string Dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "t" + Guid.NewGuid().ToString("N"));

        public Folder(params string[] files)
        {
            Directory.CreateDirectory(Dir);
            foreach (string file in files.Concat(Directory.GetFiles(Bin, "System.*.dll").Select(System.IO.Path.GetFileName)))
                File.Copy(System.IO.Path.Combine(Bin, file), Path(file));
        }

        public string Path(string name) { return System.IO.Path.Combine(Dir, name); }

        /// <summary>A package srv/pkg.zip: each pair is an entry's name and a file of the build, or else the entry's text.</summary>
        public string Zip(params string[] pairs)
        {
            Directory.CreateDirectory(Path("srv"));
            using (ZipArchive archive = ZipFile.Open(Path("srv/pkg.zip"), ZipArchiveMode.Create))
                for (int i = 0; i < pairs.Length; i += 2)
                {
                    string file = System.IO.Path.Combine(Bin, pairs[i + 1]);
                    byte[] data = File.Exists(file) ? File.ReadAllBytes(file) : Encoding.UTF8.GetBytes(pairs[i + 1]);
                    using (Stream stream = archive.CreateEntry(pairs[i]).Open()) stream.Write(data, 0, data.Length);
                }
            return Path("srv/pkg.zip");
        }

        /// <summary>Runs a built program of this folder under Mono, as the README starts it, and waits for its end.</summary>
        public void Run(string exe, string args = "")
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path(exe) + "\" " + args) { UseShellExecute = false, WorkingDirectory = Dir };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
                Assert.True(process.WaitForExit(60000), exe + " did not end");
        }

        /// <summary>A native program named selviNor.exe, running from this folder as the main program.</summary>
        public Process StartNativeMain()
        {
            File.Copy("/bin/sleep", Path("selviNor.exe"), true);
            return Process.Start(new ProcessStartInfo(Path("selviNor.exe"), "300") { UseShellExecute = false });
        }

        /// <summary>The starts that the selviNor stand-in (or a copy under another name) noted.</summary>
        public string[] Starts(string log = "selviNor.log")
        {
            Wait(() => File.Exists(Path(log)));
            Thread.Sleep(300);
            return File.ReadAllLines(Path(log));
        }

        public void Dispose()
        {
            foreach (Process process in Process.GetProcesses())
                try { if (File.ReadAllText("/proc/" + process.Id + "/cmdline").Contains(Dir)) process.Kill(); } catch { }
            try { Directory.Delete(Dir, true); } catch { }
        }

        public static void Wait(Func<bool> done, int ms = 30000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < ms) Thread.Sleep(100);
            Assert.True(done(), "timed out");
        }

        /// <summary>Runs <paramref name="run"/> on this thread while each frmAlert that opens is handed to <paramref name="answer"/>.</summary>
        public static void Answering(Action run, Action<Form> answer)
        {
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                Form answered = null;
                timer.Tick += (s, e) =>
                {
                    Form alert = Application.OpenForms.OfType<Upgrader.frmAlert>().FirstOrDefault(f => f.Visible && f != answered);
                    if (alert != null) answer(answered = alert);
                };
                timer.Start();
                run();
            }
        }

        public static string Text(Control form, string name) { return form.Controls.Find(name, true)[0].Text; }
    }

    /// <summary>The upgrade server stand-in (stubs/upgrade_server.py) serving a package of the given version.</summary>
    sealed class UpgradeServer : IDisposable
    {
        readonly Process process;
        readonly StringBuilder log = new StringBuilder();
        public readonly int Port;

        public UpgradeServer(string zip, string version, int port = 0)
        {
            string root = Folder.Bin;
            while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root);
            process = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" \"{1}\" {2} {3}", Path.Combine(root, "stubs", "upgrade_server.py"), zip, version, port)) { UseShellExecute = false, RedirectStandardError = true });
            process.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            process.BeginErrorReadLine();
            Folder.Wait(() => Log.Contains("listening on"));
            Port = int.Parse(Log.Split('\n')[0].Split(':').Last());
        }

        public string Log { get { lock (log) return log.ToString(); } }
        public string Url { get { return "http://127.0.0.1:" + Port; } }
        public int Count(string text) { return Log.Split('\n').Count(line => line.Contains(text)); }

        public void Dispose() { try { process.Kill(); } catch { } }
    }
}
