using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using NLog;

namespace NortaVan.Cryptography.Core
{
    /// <summary>
    /// Podpis XML w formacie XAdES-BES z referencjami do zasobów odłączonych (plików).
    /// </summary>
    internal class XadesSignedXml : SignedXml
    {
        /// <summary>
        /// Przestrzeń nazw elementów XAdES.
        /// </summary>
        internal const string XadesNamespaceUrl = "http://uri.etsi.org/01903/v1.3.2#";
        /// <summary>
        /// Typ referencji wskazującej podpisane właściwości.
        /// </summary>
        internal const string SignedPropertiesType = "http://uri.etsi.org/01903#SignedProperties";
        /// <summary>
        /// Identyfikator elementu SignedProperties.
        /// </summary>
        private const string SignedPropertiesId = "SignedProperties-0";

        private static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Element QualifyingProperties, którego atrybut Target wskazuje podpis.
        /// </summary>
        private XmlElement qualifyingProperties;

        /// <summary>
        /// Klucze publiczne certyfikatów podawane kolejno przez <see cref="GetPublicKey"/>.
        /// </summary>
        private IEnumerator<AsymmetricAlgorithm> certificateKeys;

        /// <summary>
        /// Metoda przygotowuje podpisane właściwości XAdES-BES.
        /// </summary>
        /// <param name="cert">Certyfikat podpisującego.</param>
        internal void InitalizeSign(X509Certificate2 cert)
        {
            XmlDocument doc = new XmlDocument();
            qualifyingProperties = AddElement(doc, "xades", "QualifyingProperties", XadesNamespaceUrl);
            XmlElement signedProperties = AddElement(qualifyingProperties, "xades", "SignedProperties", XadesNamespaceUrl);
            signedProperties.SetAttribute("Id", SignedPropertiesId);
            XmlElement signatureProperties = AddElement(signedProperties, "xades", "SignedSignatureProperties", XadesNamespaceUrl);
            AddElement(signatureProperties, "xades", "SigningTime", XadesNamespaceUrl).InnerText =
                XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Local);

            XmlElement signingCertificate = AddElement(signatureProperties, "xades", "SigningCertificate", XadesNamespaceUrl);
            XmlElement certElement = AddElement(signingCertificate, "xades", "Cert", XadesNamespaceUrl);
            XmlElement certDigest = AddElement(certElement, "xades", "CertDigest", XadesNamespaceUrl);
            AddElement(certDigest, "ds", "DigestMethod", XmlDsigNamespaceUrl).SetAttribute("Algorithm", XmlDsigSHA256Url);
            using (SHA256 sha = SHA256.Create())
            {
                AddElement(certDigest, "ds", "DigestValue", XmlDsigNamespaceUrl).InnerText = Convert.ToBase64String(sha.ComputeHash(cert.RawData));
            }
            XmlElement issuerSerial = AddElement(certElement, "xades", "IssuerSerial", XadesNamespaceUrl);
            AddElement(issuerSerial, "ds", "X509IssuerName", XmlDsigNamespaceUrl).InnerText = cert.Issuer;
            AddElement(issuerSerial, "ds", "X509SerialNumber", XmlDsigNamespaceUrl).InnerText =
                BigInteger.Parse("0" + cert.SerialNumber, NumberStyles.HexNumber).ToString();

            DataObject dataObject = new DataObject();
            dataObject.Data = doc.ChildNodes;
            AddObject(dataObject);

            Reference reference = new Reference("#" + SignedPropertiesId);
            reference.Type = SignedPropertiesType;
            reference.AddTransform(new XmlDsigExcC14NTransform());
            AddReference(reference);
            if (log.IsDebugEnabled) log.Debug("Utworzono podpisane właściwości XAdES dla certyfikatu {0}.", cert.Subject);
        }

        private static XmlElement AddElement(XmlNode parent, string prefix, string name, string namespaceUrl)
        {
            XmlDocument doc = parent as XmlDocument ?? parent.OwnerDocument;
            XmlElement element = doc.CreateElement(prefix, name, namespaceUrl);
            parent.AppendChild(element);
            return element;
        }

        /// <summary>
        /// Oblicza podpis; atrybut Target właściwości XAdES wskazuje Id podpisu.
        /// </summary>
        public new void ComputeSignature()
        {
            qualifyingProperties.SetAttribute("Target", "#" + Signature.Id);
            List<Stream> files = ResolveFileReferences();
            try
            {
                base.ComputeSignature();
            }
            finally
            {
                foreach (Stream file in files) file.Close();
            }
        }

        /// <summary>
        /// Weryfikuje podpis kluczem certyfikatu z KeyInfo; skróty plików liczone są z ich zawartości.
        /// </summary>
        public new bool CheckSignature()
        {
            List<Stream> files = ResolveFileReferences();
            try
            {
                return base.CheckSignature();
            }
            finally
            {
                foreach (Stream file in files) file.Close();
            }
        }

        /// <summary>
        /// Referencje do plików (URI względne) odczytywane są z katalogu bieżącego, a URI jest
        /// dekodowane, tak jak robi to .NET Framework. Każda taka referencja zastępowana jest
        /// referencją do strumienia pliku z tym samym URI.
        /// </summary>
        /// <returns>Otwarte strumienie plików, do zamknięcia po obliczeniu skrótów.</returns>
        private List<Stream> ResolveFileReferences()
        {
            List<Stream> files = new List<Stream>();
            ArrayList references = new ArrayList(SignedInfo.References);
            SignedInfo.References.Clear();
            foreach (Reference reference in references)
            {
                Reference resolved = reference;
                if (!String.IsNullOrEmpty(reference.Uri) && !reference.Uri.StartsWith("#"))
                {
                    Stream file = File.OpenRead(Uri.UnescapeDataString(reference.Uri));
                    files.Add(file);
                    resolved = new Reference(file);
                    if (reference.DigestValue == null)
                    {
                        // Podpisywanie: referencja utworzona przez Signer.
                        resolved.Id = reference.Id;
                        resolved.Uri = reference.Uri;
                        resolved.Type = reference.Type;
                        resolved.DigestMethod = reference.DigestMethod;
                        resolved.TransformChain = reference.TransformChain;
                    }
                    else
                    {
                        // Weryfikacja: referencja wczytana z podpisu zachowuje swoją postać XML.
                        resolved.LoadXml(reference.GetXml());
                    }
                    if (log.IsDebugEnabled) log.Debug("Referencja {0} odczytana z pliku.", reference.Uri);
                }
                SignedInfo.AddReference(resolved);
            }
            return files;
        }

        /// <summary>
        /// Podaje kolejno klucze publiczne certyfikatów z KeyInfoX509Data, których ścieżki
        /// certyfikacji sprawdza Verifier. Klucz podany wprost (KeyValue) nie jest używany.
        /// </summary>
        protected override AsymmetricAlgorithm GetPublicKey()
        {
            if (certificateKeys == null) certificateKeys = CertificateKeys().GetEnumerator();
            if (certificateKeys.MoveNext()) return certificateKeys.Current;
            certificateKeys = null;
            return null;
        }

        private IEnumerable<AsymmetricAlgorithm> CertificateKeys()
        {
            IEnumerator clauses = KeyInfo.GetEnumerator(typeof(KeyInfoX509Data));
            while (clauses.MoveNext())
            {
                foreach (X509Certificate2 cert in ((KeyInfoX509Data)clauses.Current).Certificates)
                    yield return cert.PublicKey.Key;
            }
        }

        /// <summary>
        /// Odnajduje element o wskazanym Id także wewnątrz obiektów podpisu (SignedProperties).
        /// </summary>
        public override XmlElement GetIdElement(XmlDocument document, string idValue)
        {
            XmlElement element = base.GetIdElement(document, idValue);
            if (element != null) return element;
            foreach (DataObject dataObject in Signature.ObjectList)
            {
                foreach (XmlNode node in dataObject.Data)
                {
                    XmlElement data = node as XmlElement;
                    if (data == null) continue;
                    if (data.GetAttribute("Id") == idValue) return data;
                    foreach (XmlElement child in data.GetElementsByTagName("*"))
                    {
                        if (child.GetAttribute("Id") == idValue) return child;
                    }
                }
            }
            return null;
        }
    }
}
