using System;
using System.Text;
using System.Xml;
using NLog;

namespace NortaVan.Cryptography.Util
{
    /// <summary>
    /// Metody pomocnicze dla plików i dokumentów XML podpisu.
    /// </summary>
    internal static class XmlUtil
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Zwraca nazwę pliku zakodowaną do postaci referencji URI, np. "a b.txt" daje "a%20b.txt".
        /// </summary>
        internal static string EncodeToUri(string fileName)
        {
            return Uri.EscapeDataString(fileName);
        }

        /// <summary>
        /// Zwraca nazwę pliku z rozszerzeniem, dopisanym gdy plik go jeszcze nie ma.
        /// </summary>
        internal static string CheckFileExt(string file, string extension)
        {
            return file.EndsWith(extension) ? file : file + extension;
        }

        /// <summary>
        /// Zapisuje element jako dokument XML (UTF-8) do pliku.
        /// </summary>
        /// <returns>Informacja czy dokument został zapisany.</returns>
        internal static bool WriteXmlTo(XmlElement element, string file)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));
                doc.AppendChild(doc.ImportNode(element, true));
                using (XmlTextWriter writer = new XmlTextWriter(file, new UTF8Encoding(false)))
                {
                    doc.Save(writer);
                }
                return true;
            }
            catch (Exception e)
            {
                log.Error(e, "Podczas zapisu dokumentu XML do pliku {0} wystąpił wyjątek.", file);
                return false;
            }
        }
    }
}
