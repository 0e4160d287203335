/*
 * Shows a certificate collection in a grid and lets the user pick one. FillCertificates adds one
 * row per certificate: subject and issuer common names, expiry date, and a hidden 1-based number
 * that is also the key in certificatesMap. Both the OK and show-certificate handlers read that
 * number from the selected row's fourth cell and look the certificate up in the map. OK then
 * stores the result as SelectedCertificate.
 */
namespace NortaVan.Cryptography.UI {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Security.Cryptography.X509Certificates;
    using System.Windows.Forms;
    using NortaVan.Cryptography;
    using NortaVan.Cryptography.UI;
    using NortaVan.Cryptography.UI.ArchiveIT;

    using NLog;
    using NortaVan.Cryptography.Properties.ArchiveIT;
public class CertificatesGrid : Form
{
	private X509Certificate2Collection certificates;
	private IContainer components = null;
	/// <summary>
	/// Keys are the numbers written into the hidden column, not grid row indexes.
	/// </summary>
	private Dictionary<int, X509Certificate2> certificatesMap = new Dictionary<int, X509Certificate2>();
	private X509Certificate2 currentCertificate;
	private DataGridViewTextBoxColumn noGridView;

	private DataGridViewTextBoxColumn notAfter;

	private DataGridViewTextBoxColumn issuer;

	private DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;

	private DataGridView dataGridView2;

	private Button bwsShowCert;

	private Panel panel1;

	private Button bwsCancel;

	private Button bwsOk;

	public X509Certificate2 SelectedCertificate
	{
		get
		{
			return currentCertificate;
		}
		set
		{
			currentCertificate = value;
		}
	}

	public CertificatesGrid()
	{
		InitializeComponent();
		dataGridView2.MultiSelect = false;
		dataGridView2.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
	}

	public void FillCertificates(X509Certificate2Collection certificates)
	{
		this.certificates = certificates;
		certificatesMap.Clear();
		// Numbering restarts at 1 on every call because only the map is cleared here.
		int num = 1;
		foreach (X509Certificate2 certificate in certificates)
		{
			string[] values = new string[4]
			{
				GetCommonName(certificate.SubjectName.Format(multiLine: false)),
				GetCommonName(certificate.IssuerName.Format(multiLine: false)),
				certificate.NotAfter.ToString("yyyy-MM-dd"),
				num.ToString()
			};
			dataGridView2.Rows.Add(values);
			certificatesMap.Add(num, certificate);
			num = checked(num + 1);
		}
	}

	/// <summary>
	/// Returns the value of the last component that starts with CN=; for example "CN=Root CA,
	/// O=Org" gives "Root CA". With no CN component it falls back to the first comma-separated
	/// part, trimmed.
	/// </summary>
	private string GetCommonName(string subject)
	{
		string commonName = null;
		string[] array = subject.Split(',');
		foreach (string part in array)
		{
			string item = part.Trim();
			if (item.StartsWith("CN="))
			{
				commonName = item.Replace("CN=", "");
			}
		}
		return commonName ?? array[0].Trim();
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
		DataGridViewCellStyle dataGridViewCellStyle = new DataGridViewCellStyle();
		bwsOk = new Button();
		bwsCancel = new Button();
		panel1 = new Panel();
		bwsShowCert = new Button();
		dataGridView2 = new DataGridView();
		dataGridViewTextBoxColumn4 = new DataGridViewTextBoxColumn();
		issuer = new DataGridViewTextBoxColumn();
		notAfter = new DataGridViewTextBoxColumn();
		noGridView = new DataGridViewTextBoxColumn();
		panel1.SuspendLayout();
		((ISupportInitialize)dataGridView2).BeginInit();
		SuspendLayout();

        bwsOk.BackgroundImage = Resources.gorny_panel;
        bwsOk.DialogResult = DialogResult.OK;
		bwsOk.FlatStyle = FlatStyle.Popup;
		bwsOk.Font = new Font("Tahoma", 9f);
		bwsOk.ForeColor = Color.White;
        bwsOk.Image = Resources.btn_yes;
        bwsOk.ImageAlign = ContentAlignment.MiddleRight;
		bwsOk.Location = new Point(3, 0);
		bwsOk.Name = "bwsOk";
		bwsOk.Size = new Size(152, 34);
		bwsOk.TabIndex = 23;
		bwsOk.Text = "   OK";
		bwsOk.TextImageRelation = TextImageRelation.ImageBeforeText;
		bwsOk.UseVisualStyleBackColor = false;
		bwsOk.Click += BwsOkClick;
        bwsCancel.BackgroundImage = Resources.gorny_panel;
        bwsCancel.DialogResult = DialogResult.Cancel;
		bwsCancel.FlatStyle = FlatStyle.Popup;
		bwsCancel.Font = new Font("Tahoma", 9f);
		bwsCancel.ForeColor = Color.White;
        bwsCancel.Image = Resources.btn_cancel;
        bwsCancel.ImageAlign = ContentAlignment.MiddleRight;
		bwsCancel.Location = new Point(157, 0);
		bwsCancel.Name = "bwsCancel";
		bwsCancel.Size = new Size(152, 35);
		bwsCancel.TabIndex = 24;
		bwsCancel.Text = "   Anuluj";
		bwsCancel.TextImageRelation = TextImageRelation.ImageBeforeText;
		bwsCancel.UseVisualStyleBackColor = false;
        panel1.BackgroundImage = Resources.gorny_panel;
        panel1.Controls.Add(bwsShowCert);
        panel1.Controls.Add(bwsOk);
        panel1.Controls.Add(bwsCancel);
        panel1.Location = new Point(8, 184);
		panel1.Name = "panel1";
		panel1.Size = new Size(523, 35);
		panel1.TabIndex = 25;
        bwsShowCert.BackgroundImage = Resources.gorny_panel;
        bwsShowCert.FlatStyle = FlatStyle.Popup;
		bwsShowCert.Font = new Font("Tahoma", 9f);
		bwsShowCert.ForeColor = Color.White;
        bwsShowCert.Image = Resources.btn_open;
        bwsShowCert.ImageAlign = ContentAlignment.MiddleRight;
		bwsShowCert.Location = new Point(364, 0);
		bwsShowCert.Name = "bwsShowCert";
		bwsShowCert.Size = new Size(159, 35);
		bwsShowCert.TabIndex = 26;
		bwsShowCert.Text = "   Wyświetl certyfikat";
		bwsShowCert.TextImageRelation = TextImageRelation.ImageBeforeText;
		bwsShowCert.UseVisualStyleBackColor = false;
		bwsShowCert.Click += BwsShowCertClick;
		dataGridView2.AllowUserToAddRows = false;
		dataGridView2.AllowUserToDeleteRows = false;
		dataGridView2.AllowUserToResizeColumns = false;
		dataGridView2.AllowUserToResizeRows = false;
		dataGridView2.BackgroundColor = Color.White;
		dataGridViewCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
		dataGridViewCellStyle.BackColor = Color.FromArgb(46, 61, 91);
		dataGridViewCellStyle.Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 238);
		dataGridViewCellStyle.ForeColor = Color.White;
		dataGridViewCellStyle.SelectionBackColor = SystemColors.Highlight;
		dataGridViewCellStyle.SelectionForeColor = SystemColors.HighlightText;
		dataGridView2.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle;
		dataGridView2.Columns.AddRange(dataGridViewTextBoxColumn4, issuer, notAfter, noGridView);
		dataGridView2.EnableHeadersVisualStyles = false;
		dataGridView2.Location = new Point(8, 9);
		dataGridView2.Name = "dataGridView2";
		dataGridView2.RowHeadersVisible = false;
		dataGridView2.ScrollBars = ScrollBars.Vertical;
		dataGridView2.Size = new Size(523, 169);
		dataGridView2.TabIndex = 8;
		dataGridViewTextBoxColumn4.HeaderText = "Wystawiony dla";
		dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
		dataGridViewTextBoxColumn4.ReadOnly = true;
		dataGridViewTextBoxColumn4.Resizable = DataGridViewTriState.False;
		dataGridViewTextBoxColumn4.Width = 190;
		issuer.HeaderText = "Wystawiony przez";
		issuer.Name = "issuer";
		issuer.ReadOnly = true;
		issuer.Width = 190;
		notAfter.HeaderText = "Data wygaśnięcia";
		notAfter.Name = "notAfter";
		notAfter.ReadOnly = true;
		notAfter.Width = 140;
		noGridView.HeaderText = "LP";
		noGridView.Name = "noGridView";
		noGridView.ReadOnly = true;
		noGridView.Visible = false;
		base.AcceptButton = bwsOk;
		base.AutoScaleMode = AutoScaleMode.None;
		BackColor = Color.FromArgb(235, 234, 234);
		base.CancelButton = bwsCancel;
		base.ClientSize = new Size(540, 227);
		Controls.Add(dataGridView2);
		Controls.Add(panel1);
		DoubleBuffered = true;
		Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 238);
		FormBorderStyle = FormBorderStyle.FixedSingle;
		MaximizeBox = false;
		MinimizeBox = false;
		base.Name = "CertificatesGrid";
		ShowIcon = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterParent;
		Text = "Wybierz certyfikat";
		panel1.ResumeLayout(false);
		((ISupportInitialize)dataGridView2).EndInit();
		ResumeLayout(false);
	}

	private void BwsShowCertClick(object sender, EventArgs e)
	{
		if (dataGridView2.SelectedRows.Count > 0)
		{
			// Cell 3 is the hidden number column; its value is the string written by
			// FillCertificates, parsed back into the map key.
			string item = (string)dataGridView2.SelectedRows[0].Cells[3].Value;
			X509Certificate2 certificate = certificatesMap[int.Parse(item)];
			X509Certificate2UI.DisplayCertificate(certificate, base.Handle);
		}
	}

	/// <summary>
	/// When no row is selected, SelectedCertificate keeps whatever value it already had, which is
	/// null unless the caller set it.
	/// </summary>
	private void BwsOkClick(object sender, EventArgs e)
	{
		if (dataGridView2.SelectedRows.Count > 0)
		{
			string item = (string)dataGridView2.SelectedRows[0].Cells[3].Value;
			currentCertificate = certificatesMap[int.Parse(item)];
		}
	}
}
}
