/*
 * Integration tests for DocSigner, Signer and Verifier against the test certificate store. Each
 * test gets its own temporary directory with two small input files and a signature path, removed
 * again in Dispose. Dialog-driven tests queue DialogDriver steps for the certificate picker, PIN
 * box and message boxes before the blocking call and then compare the forms seen. The others drive
 * Signer with a PFX or card key, write the signature XML, sometimes alter it, and check what
 * Verifier reports.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text.RegularExpressions;
using System.Xml;
using NortaVan.Cryptography;
using NortaVan.Cryptography.Core;
using NortaVan.Cryptography.UI.ArchiveIT;
using NortaVan.Cryptography.Util;
using Xunit;

namespace Security.Tests
{
    public class DocSignerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test works in a fresh directory and
        /// cannot see another test's files.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "docsigner-" + Guid.NewGuid().ToString("N"));
        private readonly string[] files;
        private readonly string signature;

        public DocSignerTests()
        {
            // The empty Ensure call forces TestStore's static constructor to run, building the
            // certificate store and registry provider name before any signing.
            TestStore.Ensure();
            Directory.CreateDirectory(work);
            // The second name contains a space and Polish letters, which exercises URI escaping
            // when references are written and unescaping when the files are opened again.
            files = new[] { Path.Combine(work, "umowa.txt"), Path.Combine(work, "załącznik 1.txt") };
            File.WriteAllText(files[0], "Treść umowy.");
            File.WriteAllText(files[1], "Treść załącznika.");
            // DocSigner appends ".xades" to this path, while the Signer and Verifier tests write
            // and read it exactly as given.
            signature = Path.Combine(work, "podpis");
        }

        public void Dispose()
        {
            Directory.Delete(work, true);
        }

        /// <summary>
        /// Queues two steps: pick the grid row whose first cell equals commonName and press OK,
        /// then close the closing message box. The driver is returned so its Seen list can be
        /// checked after disposal.
        /// </summary>
        private DialogDriver Sign(string commonName, out bool result, bool addSubject = false)
        {
            using (DialogDriver driver = new DialogDriver()
                .Then("CertificatesGrid", "bwsOk", grid => DialogDriver.SelectCertificate(grid, commonName))
                .Then("AIMsg", "bwsOK")
                .Start())
            {
                // The tests expect AddSubject to put the certificate subject into the signature's
                // X509SubjectName, which SubjectNames reads back.
                result = new DocSigner { AddSubject = addSubject }.SignDetachedResources(files, signature);
                return driver;
            }
        }

        private bool Verify(out string status)
        {
            DocSigner signer = new DocSigner();
            using (new DialogDriver().Then("VerificationStatusDialog", "bwsOk").Start())
            {
                bool result = signer.VerifyDetachedSignature(files, signature + ".xades");
                status = signer.VerificationStatus;
                return result;
            }
        }

        private string[] SubjectNames()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(signature + ".xades");
            // Collects the text of every ds:X509SubjectName in the written signature; the array is
            // empty when none was written.
            return doc.GetElementsByTagName("X509SubjectName", SignedXml.XmlDsigNamespaceUrl).Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        private Signer SoftwareSigner(X509Certificate2 cert)
        {
            // Configures Signer directly, with no dialogs, for tests that need finer control over
            // the key or the XML.
            return new Signer { Certificate = cert, Resources = files, FileName = signature };
        }

        private XmlElement SignWithUserKey()
        {
            // The steps run in this order: PrepareSignature, ReadPrivateKey with a null PIN for
            // the software-held PFX key, then Sign, which returns the Signature element without
            // saving it.
            Signer signer = SoftwareSigner(new X509Certificate2(Path.Combine(TestStore.Data, "user.pfx"), "test"));
            signer.PrepareSignature();
            signer.ReadPrivateKey(null);
            return signer.Sign();
        }

        [Fact]
        public void SignThenVerifyAndAChangedFileFails()
        {
            bool signed;
            DialogDriver driver = Sign("Jan Testowy", out signed, true);

            Assert.True(signed);
            // Only the .xades file appears beside the inputs; an ordinal sort orders them as
            // podpis.xades, umowa.txt, załącznik 1.txt because 'p' < 'u' < 'z'.
            Assert.Equal(new[] { signature + ".xades", files[0], files[1] }, Directory.GetFiles(work).OrderBy(f => f, StringComparer.Ordinal));
            Assert.Equal(new[] { "CertificatesGrid: Wybierz certyfikat", "AIMsg: Podpis elektroniczny" }, driver.Seen);
            Assert.Equal(new[] { new X509Certificate2(Path.Combine(TestStore.Data, "user.pfx"), "test").Subject }, SubjectNames());

            string status;
            Assert.True(Verify(out status));
            Assert.Equal(2, Regex.Matches(status, "SUKCES").Count);

            // Appending text changes that file's digest, so the same signature must now fail with
            // the integrity message.
            File.AppendAllText(files[1], " Zmiana.");
            Assert.False(Verify(out status));
            Assert.Contains("BŁĄD", status);
            Assert.Contains("Została naruszona integralność dokumentu", status);
        }

        [Fact]
        public void SelfSignedCertificateFailsWithUntrustedRoot()
        {
            bool signed;
            // Without AddSubject no subject name is written, and the self-signed certificate
            // chains to no root in TestStore's Trust store.
            Sign("Samodzielny Testowy", out signed);
            Assert.True(signed);
            Assert.Empty(SubjectNames());

            string status;
            Assert.False(Verify(out status));
            Assert.Contains("Certyfikat głównego urzędu nie jest zaufany.", status);
        }

        [Fact]
        public void CancelledPickerAndBadArgumentsSignNothing()
        {
            // Cancelling the picker must return false and leave no .xades file behind.
            using (new DialogDriver().Then("CertificatesGrid", "bwsCancel").Start())
                Assert.False(new DocSigner().SignDetachedResources(files, signature));
            Assert.False(File.Exists(signature + ".xades"));

            // A driver with no steps only reports a form that stays open too long, so an empty
            // Seen shows both argument errors are raised without a dialog.
            using (DialogDriver none = new DialogDriver().Start())
            {
                Assert.Throws<ArgumentOutOfRangeException>(() => new DocSigner().SignDetachedResources(new string[0], signature));
                Assert.Throws<FileNotFoundException>(() => new DocSigner().VerifyDetachedSignature(new[] { Path.Combine(work, "brak.txt") }, signature));
                Assert.Empty(none.Seen);
            }
        }

        [Fact]
        public void CardKeyThatCannotBeOpenedAsksAgainAndCancelReturnsFalse()
        {
            // ProviderKeyInfo falls back to this registry name when the key names no provider, so
            // the user's key is attributed to the card CSP. The expected flow is picker, PIN box,
            // then a card message box whose Cancel ends signing with false.
            TestStore.SetProvider("Testowa karta CSP");
            try
            {
                using (DialogDriver driver = new DialogDriver()
                    .Then("CertificatesGrid", "bwsOk", grid => DialogDriver.SelectCertificate(grid, "Jan Testowy"))
                    .Then("TypePin", "bwsOk", pinBox => ((TypePin)pinBox).Pin = "1234")
                    .Then("AIMsg", "bwsCANCEL")
                    .Start())
                {
                    Assert.False(new DocSigner().SignDetachedResources(files, signature));
                    // The PIN form's text is empty, hence the entry "TypePin: ".
                    Assert.Equal(new[] { "CertificatesGrid: Wybierz certyfikat", "TypePin: ", "AIMsg: Karta kryptograficzna" }, driver.Seen);
                }
                Assert.False(File.Exists(signature + ".xades"));
            }
            finally
            {
                // Restoring the default provider keeps later tests signing with software keys even
                // if this one fails.
                TestStore.SetProvider(TestStore.DefaultProvider);
            }
        }

        [Fact]
        public void SignerOpensCardKeyThroughProviderSettings()
        {
            X509Certificate2 withKey = new X509Certificate2(Path.Combine(TestStore.Data, "user.pfx"), "test", X509KeyStorageFlags.Exportable);
            // Provider type 1, container "karta-testowa", exchange key slot: the same values the
            // Signer is given below.
            CspParameters card = new CspParameters(1, null, "karta-testowa") { KeyNumber = (int)KeyNumber.Exchange };
            using (RSACryptoServiceProvider key = new RSACryptoServiceProvider(card))
            {
                key.ImportParameters(((RSA)withKey.PrivateKey).ExportParameters(true));
                // Persisting keeps the imported PFX private key in the container after the
                // provider object is disposed, so Signer can reopen it by name.
                key.PersistKeyInCsp = true;
            }

            // A certificate built from raw data has no private key, so the key can only come from
            // the container and provider settings.
            Signer signer = SoftwareSigner(new X509Certificate2(withKey.RawData));
            signer.KeyContainer = "karta-testowa";
            signer.ProviderName = "Testowa karta CSP";
            signer.ProviderType = 1;
            signer.PrepareSignature();
            SecureString pin = new SecureString();
            foreach (char c in "1234") pin.AppendChar(c);
            signer.ReadPrivateKey(pin);
            Assert.True(XmlUtil.WriteXmlTo(signer.Sign(), signature));

            Assert.True(new Verifier { Resources = files, FileName = signature }.CheckSignature());
        }

        [Fact]
        public void ChangedSignedPropertiesFailTheSignature()
        {
            Assert.True(XmlUtil.WriteXmlTo(SignWithUserKey(), signature));

            // PreserveWhitespace keeps the rest of the document byte-for-byte, so the signing time
            // is the only change.
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(signature);
            XmlElement time = (XmlElement)doc.GetElementsByTagName("SigningTime", XadesSignedXml.XadesNamespaceUrl)[0];
            time.InnerText = "2000-01-01T00:00:00+01:00";
            doc.Save(signature);

            // SignedProperties is covered by its own reference in SignedInfo, so changing
            // SigningTime fails the check even though the files are unchanged.
            Assert.False(new Verifier { Resources = files, FileName = signature }.CheckSignature());
        }

        [Fact]
        public void KeyValueWithoutCertificateFailsBothChecks()
        {
            XmlElement xml = SignWithUserKey();
            KeyInfo keyValue = new KeyInfo();
            keyValue.AddClause(new RSAKeyValue((RSA)new X509Certificate2(Path.Combine(TestStore.Data, "user.pfx"), "test").PublicKey.Key));
            XmlNode keyInfo = xml.GetElementsByTagName("KeyInfo", SignedXml.XmlDsigNamespaceUrl)[0];
            // The certificate's KeyInfo is swapped for a bare RSA key value of the same key.
            xml.ReplaceChild(xml.OwnerDocument.ImportNode(keyValue.GetXml(), true), keyInfo);
            Assert.True(XmlUtil.WriteXmlTo(xml, signature));

            Verifier verifier = new Verifier { Resources = files, FileName = signature };
            // GetPublicKey offers only keys from KeyInfoX509Data certificates, so no key is found
            // and the check returns false; with no certificate, certificate verification fails
            // too.
            Assert.False(verifier.CheckSignature());
            Assert.False(verifier.VerifyCertificate());
        }
    }
}
