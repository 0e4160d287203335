/*
 * Defines three exception types for failures in preparing a signature, saving a signature and
 * verifying a signer's certificate; each adds no state and passes its arguments straight to the
 * matching Exception constructor.
 */
using System;
using System.Runtime.Serialization;

namespace NortaVan.Cryptography
{
    /// <summary>
    /// Reports a failure while preparing a signature; none of the three types derives from another,
    /// so each must be caught by its own type or as Exception.
    /// </summary>
    public class PrepareSignatureException : Exception
    {
        public PrepareSignatureException()
        {}

        public PrepareSignatureException(string message) 
            : base(message)
        { }

        public PrepareSignatureException(string message, Exception innerException) 
            : base(message, innerException)
        { }

        /// <summary>
        /// Restores an instance from serialized data through the base Exception constructor;
        /// derived classes chain to it.
        /// </summary>
        protected PrepareSignatureException(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        { }
    }

    /// <summary>
    /// Reports a failure while saving a signature.
    /// </summary>
    public class SaveSignatureException : Exception
    {
        public SaveSignatureException()
        { }

        public SaveSignatureException(string message) 
            : base(message)
        { }

        /// <summary>
        /// Keeps the original error as InnerException, so its stack trace survives the wrap.
        /// </summary>
        public SaveSignatureException(string message, Exception innerException) 
            : base(message, innerException)
        { }

        protected SaveSignatureException(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        { }
    }

    /// <summary>
    /// Raised when the signer's certificate cannot be verified.
    /// </summary>
    public class CertificateVerificationException : Exception
    {
        public CertificateVerificationException()
        { }

        public CertificateVerificationException(string message) 
            : base(message)
        { }

        public CertificateVerificationException(string message, Exception innerException) 
            : base(message, innerException)
        { }

        protected CertificateVerificationException(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        { }
    }
}
