/*
 * Provides static helpers for certificate handling: extracting a readable common name from a
 * distinguished-name string, listing the cryptographic service provider names registered on the
 * local machine, and turning signature and certificate verification results into a list of
 * formatted RichString fragments. CreateStatusString calls GetCommonName to label each
 * certificate's subject and issuer, while GetCryptoProviderNames stands alone and only reads the
 * registry. The class holds no state, so the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using NortaVan.Cryptography.UI;

namespace NortaVan.Cryptography.Util
{
    /// <summary>
    /// Certificate helper methods
    /// </summary>
    internal static class CertUtil
    {
        /// <summary>
        /// Returns common name from text representation of the distinguished name
        /// </summary>
        /// <param name="subject">text representation of the DN</param>
        /// <returns>common name</returns>
        internal static string GetCommonName(string subject)
        {
            // Stays null until a component starting with "CN=" is found, and the fallback below
            // checks for exactly that.
            string returnValue = null;

            // Splits on every comma, so "CN=Test, O=Org" gives "CN=Test" and " O=Org". A null
            // subject throws here, and an empty subject gives one empty element.
            string[] array = subject.Split(',');

            foreach (string s in array)
            {
                string cn = s.Trim();
                // The match is case-sensitive and runs after trimming, so " CN=Test" matches but
                // "cn=Test" does not.
                if (cn.StartsWith("CN="))
                {
                    // The loop does not break, so when several components start with "CN=" the
                    // last one wins. Replace removes every "CN=" in the component, not only the
                    // leading one.
                    returnValue = cn.Replace("CN=", "");
                }
            }

            // With no CN component, the first comma-separated part is returned trimmed, e.g.
            // "O=Org, C=PL" yields "O=Org". An empty subject yields an empty string.
            if (returnValue == null)
            {
                returnValue = array[0].Trim();
            }

            return returnValue;
        }

        /// <summary>
        /// Returns crypto provider names from local machine registry.
        /// </summary>
        /// <param name="skipMicrosoftCSP">
        /// flag indicates that Microsoft providers should be skipped 
        /// from returned set
        /// </param>
        internal static IList<string> GetCryptoProviderNames(bool skipMicrosoftCSP)
        {
            List<string> cryptoProviderNames = new List<string>();
            // Walks HKLM\Software\Microsoft\Cryptography\Defaults\Provider one level at a time.
            // Each OpenSubKey result is checked before the next step, so a missing level ends the
            // walk instead of throwing.
            Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine;
            registryKey = registryKey.OpenSubKey("Software");
            if (registryKey != null) registryKey = registryKey.OpenSubKey("Microsoft");
            if (registryKey != null) registryKey = registryKey.OpenSubKey("Cryptography");
            if (registryKey != null) registryKey = registryKey.OpenSubKey("Defaults");
            if (registryKey != null) registryKey = registryKey.OpenSubKey("Provider");
            // If any level of the path is absent, the method returns an empty list, not null.
            if (registryKey != null)
            {
                string[] cryptoProviders = registryKey.GetSubKeyNames();
                foreach (string s in cryptoProviders)
                {
                    // The prefix test includes a trailing space and runs on the trimmed name, so
                    // only names whose first word is exactly "Microsoft" are skipped. When the
                    // flag is false, every subkey is kept.
                    if (skipMicrosoftCSP && s.Trim().StartsWith("Microsoft "))
                        continue;

                    // The untrimmed subkey name is stored, so callers get the registry name
                    // exactly as it is.
                    cryptoProviderNames.Add(s);
                }
            }

            return cryptoProviderNames;
        }

        /// <summary>
        /// Creates string that contains formated information about status of verified document.
        /// </summary>
        /// <param name="verifiedSig">information about signature verification status</param>
        /// <param name="verifiedCert">information about certificate verification status</param>
        /// <param name="status">collection of certificate verification status</param>
        /// <param name="baseFont">formating base font</param>
        /// <returns>collection of formated fragments (string informations)</returns>
        internal static IList<RichString> CreateStatusString(bool verifiedSig, bool verifiedCert,
            IDictionary<X509Certificate2, X509ChainStatus[]> status, Font baseFont)
        {
            // The bold variant is derived once and reused for every headline and result word;
            // baseFont is used for the plain lines.
            Font boldFont = RichString.GetBoldFont(baseFont);
            List<RichString> richStringList = new List<RichString>();
            RichString richString = new RichString();
            // First section: the heading about the document's integrity check, then the "Wynik: "
            // label, which has no line break, so the outcome word that follows completes the same
            // line.
            richString.AddText("Weryfikacja integralności dokumentu.");
            richString.SelectionFont = boldFont;
            richString.SelectionColor = Color.Black;
            richString.AddText(Environment.NewLine);
            richStringList.Add(richString);
            richString = new RichString();
            richString.AddText("Wynik: ");
            richString.SelectionFont = baseFont;
            richString.SelectionColor = Color.Black;
            richStringList.Add(richString);
            // verifiedSig picks the outcome: a green bold success word, or a red bold error word
            // followed by an explanation indented by 20.
            if (verifiedSig)
            {
                richString = new RichString();
                richString.AddText("SUKCES");
                richString.SelectionFont = boldFont;
                richString.SelectionColor = Color.Green;
                richString.AddText(Environment.NewLine);
                richStringList.Add(richString);
            }
            else
            {
                richString = new RichString();
                richString.AddText("BŁĄD");
                richString.SelectionFont = boldFont;
                richString.SelectionColor = Color.Red;
                richString.AddText(Environment.NewLine);
                richStringList.Add(richString);
                richString = new RichString();
                richString.AddText("Została naruszona integralność dokumentu lub jeden z zasobu nie jest dostępny.");
                richString.SelectionFont = baseFont;
                richString.SelectionIndent = 20;
                richString.SelectionColor = Color.Black;
                richString.AddText(Environment.NewLine);
                richStringList.Add(richString);
            }

            // A fragment holding only a line break separates the two sections. It sets the indent
            // to 0 explicitly, unlike the indented detail fragments before it.
            richString = new RichString();
            richString.AddText(Environment.NewLine);
            richString.SelectionIndent = 0;
            richStringList.Add(richString);

            richString = new RichString();
            // Second section heading; the certificate entries below follow it in the order the
            // dictionary enumerates its keys. With an empty dictionary, this heading is the last
            // text before the list is returned.
            richString.AddText("Weryfikacja statusu certyfikatu.");
            richString.SelectionFont = boldFont;
            richString.SelectionColor = Color.Black;
            richString.AddText(Environment.NewLine);
            richStringList.Add(richString);

            foreach (X509Certificate2 cert in status.Keys)
            {
                // The chain status array is read by key for each certificate. It is used only in
                // the failure branch below.
                X509ChainStatus[] statusFlags = status[cert];

                richString = new RichString();
                richString.AddText("Podmiot: ");
                // Subject and issuer are shown through GetCommonName, so "CN=Test, O=Org" appears
                // as "Test".
                richString.AddText(GetCommonName(cert.Subject));
                richString.SelectionFont = baseFont;
                richString.SelectionColor = Color.Black;
                richString.AddText(Environment.NewLine);
                richStringList.Add(richString);

                richString = new RichString();
                richString.AddText("Wystawca: ");
                richString.AddText(GetCommonName(cert.Issuer));
                richString.SelectionFont = baseFont;
                richString.SelectionColor = Color.Black;
                richString.AddText(Environment.NewLine);
                richStringList.Add(richString);

                richString = new RichString();
                richString.AddText("Wynik: ");
                richString.SelectionFont = baseFont;
                richString.SelectionColor = Color.Black;
                richStringList.Add(richString);

                // verifiedCert is a single flag for the whole call, so every certificate in the
                // dictionary shows the same success or error word whatever its own status array
                // holds.
                if (verifiedCert)
                {
                    richString = new RichString();
                    richString.AddText("SUKCES");
                    richString.SelectionFont = boldFont;
                    richString.SelectionColor = Color.Green;
                    richString.AddText(Environment.NewLine);
                    richStringList.Add(richString);
                }
                else
                {
                    richString = new RichString();
                    richString.AddText("BŁĄD");
                    richString.SelectionFont = boldFont;
                    richString.SelectionColor = Color.Red;
                    richString.AddText(Environment.NewLine);
                    richStringList.Add(richString);

                    // On failure, each element of this certificate's status array adds one
                    // indented line. An empty array leaves only the red error word, and repeated
                    // flags produce repeated lines.
                    foreach (X509ChainStatus chainStatus in statusFlags)
                    {
                        // The switch compares the whole Status value against single flags, so each
                        // element must carry exactly one of the listed flags to get a specific
                        // message.
                        switch (chainStatus.Status)
                        {
                            case X509ChainStatusFlags.NotTimeValid:
                                richString = new RichString();
                                richString.AddText("Certyfikat utracił swoją ważność.");
                                richString.SelectionFont = baseFont;
                                richString.SelectionIndent = 20;
                                richString.SelectionColor = Color.Black;
                                richString.AddText(Environment.NewLine);
                                richStringList.Add(richString);
                                break;
                            case X509ChainStatusFlags.Revoked:
                                richString = new RichString();
                                richString.AddText("Certyfikat został unieważniony.");
                                richString.SelectionFont = baseFont;
                                richString.SelectionIndent = 20;
                                richString.SelectionColor = Color.Black;
                                richString.AddText(Environment.NewLine);
                                richStringList.Add(richString);
                                break;
                            case X509ChainStatusFlags.NotSignatureValid:
                                richString = new RichString();
                                richString.AddText("Podpis certyfikatu jest nieprawidłowy.");
                                richString.SelectionFont = baseFont;
                                richString.SelectionIndent = 20;
                                richString.SelectionColor = Color.Black;
                                richString.AddText(Environment.NewLine);
                                richStringList.Add(richString);
                                break;
                            case X509ChainStatusFlags.UntrustedRoot:
                                richString = new RichString();
                                richString.AddText("Certyfikat głównego urzędu nie jest zaufany.");
                                richString.SelectionFont = baseFont;
                                richString.SelectionIndent = 20;
                                richString.SelectionColor = Color.Black;
                                richString.AddText(Environment.NewLine);
                                richStringList.Add(richString);
                                break;
                            case X509ChainStatusFlags.RevocationStatusUnknown:
                                richString = new RichString();
                                richString.AddText("Nie można zweryfikować certyfikatu na liście certyfikatów unieważnionych.");
                                richString.SelectionFont = baseFont;
                                richString.SelectionIndent = 20;
                                richString.SelectionColor = Color.Black;
                                richString.AddText(Environment.NewLine);
                                richStringList.Add(richString);
                                break;
                            case X509ChainStatusFlags.Cyclic:
                                richString = new RichString();
                                richString.AddText("Nie można zbudować ścieżki certyfikacji.");
                                richString.SelectionFont = baseFont;
                                richString.SelectionIndent = 20;
                                richString.SelectionColor = Color.Black;
                                richString.AddText(Environment.NewLine);
                                richStringList.Add(richString);
                                break;
                            // These constraint and extension flags share one message saying the
                            // certificate is badly built, so the reader cannot tell them apart
                            // from the text.
                            case X509ChainStatusFlags.InvalidExtension:
                            case X509ChainStatusFlags.InvalidPolicyConstraints:
                            case X509ChainStatusFlags.InvalidBasicConstraints:
                            case X509ChainStatusFlags.InvalidNameConstraints:
                            case X509ChainStatusFlags.HasNotSupportedNameConstraint:
                            case X509ChainStatusFlags.HasNotDefinedNameConstraint:
                            case X509ChainStatusFlags.HasNotPermittedNameConstraint:
                            case X509ChainStatusFlags.HasExcludedNameConstraint:
                                richString = new RichString();
                                richString.AddText("Nieprawidłowa budowa certyfikatu.");
                                richString.SelectionFont = baseFont;
                                richString.SelectionIndent = 20;
                                richString.SelectionColor = Color.Black;
                                richString.AddText(Environment.NewLine);
                                richStringList.Add(richString);
                                break;
                            case X509ChainStatusFlags.PartialChain:
                                richString = new RichString();
                                richString.AddText("Ścieżka certyfikacji nie została w pełni zbudowana.");
                                richString.SelectionFont = baseFont;
                                richString.SelectionIndent = 20;
                                richString.SelectionColor = Color.Black;
                                richString.AddText(Environment.NewLine);
                                richStringList.Add(richString);
                                break;
                            case X509ChainStatusFlags.OfflineRevocation:
                                richString = new RichString();
                                richString.AddText("Brak dostępu do listy certyfikatów unieważnionych.");
                                richString.SelectionFont = baseFont;
                                richString.SelectionIndent = 20;
                                richString.SelectionColor = Color.Black;
                                richString.AddText(Environment.NewLine);
                                richStringList.Add(richString);
                                break;
                            // Any flag not listed above, including NoError or a combined value,
                            // produces the generic message saying the status could not be
                            // verified.
                            default:
                                richString = new RichString();
                                richString.AddText("Nie można zweryfikować statusu certyfikatu.");
                                richString.SelectionFont = baseFont;
                                richString.SelectionIndent = 20;
                                richString.SelectionColor = Color.Black;
                                richString.AddText(Environment.NewLine);
                                richStringList.Add(richString);
                                break;
                        }
                    }
                }

                // Each certificate entry ends with a blank line at indent 0. This separates
                // consecutive entries and also trails the last one.
                richString = new RichString();
                richString.AddText(Environment.NewLine);
                richString.SelectionIndent = 0;
                richStringList.Add(richString);
            }

            // The fragments are returned in the order they were added, so a caller that renders
            // them in sequence shows the two sections in that order.
            return richStringList;
        }
    }
}
