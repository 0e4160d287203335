/*
 * Read-only dialog that shows a formatted verification result built from RichString pieces.
 * Callers pass the pieces to SetText, which appends and formats them one after another in the rich
 * text box. BaseFont exposes the box's designer font, captured in the constructor, so callers can
 * read it. The single OK button closes the dialog with DialogResult.OK.
 */
namespace NortaVan.Cryptography.UI {
    using System.ComponentModel;
    using System.Drawing;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using NortaVan.Cryptography;
    using NortaVan.Cryptography.UI;
    using NortaVan.Cryptography.UI.ArchiveIT;
    using NortaVan.Cryptography.Properties.ArchiveIT;
    using NLog;

    public class VerificationStatusDialog : Form
    {
        public Font BaseFont
        {
            get
            {
                return this.baseFont;
            }
        }
        public VerificationStatusDialog()
        {
            this.InitializeComponent();
            // Read after InitializeComponent so the captured font is the Tahoma 9.75 assigned
            // there, not the control default.
            this.baseFont = richTextBox1.Font;
        }

        /// <summary>
        /// Appends each piece at the end. The inserted piece is then selected and formatted, which
        /// Mono needs, and only once the box has its window handle (reading Handle creates it). A
        /// null font or negative indent keeps the previous value. Colours are always replaced, and
        /// null text inserts nothing.
        /// </summary>
        internal void SetText(IList<RichString> richStrings)
        {
            System.IntPtr handle = this.richTextBox1.Handle;
            foreach (RichString richString in richStrings)
            {
                // The length is recorded before inserting so the inserted text runs from start to
                // the new TextLength.
                int start = this.richTextBox1.TextLength;
                if(richString.SelectionText!=null) this.richTextBox1.SelectedText = richString.SelectionText;
                // When the piece has no text the selection length is zero, so the formatting below
                // applies only at the caret.
                this.richTextBox1.Select(start, this.richTextBox1.TextLength - start);
                this.richTextBox1.SelectionColor = richString.SelectionColor;
                if(richString.SelectionFont!=null) this.richTextBox1.SelectionFont = richString.SelectionFont;
                if(richString.SelectionIndent>=0) this.richTextBox1.SelectionIndent = richString.SelectionIndent;
                this.richTextBox1.SelectionBackColor = richString.SelectionBackColor;
                // Collapsing the selection to the end makes the next SelectedText assignment
                // append instead of replacing the piece just formatted.
                this.richTextBox1.Select(this.richTextBox1.TextLength, 0);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.bwsOk = new System.Windows.Forms.Button();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // panel1
            this.panel1.BackgroundImage = Resources.gorny_panel;
            this.panel1.Controls.Add(this.bwsOk);
            this.panel1.Location = new System.Drawing.Point(8, 184);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(523, 35);
            this.panel1.TabIndex = 26;
            // bwsOk
            this.bwsOk.BackgroundImage = global::NortaVan.Cryptography.Properties.ArchiveIT.Resources.gorny_panel;
            this.bwsOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bwsOk.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bwsOk.Font = new System.Drawing.Font("Tahoma", 9F);
            this.bwsOk.ForeColor = System.Drawing.Color.White;
            this.bwsOk.Image = Resources.btn_yes;
            this.bwsOk.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.bwsOk.Location = new System.Drawing.Point(185, 1);
            this.bwsOk.Name = "bwsOk";
            this.bwsOk.Size = new System.Drawing.Size(152, 34);
            this.bwsOk.TabIndex = 23;
            this.bwsOk.Text = "   OK";
            this.bwsOk.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.bwsOk.UseVisualStyleBackColor = false;
            // richTextBox1
            this.richTextBox1.BackColor = System.Drawing.Color.White;
            this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.richTextBox1.DetectUrls = false;
            this.richTextBox1.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.richTextBox1.Location = new System.Drawing.Point(8, 9);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new System.Drawing.Size(523, 169);
            this.richTextBox1.TabIndex = 27;
            this.richTextBox1.Text = "";
            // VerificationStatusDialog
            this.AcceptButton = this.bwsOk;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(235, 234, 234);
            this.ClientSize = new System.Drawing.Size(540, 227);
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.panel1);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VerificationStatusDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Status weryfikacji";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        private IContainer components = null;
        private Font baseFont;
        private RichTextBox richTextBox1;
        private Button bwsOk;
        private Panel panel1;
    }
}
