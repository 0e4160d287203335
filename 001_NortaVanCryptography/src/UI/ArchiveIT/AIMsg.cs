/*
 * Builds a modal message box in code and returns the DialogResult of the button or key the user
 * picked. Each Show overload passes its arguments to LoadForm, which builds a new form and stores
 * it and its controls in static fields, and then calls ShowDialog on that form. The click and key
 * handlers read the same static form, set its DialogResult and close it, and that value becomes
 * the return value of ShowDialog. ResizedImage scales a bitmap to fit a fixed box with its aspect
 * ratio kept, and the error icon is drawn through it.
 */
using System;
using System.Windows.Forms;

namespace NortaVan.Cryptography.UI.ArchiveIT
{
    public static class AIMsg
    {
        /// <summary>
        /// These fields hold the controls of the dialog built most recently. Every LoadForm call
        /// replaces fMessage, the panel, the text box and the button row. A button field is set
        /// only when its button set is chosen, so a button not created for the current dialog keeps
        /// whatever an earlier call stored, or stays null.
        /// </summary>
        static Form fMessage;
        static Panel pMessagePanel;
        static RichTextBox rtbMessageText;
        static TableLayoutPanel tlpMTLPButtons;
        static Button bwsABORT;
        static Button bwsCANCEL;
        static Button bwsIGNORE;
        static Button bwsNO;
        static Button bwsOK;
        static Button bwsRETRY;
        static Button bwsYES;
        /// <summary>
        /// LoadForm compares the value against each member in turn. A value cast from an integer
        /// outside 0 to 5 matches no branch, and the dialog then shows no buttons at all.
        /// </summary>
        public enum AIMsgButtons
        {
            AbortRetryIgnore = 0,
            Ok = 1,
            OkCancel = 2,
            RetryCancel = 3,
            YesNo = 4,
            YesNoCancel = 5,
        }
        /// <summary>
        /// Any value other than None gets a 48x48 picture box. A value outside the listed members
        /// still gets that box, but no branch sets its image, so it stays empty.
        /// </summary>
        public enum AIMsgIcons
        {
            Error = 0,
            Exclamination = 1,
            Information = 2,
            None = 3,
            Question = 4,
            Stop = 5,
            Warning = 6,
        }
        /// <summary>
        /// When there is no caption the title bar text is empty. The Ok button set and no icon are
        /// used.
        /// </summary>
        public static DialogResult Show(string text)
        {
            LoadForm(AIMsgIcons.None, text, "", AIMsgButtons.Ok);
            return fMessage.ShowDialog();
        }
        public static DialogResult Show(string text, string caption)
        {
            LoadForm(AIMsgIcons.None, text, caption, AIMsgButtons.Ok);
            return fMessage.ShowDialog();
        }
        public static DialogResult Show(AIMsgIcons icon, string text)
        {
            LoadForm(icon, text, "", AIMsgButtons.Ok);
            return fMessage.ShowDialog();
        }
        public static DialogResult Show(AIMsgIcons icon, string text, string caption)
        {
            LoadForm(icon, text, caption, AIMsgButtons.Ok);
            return fMessage.ShowDialog();
        }
        public static DialogResult Show(AIMsgIcons icon, string text, AIMsgButtons buttons)
        {
            LoadForm(icon, text, "", buttons);
            return fMessage.ShowDialog();
        }
        /// <summary>
        /// All the other overloads fill in defaults and end up doing this same thing. A dialog
        /// closed from its title bar close box without any button press returns Cancel, which is
        /// the usual WinForms result for a modal form closed that way.
        /// </summary>
        public static DialogResult Show(AIMsgIcons icon, string text, string caption, AIMsgButtons buttons)
        {
            LoadForm(icon, text, caption, buttons);
            return fMessage.ShowDialog();
        }
        /// <summary>
        /// A new Font object is made on every call. The form's AutoScaleMode is Font, so its
        /// scaling is based on this font.
        /// </summary>
        static System.Drawing.Font GetFont()
        {
            return new System.Drawing.Font("Tahoma", 8, System.Drawing.FontStyle.Regular);
        }
        /// <summary>
        /// The form is built in three layers. A docked panel holds a four-column TableLayoutPanel
        /// for the icon and text, and below it a five-column TableLayoutPanel for the buttons.
        /// Column positions are fixed numbers, and the button set decides which columns hold
        /// buttons.
        /// </summary>
        static void LoadForm(AIMsgIcons icon, string text, string caption, AIMsgButtons buttons)
        {
            // A new form is made on each call, so a dialog never reuses the controls or event
            // handlers of an earlier one.
            fMessage = new Form();
            {
                fMessage.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                fMessage.Font = GetFont();
                fMessage.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
                fMessage.Name = "AIMsg";
                fMessage.Size = new System.Drawing.Size(390, 150);
                fMessage.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                fMessage.Text = caption;
                fMessage.TopMost = true;
                fMessage.Padding = new System.Windows.Forms.Padding(8, 8, 8, 8);
                fMessage.BackColor = System.Drawing.Color.FromArgb(235, 234, 234);
                // KeyPreview lets the form's KeyDown handler see Escape while a button has the
                // focus. Enter on a focused button presses that button.
                fMessage.KeyPreview = true;
                fMessage.KeyDown += new System.Windows.Forms.KeyEventHandler(fMessage_KeyDown);
                fMessage.ShowInTaskbar = false;
            }
            // Because of Fill docking, the panel takes its size from the form's client area. Later
            // steps read that width to size the text box and the button row.
            pMessagePanel = new Panel();
            {
                pMessagePanel.Dock = System.Windows.Forms.DockStyle.Fill;
                pMessagePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                {
                    fMessage.Controls.Add(pMessagePanel);
                }
            }
            // The text box is read-only and skipped by tab, with no border and an arrow cursor.
            // This lets it act as a label whose text can wrap over several lines.
            rtbMessageText = new RichTextBox();
            {
                rtbMessageText.AcceptsTab = false;
                rtbMessageText.AutoWordSelection = false;
                // Copying the form's background colour makes the text box blend into the dialog
                // instead of looking like an input field.
                rtbMessageText.BackColor = fMessage.BackColor;
                rtbMessageText.BorderStyle = System.Windows.Forms.BorderStyle.None;
                rtbMessageText.Cursor = System.Windows.Forms.Cursors.Arrow;
                rtbMessageText.Name = "rtbMessageText";
                rtbMessageText.Multiline = true;
                rtbMessageText.TabStop = false;
                rtbMessageText.TabIndex = 0;
                rtbMessageText.Text = text;
                rtbMessageText.ReadOnly = true;
                rtbMessageText.CanPaste(System.Windows.Forms.DataFormats.GetFormat(System.Windows.Forms.DataFormats.Rtf));
                rtbMessageText.Text = text;
                rtbMessageText.WordWrap = true;
                rtbMessageText.Click += new EventHandler(rtbMessageText_Click);
            }
            // Columns are an 8 px margin, a 50 px column for the 48 px icon, a column that takes
            // all remaining width for the text, and another 8 px margin.
            TableLayoutPanel tlp = new TableLayoutPanel();
            {
                tlp.ColumnCount = 4;
                {
                    tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 8));
                    tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 50));
                    tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                    tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 8));
                }
                tlp.Location = new System.Drawing.Point(0, 0);
                tlp.RowCount = 1;
                tlp.Size = new System.Drawing.Size(pMessagePanel.Width, 64);
                tlp.Padding = new Padding(4, 4, 4, 4);
                pMessagePanel.Controls.Add(tlp);
            }
            // With no icon, the text starts in column 1 and spans two columns, so it also uses the
            // space the icon would have taken. With an icon, the icon goes in column 1 and the
            // text in column 2.
            if (icon == AIMsgIcons.None)
            {
                rtbMessageText.Size = new System.Drawing.Size(pMessagePanel.Width - 24, 64);
                rtbMessageText.Location = new System.Drawing.Point(12, 12);
                tlp.SetColumnSpan(rtbMessageText, 2);
                tlp.Controls.Add(rtbMessageText, 1, 0);
            }
            else
            {
                PictureBox pbIcon = new PictureBox();
                {
                    pbIcon.Location = new System.Drawing.Point(12, 12);
                    pbIcon.Name = "pbMessage";
                    pbIcon.Margin = new Padding(0);
                    pbIcon.Padding = new Padding(0);
                    pbIcon.Size = new System.Drawing.Size(48, 48);
                    // Only the error image goes through ResizedImage.FixedSize to be fitted into
                    // 48x48. The other images are used as stored, and StretchImage below scales
                    // them to the box.
                    if (icon == AIMsgIcons.Error)
                        pbIcon.Image = ResizedImage.FixedSize(NortaVan.Cryptography.Properties.ArchiveIT.Resources._48x48error1, 48, 48);
                   else if (icon == AIMsgIcons.Exclamination)
                        pbIcon.Image = NortaVan.Cryptography.Properties.ArchiveIT.Resources._48x48exclamination;
                    else if (icon == AIMsgIcons.Information)
                        pbIcon.Image = NortaVan.Cryptography.Properties.ArchiveIT.Resources._48x48information;
                    else if (icon == AIMsgIcons.Question)
                        pbIcon.Image = NortaVan.Cryptography.Properties.ArchiveIT.Resources._48x48question;
                    else if (icon == AIMsgIcons.Stop)
                        pbIcon.Image = NortaVan.Cryptography.Properties.ArchiveIT.Resources._48x48exclamination;
                    else if (icon == AIMsgIcons.Warning)
                        pbIcon.Image = NortaVan.Cryptography.Properties.ArchiveIT.Resources._48x48warning;
                    pbIcon.Size = new System.Drawing.Size(48, 48);
                    pbIcon.SizeMode = PictureBoxSizeMode.StretchImage;
                    tlp.Controls.Add(pbIcon, 1, 0);
                    rtbMessageText.Location = new System.Drawing.Point(pbIcon.Width + 20, 12);
                    rtbMessageText.Size = new System.Drawing.Size(pMessagePanel.Width - 56, 64);
                    tlp.Controls.Add(rtbMessageText, 2, 0);
                }
            }
            // The three middle button columns are 100 px each, 300 in total. The remaining width
            // is split equally between the two outer spacer columns so the buttons sit in the
            // centre. For example, a 374 px panel gives (374 - 300) / 2 = 37 px per spacer.
            float wBtnTLP = (pMessagePanel.Width - 300) / 2f;
            // The button row is placed at y = 75, below the 64 px high text row. It uses the same
            // background image as the buttons.
            tlpMTLPButtons = new TableLayoutPanel();
            {

                tlpMTLPButtons.ColumnCount = 5;
                {
                    tlpMTLPButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, wBtnTLP));
                    tlpMTLPButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100));
                    tlpMTLPButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100));
                    tlpMTLPButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100));
                    tlpMTLPButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, wBtnTLP));
                }
                tlpMTLPButtons.Location = new System.Drawing.Point(0, 75);
                tlpMTLPButtons.RowCount = 1;
                tlpMTLPButtons.Size = new System.Drawing.Size(pMessagePanel.Width, 33);
                tlpMTLPButtons.BackgroundImage = NortaVan.Cryptography.Properties.ArchiveIT.Resources.gorny_panel;
                pMessagePanel.Controls.Add(tlpMTLPButtons);
            }
            // Columns 0 and 4 are spacers. A set of three buttons fills columns 1 to 3, while a
            // two-button set uses 1 and 3 and leaves the middle column empty.
            if (buttons == AIMsgButtons.AbortRetryIgnore)
            {
                LoadAbort(1);
                LoadRetry(2);
                LoadIgnore(3);
            }
            else if (buttons == AIMsgButtons.Ok)
            {
                // A single OK button goes in the middle column, column 2, so it is centred.
                LoadOk(2);
            }
            else if (buttons == AIMsgButtons.OkCancel)
            {
                // Two-button sets place their buttons in the outer button columns, so they sit
                // symmetrically around the empty column 2.
                LoadOk(1);
                LoadCancel(3);
            }
            else if (buttons == AIMsgButtons.RetryCancel)
            {
                LoadRetry(1);
                LoadCancel(3);
            }
            else if (buttons == AIMsgButtons.YesNo)
            {
                LoadYes(1);
                LoadNo(3);
            }
            else if (buttons == AIMsgButtons.YesNoCancel)
            {
                LoadYes(1);
                LoadNo(2);
                LoadCancel(3);
            }
            // AutoSize lets the form grow past the 390x150 starting size to fit its children.
            // It never shrinks below that size. It is set once the children are laid out: Mono
            // leaves a docked child of an AutoSize form unsized until the form is shown.
            fMessage.AutoSize = true;
        }
        static void rtbMessageText_Click(object sender, EventArgs e)
        {
            if (rtbMessageText.Text.Contains("www"))
            {
                // Passes the address, from the first "www" to the next white space, to
                // Process.Start. A click anywhere in the box triggers this, and a message without
                // "www" does nothing.
                System.Diagnostics.Process.Start(rtbMessageText.Text.Substring(rtbMessageText.Text.IndexOf("www")).Split()[0]);
            }
        }
        static void fMessage_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys are matched by enum name, Enter by value: Mono names Keys.Return "Enter". Escape
            // always returns Cancel, whatever button set is shown. Enter reaches this handler only
            // when no button has the focus, and then returns OK.
            if (e.KeyCode == Keys.Return)
            {
                fMessage.DialogResult = DialogResult.OK;
                fMessage.Close();
            }
            else if (e.KeyCode.ToString() == "Escape")
            {
                fMessage.DialogResult = DialogResult.Cancel;
                fMessage.Close();
            }
        }
        /// <summary>
        /// Each Load method creates its button, wires its click handler, styles it with the shared
        /// background image, white text and an icon placed before the text, and adds it at the
        /// given column of row 0. tlpMTLPButtons must already exist, so these run only after
        /// LoadForm has built the button row.
        /// </summary>
        static void LoadAbort(int column)
        {
            bwsABORT = new Button();
            {
                bwsABORT.Click += new System.EventHandler(bwsABORT_Click);
                bwsABORT.Name = "bwsABORT";
                bwsABORT.Size = new System.Drawing.Size(100, 28);
                bwsABORT.BackgroundImage = NortaVan.Cryptography.Properties.ArchiveIT.Resources.gorny_panel;
                bwsABORT.FlatStyle = FlatStyle.Popup;
                bwsABORT.ForeColor = System.Drawing.Color.White;
                bwsABORT.Text = "  Przerwij";
                bwsABORT.Image = NortaVan.Cryptography.Properties.ArchiveIT.Resources.btn_cancel;
                bwsABORT.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
                bwsABORT.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                bwsABORT.TextImageRelation = TextImageRelation.ImageBeforeText;
                tlpMTLPButtons.Controls.Add(bwsABORT, column, 0);
            }
        }
        /// <summary>
        /// Each button handler sets the matching DialogResult on the current form and closes it.
        /// That value is what the Show call that opened the form returns.
        /// </summary>
        static void bwsABORT_Click(object sender, EventArgs e)
        {
            fMessage.DialogResult = DialogResult.Abort;
            fMessage.Close();
        }
        static void LoadCancel(int column)
        {
            bwsCANCEL = new Button();
            {
                bwsCANCEL.Click += new System.EventHandler(bwsCANCEL_Click);
                bwsCANCEL.Name = "bwsCANCEL";
                bwsCANCEL.Size = new System.Drawing.Size(100, 28);
                bwsCANCEL.BackgroundImage = NortaVan.Cryptography.Properties.ArchiveIT.Resources.gorny_panel;
                bwsCANCEL.FlatStyle = FlatStyle.Popup;
                bwsCANCEL.ForeColor = System.Drawing.Color.White;
                bwsCANCEL.Text = "  Anuluj";
                bwsCANCEL.Image = NortaVan.Cryptography.Properties.ArchiveIT.Resources.btn_cancel;
                bwsCANCEL.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
                bwsCANCEL.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                bwsCANCEL.TextImageRelation = TextImageRelation.ImageBeforeText;
                tlpMTLPButtons.Controls.Add(bwsCANCEL, column, 0);
            }
        }
        static void bwsCANCEL_Click(object sender, EventArgs e)
        {
            fMessage.DialogResult = DialogResult.Cancel;
            fMessage.Close();
        }
        static void LoadIgnore(int column)
        {
            bwsIGNORE = new Button();
            {
                bwsIGNORE.Click += new System.EventHandler(bwsIGNORE_Click);
                bwsIGNORE.Name = "bwsIGNORE";
                bwsIGNORE.Size = new System.Drawing.Size(100, 28);
                bwsIGNORE.BackgroundImage = NortaVan.Cryptography.Properties.ArchiveIT.Resources.gorny_panel;
                bwsIGNORE.FlatStyle = FlatStyle.Popup;
                bwsIGNORE.ForeColor = System.Drawing.Color.White;
                bwsIGNORE.Text = "  Ignoruj";
                bwsIGNORE.Image = NortaVan.Cryptography.Properties.ArchiveIT.Resources.btn_cancel;
                bwsIGNORE.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
                bwsIGNORE.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                bwsIGNORE.TextImageRelation = TextImageRelation.ImageBeforeText;
                tlpMTLPButtons.Controls.Add(bwsIGNORE, column, 0);
            }
        }
        static void bwsIGNORE_Click(object sender, EventArgs e)
        {
            fMessage.DialogResult = DialogResult.Ignore;
            fMessage.Close();
        }
        static void LoadNo(int column)
        {
            bwsNO = new Button();
            {
                bwsNO.Click += new System.EventHandler(bwsNO_Click);
                bwsNO.Name = "bwsNO";
                bwsNO.Size = new System.Drawing.Size(100, 28);
                bwsNO.BackgroundImage = NortaVan.Cryptography.Properties.ArchiveIT.Resources.gorny_panel;
                bwsNO.FlatStyle = FlatStyle.Popup;
                bwsNO.ForeColor = System.Drawing.Color.White;
                bwsNO.Text = "  Nie";
                bwsNO.Image = NortaVan.Cryptography.Properties.ArchiveIT.Resources.btn_no;
                bwsNO.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
                bwsNO.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                bwsNO.TextImageRelation = TextImageRelation.ImageBeforeText;
                tlpMTLPButtons.Controls.Add(bwsNO, column, 0);
            }
        }
        static void bwsNO_Click(object sender, EventArgs e)
        {
            fMessage.DialogResult = DialogResult.No;
            fMessage.Close();
        }
        /// <summary>
        /// LoadOk follows the same pattern as the other Load methods. It differs only in its label,
        /// its image and the result its handler sets.
        /// </summary>
        static void LoadOk(int column)
        {
            bwsOK = new Button();
            {
                bwsOK.Focus();
                bwsOK.Click += new System.EventHandler(bwsOK_Click);
                bwsOK.Name = "bwsOK";
                bwsOK.Size = new System.Drawing.Size(100, 28);
                bwsOK.BackgroundImage = NortaVan.Cryptography.Properties.ArchiveIT.Resources.gorny_panel;
                bwsOK.FlatStyle = FlatStyle.Popup;
                bwsOK.ForeColor = System.Drawing.Color.White;
                bwsOK.Text = "  OK";
                bwsOK.Image = NortaVan.Cryptography.Properties.ArchiveIT.Resources.btn_yes;
                bwsOK.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
                bwsOK.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                bwsOK.TextImageRelation = TextImageRelation.ImageBeforeText;
                tlpMTLPButtons.Controls.Add(bwsOK, column, 0);
            }
        }
        static void bwsOK_Click(object sender, EventArgs e)
        {
            fMessage.DialogResult = DialogResult.OK;
            fMessage.Close();
        }
        static void LoadRetry(int column)
        {
            bwsRETRY = new Button();
            {
                bwsRETRY.Click += new System.EventHandler(bwsRETRY_Click);
                bwsRETRY.Name = "bwsRETRY";
                bwsRETRY.Size = new System.Drawing.Size(100, 28);
                bwsRETRY.BackgroundImage = NortaVan.Cryptography.Properties.ArchiveIT.Resources.gorny_panel;
                bwsRETRY.FlatStyle = FlatStyle.Popup;
                bwsRETRY.ForeColor = System.Drawing.Color.White;
                bwsRETRY.Text = "  Ponów";
                bwsRETRY.Image = NortaVan.Cryptography.Properties.ArchiveIT.Resources.btn_yes;
                bwsRETRY.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
                bwsRETRY.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                bwsRETRY.TextImageRelation = TextImageRelation.ImageBeforeText;
                tlpMTLPButtons.Controls.Add(bwsRETRY, column, 0);
            }
        }
        static void bwsRETRY_Click(object sender, EventArgs e)
        {
            fMessage.DialogResult = DialogResult.Retry;
            fMessage.Close();
        }
        static void LoadYes(int column)
        {
            bwsYES = new Button();
            {
                bwsYES.Click += new System.EventHandler(bwsYES_Click);
                bwsYES.Name = "bwsYES";
                bwsYES.Size = new System.Drawing.Size(100, 28);
                bwsYES.BackgroundImage = NortaVan.Cryptography.Properties.ArchiveIT.Resources.gorny_panel;
                bwsYES.FlatStyle = FlatStyle.Popup;
                bwsYES.ForeColor = System.Drawing.Color.White;
                bwsYES.Text = "  Tak";
                bwsYES.Image = NortaVan.Cryptography.Properties.ArchiveIT.Resources.btn_yes;
                bwsYES.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
                bwsYES.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                bwsYES.TextImageRelation = TextImageRelation.ImageBeforeText;
                tlpMTLPButtons.Controls.Add(bwsYES, column, 0);
            }
        }
        static void bwsYES_Click(object sender, EventArgs e)
        {
            fMessage.DialogResult = DialogResult.Yes;
            fMessage.Close();
        }
    }
    /// <summary>
    /// Produces a new bitmap of exactly the requested size. The source image is scaled to fit
    /// inside it without distortion and centred, and the leftover margins are left transparent.
    /// </summary>
    public class ResizedImage
    {
        /// <summary>
        /// Returns null for a null image. Otherwise it returns a new Bitmap that the caller owns,
        /// and the source image is not changed or disposed.
        /// </summary>
        public static System.Drawing.Image FixedSize(System.Drawing.Image imgPhoto, int Width, int Height)
        {

            if (imgPhoto == null)
                return null;

            int sourceWidth = imgPhoto.Width;
            int sourceHeight = imgPhoto.Height;
            int sourceX = 0;
            int sourceY = 0;
            int destX = 0;
            int destY = 0;

            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;

            // Each ratio is how much the source must be scaled to match one side of the target.
            // The smaller ratio is used, so that the whole image fits inside the target.
            nPercentW = ((float)Width / (float)sourceWidth);
            nPercentH = ((float)Height / (float)sourceHeight);
            // The smaller ratio decides the scaling, and the other axis gets centred. For example,
            // a 64x32 source in a 48x48 box gives W = 0.75 and H = 1.5. The else branch takes 0.75
            // and sets destY = (48 - 32 * 0.75) / 2 = 12, so the image is drawn 48x24 at (0, 12).
            if (nPercentH < nPercentW)
            {
                nPercent = nPercentH;
                // Convert.ToInt16 rounds the float offset to the nearest whole number, and exact
                // halves go to the even one. The offset stays 0 on the axis that fills the target
                // completely.
                destX = System.Convert.ToInt16((Width -
                              (sourceWidth * nPercent)) / 2);
            }
            else
            {
                nPercent = nPercentW;
                destY = System.Convert.ToInt16((Height -
                              (sourceHeight * nPercent)) / 2);
            }

            // These casts drop any fraction, so the drawn area can be up to one pixel smaller than
            // the scaled size.
            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);

            // The format is 32-bit with premultiplied alpha, so the transparent margins and any
            // transparency in the source image are kept.
            System.Drawing.Bitmap bmPhoto = new System.Drawing.Bitmap(Width, Height,
                             System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            // The new bitmap copies the source's DPI, so the image keeps the same resolution as
            // the source.
            bmPhoto.SetResolution(imgPhoto.HorizontalResolution,
                             imgPhoto.VerticalResolution);

            System.Drawing.Graphics grPhoto = System.Drawing.Graphics.FromImage(bmPhoto);
            // The whole bitmap is cleared to transparent first. Any part that DrawImage does not
            // cover stays see-through.
            grPhoto.Clear(System.Drawing.Color.Transparent);
            grPhoto.InterpolationMode =
                    System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            // The full source rectangle is drawn into the centred destination rectangle, using
            // high-quality bicubic interpolation for the resampling.
            grPhoto.DrawImage(imgPhoto,
                new System.Drawing.Rectangle(destX, destY, destWidth, destHeight),
                new System.Drawing.Rectangle(sourceX, sourceY, sourceWidth, sourceHeight),
                System.Drawing.GraphicsUnit.Pixel);

            // The Graphics object is disposed here because only this method uses it. The bitmap
            // itself is returned to the caller.
            grPhoto.Dispose();
            return bmPhoto;
        }
    }
}
