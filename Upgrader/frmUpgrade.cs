/*
 * Runs one upgrade pass as a form whose four constructor strings are the only state its steps
 * share. Loading starts an asynchronous download, and the completion handler then verifies the
 * file, extracts it and deletes it. Any failure in that chain, including a download error, ends in
 * an alert. Choosing the first button calls the load handler again for a fresh attempt and
 * returns. Otherwise, and after success, the program at the stored path is launched and the form
 * closes.
 */
namespace Upgrader
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Net;
    using System.Windows.Forms;
    using Ionic.Zip;
    using UI;

    /// <summary>
    /// Downloads the package, checks its size, unpacks it into the folder of the program and
    /// starts the program again. The borderless form is dragged by its labels.
    /// </summary>
    public class frmUpgrade : Form
    {
        private string _downloadUri;
        private string _filename;
        /// <summary>
        /// Expected byte length as decimal text; a non-numeric value makes Convert.ToInt64 throw
        /// inside the completion handler, which then shows the same alert as a size mismatch.
        /// </summary>
        private string _fileSize;
        private string _appPath;
        private Label lblLogo;
        private Label lblTips;
        private Label lblTitle;
        private RProgressBar progressBar1;

        public frmUpgrade(string downloadUri, string filename, string fileSize, string appPath)
        {
            this.InitializeComponent();
            this._downloadUri = downloadUri;
            this._filename = filename;
            this._fileSize = fileSize;
            this._appPath = appPath;
            base.Icon = Properties.Resources.icon48;
            base.Load += new EventHandler(this.frmUpgrade_Load);
            DraggableControls.Draggable(this, this, true);
        }

        private void frmUpgrade_Load(object sender, EventArgs e)
        {
            this.progressBar1.Value = 0;
            try
            {
                // A stale file from an earlier attempt is removed first; failures here are ignored
                // so the download still starts.
                File.Delete(this._filename);
            }
            catch
            {
            }
            // A new client is made for each attempt, so a retry does not add second handlers to an
            // old client.
            WebClient client = new WebClient();
            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.client_DownloadProgressChanged);
            client.DownloadFileCompleted += new AsyncCompletedEventHandler(this.client_DownloadFileCompleted);
            client.DownloadFileAsync(new Uri(this._downloadUri), this._filename);
        }

        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.progressBar1.Value = e.ProgressPercentage;
        }

        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    throw e.Error;
                }
                FileInfo info = new FileInfo(this._filename);
                // With an expected size of "1", any real package is longer, so the check fails and
                // the alert is shown instead of extracting.
                if (info.Length != Convert.ToInt64(this._fileSize))
                {
                    throw new Exception(string.Format("文件不正确,下载到的文件实际大小为 {0} 字节,应为 {1} 字节", info.Length, this._fileSize));
                }
                using (ZipFile zip = ZipFile.Read(this._filename))
                {
                    // The path is made absolute before taking its folder, so a bare name like
                    // "selviNor.exe" resolves against the current directory.
                    zip.ExtractAll(Path.GetDirectoryName(Path.GetFullPath(this._appPath)), ExtractExistingFileAction.OverwriteSilently);
                }
                File.Delete(this._filename);
            }
            catch (Exception)
            {
                using (frmAlert alert = new frmAlert("升级出错", "点击\"重新下载\"重新开始更新;点击\"退出\"启动程序"))
                {
                    alert.ShowButtons = true;
                    alert.YesText = "重新下载";
                    alert.NoText = "退出";
                    alert.StartPosition = FormStartPosition.CenterScreen;
                    if (alert.ShowDialog() == DialogResult.Yes)
                    {
                        // The retry returns before Process.Start, so the program is not launched
                        // while the new download is running, and the form stays open.
                        this.frmUpgrade_Load(null, null);
                        return;
                    }
                }
            }
            // Reached after a successful extraction, or after the alert was answered with anything
            // other than Yes.
            Process.Start(this._appPath);
            base.Close();
        }

        private void InitializeComponent()
        {
            this.lblTitle = new Label();
            this.lblLogo = new Label();
            this.lblTips = new Label();
            this.progressBar1 = new RProgressBar();
            base.SuspendLayout();
            this.lblTitle.BackColor = Color.Transparent;
            this.lblTitle.Image = Properties.Resources.zidongshengji;
            this.lblTitle.Location = new Point(12, 9);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(138, 28);
            this.lblTitle.TabIndex = 0;
            this.lblLogo.BackColor = Color.Transparent;
            this.lblLogo.Image = Properties.Resources.logo;
            this.lblLogo.Location = new Point(53, 92);
            this.lblLogo.Name = "lblLogo";
            this.lblLogo.Size = new Size(97, 97);
            this.lblLogo.TabIndex = 1;
            this.lblTips.AutoSize = true;
            this.lblTips.BackColor = Color.Transparent;
            this.lblTips.Font = new Font("微软雅黑", 13f, FontStyle.Bold, GraphicsUnit.Point, 134);
            this.lblTips.ForeColor = Color.FromArgb(0, 128, 210);
            this.lblTips.Location = new Point(170, 116);
            this.lblTips.Name = "lblTips";
            this.lblTips.TabIndex = 2;
            this.lblTips.Text = "正在为您升级,请稍候...";
            this.progressBar1.BorderStyle = BorderStyle.None;
            this.progressBar1.FillColor = Color.FromArgb(0, 128, 210);
            this.progressBar1.Location = new Point(173, 151);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(270, 6);
            this.progressBar1.TabIndex = 3;
            base.AutoScaleMode = AutoScaleMode.None;
            this.BackgroundImage = Properties.Resources.background;
            this.BackgroundImageLayout = ImageLayout.None;
            base.ClientSize = new Size(480, 260);
            base.Controls.Add(this.progressBar1);
            base.Controls.Add(this.lblTips);
            base.Controls.Add(this.lblLogo);
            base.Controls.Add(this.lblTitle);
            base.FormBorderStyle = FormBorderStyle.None;
            base.Name = "frmUpgrade";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "frmUpgrade";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
