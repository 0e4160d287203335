using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using NLog;

namespace NortaVan.Cryptography.Util
{
    /// <summary>
    /// Informacje o dostawcy klucza prywatnego certyfikatu (jak CRYPT_KEY_PROV_INFO).
    /// </summary>
    internal class ProviderKeyInfo
    {
        /// <summary>
        /// Flaga zestawu kluczy komputera (CRYPT_MACHINE_KEYSET).
        /// </summary>
        internal const int MachineKeySet = 32;

        private static Logger log = LogManager.GetCurrentClassLogger();

        private X509Certificate2 cert;
        private string keyContainer;
        private string providerName;
        private int providerType;
        private int keySpec;
        private int flags;

        internal string KeyContainer
        {
            get { return keyContainer; }
        }

        internal string ProviderName
        {
            get { return providerName; }
        }

        internal int ProviderType
        {
            get { return providerType; }
        }

        internal int KeySpec
        {
            get { return keySpec; }
        }

        internal int Flags
        {
            get { return flags; }
        }

        internal ProviderKeyInfo(X509Certificate2 cert)
        {
            this.cert = cert;
        }

        /// <summary>
        /// Odczytuje informacje o dostawcy z klucza prywatnego certyfikatu. Klucz, którego dostawcy
        /// środowisko nie nazywa, należy do domyślnego dostawcy swojego typu.
        /// </summary>
        internal void GetContextProperties()
        {
            CspKeyContainerInfo info = ((ICspAsymmetricAlgorithm)cert.PrivateKey).CspKeyContainerInfo;
            keyContainer = info.KeyContainerName;
            providerType = info.ProviderType;
            keySpec = (int)info.KeyNumber;
            flags = info.MachineKeyStore ? MachineKeySet : 0;
            providerName = info.ProviderName ?? GetDefaultProviderName(providerType);
            log.Info("Dostawca klucza prywatnego: {0} (typ {1}), kontener: {2}.", providerName, providerType, keyContainer);
        }

        /// <summary>
        /// Zwraca nazwę domyślnego dostawcy danego typu z rejestru komputera lokalnego, albo null.
        /// </summary>
        private static string GetDefaultProviderName(int providerType)
        {
            RegistryKey registryKey = Registry.LocalMachine;
            // Ścieżka otwierana jest poziom po poziomie, brak któregokolwiek daje null.
            foreach (string name in new string[] { "Software", "Microsoft", "Cryptography", "Defaults", "Provider Types", "Type " + providerType.ToString("000") })
            {
                if (registryKey != null) registryKey = registryKey.OpenSubKey(name);
            }
            return registryKey == null ? null : registryKey.GetValue("Name") as string;
        }
    }
}
