/*
 * Signs a set of existing files with a detached XML signature and verifies such signatures,
 * wrapping the Signer and Verifier classes with certificate choice, key access and result dialogs.
 * Signing runs in a fixed order: check the arguments, let the user pick a certificate, copy its
 * key-provider properties into a Signer, prepare the signature, obtain the private key, sign, and
 * write the XML. Verification checks the signature and then the certificate, combines the two
 * results, keeps the status text on the instance and shows it in a dialog. Each failing stage is
 * logged, wrapped in a stage-specific exception, shown in a message box and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using NortaVan.Cryptography.Core;
using NortaVan.Cryptography.UI;
using NortaVan.Cryptography.UI.ArchiveIT;
using NortaVan.Cryptography.Util;
using NLog;

namespace NortaVan.Cryptography
{
	public class DocSigner
	{
		private static ResourceManager rm = new ResourceManager(typeof(DocSigner));
		private static Logger log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Owner for the certificate grid, PIN prompt and verification dialog; only the PIN prompt
		/// checks it for null before using it.
		/// </summary>
		private IWin32Window hwndParent;

		/// <summary>
		/// Text of the last VerifyDetachedSignature call on this instance; each call clears it first.
		/// </summary>
		private StringBuilder status = new StringBuilder();

		/// <summary>
		/// Static, so setting SignatureFileExtention changes the extension used by every instance;
		/// it is applied to the signature file name just before writing.
		/// </summary>
		private static string fileExtention = ".xades";

        /// <summary>
        /// Handed to CertStore before Read, so it shapes the set of certificates offered in the
        /// selection grid.
        /// </summary>
        private bool validOnly = false;

        /// <summary>
        /// Copied into Signer.AddSubject before PrepareSignature runs.
        /// </summary>
        private bool addSubject = false;

		public System.Windows.Forms.IWin32Window ParentWindowHandle
		{
			get { return hwndParent; }
			set { hwndParent = value; }
		}

		public string VerificationStatus
		{
			get { return status.ToString(); }
		}

		public static string SignatureFileExtention
		{
			get { return fileExtention; }
			set { fileExtention = value; }
		}

        public bool ValidOnly
        {
            get { return validOnly; }
            set { validOnly = value; }
        }
        
        public bool AddSubject
        {
            get { return addSubject; }
            set { addSubject = value; }
        }

        public DocSigner()
        {
        }

        /// <summary>
        /// Returns true once the signature file is written and the success box is shown, and false
        /// when no certificate is chosen or the PIN step ends without a key. Argument checks run
        /// before the outer try, so invalid arguments throw without the error box.
        /// </summary>
        public bool SignDetachedResources(ICollection<string> resourcesToSign, string signatureFile)
        {
            VerifyParamiters(resourcesToSign, signatureFile);

            log.Info("Start procesu podpisywania zasobów.");
            try
            {
                X509Certificate2 cert = null;
                try
                {
                    cert = SelectCertificateForSign();
                }
                catch (Exception e)
                {
                    log.ErrorException("Podczas odczytu magazynu certyfikatów wystąpił wyjątek. ", e);
                    throw new CertificateStoreException("Podczas odczytu magazynu certyfikatów wystąpił wyjątek.", e);
                }
                // Null comes from a closed dialog or an OK with no selection; nothing is prepared
                // yet, so returning false writes no file.
                if (cert == null)
                    return false;

                // GetContextProperties is called before the key container, provider name, provider
                // type, key spec and flags are read and copied into the signer below.
                ProviderKeyInfo keyInfo = new ProviderKeyInfo(cert);
                keyInfo.GetContextProperties();

                Signer signer = new Signer();
                signer.Certificate = cert;
                signer.KeyContainer = keyInfo.KeyContainer;
                signer.ProviderName = keyInfo.ProviderName;
                signer.ProviderType = keyInfo.ProviderType;
                signer.KeySpec = keyInfo.KeySpec;
                signer.Flags = keyInfo.Flags;
                signer.Resources = resourcesToSign;
                signer.FileName = signatureFile;
                signer.AddSubject = AddSubject;

                try
                {
                    // Preparing the structure before ReadPrivateKey means a structure failure is
                    // reported before the user is asked for a PIN.
                    signer.PrepareSignature();
                }
                catch (Exception e)
                {
                    log.ErrorException("Podczas przygotowywania struktury podpisu wystąpił wyjątek. ", e);
                    throw new PrepareSignatureException("Podczas przygotowywania struktury podpisu wystąpił wyjątek.", e);
                }

                // False here means the PIN prompt was cancelled, or a key failure was followed by
                // Cancel in the retry box; the method returns without an error box.
                if (!ReadPrivateKey(signer))
                    return false;

                System.Xml.XmlElement signedXml = null;
                try
                {
                    signedXml = signer.Sign();
                    log.Info("Podpis XML detached został utworzony.");
                }
                catch (Exception e)
                {
                    log.ErrorException("Podczas obliczania podpisu wystąpił wyjątek. ", e);
                    throw new ComputeSignatureException("Podczas obliczania podpisu wystąpił wyjątek.", e);
                }

                // The Signer was given the unadjusted signatureFile; only this adjusted name is
                // written and logged.
                string file = XmlUtil.CheckFileExt(signatureFile, fileExtention);
                if (XmlUtil.WriteXmlTo(signedXml, file))
                {
                    log.Info("Podpis XML detached został zapisany do pliku: {0}", file);
                    AIMsg.Show(
                        AIMsg.AIMsgIcons.Information,
                        rm.GetString("Signature.Create.Success.Message"),
                        rm.GetString("Signature.Create.Success.Title"),
                        AIMsg.AIMsgButtons.Ok);
                }
                else
                {
                    log.Error("Wystąpił wyjątek podczas zapisu podpisu do pliku: {0}", file);
                    // Thrown inside the outer try, so the catch below shows the generic error box
                    // before rethrowing.
                    throw new SaveSignatureException("Podczas zapisu podpisu wystąpił wyjątek.");
                }
            }
            catch (Exception)
            {
                // Every failure in the stages above shows this one box before throw; rethrows it
                // unchanged. A store failure has already shown its own box in
                // SelectCertificateForSign, so the user sees two.
                AIMsg.Show(
                    AIMsg.AIMsgIcons.Error,
                    rm.GetString("Signature.Create.Error.Message"),
                    rm.GetString("Signature.Create.Error.Title"),
                    AIMsg.AIMsgButtons.Ok);
                throw;
            }
            return true;
        }


        /// <summary>
        /// Returns true only when both the signature and the certificate checks pass; the status
        /// dialog is shown whatever the outcome, but an exception from either check skips it.
        /// </summary>
        public bool VerifyDetachedSignature(ICollection<string> resourcesToSign, string signatureFile)
        {
            VerifyParamiters(resourcesToSign, signatureFile);

            // Each check ANDs its result into this flag: a valid signature with a rejected
            // certificate gives true & true & false = false.
            bool verifyStatus = true;

            log.Info("Start procesu weryfikowania podpisu.");
            try
            {
                Verifier verifier = new Verifier();
                verifier.Resources = resourcesToSign;
                verifier.FileName = signatureFile;

                bool isSignatureValid = false;

                try
                {
                    // An exception here stops before the certificate check, so no status dialog is
                    // shown.
                    isSignatureValid = verifier.CheckSignature();
                    verifyStatus &= isSignatureValid;
                    if (isSignatureValid)
                    {
                        log.Info("Matematyczna weryfikacja podpisu poprawna.");
                    }
                    else
                    {
                        log.Info("Matematyczna weryfikacja podpisu błędna.");
                    }
                }
                catch (Exception e)
                {
                    log.ErrorException("Podczas matematycznej weryfikacji podpisu wystąpił wyjątek. ", e);
                    throw new CheckSignatureException("Podczas matematycznej weryfikacji podpisu wystąpił wyjątek.", e);
                }

                bool isCertificateOK = false;
                IDictionary<X509Certificate2, X509ChainStatus[]> certificateStatus = null;
                try
                {
                    isCertificateOK = verifier.VerifyCertificate();
                    // Per-certificate chain status, read right after VerifyCertificate and passed
                    // on to build the status text.
                    certificateStatus = verifier.Status;
                    verifyStatus &= isCertificateOK;
                    if (isCertificateOK)
                    {
                        log.Info("Weryfikacja statusu certyfikatu poprawna.");
                    }
                    else
                    {
                        log.Info("Weryfikacja statusu certyfikacji błędna.");
                    }
                }
                catch (Exception e)
                {
                    log.ErrorException("Podczas weryfikacji statusu certyfikatu wystąpił wyjątek. ", e);
                    throw new CertificateVerificationException("Podczas weryfikacji statusu certyfikatu wystąpił wyjątek. ", e);
                }

                // The dialog is created before the text because the text builder takes its
                // BaseFont.
                VerificationStatusDialog sds = new VerificationStatusDialog();
                IList<RichString> txt = NortaVan.Cryptography.Util.CertUtil.CreateStatusString(isSignatureValid, isCertificateOK, certificateStatus, sds.BaseFont);
                if (log.IsDebugEnabled) log.Debug("Utworzono tekst opisujący status weryfikacji:");
                // Cleared so VerificationStatus reflects only this call; only the plain
                // SelectionText of each piece is kept, while the formatted pieces go to the
                // dialog.
                status.Clear();
                foreach (RichString r in txt)
                {
                    status.Append(r.SelectionText);
                }
                if (log.IsDebugEnabled)
                {
                    log.Debug(status.ToString());
                    log.Debug("Przedstawienie użytkownikowi statusu weryfikacji.");
                }
                sds.SetText(txt);

                // Modal: the method returns only after the user closes the dialog.
                sds.ShowDialog(hwndParent);
                sds.Dispose();
            }
            catch (Exception)
            {
                // Unlike the signing path, failures here are shown with an information icon, then
                // rethrown.
                AIMsg.Show(
                    AIMsg.AIMsgIcons.Information,
                    rm.GetString("Signature.Check.Error.Message"),
                    rm.GetString("Signature.Check.Error.Title"),
                    AIMsg.AIMsgButtons.Ok);
                throw;
            }
            return verifyStatus;
        }

        /// <summary>
        /// Checks run in order (collection null, collection empty, signature file null, then each
        /// entry null or missing on disk) and the first failure throws. The signature file is only
        /// null-checked, so it may name a file that does not yet exist. Duplicate entries pass.
        /// </summary>
        private void VerifyParamiters(ICollection<string> resourcesToSign, string signatureFile)
        {
            if (log.IsDebugEnabled) log.Debug("Weryfikacja poprawności przekazanych argumentów.");
            if (resourcesToSign == null)
            {
                log.Fatal("Kolekcja resourceToSign jest null");
                throw new ArgumentNullException("resourcesToSign");
            }
            if (resourcesToSign.Count == 0)
            {
                log.Fatal("Kolekcja resource jest pusta.");
                throw new ArgumentOutOfRangeException("resourcesToSign.Count == 0");
            }
            if (signatureFile == null)
            {
                log.Fatal("Argument signatureFile jest null.");
                throw new ArgumentNullException("signatureFile");
            }

            foreach (string file in resourcesToSign)
            {
                if (file == null)
                {
                    log.Fatal("Element kolekcji resourcesToSign jest null.");
                    throw new ArgumentNullException("resourcesToSign[*]");
                }

                // An empty string fails File.Exists too, so it ends up as FileNotFoundException
                // rather than an argument exception.
                if (!File.Exists(file))
                {
                    log.Fatal("Plik wskazany w kolekcji nie istnieje. {0}", file);
                    throw new FileNotFoundException(file);
                }
            }
            if (log.IsDebugEnabled) log.Debug("Zakończona weryfikacja poprawności przekazanych argumentów.");
        }


        /// <summary>
        /// Metoda umożliwia wybór certyfikatu podpisującego.
        /// </summary>
        private X509Certificate2 SelectCertificateForSign()
        {
            // Stays null unless the user confirms with OK and a selected certificate.
            X509Certificate2 cert = null;
            try
            {
                CertStore store = new CertStore();
                store.ValidOnly = ValidOnly;
                // If Read throws, the catch below shows a message box and rethrows; the caller
                // then wraps the exception in CertificateStoreException.
                X509Certificate2Collection coll = store.Read();

                if (log.IsDebugEnabled) log.Debug("Odczytane certyfikaty z magazynu przedstawiane są użytkownikowi.");

                CertificatesGrid grid = new CertificatesGrid();
                grid.FillCertificates(coll);

                DialogResult dialogResult = grid.ShowDialog(hwndParent);
                // OK with no selected certificate also leaves cert null.
                if (dialogResult == DialogResult.OK)
                {
                    if (grid.SelectedCertificate != null)
                    {
                        cert = grid.SelectedCertificate;
                        log.Info("Użytkownik wskazał certyfikat {0}", grid.SelectedCertificate.Subject);
                    }
                }
                else
                {
                    log.Info("Użytkownik nie wybrał żadnego certyfikatu.");
                }
                grid.Dispose();
            }
            catch (Exception)
            {
                AIMsg.Show(
                    AIMsg.AIMsgIcons.Error,
                    rm.GetString("CertStore.Select.Error.Message"),
                    rm.GetString("CertStore.Select.Error.Title"),
                    AIMsg.AIMsgButtons.Ok);
                throw;
            }
            return cert;
        }

        /// <summary>
        /// Metoda inicjuje użycie prywatnego klucza use usprawnia proces wprowadzania zwiazany z użyciem eTokena
        /// </summary>
        private bool ReadPrivateKey(Signer signer)
        {
            // This local shadows the status field of the same name; here it is only the return
            // flag.
            bool status = false;
            try
            {
                // we are assuming, that the cert is issues to smart card rather than other client or server
                if (signer.ProviderName.Trim().StartsWith("Microsoft"))
                {
                    // For these providers no PIN is collected and the signer receives null.
                    signer.ReadPrivateKey(null);
                    status = true;
                }
                else
                {
                    TypePin pinBox = new TypePin();
                    // Cancel is the starting value, so only an explicit OK goes on to read the
                    // key.
                    DialogResult result = DialogResult.Cancel;

                    if (hwndParent != null)
                    {
                        result = pinBox.ShowDialog(hwndParent);
                    }
                    else
                    {
                        result = pinBox.ShowDialog();
                    }

                    if (result == DialogResult.OK)
                    {
                        log.Info("Użytkownik wprowadził PIN dostępu do karty kryptograficznej.");
                        string pin = pinBox.Pin;
                        // The dialog's copy of the PIN is cleared once it has been read.
                        pinBox.Pin = null;
                        char[] arrPin = pin.ToCharArray();

                        // The PIN characters are copied one by one into a SecureString, which is
                        // what the signer receives.
                        System.Security.SecureString spin = new System.Security.SecureString();
                        foreach (char c in arrPin)
                        {
                            spin.AppendChar(c);
                        }

                        signer.ReadPrivateKey(spin);

                        log.Info("Uzyskano dostęp do klucza prywatnego użytkownika");
                        status = true;
                    }
                }
            }
            catch (Exception e)
            {
                log.ErrorException("Podczas pobierania referencji do klucza prywatenego wystąpił wyjątek. ", e);


                // The message joins the resource text with the exception's own message.
                DialogResult res = AIMsg.Show(
                    AIMsg.AIMsgIcons.Exclamination,
                    rm.GetString("Card.Check.Pin.Message") + e.Message,
                    rm.GetString("Card.Check.Pin.Title"),
                    AIMsg.AIMsgButtons.RetryCancel);
                if (res == DialogResult.Retry)
                {
                    // Retry starts the method again, so the PIN dialog reappears for non-Microsoft
                    // providers; each retry nests one more call. Cancel falls through with status
                    // still false, since status is set only after the signer call returns.
                    return ReadPrivateKey(signer);
                }
            }
            return status;
        }
	}
}
