/*
 * Masked PIN prompt whose Pin property reads and writes the text box directly, keeping no copy. OK
 * and Cancel close the form with DialogResult.OK or Cancel, and they are also bound to Enter and
 * Escape.
 */
namespace NortaVan.Cryptography.UI.ArchiveIT {
    using System.Windows.Forms;
    using NortaVan.Cryptography;
    using System.Drawing;
    using System.ComponentModel;
    using NortaVan.Cryptography.UI;
    using NortaVan.Cryptography.Properties.ArchiveIT;
    using NLog;

public class TypePin : Form
{
	private Label label1;

	private TextBox tbPin;

	private Label lblPin;

	private SplitContainer scTypePin;

	private Button bwsCancel;

	private Button bwsOk;

	private IContainer components = null;
	/// <summary>
	/// The getter returns the box's current text, which is an empty string when nothing was typed.
	/// </summary>
	public string Pin
	{
		get
		{
			return tbPin.Text;
		}
		set
		{
			tbPin.Text = value;
		}
	}

	public TypePin()
	{
		InitializeComponent();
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
		tbPin = new System.Windows.Forms.TextBox();
		lblPin = new System.Windows.Forms.Label();
		scTypePin = new System.Windows.Forms.SplitContainer();
		label1 = new System.Windows.Forms.Label();
		bwsOk = new System.Windows.Forms.Button();
		bwsCancel = new System.Windows.Forms.Button();
		scTypePin.Panel1.SuspendLayout();
		scTypePin.Panel2.SuspendLayout();
		scTypePin.SuspendLayout();
		SuspendLayout();
		tbPin.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		tbPin.Location = new System.Drawing.Point(218, 26);
		tbPin.MaxLength = 32;
		tbPin.Name = "tbPin";
		tbPin.PasswordChar = '*';
		tbPin.Size = new System.Drawing.Size(110, 21);
		tbPin.TabIndex = 3;
		lblPin.AutoSize = true;
		lblPin.Font = new System.Drawing.Font("Tahoma", 9f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 238);
		lblPin.ForeColor = System.Drawing.Color.FromArgb(46, 61, 92);
		lblPin.Location = new System.Drawing.Point(12, 36);
		lblPin.Name = "lblPin";
		lblPin.Size = new System.Drawing.Size(139, 14);
		lblPin.TabIndex = 1;
		lblPin.Text = "kartę i wprowadź PIN";
		scTypePin.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		scTypePin.Dock = System.Windows.Forms.DockStyle.Fill;
		scTypePin.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
		scTypePin.IsSplitterFixed = true;
		scTypePin.Location = new System.Drawing.Point(8, 8);
		scTypePin.Name = "scTypePin";
		scTypePin.Orientation = System.Windows.Forms.Orientation.Horizontal;
		scTypePin.Panel1.Controls.Add(label1);
		scTypePin.Panel1.Controls.Add(lblPin);
		scTypePin.Panel1.Controls.Add(tbPin);
        scTypePin.Panel2.BackgroundImage = Resources.gorny_panel;
        scTypePin.Panel2.Controls.Add(bwsOk);
        scTypePin.Panel2.Controls.Add(bwsCancel);
		scTypePin.Size = new System.Drawing.Size(345, 120);
		scTypePin.SplitterDistance = 81;
		scTypePin.TabIndex = 7;
		label1.Font = new System.Drawing.Font("Tahoma", 9f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 238);
		label1.ForeColor = System.Drawing.Color.FromArgb(46, 61, 92);
		label1.Location = new System.Drawing.Point(12, 22);
		label1.Name = "label1";
		label1.Size = new System.Drawing.Size(201, 14);
		label1.TabIndex = 4;
		label1.Text = "Umieść w czytniku odpowiednią";
        bwsOk.BackgroundImage = Resources.gorny_panel;
        bwsOk.DialogResult = System.Windows.Forms.DialogResult.OK;
		bwsOk.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
		bwsOk.Font = new System.Drawing.Font("Tahoma", 9f);
		bwsOk.ForeColor = System.Drawing.Color.White;
        bwsOk.Image = Resources.btn_yes;
        bwsOk.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
		bwsOk.Location = new System.Drawing.Point(1, 1);
		bwsOk.Name = "bwsOk";
		bwsOk.Size = new System.Drawing.Size(146, 31);
		bwsOk.TabIndex = 22;
		bwsOk.Text = "   OK";
		bwsOk.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
		bwsOk.UseVisualStyleBackColor = false;
        bwsCancel.BackgroundImage = Resources.gorny_panel;
        bwsCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		bwsCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
		bwsCancel.Font = new System.Drawing.Font("Tahoma", 9f);
		bwsCancel.ForeColor = System.Drawing.Color.White;
        bwsCancel.Image = Resources.btn_cancel;
        bwsCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
		bwsCancel.Location = new System.Drawing.Point(196, 1);
		bwsCancel.Name = "bwsCancel";
		bwsCancel.Size = new System.Drawing.Size(146, 31);
		bwsCancel.TabIndex = 21;
		bwsCancel.Text = "   Anuluj";
		bwsCancel.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
		bwsCancel.UseVisualStyleBackColor = false;
		AcceptButton = bwsOk;
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
		BackColor = System.Drawing.Color.FromArgb(235, 234, 234);
		CancelButton = bwsCancel;
		ClientSize = new System.Drawing.Size(361, 136);
		Controls.Add(scTypePin);
		Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 238);
		FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "TypePin";
		Padding = new System.Windows.Forms.Padding(8);
		ShowIcon = false;
		ShowInTaskbar = false;
		StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		scTypePin.Panel1.ResumeLayout(false);
		scTypePin.Panel1.PerformLayout();
		scTypePin.Panel2.ResumeLayout(false);
		scTypePin.ResumeLayout(false);
		ResumeLayout(false);
	}
}
}
