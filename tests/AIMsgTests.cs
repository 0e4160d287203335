/*
 * Tests the AIMsg message box and the ResizedImage.FixedSize helper. Each dialog case starts a
 * DialogDriver before the blocking AIMsg.Show call, so the driver's timer acts on the open box
 * while Show waits, then the returned DialogResult is checked. The image case fits a solid 2:1
 * bitmap into a square and inspects which pixels were drawn.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NortaVan.Cryptography.UI.ArchiveIT;
using Xunit;

namespace Security.Tests
{
    public class AIMsgTests
    {
        private static DialogResult Show(AIMsg.AIMsgButtons buttons, string button)
        {
            using (new DialogDriver().Then("AIMsg", button).Start())
                return AIMsg.Show(AIMsg.AIMsgIcons.Question, "Czy kontynuować?", "Pytanie", buttons);
        }

        /// <summary>
        /// Delivers a key press as the message loop does: first as a dialog key, then to the focused
        /// control. A box that the key leaves open is answered No.
        /// </summary>
        private static DialogResult Press(AIMsg.AIMsgButtons buttons, Keys key)
        {
            MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
            using (new DialogDriver().Then("AIMsg", form =>
            {
                // 0x100 is the Windows key-down message; the key code travels in wParam, as the
                // message loop would deliver it to the focused control.
                Message keyDown = Message.Create(form.ActiveControl.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
                // If PreProcessMessage does not consume the key as a dialog key, WndProc is
                // invoked through reflection because it is protected on Control.
                if (!form.ActiveControl.PreProcessMessage(ref keyDown))
                    wndProc.Invoke(form.ActiveControl, new object[] { keyDown });
            }).Then("AIMsg", "bwsNO").Start())
                return AIMsg.Show(AIMsg.AIMsgIcons.Question, "Czy kontynuować?", "Pytanie", buttons);
        }

        [Fact]
        public void ShowReturnsThePressedOrFocusedButtonAndEscapeGivesCancel()
        {
            Assert.Equal(DialogResult.Cancel, Show(AIMsg.AIMsgButtons.RetryCancel, "bwsCANCEL"));
            Assert.Equal(DialogResult.Yes, Show(AIMsg.AIMsgButtons.YesNo, "bwsYES"));
            // Return on YesNo must give Yes, and Escape on YesNoCancel must give Cancel rather
            // than leaving the box open for the No fallback step.
            Assert.Equal(DialogResult.Yes, Press(AIMsg.AIMsgButtons.YesNo, Keys.Return));
            Assert.Equal(DialogResult.Cancel, Press(AIMsg.AIMsgButtons.YesNoCancel, Keys.Escape));
        }

        [Fact]
        public void FixedSizeKeepsTheAspectRatioCentred()
        {
            using (Bitmap wide = new Bitmap(96, 48))
            {
                wide.SetResolution(96, 96);
                using (Graphics graphics = Graphics.FromImage(wide))
                    graphics.Clear(Color.Red);
                // A 96×48 image fitted into 48×48 is scaled by 0.5 to 48×24 and centred with (48 −
                // 24) / 2 = 12 empty rows above and below.
                Bitmap fitted = (Bitmap)ResizedImage.FixedSize(wide, 48, 48);

                Assert.Equal(new Size(48, 48), fitted.Size);
                // Alpha above zero marks a drawn pixel, sampled down the centre column and across
                // the centre row; the area left uncovered is expected to be transparent.
                int[] drawnRows = Enumerable.Range(0, 48).Where(y => fitted.GetPixel(24, y).A > 0).ToArray();
                int[] drawnColumns = Enumerable.Range(0, 48).Where(x => fitted.GetPixel(x, 24).A > 0).ToArray();
                // Drawn rows are therefore 12 through 35, while every one of the 48 columns is
                // covered.
                Assert.Equal(Enumerable.Range(12, 24), drawnRows);
                Assert.Equal(Enumerable.Range(0, 48), drawnColumns);
            }
        }
    }
}
