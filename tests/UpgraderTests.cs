/*
 * Tests the upgrader two ways: as a separate Mono process against the local upgrade server, and
 * in-process through its entry point. In the in-process runs, Folder.Answering polls on the UI
 * thread for each alert and answers it by closing it or pressing a button. The other tests check
 * the alert's close label, the progress bar's clamping and painting, and the drag helper. Mouse
 * input is simulated by invoking protected Control handlers through reflection.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using UI;
using Upgrader;
using Xunit;

namespace Tests
{
    public class UpgraderTests
    {
        /// <summary>
        /// Invokes the upgrader's entry point on this thread, so its forms run here where the
        /// Answering timer can find the alerts.
        /// </summary>
        static void Main(params string[] args)
        {
            typeof(frmUpgrade).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        static void Raise(Control control, string method, int x, int y)
        {
            // Calls a protected handler such as OnMouseDown with a left-button event at (x, y),
            // with no real input involved.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        [Fact]
        public void EndsTheProgramUnpacksIntoItsFolderAndStartsIt()
        {
            using (Folder app = new Folder("Upgrader.exe"))
            using (UpgradeServer server = new UpgradeServer(app.Zip("selviNor.exe", "selviNor.exe", "new.txt", "new"), "2.0"))
            {
                Process native = app.StartNativeMain();
                string zip = app.Path("pkg.zip");
                // The upgrader's four arguments are the package URL, the local zip path, the
                // expected size and the path of the program to restart.
                app.Run("Upgrader.exe", string.Format("{0}/pkg.zip {1} {2} {3}", server.Url, zip, new FileInfo(app.Path("srv/pkg.zip")).Length, app.Path("selviNor.exe")));
                Assert.True(native.WaitForExit(5000));
                Assert.Equal("new", File.ReadAllText(app.Path("new.txt")));
                Assert.False(File.Exists(zip));
                // The package's selviNor.exe is the recording program replacing the native one, so
                // one empty line shows it was started once without arguments.
                Assert.Equal(new[] { "" }, app.Starts());
            }
        }

        [Fact]
        public void AlertClosedWithXAnswersCancel()
        {
            using (frmAlert alert = new frmAlert("提示", "请先关闭主程序") { ShowButtons = true })
            {
                DialogResult result = DialogResult.None;
                // Clicking the close label must end the dialog with Cancel.
                Folder.Answering(() => result = alert.ShowDialog(), form => Raise(form.Controls.Find("lblClose", true)[0], "OnClick", 0, 0));
                Assert.Equal(DialogResult.Cancel, result);
            }
        }

        [Fact]
        public void OtherThanFourArgumentsSaysTheUpdaterFailedToStart()
        {
            string content = null;
            // Three arguments are too few, so the upgrader only shows an alert, whose text is
            // captured before closing it.
            Folder.Answering(() => Main("a", "b", "c"), form => { content = Folder.Text(form, "lblContent"); form.Close(); });
            Assert.Equal("启动更新程序失败", content);
        }

        [Fact]
        public void WrongSizeAsksToDownloadAgainOrQuitAndStartTheProgram()
        {
            using (Folder app = new Folder("selviNor.exe"))
            using (UpgradeServer server = new UpgradeServer(app.Zip("new.txt", "new"), "2.0"))
            {
                int alerts = 0;
                // Size "1" forces a mismatch: the first alert is answered "download again", which
                // triggers a second GET. The second alert is answered "quit", which starts the
                // program.
                Folder.Answering(() => Main(server.Url + "/pkg.zip", app.Path("pkg.zip"), "1", app.Path("selviNor.exe")), form =>
                {
                    // Every alert shown must carry the upgrade-error title and both button texts.
                    Assert.Equal(new[] { "升级出错", "重新下载", "退出" }, new[] { Folder.Text(form, "lblTitle"), Folder.Text(form, "btnYes"), Folder.Text(form, "btnNo") });
                    ((Button)form.Controls.Find(++alerts == 1 ? "btnYes" : "btnNo", true)[0]).PerformClick();
                });
                Assert.Equal(2, server.Count("GET /pkg.zip"));
                Assert.Equal(new[] { "" }, app.Starts());
                Assert.False(File.Exists(app.Path("new.txt")));
            }
        }

        [Fact]
        public void ProgressBarClampsItsValueAndFillsInProportion()
        {
            using (RProgressBar bar = new RProgressBar { Width = 200, Height = 10, FillColor = Color.Red })
            using (Bitmap bitmap = new Bitmap(200, 10))
            {
                // Values above 100 are clamped to 100, and values below 0 are clamped to 0.
                bar.Value = 150;
                Assert.Equal(100, bar.Value);
                bar.Value = -5;
                Assert.Equal(0, bar.Value);
                bar.Value = 30;
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    typeof(RProgressBar).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { new PaintEventArgs(graphics, new Rectangle(0, 0, 200, 10)) });
                // A value of 30 on a 200-pixel bar fills 60 pixels, so column 59 is red and column
                // 60 stays transparent.
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(59, 5).ToArgb());
                Assert.Equal(0, bitmap.GetPixel(60, 5).ToArgb());
            }
        }

        [Fact]
        public void LabelsDragTheFormUntilDisabledButtonsDoNot()
        {
            using (Form form = new Form { Location = new Point(100, 100) })
            {
                Label label = new Label();
                Button button = new Button();
                form.Controls.Add(label);
                form.Controls.Add(button);
                DraggableControls.Draggable(form, form, true);
                // Pressing at (10,5) and moving to (14,2) shifts the form by (+4,−3), from
                // (100,100) to (104,97).
                Raise(label, "OnMouseDown", 10, 5);
                Raise(label, "OnMouseMove", 14, 2);
                Raise(label, "OnMouseUp", 14, 2);
                Assert.Equal(new Point(104, 97), form.Location);
                // Once dragging is disabled, the same gesture leaves the form where it is.
                DraggableControls.Draggable(form, form, false);
                Raise(label, "OnMouseDown", 10, 5);
                Raise(label, "OnMouseMove", 14, 2);
                Assert.Equal(new Point(104, 97), form.Location);
                DraggableControls.Draggable(form, form, true);
                // Buttons do not drag the form, even with dragging enabled.
                Raise(button, "OnMouseDown", 10, 5);
                Raise(button, "OnMouseMove", 30, 30);
                Assert.Equal(new Point(104, 97), form.Location);
            }
        }
    }
}
