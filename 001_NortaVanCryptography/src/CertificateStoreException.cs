using System;
using System.Runtime.Serialization;

namespace NortaVan.Cryptography
{
    /// <summary>
    /// Klasa reprezentuje klasę wyjątków generownych przez składową szyfrującą NortaVan.
    /// </summary>
    public class CertificateStoreException
        : Exception, ISerializable
    {
        /// <summary>
        /// Inicjalizuje nową instancję klasy ze wskazaniem przeprowadzanej operacji.
        /// </summary>
        public CertificateStoreException()
        {
        }
        
        /// <summary>
        /// Inicjalizuje nową instancję klasy z ustawionymi właściwościami obiektu
        /// na wartości domyślne oraz wskazanym komunikatem.
        /// </summary>
        /// <param name="message">Komunikat dla wyjątku.</param>
        public CertificateStoreException(string message) : base(message)
        {
        }

        /// <summary>
        /// Inicjalizuje nową instancję klasy z wartościami dostarczanymi jako
        /// parametry oraz wskazanym komunikatem.
        /// </summary>
        /// <param name="message">Komunikat dla wyjątku.</param>
        /// <param name="innerException">Wyjątek wewnętrzny.</param>
        public CertificateStoreException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Inicjalizuje nową instancję klasy z wartościami właściwości przekazanymi jako parametry.
        /// </summary>
        /// <param name="info">Informacje dotyczące serializacji obiektu.</param>
        /// <param name="context">Informacje kontekstowe dotyczące źrodła i miejsca przesłania.</param>
        protected CertificateStoreException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        
        }
    }
}
