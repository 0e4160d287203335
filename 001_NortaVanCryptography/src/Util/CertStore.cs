using System;
using System.Security.Cryptography.X509Certificates;
using NLog;

namespace NortaVan.Cryptography.Util
{
    /// <summary>
    /// Osobisty magazyn certyfikatów (My) bieżącego użytkownika.
    /// </summary>
    internal class CertStore
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        private bool validOnly = false;

        /// <summary>
        /// Czy odczytywać tylko certyfikaty ważne w tej chwili.
        /// </summary>
        internal bool ValidOnly
        {
            get { return validOnly; }
            set { validOnly = value; }
        }

        internal CertStore()
        {
        }

        /// <summary>
        /// Odczytuje certyfikaty z magazynu otwartego tylko do odczytu.
        /// </summary>
        internal X509Certificate2Collection Read()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                // Kopia kolekcji, bo Mono czyści kolekcję magazynu przy jego zamknięciu.
                X509Certificate2Collection certificates = new X509Certificate2Collection(store.Certificates);
                if (validOnly)
                {
                    certificates = certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
                }
                if (log.IsDebugEnabled) log.Debug("Odczytano {0} certyfikatów z magazynu.", certificates.Count);
                return certificates;
            }
            finally
            {
                store.Close();
            }
        }
    }
}
