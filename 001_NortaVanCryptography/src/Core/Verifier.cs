using NLog;
using System.Collections.Generic;
using System.IO;
using System;
using Xml = System.Security.Cryptography.Xml;
using XmlUtil = NortaVan.Cryptography.Util.XmlUtil;
using System.Xml;
using System.Security.Cryptography.X509Certificates;

namespace NortaVan.Cryptography.Core
{
    /// <summary>
    /// Klasa wykorzystywana przez usługę podpisu.
    /// </summary>
    internal class Verifier
    {
        /// <summary>
        /// Pole przechowujące wartość właściwości <see cref="Resources" />.
        /// </summary>
        private ICollection<string> resources;
        /// <summary>
        /// Pole przechowujące wartość właściwości <see cref="FileName" />.
        /// </summary>
        private string fileName;
        /// <summary>
        /// Obiekt XadesSignedXml wykorzystywany w procesie weryfikacji podpisu.
        /// </summary>
        private XadesSignedXml signedXml;
        /// <summary>
        /// Obiekt wykorzystywany w procesie rejestrowania informacji.
        /// </summary>
        private static Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Pole przechowujące wartość właściwości <see cref="Status"/>.
        /// </summary>
        private IDictionary<X509Certificate2, X509ChainStatus[]> status;

        /// <summary>
        /// Właściwość przechowująca informację o statusach ścieżek certyfikacji
        /// poszczególnych certyfikatów.
        /// </summary>
        public IDictionary<X509Certificate2, X509ChainStatus[]> Status
        {
            get { return status; }
        }

        /// <summary>
        /// Właściowść przechowuje referencje do zasobów wykorzystywanych w operacjach.
        /// </summary>
        internal ICollection<string> Resources
        {
            get
            {
                return resources;
            }
            set
            {
                resources = value;
            }
        }

        /// <summary>
        /// Właściowść przechowuje referencje do pliku wykorzystywanego w operacjach.
        /// </summary>
        internal string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
            }
        }

        /// <summary>
        /// Tworzy nowe obiekty przygotowujące do weryfikacji podpisu.
        /// </summary>
        internal Verifier()
        {
            // Status starts empty and is refilled by each VerifyCertificate call.
            status = new Dictionary<X509Certificate2, X509ChainStatus[]>();
        }

        /// <summary>
        /// Metoda odpowiada za wykonanie weryfikacji matematycznej podpisu.
        /// </summary>
        /// <returns>Informacja czy podpis przebył pomyślnie weryfikację matematyczną.</returns>
        internal bool CheckSignature()
        {
            bool res = false;
            string oldCurDirectory = Directory.GetCurrentDirectory();
            if (log.IsDebugEnabled) log.Debug("Rozpoczynam weryfikację matematyczną podpisu.");
            try
            {
                if (log.IsDebugEnabled) log.Debug("Wczytywanie dokumentu XML z pliku: {0}.",fileName);
                XmlDocument doc = new XmlDocument();
                doc.Load(fileName);
                if (log.IsDebugEnabled)
                {
                    log.Debug("Dokument XML wczytany.");
                    log.Debug("Wczytywanie podpisu z dokumentu XML.");
                }
                signedXml = new XadesSignedXml();
                // The document root must be the signature element itself. The signed resources are
                // detached and read from disk.
                signedXml.LoadXml(doc.DocumentElement);
                if(log.IsDebugEnabled) log.Debug("Podpis wczytany z dokumentu XML.");

                string dirName = null;
                // Only the first resource is handled, copied under its encoded name as Signer
                // does, so the relative references resolve in its directory.
                foreach (string resource in resources)
                {
                    FileInfo fi = new FileInfo(resource);
                    string urn = XmlUtil.EncodeToUri(fi.Name);
                    if (!(urn.Equals(fi.Name)))
                    {
                        File.Copy(resource, fi.DirectoryName + "/" + urn, true);
                    }
                    dirName = fi.DirectoryName;
                    break;
                }
                // An empty Resources leaves dirName null and this call throws. The finally block
                // still restores the directory.
                Directory.SetCurrentDirectory(dirName);
                if (log.IsDebugEnabled) log.Debug("Tymczasowo zmieniono bieżący katalog z {0} na {1}.", oldCurDirectory, dirName);

                // This checks only the signature value, with the key of a certificate in KeyInfo.
                // Trust in the certificate is left to VerifyCertificate.
                res = signedXml.CheckSignature();
                if (log.IsDebugEnabled) log.Debug("Wynik weryfikacji matematycznej: {0}.", res);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Restored before the copy is deleted. Deleting a copy that was never made does
                // not throw.
                Directory.SetCurrentDirectory(oldCurDirectory);
                foreach (string resource in resources)
                {
                    FileInfo fi = new FileInfo(resource);
                    string urn = XmlUtil.EncodeToUri(fi.Name);
                    if (!(urn.Equals(fi.Name)))
                    {
                        File.Delete(fi.DirectoryName + "/" + urn);
                    }
                    break;
                }
                if (log.IsDebugEnabled) log.Debug("Katalog bieżący ustawony ponownie na {0}.", oldCurDirectory);
            }
            return res;
        }

        /// <summary>
        /// Metoda odpowiada za weryfikację certyfikatu/certyfikatów związanych z podpisem.
        /// </summary>
        internal bool VerifyCertificate()
        {
            // Results of an earlier call are dropped, so Status describes only the last
            // verification.
            if(status.Count > 0) status.Clear();
            if (log.IsDebugEnabled) log.Debug("Rozpoczynam weryfikację certyfikatu związanego z podpisem.");
            // Starts true; a KeyInfo with no X509 certificate leaves Status empty, and the method
            // then returns false.
            bool res = true;
            try
            {
                // Needs CheckSignature to have run first, since signedXml is loaded there.
                System.Collections.IEnumerator info = signedXml.KeyInfo.GetEnumerator(typeof(System.Security.Cryptography.Xml.KeyInfoX509Data));
                if (log.IsDebugEnabled) log.Debug("Pobrano klauzule klucza z podpisu typu KeyInfoX509Data.");
                while (info.MoveNext())
                {
                    System.Security.Cryptography.Xml.KeyInfoX509Data xInfo = (System.Security.Cryptography.Xml.KeyInfoX509Data)info.Current;
                    if (log.IsDebugEnabled) log.Debug("Pobieram certyfikaty z klauzuli.");                    
                    foreach (object obj in xInfo.Certificates)
                    {
                        X509Certificate2 cert = (X509Certificate2)obj;
                        if (log.IsDebugEnabled)
                        {
                            log.Debug("Pobrano certyfikat: {0}.",cert.Subject);
                            log.Debug("Rozpoczynam budowanie ścieżki certyfikacji z warunkami " +
                                                                 "X509RevocationFlag.EndCertificateOnly, " +
                                                                 "X509RevocationMode.Online, " +
                                                                 "UrlRetrievalTimeout=3min.");
                        }
                        X509Chain chain = new X509Chain();
                        // Revocation is checked online for the end certificate only. Each
                        // retrieval may wait up to 180 seconds (0 h, 3 min, 0 s).
                        chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EndCertificateOnly;
                        chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                        chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 3, 0);

                        // Build returns false rather than throwing for an untrusted, expired or
                        // revoked chain. The reasons stay in ChainStatus.
                        bool chainIsValid = chain.Build(cert);
                        if (log.IsDebugEnabled) log.Debug("Zbudowano ścieżkę certyfikacji z wynikiem weryfikacji: {0}.",chainIsValid);
                        // One failing certificate makes the whole result false. The loop still
                        // goes on, so every certificate gets a status.
                        res &= chainIsValid;

                        if (log.IsDebugEnabled) foreach (X509ChainStatus element in chain.ChainStatus) log.Debug(element.Status);

                        // Keyed by certificate, so the same certificate in two clauses makes Add
                        // throw. A valid chain is stored with an empty status array.
                        status.Add(cert, chain.ChainStatus);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return res && status.Count > 0;
        }
    }
}
