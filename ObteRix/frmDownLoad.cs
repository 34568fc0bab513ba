/*
 * This borderless dialog downloads the upgrade package with WebClient into a file named after the
 * target plus ".download" and shows the progress. When the download finishes, it renames the file
 * to the target name and checks its length. The load handler starts the asynchronous download. The
 * completion handler either finishes and closes the form, or calls the load handler again to
 * retry. Both share _times, which allows at most two retries in total. On final failure, a report
 * is mailed and the form closes, which lets the caller's ShowDialog return.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Drawing;
using System.IO;

namespace ObteRix
{
    public partial class frmDownLoad : Form
    {
        private System.DateTime time;
        private string _downloadUri;
        private string _filename;
        private long _fileSize;
        private volatile int _times = 0;
        System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();

        public frmDownLoad(string downloadUri, string filename, long fileSize)
        {
            _downloadUri = downloadUri;
            _filename = filename;
            _fileSize = fileSize;
            InitializeComponent();
            // The download starts from Load, so it only begins once ShowDialog displays the form.
            this.Load += new EventHandler(frmDownLoad_Load);
            this.Icon = global::Upgrader.Properties.Resources.icon48;
            Upgrader.DraggableControls.Draggable(this, true);
        }

        private void frmDownLoad_Load(object sender, EventArgs e)
        {
            this.lblTips.Text = "正在为您升级,请稍候...";
            this.progressBar1.Value = 0;
            try
            {
                // Old copies of the target and of the partial file are removed so that a previous
                // run's file cannot pass the size check.
                File.Delete(_filename);
                File.Delete(_filename + ".download");
            }
            catch { }
            try
            {
                this.time = System.DateTime.Now;
                WebClient client = new WebClient();
                client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(client_DownloadFileCompleted);
                // DownloadFileAsync returns at once. Errors during the transfer arrive later
                // through the completion handler, and only errors raised while starting it are
                // caught below.
                client.DownloadFileAsync(new Uri(_downloadUri), _filename + ".download");
                sw.Start();
            }
            catch (WebException ex)
            {
                if (_times < 2)
                {
                    _times++;
                    frmDownLoad_Load(null, null);
                }
                else
                {
                    _times = 0;
                    string strMsg = Program.GetExceptionMsg(ex, "下载失败");
                    Program.ReportErrorByMail("网络异常", strMsg);
                    this.Close();
                }
            }
            catch (InvalidOperationException ex)
            {
                string strMsg = Program.GetExceptionMsg(ex, "下载失败");
                Program.ReportErrorByMail("下载失败", strMsg);
                this.Close();
            }
        }

        void client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            try
            {
                // A missing partial file counts as a failed attempt and is retried while _times is
                // below 2. After that, the reported error, or a new one, is thrown and mailed.
                if (!File.Exists(_filename + ".download"))
                {
                    if (_times < 2)
                    {
                        _times++;
                        frmDownLoad_Load(null, null);
                        return;
                    }
                    else
                        throw e.Error ?? new Exception("下载失败,未找到" + _filename + "文件");
                }
                try
                {
                    // If the move fails, the partial file is copied over the target instead and
                    // then deleted once the size check passes.
                    File.Delete(_filename);
                    File.Move(_filename + ".download", _filename);
                }
                catch (Exception)
                {
                    File.Copy(_filename + ".download", _filename, true);
                }

                FileInfo fi = new FileInfo(_filename);
                // The size must equal the expected size exactly, or the whole download is repeated
                // while retries remain.
                if (fi.Length != _fileSize)
                {
                    if (_times < 2)
                    {
                        _times++;
                        frmDownLoad_Load(null, null);
                        return;
                    }
                    else
                        throw e.Error ?? new Exception(string.Format("文件不正确,下载到的文件实际大小为 {0} 字节,应为 {1} 字节", fi.Length, _fileSize));
                }
                File.Delete(_filename + ".download");
                this.Close();
            }
            catch (Exception ex)
            {
                string strMsg = Program.GetExceptionMsg(ex, "重命名文件时出现了错误");
                Program.ReportErrorByMail("重命名文件时出现了错误", strMsg);
                this.Close();
            }
        }

        void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.time = System.DateTime.Now;
            // The bar is updated through Invoke, so it runs on the form's own thread.
            this.Invoke(new MethodInvoker(() => { this.progressBar1.Value = e.ProgressPercentage; }));
        }
    }
}
