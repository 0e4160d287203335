/*
 * Collects a piece of text along with the color, font, back color and indent meant for it. Callers
 * build the text in steps through AddText and read it back, with its formatting, through the
 * properties. The static helpers derive bold or italic variants of a font.
 */
using System.Text;
using System.Drawing;

namespace NortaVan.Cryptography.UI
{
    class RichString
    {
        /// <summary>
        /// The text only grows by appending; nothing here removes or replaces it.
        /// </summary>
        StringBuilder selectionText = new StringBuilder();
        Color selectionColor;
        Font selectionFont;
        Color selectionBackColor;
        int selectionIndent;

        #region Property

        /// <summary>
        /// Builds a new string from the buffer on each read.
        /// </summary>
        internal string SelectionText {
            get {
                return selectionText.ToString();
            }
        }

        internal Color SelectionColor
        {
            get { return selectionColor; }
            set { selectionColor = value; }
        }

        internal Font SelectionFont
        {
            get { return selectionFont; }
            set { selectionFont = value; }
        }

        internal Color SelectionBackColor
        {
            get { return selectionBackColor; }
            set { selectionBackColor = value; }
        }

        internal int SelectionIndent
        {
            get { return selectionIndent; }
            set { selectionIndent = value; }
        }
        #endregion

        /// <summary>
        /// Any field a constructor does not set keeps its default: an empty Color, a null Font and
        /// an indent of zero.
        /// </summary>
        internal RichString(string selectionText, Color selectionColor, Font selectionFont)
        {
            this.selectionText.Append(selectionText);
            this.selectionColor = selectionColor;
            this.selectionFont = selectionFont;
        }

        internal RichString(string selectionText, Color selectionColor)
        {
            this.selectionText.Append(selectionText);
            this.selectionColor = selectionColor;
        }

        internal RichString(string selectionText)
        {
            this.selectionText.Append(selectionText);
        }

        internal RichString()
        {
        }

        internal void AddText(string value)
        {
            this.selectionText.Append(value);
        }

        internal void AddText(char value)
        {
            this.selectionText.Append(value);
        }

        internal void AddText(int value)
        {
            this.selectionText.Append(value);
        }

        /// <summary>
        /// StringBuilder writes a bool as "True" or "False".
        /// </summary>
        internal void AddText(bool value)
        {
            this.selectionText.Append(value);
        }

        /// <summary>
        /// A null argument appends nothing; any other object is appended through its ToString.
        /// </summary>
        internal void AddText(object value)
        {
            this.selectionText.Append(value);
        }



        /// <summary>
        /// Keeps family, size and unit but sets the style to Bold alone, so a bold-italic font
        /// comes back as plain bold. The result is a new Font, separate from the argument.
        /// </summary>
        internal static Font GetBoldFont(Font font)
        {
            return new Font(font.FontFamily, font.Size, FontStyle.Bold, font.Unit);
        }

        /// <summary>
        /// Works like GetBoldFont, but with Italic as the only style.
        /// </summary>
        internal static Font GetItalicFont(Font font)
        {
            return new Font(font.FontFamily, font.Size, FontStyle.Italic, font.Unit);
        }
    }
}
