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

        private static DialogResult Press(AIMsg.AIMsgButtons buttons, Keys key)
        {
            MethodInfo onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
            using (new DialogDriver().Then("AIMsg", form => onKeyDown.Invoke(form, new object[] { new KeyEventArgs(key) })).Start())
                return AIMsg.Show(AIMsg.AIMsgIcons.Question, "Czy kontynuować?", "Pytanie", buttons);
        }

        [Fact]
        public void ShowReturnsThePressedButtonAndEnterOrEscapeGiveOkOrCancel()
        {
            Assert.Equal(DialogResult.Cancel, Show(AIMsg.AIMsgButtons.RetryCancel, "bwsCANCEL"));
            Assert.Equal(DialogResult.Yes, Show(AIMsg.AIMsgButtons.YesNo, "bwsYES"));
            Assert.Equal(DialogResult.OK, Press(AIMsg.AIMsgButtons.YesNo, Keys.Return));
            Assert.Equal(DialogResult.Cancel, Press(AIMsg.AIMsgButtons.AbortRetryIgnore, Keys.Escape));
        }

        [Fact]
        public void FixedSizeKeepsTheAspectRatioCentred()
        {
            using (Bitmap wide = new Bitmap(96, 48))
            {
                wide.SetResolution(96, 96);
                using (Graphics graphics = Graphics.FromImage(wide))
                    graphics.Clear(Color.Red);
                Bitmap fitted = (Bitmap)ResizedImage.FixedSize(wide, 48, 48);

                Assert.Equal(new Size(48, 48), fitted.Size);
                int[] drawnRows = Enumerable.Range(0, 48).Where(y => fitted.GetPixel(24, y).A > 0).ToArray();
                int[] drawnColumns = Enumerable.Range(0, 48).Where(x => fitted.GetPixel(x, 24).A > 0).ToArray();
                Assert.Equal(Enumerable.Range(12, 24), drawnRows);
                Assert.Equal(Enumerable.Range(0, 48), drawnColumns);
            }
        }
    }
}
