using System;
using System.Collections.Generic;
using NLog;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xml = System.Security.Cryptography.Xml;
using System.IO;
using System.Xml;
using System.Security;
using NortaVan.Cryptography.Util;

namespace NortaVan.Cryptography.Core
{
    /// <summary>
    /// Klasa wykorzystywana przez usługę podpisu.
    /// </summary>
    internal class Signer
    {
        /// <summary>
        /// Pole przechowujące wartość właściwości <see cref="Resources" />
        /// </summary>
        private ICollection<string> resources;
        /// <summary>
        /// Pole przechowujące wartość właściwości <see cref="FileName" />
        /// </summary>
        private string fileName;
        /// <summary>
        /// Pole przechowujące wartość właściwości <see cref="Certificate" />
        /// </summary>
        private X509Certificate2 cert;
        /// <summary>
        /// Pole przechowujące wartość właściwości <see cref="ProviderName" />
        /// </summary>
        private string providerName;
        /// <summary>
        /// Pole przechowujące wartość właściwości <see cref="KeyContainer" />
        /// </summary>
        private string keyContainer;
        /// <summary>
        /// Pole przechowujące wartość właściwości <see cref="ProviderType" />
        /// </summary>
        private int providerType;
        /// <summary>
        /// Pole przechowujące wartość właściwości <see cref="KeySpec" />
        /// </summary>
        private int keySpec;
        /// <summary>
        /// Pole przechowujące wartość właściwości <see cref="Flags" />
        /// </summary>
        private int flags;
        /// <summary>
        /// Pole przechowujące wartość właściwości <see cref="AddSubject"/>
        /// </summary>
        private bool addSubject = false;
        /// <summary>
        /// Obiekt XadesSignedXml wykorzystywany w procesie składania podpisu.
        /// </summary>
        private XadesSignedXml signedXml;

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
        /// Właściowść przechowuje referencje certyfikatu wykorzystywanego w operacjach.
        /// </summary>
        internal X509Certificate2 Certificate
        {
            get
            {
                return cert;
            }
            set
            {
                cert = value;
            }
        }

        /// <summary>
        /// Właściowść przechowuje referencje do nazwy dostawcy używanego w operacjach.
        /// </summary>
        internal string ProviderName
        {
            get
            {
                return providerName;
            }
            set
            {
                providerName = value;
            }
        }

        /// <summary>
        /// Właściowść przechowuje referencje ścieżki do kontenera klucza używanego w operacjach.
        /// </summary>
        internal string KeyContainer
        {
            get
            {
                return keyContainer;
            }
            set
            {
                keyContainer = value;
            }
        }

        /// <summary>
        /// Właściowść przechowuje referencje do typu dostawcy używanego w operacjach.
        /// </summary>
        internal int ProviderType
        {
            get
            {
                return providerType;
            }
            set
            {
                providerType = value;
            }
        }

        /// <summary>
        /// Właściowść przechowuje referencje typu klucza używanego w operacjach.
        /// </summary>
        internal int KeySpec
        {
            get
            {
                return keySpec;
            }
            set
            {
                keySpec = value;
            }
        }

        /// <summary>
        /// Właściowść przechowuje dodatkowe parametry używane w operacjach.
        /// </summary>
        internal int Flags
        {
            get
            {
                return flags;
            }
            set
            {
                flags = value;
            }
        }

        /// <summary>
        /// Właściowść przechowuje odwołanie do informacji czy usługa ma dodawać podmiot podpisu.
        /// </summary>
        internal bool AddSubject
        {
            get
            {
                return addSubject;
            }
            set
            {
                addSubject = value;
            }
        }
        
        /// <summary>
        /// Obiekt zwiazany z rejestrowaniem informacji
        /// wykorzystywany do zapisu szczegółów składania podpisu.
        /// </summary>
        private static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Tworzy nowe obiekty przygotowujące do składania podpisu.
        /// </summary>
        internal Signer()
        {
            
        }

        /// <summary>
        /// Metoda odpowiada za przygotowanie do składania podpisu.
        /// </summary>
        internal void PrepareSignature()
        {
            // Call order is PrepareSignature, then ReadPrivateKey, then Sign. The other two
            // methods use the signature object created here and fail on a null reference without
            // it.
            try
            {
                signedXml = new XadesSignedXml();
                signedXml.InitalizeSign(cert);

                Xml.Signature sig = signedXml.Signature;
                sig.Id = "Signature-0";
                if (log.IsDebugEnabled) log.Debug("Rozpoczynam dodawanie referencji do zasobów, które mająbyć podpisane.");
                int index = 0;
                // A null Resources throws here. An empty one yields a signature with no
                // references.
                foreach (string resource in resources)
                {
                    Xml.Reference reference = new Xml.Reference();
                    // Reference Ids follow the order of Resources from zero, so three files give
                    // Reference-0, Reference-1 and Reference-2.
                    reference.Id = "Reference-" + index.ToString();
                    index++;
                    FileInfo fi = new FileInfo(resource);
                    // The URI holds only the encoded file name. It is resolved against the current
                    // directory, which Sign sets.
                    reference.Uri = XmlUtil.EncodeToUri(fi.Name);
                    // When encoding changes the name, the file is copied beside the original under
                    // the encoded name, overwriting any file already there. This gives the
                    // relative URI an existing file with the same content.
                    if (!(reference.Uri.Equals(fi.Name)))
                    {
                        File.Copy(resource, fi.DirectoryName + "/" + reference.Uri, true);
                    }
                    sig.SignedInfo.AddReference(reference);
                    if(log.IsDebugEnabled) log.Debug("Dodano referencję {0} do zasobu: {1}.", fi.Name, resource);
                }
                if (log.IsDebugEnabled)
                {
                    log.Debug("Dodano wszystkie referencje do podpisywanych zasobów.");
                    log.Debug("Rozpoczynam tworzenie KeyInfo.");
                }
                Xml.KeyInfoX509Data x509Data = new Xml.KeyInfoX509Data(cert);
                if (addSubject)
                    x509Data.AddSubjectName(cert.Subject);
                signedXml.KeyInfo = new Xml.KeyInfo();
                signedXml.KeyInfo.AddClause(x509Data);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Metoda odpowiada za pozyskanie klucza prywatnego i przekazanie do dostawcy kryptograficznego.
        /// </summary>
        internal void ReadPrivateKey(SecureString keyPass)
        {
            try
            {
                if (log.IsDebugEnabled) log.Debug("Rozpoczynam pobieranie referencji do klucza prywatenego.");
                if(keyPass == null)
                {
                    if (log.IsDebugEnabled) log.Debug("Klucz prywatny programowy (lub nieznanego dostawcy), nie jest wymagane hasło.");
                    // With no PIN the key is taken from the certificate itself, which needs the
                    // certificate to be linked to its private key.
                    signedXml.SigningKey = cert.PrivateKey;
                    if (log.IsDebugEnabled) log.Debug("Referencja programowego (lub nieznanego dostawcy) klucza prywatnego przekazana do podpisu.");
                }
                else
                {
                    if (log.IsDebugEnabled) log.Debug("Klucz prywatny sprzętowy, do dostępu wymagany jest PIN.");
                    // With a PIN the key is opened through this object's provider settings, not
                    // through the certificate.
                    signedXml.SigningKey = AutorizeKey(keyPass);
                    if (log.IsDebugEnabled) log.Debug("Referencja sprzętowego klucza prywatnego przekazana do podpisu.");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Metoda odpowiada za przeprowadzenie procedury autoryzacji dostępu do
        /// klucza prywatnego w nośniku sprzętowym.
        /// </summary>
        /// <param name="keyPass">Kod PIN przekazywany do dostawcy.</param>
        private AsymmetricAlgorithm AutorizeKey(SecureString keyPass)
        {
            AsymmetricAlgorithm key = null;
            bool isRSA = false, isDSA = false;

            if (log.IsDebugEnabled) log.Debug("Weryfikacja typu kluczy asymetrycznych.");
            // Types are compared exactly, so a subclass of either provider type falls through to
            // NotSupportedException.
            if (cert.PublicKey.Key.GetType().Equals(typeof(RSACryptoServiceProvider)))
            {
                isRSA = true;
                if (log.IsDebugEnabled) log.Debug("Klucze asymetryczne typu RSA.");
            }
            else if (cert.PublicKey.Key.GetType().Equals(typeof(DSACryptoServiceProvider)))
            {
                isDSA = true;
                if (log.IsDebugEnabled) log.Debug("Klucze asymetryczne typu DSA.");
            }
            else
            {
                if (log.IsDebugEnabled) log.Debug("Wskazane klucze są typu, który nie jest obsługiwany.");
                // Any other key type stops here, before any provider is opened.
                throw new NotSupportedException("Klucz nieznanego typu.");
            }
            
            if (log.IsDebugEnabled) log.Debug("Rozpoczynam tworzenie parametrów dla dostawcy kryptograficznego.");
            // The provider type 1 given here is replaced by ProviderType a few lines below.
            CspParameters csp = new CspParameters(1, providerName);
            // The PIN is passed to the provider through CspParameters, so the token can be
            // unlocked with it.
            csp.KeyPassword = keyPass;
            csp.KeyContainerName = keyContainer;
            csp.ProviderType = providerType;
            csp.KeyNumber = keySpec;
            // Only bit 32 of Flags is honoured, as the machine key store. Flags 33 gives
            // UseMachineKeyStore, Flags 1 gives NoFlags, and all other bits are dropped.
            csp.Flags = (flags & ProviderKeyInfo.MachineKeySet) == ProviderKeyInfo.MachineKeySet ? CspProviderFlags.UseMachineKeyStore : CspProviderFlags.NoFlags;
            // UseExistingKey makes the provider fail when the container holds no key, instead of
            // creating a new one.
            csp.Flags |= CspProviderFlags.UseExistingKey;

            if (log.IsDebugEnabled) log.Debug("Parametry dla dostawcy kryptograficznego utworzone.");
            if (isRSA)
            {
                // RSA always uses the exchange key number, whatever KeySpec held.
                csp.KeyNumber = (int)KeyNumber.Exchange;
                key = new RSACryptoServiceProvider(csp);
                if (log.IsDebugEnabled) log.Debug("Parametry CSP przekazane do dostawcy RSA.");
            }
            else if (isDSA)
            {
                // DSA always uses the signature key number, whatever KeySpec held.
                csp.KeyNumber = (int)KeyNumber.Signature;
                key = new DSACryptoServiceProvider(csp);
                if (log.IsDebugEnabled) log.Debug("Parametry CSP przekazane do dostawcy DSA.");
            }
            // Never null here, because every other key type has already thrown.
            return key;
        }

        /// <summary>
        /// Metoda odpowiada za złożenie podpisu na określonych zasobów.
        /// </summary>
        /// <returns>Zwraca element reprezentujący podpis.</returns>
        internal XmlElement Sign()
        {
            XmlElement signature = null;
            // The current directory is process-wide, so it is saved and restored in finally even
            // when signing fails.
            string oldCurDirectory = Directory.GetCurrentDirectory();
            string dirName;
            try
            {
                if (log.IsDebugEnabled) log.Debug("Rozpoczynam obliczanie podpisu.");
                dirName = null;
                // Only the first resource is read, for its directory. All references are resolved
                // against that directory.
                foreach (string resource in resources)
                {
                    FileInfo fi = new FileInfo(resource);
                    dirName = fi.DirectoryName;
                    break;
                }
                // An empty Resources leaves dirName null, and this call throws before anything is
                // signed.
                Directory.SetCurrentDirectory(dirName);
                if (log.IsDebugEnabled) log.Debug("Tymczasowo zmieniono bieżący katalog z {0} na {1}.", oldCurDirectory, dirName);

                // Needs SigningKey from ReadPrivateKey. The relative reference URIs are read from
                // the directory set above.
                signedXml.ComputeSignature();

                if (log.IsDebugEnabled) log.Debug("Podpis obliczony.");
                signature = signedXml.GetXml();
                if (log.IsDebugEnabled) log.Debug("Zwracam postać XML podpisu.");
            }
            catch (Exception ex)
            {
                if (log.IsDebugEnabled) log.DebugException("Podczas obliczania podpisu wystąpił wyjątek.", ex);
                throw;
            }
            finally
            {
                // The directory is restored before the cleanup below, so a failed delete cannot
                // leave the process in the resources' directory.
                Directory.SetCurrentDirectory(oldCurDirectory);
                // Deletes the encoded-name copies made in PrepareSignature, one for each resource
                // whose name changes. The path always differs from the original name, so the
                // original file is never deleted.
                foreach (string resource in resources)
                {
                    FileInfo fi = new FileInfo(resource);
                    string urn = XmlUtil.EncodeToUri(fi.Name);
                    if (!(urn.Equals(fi.Name)))
                    {
                        File.Delete(fi.DirectoryName + "/" + urn);
                    }
                }
                if (log.IsDebugEnabled) log.Debug("Katalog bieżący ustawony ponownie na {0}.", oldCurDirectory);
            }

            return signature;
        }
    }
}
