/*
 * Shows a borderless dialog whose title, message and button captions are stored at construction
 * and copied onto its labels and buttons when the form loads. The X label closes with Cancel and
 * lights up while hovered. Dragging is registered through DraggableControls with the form as its
 * own parent, so pressing any registered child moves the whole form.
 */
namespace Upgrader
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A borderless dialog. Any label or panel drags the whole form, while its buttons stay
    /// clickable because Draggable skips them.
    /// </summary>
    public class frmAlert : Form
    {
        private IContainer components;
        private string _content;
        private string _title;
        private Button btnNo;
        private Button btnYes;
        private Label lblClose;
        private Label lblContent;
        private Label lblTitle;
        private Panel pnlButtons;
        private Panel pnlTitleContainer;

        /// <summary>
        /// Texts and button visibility are applied in Load. Setting ShowButtons, YesText or NoText
        /// after construction but before showing takes effect, and later changes do not.
        /// </summary>
        public frmAlert(string title, string content)
        {
            this.InitializeComponent();
            this._content = content;
            this._title = title;
            // These defaults replace the captions set in InitializeComponent, because Load copies
            // YesText and NoText onto the buttons. A null value set by a caller would leave a
            // button blank.
            this.NoText = "取消";
            this.YesText = "确定";
            this.lblClose.Click += new EventHandler(this.lblClose_Click);
            this.lblClose.MouseEnter += new EventHandler(this.lblClose_MouseEnter);
            this.lblClose.MouseLeave += new EventHandler(this.lblClose_MouseLeave);
            base.Load += new EventHandler(this.frmAlert_Load);
            // This must come after InitializeComponent, since registration walks the Controls tree
            // as it is now; controls added later are not draggable.
            DraggableControls.Draggable(this, this, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void frmAlert_Load(object sender, EventArgs e)
        {
            // ShowButtons defaults to false, so the buttons are hidden unless a caller enables
            // them.
            this.pnlButtons.Visible = this.ShowButtons;
            this.btnYes.Text = this.YesText;
            this.btnNo.Text = this.NoText;
            this.lblContent.Text = this._content;
            this.lblTitle.Text = this._title;
        }

        /// <summary>
        /// btnYes returns Yes and btnNo returns Cancel, which matches the Yes test in Program.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlTitleContainer = new Panel();
            this.lblTitle = new Label();
            this.lblClose = new Label();
            this.lblContent = new Label();
            this.pnlButtons = new Panel();
            this.btnNo = new Button();
            this.btnYes = new Button();
            this.pnlTitleContainer.SuspendLayout();
            this.pnlButtons.SuspendLayout();
            base.SuspendLayout();
            this.pnlTitleContainer.BackColor = Color.FromArgb(0, 128, 210);
            this.pnlTitleContainer.Controls.Add(this.lblTitle);
            this.pnlTitleContainer.Controls.Add(this.lblClose);
            this.pnlTitleContainer.Dock = DockStyle.Top;
            this.pnlTitleContainer.Location = new Point(0, 0);
            this.pnlTitleContainer.Margin = new Padding(3, 4, 3, 4);
            this.pnlTitleContainer.Name = "pnlTitleContainer";
            this.pnlTitleContainer.Size = new Size(307, 30);
            this.pnlTitleContainer.TabIndex = 0;
            this.lblTitle.BackColor = Color.Transparent;
            this.lblTitle.Dock = DockStyle.Fill;
            this.lblTitle.FlatStyle = FlatStyle.Flat;
            this.lblTitle.Font = new Font("微软雅黑", 13f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.lblTitle.ForeColor = Color.White;
            this.lblTitle.Location = new Point(0, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Padding = new Padding(5, 0, 0, 0);
            this.lblTitle.Size = new Size(277, 30);
            this.lblTitle.TabIndex = 1;
            this.lblTitle.Text = "升级出错";
            this.lblTitle.TextAlign = ContentAlignment.MiddleLeft;
            this.lblClose.BackColor = Color.Transparent;
            this.lblClose.Dock = DockStyle.Right;
            this.lblClose.FlatStyle = FlatStyle.Flat;
            this.lblClose.Font = new Font("微软雅黑", 13f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.lblClose.ForeColor = Color.White;
            this.lblClose.Location = new Point(277, 0);
            this.lblClose.Name = "lblClose";
            this.lblClose.Size = new Size(30, 30);
            this.lblClose.TabIndex = 0;
            this.lblClose.Text = "X";
            this.lblClose.TextAlign = ContentAlignment.MiddleCenter;
            this.lblContent.BackColor = Color.White;
            this.lblContent.Dock = DockStyle.Fill;
            this.lblContent.Font = new Font("微软雅黑", 11f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.lblContent.Location = new Point(0, 30);
            this.lblContent.Name = "lblContent";
            this.lblContent.Padding = new Padding(20);
            this.lblContent.Size = new Size(307, 90);
            this.lblContent.TabIndex = 1;
            this.lblContent.Text = "点击\"重新下载\"重新开始更新;点击\"退出\"启动程序";
            this.lblContent.TextAlign = ContentAlignment.MiddleCenter;
            this.pnlButtons.BackColor = Color.White;
            this.pnlButtons.Controls.Add(this.btnNo);
            this.pnlButtons.Controls.Add(this.btnYes);
            this.pnlButtons.Dock = DockStyle.Bottom;
            this.pnlButtons.Location = new Point(0, 120);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new Size(307, 35);
            this.pnlButtons.TabIndex = 2;
            this.btnNo.BackColor = Color.FromArgb(155, 158, 155);
            this.btnNo.DialogResult = DialogResult.Cancel;
            this.btnNo.FlatAppearance.BorderSize = 0;
            this.btnNo.FlatStyle = FlatStyle.Flat;
            this.btnNo.Location = new Point(165, 5);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new Size(75, 25);
            this.btnNo.TabIndex = 1;
            this.btnNo.Text = "退出";
            this.btnNo.UseVisualStyleBackColor = false;
            this.btnYes.BackColor = Color.FromArgb(0, 128, 210);
            this.btnYes.DialogResult = DialogResult.Yes;
            this.btnYes.FlatAppearance.BorderSize = 0;
            this.btnYes.FlatStyle = FlatStyle.Flat;
            this.btnYes.Location = new Point(66, 5);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new Size(75, 25);
            this.btnYes.TabIndex = 0;
            this.btnYes.Text = "重新下载";
            this.btnYes.UseVisualStyleBackColor = false;
            base.AutoScaleDimensions = new SizeF(7f, 17f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(307, 155);
            base.Controls.Add(this.lblContent);
            base.Controls.Add(this.pnlButtons);
            base.Controls.Add(this.pnlTitleContainer);
            base.Font = new Font("微软雅黑", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            base.FormBorderStyle = FormBorderStyle.None;
            base.Margin = new Padding(3, 4, 3, 4);
            base.Name = "frmAlert";
            base.ShowInTaskbar = false;
            this.Text = "frmAlert";
            this.pnlTitleContainer.ResumeLayout(false);
            this.pnlButtons.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        private void lblClose_Click(object sender, EventArgs e)
        {
            // Closing with X counts as Cancel, so a caller waiting for Yes treats it as declining.
            base.DialogResult = DialogResult.Cancel;
            base.Close();
        }

        private void lblClose_MouseEnter(object sender, EventArgs e)
        {
            // The hover colour is a lighter blue than the title bar, and MouseLeave restores
            // Transparent so the panel colour shows again.
            this.lblClose.BackColor = Color.FromArgb(0, 128, 250);
        }

        private void lblClose_MouseLeave(object sender, EventArgs e)
        {
            this.lblClose.BackColor = Color.Transparent;
        }

        public bool ShowButtons { get; set; }

        public string YesText { get; set; }

        public string NoText { get; set; }
    }
}
